/*
 * Loads an XBRL instance file and keeps its contexts, units, facts and footnote links, both as an
 * XDocument tree and as a Saxon XdmNode tree. The private constructor copies the parsed document
 * from a temporary XbrlDocument and builds the Saxon tree. It then reads contexts, context nodes,
 * units, facts and footnote links in that order. One static current instance is kept:
 * CreateInstanceDocument disposes the previous one and builds the next with DTS.Instance, and
 * Instance throws until one exists. Clear and Dispose empty the lists, and for the current
 * instance only they also clear the shared XPath2 expression factories.
 */
namespace XBRLConverter.Assertion.Instance
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using Saxon.Api;
    using XBRLConverter.Assertion.Expression;
    using XBRLConverter.Assertion.Taxonomy;
    using XBRLConverter.Assertion.Utilities;
    using Linkbase = XBRLConverter.Assertion.Linkbase;

    public class InstanceDocument : XbrlDocument , IInstance, IDisposable
    {
        /// <summary>
        /// Backing field for ThisXdmNode. The constructor builds it, and ReadContextsXdmNode
        /// rebuilds it when it is null.
        /// </summary>
        private XdmNode xdmNode;

        /// <summary>
        /// Keeps contexts with Id.
        /// </summary>
        private Dictionary<string, Context> ContextsDict = new Dictionary<string, Context>();

        /// <summary>
        /// The single current instance. CreateInstanceDocument replaces it, and Clear and Dispose
        /// on the current instance reset it to null.
        /// </summary>
        private static InstanceDocument _instanceDocument;

        /// <summary>
        /// Starts true and changes only through the ValidatedInstance setter.
        /// </summary>
        private bool _validatedInstance = true;

        #region Properties

        /// <summary>
        /// Gets XbrlRootElement.
        /// </summary>
        public XElement XbrlRootElement { get; }

        /// <summary>
        /// Gets Path.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets or sets ContextsXdmNode.
        /// </summary>
        public Dictionary<string, XdmNode> ContextsXdmNode { get; internal set; }

        /// <summary>
        /// Gets or sets Contexts.
        /// </summary>
        public List<Context> Contexts { get; internal set; }

        /// <summary>
        /// Gets or sets Facts.
        /// </summary>
        public List<Fact> Facts { get; internal set; }

        /// <summary>
        /// Gets or sets Units.
        /// </summary>
        public List<Unit> Units { get; internal set; }

        /// <summary>
        /// Gets or sets FootnoteLinks.
        /// </summary>
        public List<Linkbase::ExtendedLink> FootnoteLinks { get; internal set; }

        /// <summary>
        /// Gets or sets ThisXdmNode.
        /// </summary>
        public XdmNode ThisXdmNode
        {
            get
            {
                return this.xdmNode;
            }

            set
            {
                this.xdmNode = value;
            }
        }

        /// <summary>
        /// Gets the Instance.
        /// </summary>
        public static InstanceDocument Instance
        {
            get
            {
                // Reached before any CreateInstanceDocument call, or after the current instance
                // has been cleared or disposed.
                if (_instanceDocument == null)
                {
                    throw new System.Exception("Экзкмпляр проверяемого файла XBRL не был загружен.");
                }

                return _instanceDocument;
            }
        }
        #endregion

        #region Methods

        public static IInstance CreateInstanceDocument(string fileName,XmlUrlResolver resolver, IAddressChanger addressChanger)
        {
            // The old instance is disposed before the new file is read, which empties its lists
            // and the shared expression factories. If the constructor below throws, no instance
            // remains current.
            if (_instanceDocument != null)
            {
                _instanceDocument.Dispose();
            }

            _instanceDocument = new InstanceDocument(fileName, resolver, addressChanger,DTS.Instance);
            return  _instanceDocument;
        }

        public bool ValidatedInstance
        {
            get
            {
                return this._validatedInstance;
            }

            set
            {
                this._validatedInstance = value;
            }
        }
        private InstanceDocument(string fileName, XmlUrlResolver resolver, IAddressChanger addressChanger, DTS dts) : base(dts)
        {
            var instanceDocument = new XbrlDocument(null, fileName, resolver: resolver);
            // Sets the invariant culture on the calling thread and leaves it set after the
            // constructor returns. Later number parsing and formatting on that thread then uses a
            // dot as decimal separator, as in "1.5".
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            this.Path = instanceDocument.PathFile;
            this.FileName = instanceDocument.FileName;
            this.PathFile = instanceDocument.PathFile;
            this.ThisXDocument = instanceDocument.ThisXDocument;
            // The target namespace is taken from the namespace of the root element.
            this.targetNamespace = instanceDocument.ThisXDocument.Root.Name.NamespaceName;
            this.namespaceManager = instanceDocument.ThisXDocument.CreateNamespaceManager();
            this.XbrlRootElement = instanceDocument.ThisXDocument.Root;
            this.DocType = ThisXDocument.Root.Name.LocalName;
            // The Saxon tree is built here, before ReadContextsXdmNode runs, so that method's null
            // branch is not taken during construction.
            var xmlN = ThisXDocument.Root.GetXmlNode();
            var processor = XPath2Processor.Instance.Processor;
            ThisXdmNode = processor.NewDocumentBuilder().Build(xmlN);
            // Contexts and units are read before facts, so both collections are already filled
            // when Fact.Create receives this document.
            this.ReadContexts();
            this.ReadContextsXdmNode();
            this.ReadUnits();
            this.ReadFacts();
            this.ReadFootnoteLinks();
        }

        /// <summary>
        /// Gets the first xbrli:xbrl/link:schemaRef/base
        /// </summary>
        /// <returns>xbrli:xbrl/link:schemaRef/base or an empty string</returns>
        public string GetBase()
        {
            // First throws InvalidOperationException when the root has no schemaRef child. The
            // empty string is returned only when the xml:base attribute is missing.
            var schemaRefElement = this.ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("schemaRef")).First();

            // Trying to find xml:base attribute
            XNamespace xml = NamespaceManager.LookupNamespace("xml") ?? string.Empty;

            // If the namespace manager has no xml prefix, the empty namespace is used, so an
            // unprefixed base attribute is read instead.
            return (string)schemaRefElement.Attribute(xml + "base") ?? string.Empty;
        }

        /// <summary>
        /// Gets the context by the contextId.
        /// </summary>
        /// <param name="contextId">xbrli:xbrl/xbrli:context/@id contextId.</param>
        /// <returns>xbrli:xbrl/xbrli:context.</returns>
        public Context GetContext(string contextId)
        {
            // Returns null for an unknown id. Only contexts read by ReadContexts are found.
            this.ContextsDict.TryGetValue(contextId, out Context context);
            return context;
        }

        /// <summary>
        /// get the unit by this unitId.
        /// </summary>
        /// <param name="unitId">xbrli:xbrl/xbrli:unit/@id unitId.</param>
        /// <returns>xbrli:xbrl/xbrli:unit.</returns>
        public Unit GetUnit(string unitId)
        {
            // A linear search that returns the first unit with the id, or null when none matches,
            // for example when Units is empty.
            foreach (Unit u in this.Units)
            {
                if (u.Id == unitId)
                {
                    return u;
                }
            }

            return null;
        }

        /// <summary>
        /// Clear all
        /// </summary>
        public void Clear()
        {
            // The null-conditional calls let Clear run on lists that were never read.
            this.ContextsXdmNode?.Clear();
            this.Contexts?.Clear();
            this.ContextsDict?.Clear();
            this.Facts?.Clear();
            this.Units?.Clear();
            this.FootnoteLinks?.Clear();
            // Only the current instance clears the shared expression factories. Clearing any other
            // instance leaves them and the current reference untouched.
            if (ReferenceEquals(_instanceDocument, this))
            {
                XPath2ExpressionFactory.Instance.Clear();
                XPath2ExpressionContextFactory.Instance.Clear();
                _instanceDocument = null;
            }
        }

        public void Dispose()
        {
            this.Clear();
            if (ReferenceEquals(_instanceDocument, this))
            {
                _instanceDocument = null;
            }
        }
        #endregion

        #region Read Instance

        /// <summary>
        /// Read context elements of Instance.
        /// </summary>
        internal void ReadContexts()
        {
            // Contexts are matched by local name in any namespace. The list is rebuilt, but
            // ContextsDict is not reset. Add throws ArgumentException on an id already present,
            // such as two contexts with the same id.
            this.Contexts = [];

            var cntxs = ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("context")).ToList();
            foreach (var contextElement in cntxs)
            {
                Context context = new(this, contextElement, this.Dts);
                this.Contexts.Add(context);
                this.ContextsDict.Add(context.Id, context);
            }
        }

        /// <summary>
        /// Read contexts into ContextsXdmNode.
        /// </summary>
        public void ReadContextsXdmNode()
        {
            // Unlike ReadContexts, this method requires contexts to be in the XBRL instance
            // namespace. Each context is keyed by its first attribute named id, and a context
            // without one is left out.
            this.ContextsXdmNode = [];
            var t = ThisXdmNode;
            if (t is null)
            {
                XmlNode xmlN = ThisXDocument.Root.GetXmlNode();
                var processor = XPath2Processor.Instance.Processor;
                t = t = processor.NewDocumentBuilder().Build(xmlN);
                ThisXdmNode = t;
            }

            var rootNode = t.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>();
            var iterator = rootNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
            while (iterator.MoveNext())
            {
                XdmNode context = (XdmNode)iterator.Current;
                var childResult = context.EnumerateAxis(XdmAxis.Attribute);
                while (childResult.MoveNext())
                {
                    XdmNode c = (XdmNode)childResult.Current;
                    if (c.NodeName.LocalName.Equals("id"))
                    {
                        // Add throws on a repeated id, and break stops at the first id attribute.
                        this.ContextsXdmNode.Add(c.StringValue, context);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Read facts into Instance document.
        /// </summary>
        internal void ReadFacts()
        {
            this.Facts = [];
            // Every child element of the root is offered to Fact.Create, including contexts and
            // units. Elements for which it returns null are not kept.
            foreach (XElement factXElement in this.ThisXDocument.Root.Elements())
            {
                Fact fact = Fact.Create(this, factXElement, this.Dts);
                if (fact != null)
                {
                    this.Facts.Add(fact);
                }
            }
        }

        /// <summary>
        /// Read xbrli:xbrl/unit elements into units.
        /// </summary>
        internal void ReadUnits()
        {
            this.Units = [];

            // Units are matched by local name in any namespace and kept in document order.
            var enumUnits = this.ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("unit"));
            foreach (var unit in enumUnits)
            {
                this.Units.Add(new Unit(unit, this.Dts));
            }
        }

        /// <summary>
        /// Read footnote links from instance.
        /// </summary>
        internal void ReadFootnoteLinks()
        {
            this.FootnoteLinks = [];

            // Footnote links are matched by local name in any namespace. Each is built with the
            // root element and this document.
            IEnumerable<XElement> footnoteLinks = this.ThisXDocument.Root
                .Elements()
                .Where(c => c.Name.LocalName
                .Equals("footnoteLink"));
            foreach (XElement footnoteLink in footnoteLinks)
            {
                this.FootnoteLinks.Add(new Linkbase::ExtendedLink(footnoteLink, this.XbrlRootElement, this));
            }
        }
        #endregion
    }
}
