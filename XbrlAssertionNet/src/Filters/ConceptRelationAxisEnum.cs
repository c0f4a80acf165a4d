using System.Xml.Serialization;

namespace XbrlAssertionNet.Filters;

    /// <summary>
    /// Relationship axes. Most come in pairs, with and without the starting concept (the orself
    /// forms), but siblingordescendant has no plain pair.
    /// </summary>
    public enum ConceptRelationAxisEnum {

        childorself,

        child,

        descendantorself,

        descendant,

        parentorself,

        parent,

        ancestororself,

        ancestor,

        sibling,

        siblingorself,

        siblingordescendant,
}
