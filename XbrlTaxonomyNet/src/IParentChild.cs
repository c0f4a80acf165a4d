/*
 * Tree node contract: each node holds a settable parent and a list of children.
 */
using System.Collections.Generic;

namespace XbrlTaxonomyNet
{
	public interface IParentChild
	{
		void AddChild(IParentChild newChild);

		void RemoveChild(IParentChild newChild);

		IParentChild Parent { get; set; }

		List<IParentChild> Children { get; }
	}
}
