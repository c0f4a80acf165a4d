/*
 * Tree node with a settable parent; Children has no setter, and nodes are added and removed
 * through AddChild and RemoveChild.
 */
using System.Collections.Generic;

namespace XbrlConverter.Model.Tree
{
    public interface IParentChild
    {
        IParentChild Parent {get;set;}
        List<IParentChild> Children { get; }

        void AddChild(IParentChild newChild);

        void RemoveChild(IParentChild newChild);

    }
}
