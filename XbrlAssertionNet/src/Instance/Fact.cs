/*
 * Wraps one fact element of an instance document and reads what it needs on construction. That
 * covers the element name, its concept from the taxonomy, the concept's data type and whether that
 * type is numeric. It also reads the raw contextRef, unitRef, precision, decimals and id
 * attributes and the text value. Context and unit are not resolved here. The Context and Unit
 * properties look them up through the owning InstanceDocument on first use and cache the result,
 * so they work even when the fact precedes its context or unit in the document.
 */
using System.Xml;
using Saxon.Api;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Instance
{
    public class Fact : IFactItem, IGetXdmValue
    {
        /// <summary>
        /// Fact attributes are unqualified, hence the empty namespace.
        /// </summary>
        public static readonly QName ContextRefAttr = new QName("", "contextRef");
        public static readonly QName UnitRefAttr = new QName("", "unitRef");
        public static readonly QName DecimalsAttr = new QName("", "decimals");
        public static readonly QName PrecisionAttr = new QName("", "precision");
        public static readonly QName IdAttr = new QName("", "id");

        /// <summary>
        /// The base xbrli:decimalItemType
        /// </summary>
        public static readonly XmlQualifiedName DecimalTypeQName = new XmlQualifiedName("decimalItemType", InstanceDocument.XbrliNamespace);

        /// <summary>
        /// The base xbrli:monetaryItemType
        /// </summary>
        public static readonly XmlQualifiedName MonetaryTypeQName = new XmlQualifiedName("monetaryItemType", InstanceDocument.XbrliNamespace);

        /// <summary>
        /// The base xbrli:nonZeroDecimalItemType type
        /// </summary>
        public static readonly XmlQualifiedName NonZeroDecimalTypeQName = new XmlQualifiedName("nonZeroDecimalItemType", InstanceDocument.XbrliNamespace);

        /// <summary>
        /// The base xbrli:pureItemType type
        /// </summary>
        public static readonly XmlQualifiedName PureTypeQName = new XmlQualifiedName("pureItemType", InstanceDocument.XbrliNamespace);

        /// <summary>
        /// The base xbrli:sharesItemType type
        /// </summary>
        public static readonly XmlQualifiedName SharesTypeQName = new XmlQualifiedName("sharesItemType", InstanceDocument.XbrliNamespace);

        /// <summary>
        /// The base xbrli:integerItemType
        /// </summary>
        public static readonly XmlQualifiedName IntegerTypeQName = new XmlQualifiedName("integerItemType", InstanceDocument.XbrliNamespace);

        /// <summary>
        /// The base xbrli:stringItemType type
        /// </summary>
        public static readonly XmlQualifiedName StringTypeQName = new XmlQualifiedName("stringItemType", InstanceDocument.XbrliNamespace);

        private readonly InstanceDocument parent;
        private readonly XdmNode xdmNode;
        private readonly XmlQualifiedName qname;
        private readonly string unitId;
        private readonly string contextId;
        private readonly string precision;
        private readonly string decimals;
        private readonly string value;
        private readonly string id;
        private readonly IConcept concept;
        private Unit unit;
        private Context context;
        private readonly ConceptDataTypeEnum conceptDataType;
        private readonly XmlQualifiedName conceptExactDataType;
        private readonly bool isNumeric;

        public Fact(XdmNode xdmNode, InstanceDocument parent, ITaxonomyXBRL taxonomyXBRL)
        {
            this.xdmNode = xdmNode;
            this.parent = parent;
            QName nodeName = xdmNode.NodeName;
            qname = nodeName.ToXmlQualifiedName();
            // The taxonomy must supply a concept for the element name, because its Type is read on
            // the next line.
            concept = taxonomyXBRL.GetConceptByQname(qname);
            // A concept with no declared type is treated as xbrli:stringItemType, which then
            // drives the data type category and IsNumeric.
            conceptExactDataType = concept.Type ?? StringTypeQName;
            conceptDataType = ConceptDataTypeEnumExtensions.GetConceptDataType(conceptExactDataType);
            isNumeric = Utils.IsXbrlTypeNumeric(conceptDataType);
            unitId = xdmNode.GetAttributeValue(UnitRefAttr);
            contextId = xdmNode.GetAttributeValue(ContextRefAttr);
            precision = xdmNode.GetAttributeValue(PrecisionAttr);
            decimals = xdmNode.GetAttributeValue(DecimalsAttr);
            id = xdmNode.GetAttributeValue(IdAttr);


            // Stored as the raw string value of the element, untrimmed.
            value = xdmNode.StringValue;
        }

        public XmlQualifiedName Qname => qname;

        public string UnitId => unitId;

        public string ContextId => contextId;

        public string Precision => precision;

        public string Decimals => decimals;

        public string Value => value;

        public string Id => id;

        public XdmValue GetXdmValue => xdmNode;

        public XdmNode XdmNode => xdmNode;

        public bool IsNumeric => isNumeric;

        /// <summary>
        /// Non-numeric facts always report no unit, whatever unitRef says. For numeric facts the
        /// lookup runs on first access and is cached. A null lookup result is not cached, so it is
        /// retried on each access.
        /// </summary>
        public Unit Unit => isNumeric ? (unit = (unit != null ? unit : parent.GetUnitById(unitId))) : null;

        /// <summary>
        /// Cached like Unit, but for every fact regardless of type.
        /// </summary>
        public Context Context => context = (context != null ? context : parent.GetContextById(contextId));

        public IConcept Concept => concept;

        public XmlQualifiedName ConceptExactDataType => conceptExactDataType;

        public ConceptDataTypeEnum ConceptDataType => conceptDataType;

        /// <summary>
        /// The explicit interface form returns the same node as the GetXdmValue property.
        /// </summary>
        XdmValue IGetXdmValue.GetXdmValue()
        {
            return xdmNode;
        }
    }
}
