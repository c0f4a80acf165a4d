/*
 * Loads an XBRL instance from a file and indexes its top-level contents. CreateInstance builds the
 * document, and the private constructor finds the xbrl root and copies its in-scope namespaces
 * into NamespaceManager. It then walks the root's children once: schemaRef sets SchemaRef, context
 * and unit elements become Context and Unit objects, and every other non-nil element except
 * footnoteLink becomes a Fact. Contexts, units and facts are kept both in document-order lists and
 * in id-keyed dictionaries. Facts hold this document and resolve their context and unit through
 * the GetById methods.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Saxon.Api;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.Instance
{
    public class InstanceDocument
    {
        public static readonly QName XbrlQName = new QName(XbrliNamespace, "xbrl");
        public static readonly QName EntityQName = new QName(XbrliNamespace, "entity");
        public static readonly QName ExplicitMemberQName = new QName("http://xbrl.org/2006/xbrldi", "explicitMember");
        public static readonly QName TypedMemberQName = new QName("http://xbrl.org/2006/xbrldi", "typedMember");
        public static readonly QName SchemaRefQName = new QName("http://www.xbrl.org/2003/linkbase", "schemaRef");
        public static readonly QName ContextQName = new QName(XbrliNamespace, "context");
        public static readonly QName UnitQName = new QName(XbrliNamespace, "unit");
        public static readonly QName FootnoteQName = new QName("http://www.xbrl.org/2003/linkbase", "footnoteLink");
        public static readonly QName HrefAttributeQName = new QName("http://www.w3.org/1999/xlink", "href");
        public static readonly QName IdAttributeQName = new QName("", "id");
        public static readonly QName SchemeQName = new QName("", "scheme");
        public static readonly QName DimensionQName = new QName("", "dimension");
        public static readonly QName NilQName = new QName("http://www.w3.org/2001/XMLSchema-instance", "nil");

        public const string XbrliNamespace = "http://www.xbrl.org/2003/instance";

        public const string XbrliPrefix = "xbrli";

        public const string Iso4217Namespace = "http://www.xbrl.org/2003/iso4217";

        public const string Iso4217Prefix = "iso4217";

        private readonly List<Context> contexts = new List<Context>();

        private readonly List<Unit> units = new List<Unit>();

        private readonly List<Fact> facts = new List<Fact>();

        private readonly Dictionary<string, Context> contextsById = new Dictionary<string, Context>();

        private readonly Dictionary<string, Unit> unitsById = new Dictionary<string, Unit>();

        /// <summary>
        /// Only facts with a non-empty id are indexed here, while every fact is in the facts list.
        /// </summary>
        private readonly Dictionary<string, Fact> factsById = new Dictionary<string, Fact>();

        public string SchemaRef { get; private set; }

        public XdmNode XdmNode { get; private set; }

        public IReadOnlyList<Context> Contexts => contexts.AsReadOnly();

        public IReadOnlyList<Unit> Units => units.AsReadOnly();

        public IReadOnlyList<Fact> Facts => facts.AsReadOnly();

        public XmlNamespaceManager NamespaceManager { get; } = new XmlNamespaceManager(new NameTable());

        private InstanceDocument(XdmNode xdmNode, ITaxonomyXBRL taxonomyXBRL)
        {
            SchemaRef = string.Empty;
            this.XdmNode = xdmNode;
            XdmNode xbrlDocument = null;
            using (var nodeEnumerator = xdmNode.EnumerateAxis(XdmAxis.Child))
            {
                while (nodeEnumerator.MoveNext())
                {
                    if (XbrlQName.Equals(nodeEnumerator.Current.NodeName))
                    {
                        xbrlDocument = nodeEnumerator.Current;
                        break;
                    }
                }
            }

            // Without an xbrl child the object stays empty: XdmNode remains the document node,
            // SchemaRef stays empty, and all lists and lookups are empty.
            if(xbrlDocument == null)
            {
                return;
            }

            this.XdmNode = xbrlDocument;

            // Namespaces must be loaded before the child walk, because Context and Unit resolve
            // prefixed names through NamespaceManager. The default namespace has no node name and
            // is stored under the empty prefix.
            using (var nodeEnumerator = XdmNode.EnumerateAxis(XdmAxis.Namespace))
            {
                while (nodeEnumerator.MoveNext())
                {
                    XdmNode xdmNs = nodeEnumerator.Current;
                    String prefix = xdmNs.NodeName == null ? "" : xdmNs.NodeName.LocalName;
                    NamespaceManager.AddNamespace(prefix, xdmNs.GetStringValue());
                }
            }

            using (var nodeEnumerator = XdmNode.EnumerateAxis(XdmAxis.Child))
            {
                while (nodeEnumerator.MoveNext())
                {
                    XdmNode xdmNode1 = nodeEnumerator.Current;
                    QName nodeName = xdmNode1.NodeName;
                    if (SchemaRefQName.Equals(nodeName))
                    {
                        // If several schemaRef elements appear, the last one read is kept.
                        SchemaRef = xdmNode1.GetAttributeValue(HrefAttributeQName);
                    }
                    else if (ContextQName.Equals(nodeName))
                    {
                        Context context = new Context(xdmNode1, NamespaceManager);
                        contexts.Add(context);
                        // A repeated id replaces the earlier dictionary entry, while both objects
                        // stay in the list.
                        contextsById[context.Id] = context;
                    }
                    else if (UnitQName.Equals(nodeName))
                    {
                        Unit unit = new Unit(xdmNode1, NamespaceManager);
                        units.Add(unit);
                        unitsById[unit.Id] = unit;
                    }
                    else if (!FootnoteQName.Equals(nodeName) && xdmNode1.NodeKind == XmlNodeType.Element && xdmNode1.GetAttributeValue(NilQName) != "true"
                          )
                    {
                        Fact fact = new Fact(xdmNode1, this, taxonomyXBRL);
                        facts.Add(fact);
                        if (!string.IsNullOrEmpty(fact.Id))
                        {
                            factsById[fact.Id] = fact;
                        }
                    }
                }
            }
         }

        public static InstanceDocument CreateInstance(Processor processor, string fileName, ITaxonomyXBRL taxonomyXBRL)
        {
            // The file name must form an absolute URI or path; a relative one makes the Uri
            // constructor throw UriFormatException.
            return new InstanceDocument(processor.NewDocumentBuilder().Build(new Uri(fileName, UriKind.Absolute)), taxonomyXBRL);
        }

        public Context GetContextById(string id)
        {
            // Returns null for an unknown id. A null id makes the dictionary lookup throw
            // ArgumentNullException; the same holds for the unit and fact lookups below.
            return contextsById.TryGetValue(id, out Context context) ? context : null;
        }

        public Unit GetUnitById(string id)
        {
            return unitsById.TryGetValue(id, out Unit unit) ? unit : null;
        }

        public Fact GetFactById(string id)
        {
            return factsById.TryGetValue(id, out Fact fact) ? fact : null;
        }
    }
}
