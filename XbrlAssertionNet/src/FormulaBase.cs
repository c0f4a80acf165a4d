/*
 * Base for formula objects that form a tree. It holds the taxonomy and a parent link, and creates
 * the child list lazily.
 */
using System.Collections.Generic;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet;

/// <summary>
/// Базовый класс формулы XBRL Formula версии 1.0
/// </summary>
public class FormulaBase : IParentChild {
    private IParentChild? parent;
    private List<IParentChild>? children;
    private readonly ITaxonomyXBRL taxonomy;

    protected FormulaBase(ITaxonomyXBRL taxonomy, IParentChild? parent) {
        this.taxonomy = taxonomy;
        this.parent = parent;
    }

    public ITaxonomyXBRL Taxonomy => taxonomy;

    /// <summary>
    /// The list is created on first access, so Children never returns null.
    /// </summary>
    public List<IParentChild> Children => children ??= [];

    /// <summary>
    /// Sets the child's Parent to this object before adding it, which keeps both directions of the
    /// link consistent.
    /// </summary>
    public void AddChild(IParentChild newChild) {
        newChild.Parent = this;
        Children.Add(newChild);
    }

    /// <summary>
    /// Clears the child's Parent even if the child was not in this list.
    /// </summary>
    public void RemoveChild(IParentChild newChild) {
        newChild.Parent = null;
        Children.Remove(newChild);
    }

    public IParentChild? Parent {
        get => parent;
        set => parent = value;
    }
}
