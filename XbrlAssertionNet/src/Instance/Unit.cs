/*
 * Reads an XBRL unit element: its id, the first measure child as a QName, and the first divide
 * child if there is one. Equality and hashing use only the measure and divide, so units with
 * different ids but the same measure are equal.
 */
using System.Linq;
using System.Xml;
using Saxon.Api;
using XbrlAssertionNet.Utilities;

namespace XbrlAssertionNet.Instance
{
    public class Unit
    {
        public static readonly QName MeasureQName = new QName(InstanceDocument.XbrliNamespace, "measure");
        public static readonly QName DivideQName = new QName(InstanceDocument.XbrliNamespace, "divide");
        public static readonly QName UnitNumeratorQName = new QName(InstanceDocument.XbrliNamespace, "unitNumerator");
        public static readonly QName UnitDenominatorQName = new QName(InstanceDocument.XbrliNamespace, "unitDenominator");
        private readonly XdmNode xdmNode;
        private readonly XdmNode measureXdmNode;
        public string Id { get; }
        public QName Measure { get; }

        private readonly Divide divide;

        public XdmNode XdmNode => xdmNode;

        public XdmNode MeasureXdmNode => measureXdmNode;

        public Divide Divide => divide;

        public Unit(XdmNode xdmNode, XmlNamespaceManager namespaceManager)
        {
            this.xdmNode = xdmNode;
            Id = xdmNode.GetAttributeValue(InstanceDocument.IdAttributeQName);
            (Measure, measureXdmNode) = GetMeasureQname(xdmNode);
            if (measureXdmNode != null && namespaceManager != null)
            {
                string prefix = Utils.GetPrefix(measureXdmNode.StringValue);
                // For a prefix other than iso4217, the namespace is looked up in the document's
                // declarations. An empty prefix or the iso4217 prefix keeps the namespace already
                // chosen. If the lookup finds nothing, the xbrli namespace from GetMeasureQname
                // stays.
                string ns = string.IsNullOrEmpty(prefix) || InstanceDocument.Iso4217Prefix.Equals(prefix)
                    ? null
                    : namespaceManager.LookupNamespace(prefix);
                if (!string.IsNullOrEmpty(ns))
                {
                    // For example, a measure ex:shares whose prefix ex is declared on the root
                    // takes ex's namespace with the local name shares.
                    Measure = new QName(ns, Measure.LocalName);
                }
            }
            divide = GetDivide(xdmNode);
        }

        public static (QName qname, XdmNode xdmNode) GetMeasureQname(XdmNode xdmNode)
        {
            XdmNode measureNode = xdmNode.EnumerableOverAxis(XdmAxis.Child).FirstOrDefault(n => MeasureQName.Equals(n.NodeName));
            if (measureNode != null)
            {
                string qn = measureNode.StringValue;
                string prefix = Utils.GetPrefix(qn);
                string localName = Utils.GetLocalName(qn);
                QName qname;
                // Only the literal iso4217 prefix maps to the ISO 4217 namespace. Every other
                // prefix, and no prefix at all, maps to the xbrli namespace here; the constructor
                // refines this when a namespace manager is given.
                if (InstanceDocument.Iso4217Prefix.Equals(prefix))
                {
                    qname = new QName(InstanceDocument.Iso4217Namespace, localName);
                }
                else
                {
                    qname = new QName(InstanceDocument.XbrliNamespace, localName);
                }

                return (qname, measureNode);
            }

            // With no measure child, for instance a unit built only from divide, both the measure
            // and the node come back null.
            return (null, null);
        }

        protected Divide GetDivide(XdmNode xdmNode)
        {
            using (var nodeEnumerator = xdmNode.EnumerateAxis(XdmAxis.Child))
            {
                while (nodeEnumerator.MoveNext())
                {
                    XdmNode xdmNode1 = nodeEnumerator.Current;
                    if (DivideQName.Equals(xdmNode1.NodeName))
                    {
                        return new Divide(xdmNode1);
                    }
                }
            }

            return null;
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (!(obj is Unit unit)) return false;
            return Equals(Measure, unit.Measure) && (Equals(divide, unit.divide));
        }

        public override int GetHashCode()
        {
            int result = 0;
            result = 31 * result + (Measure == null ? 0 : Measure.GetHashCode());
            result = 31 * result + (divide == null ? 0 : divide.GetHashCode());
            return result;
        }
    }
}
