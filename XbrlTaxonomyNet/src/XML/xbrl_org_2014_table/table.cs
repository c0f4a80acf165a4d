using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;
using XbrlTaxonomyNet.XML.xbrl_org_2008_formula;

namespace XbrlTaxonomyNet.XML.xbrl_org_2014_table {
    /// <summary>
    /// Table Linkbase 1.0 (http://xbrl.org/2014/table): the table, breakdown and definition node
    /// resources and the arcs between them.
    /// </summary>
    [XmlType(TypeName = "table.type", Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("table", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class tabletype : resourceType { }

    [XmlType(TypeName = "breakdown.type", Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("breakdown", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class breakdowntype : resourceType { }

    [XmlType(TypeName = "definitionNode.type", Namespace = "http://xbrl.org/2014/table")]
    public abstract class DefinitionNodeType : resourceType {
        [XmlAttribute]
        public string tagSelector { get; set; }
    }

    [XmlType(TypeName = "closedDefinitionNode.type", Namespace = "http://xbrl.org/2014/table")]
    public abstract class closedDefinitionNodetype : DefinitionNodeType { }

    /// <summary>
    /// Rule node: the untagged aspect rules in Items, the tagged ones in ruleSet.
    /// </summary>
    [XmlType(TypeName = "ruleNode.type", Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("ruleNode", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class RuleNodeType : closedDefinitionNodetype {
        [XmlElement("concept", typeof(aspectsAbstractaspectConcept), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("entityIdentifier", typeof(aspectsAbstractaspectEntityIdentifier), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("period", typeof(aspectsAbstractaspectPeriod), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("unit", typeof(aspectsAbstractaspectUnit), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("explicitDimension", typeof(explicitDimension), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("typedDimension", typeof(typedDimension), Namespace = "http://xbrl.org/2008/formula")]
        public abstractaspecttype[] Items { get; set; }

        [XmlElement("ruleSet")]
        public ruleSet[] ruleSet { get; set; }

        [XmlAttribute]
        public bool @abstract { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    public class ruleSet {
        [XmlElement("concept", typeof(aspectsAbstractaspectConcept), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("entityIdentifier", typeof(aspectsAbstractaspectEntityIdentifier), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("period", typeof(aspectsAbstractaspectPeriod), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("unit", typeof(aspectsAbstractaspectUnit), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("explicitDimension", typeof(explicitDimension), Namespace = "http://xbrl.org/2008/formula")]
        [XmlElement("typedDimension", typeof(typedDimension), Namespace = "http://xbrl.org/2008/formula")]
        public abstractaspecttype[] Items { get; set; }

        [XmlAttribute(DataType = "NCName")]
        public string tag { get; set; }
    }

    /// <summary>
    /// Relationship node: the sources and the link role of the tree walked; formulaAxis and
    /// generations are kept as written (their values differ between the concept and the
    /// dimension kind).
    /// </summary>
    [XmlType(TypeName = "relationshipNode.type", Namespace = "http://xbrl.org/2014/table")]
    public abstract class RelationshipNodeType : closedDefinitionNodetype {
        [XmlElement("relationshipSource")]
        public XmlQualifiedName[] relationshipSource { get; set; }

        public string linkrole { get; set; }

        public string formulaAxis { get; set; }

        public string generations { get; set; }
    }

    [XmlType(TypeName = "conceptRelationshipNode.type", Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("conceptRelationshipNode", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class conceptRelationshipNodetype : RelationshipNodeType {
        public string arcrole { get; set; }
    }

    [XmlType(TypeName = "dimensionRelationshipNode.type", Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("dimensionRelationshipNode", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class dimensionRelationshipNodetype : RelationshipNodeType {
        public XmlQualifiedName dimension { get; set; }
    }

    /// <summary>
    /// Aspect node: AspectItemElementName tells which aspect the node opens.
    /// </summary>
    [XmlType(TypeName = "aspectNode.type", Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("aspectNode", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class AspectNodeType : DefinitionNodeType {
        [XmlElement("conceptAspect", typeof(aspectSpectype))]
        [XmlElement("dimensionAspect", typeof(dimensionAspectSpectype))]
        [XmlElement("entityIdentifierAspect", typeof(aspectSpectype))]
        [XmlElement("periodAspect", typeof(aspectSpectype))]
        [XmlElement("unitAspect", typeof(aspectSpectype))]
        [XmlChoiceIdentifier("AspectItemElementName")]
        public object AspectItem { get; set; }

        [XmlIgnore]
        public AspectItemChoiceType AspectItemElementName { get; set; }
    }

    [XmlType(TypeName = "aspectSpec.type", Namespace = "http://xbrl.org/2014/table")]
    public class aspectSpectype { }

    /// <summary>
    /// The dimension QName is the element text.
    /// </summary>
    [XmlType(TypeName = "dimensionAspectSpec.type", Namespace = "http://xbrl.org/2014/table")]
    public class dimensionAspectSpectype {
        [XmlAttribute]
        public bool includeUnreportedValue { get; set; }

        [XmlText]
        public XmlQualifiedName Value { get; set; }
    }

    [XmlType(Namespace = "http://xbrl.org/2014/table", IncludeInSchema = false)]
    public enum AspectItemChoiceType {
        conceptAspect,
        dimensionAspect,
        entityIdentifierAspect,
        periodAspect,
        unitAspect,
    }

    [XmlType(TypeName = "axisType", Namespace = "http://xbrl.org/2014/table")]
    public enum axistype {
        x,
        y,
        z,
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("tableBreakdownArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class tableBreakdownArc : arcType {
        [XmlAttribute]
        public axistype axis { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("breakdownTreeArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class breakdownTreeArc : arcType { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("definitionNodeSubtreeArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class definitionNodeSubtreeArc : arcType { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("aspectNodeFilterArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class AspectNodeFilterArc : arcType {
        [XmlAttribute]
        public bool complement { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("tableFilterArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class tableFilterArc : arcType { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table")]
    [XmlRoot("tableParameterArc", Namespace = "http://xbrl.org/2014/table", IsNullable = false)]
    public class tableParameterArc : arcType { }
}
