using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// An XBRL 2.1 instance document held for editing: schema reference, contexts, units, item
    /// facts and footnotes, with the namespace prefixes the document declares. It is read with
    /// FromFile / FromStream and written with ToFile.
    /// </summary>
    public partial class Instance
    {
        public static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";
        public static readonly XNamespace Link = "http://www.xbrl.org/2003/linkbase";
        public static readonly XNamespace Xlink = "http://www.w3.org/1999/xlink";
        public static readonly XNamespace Xbrldi = "http://xbrl.org/2006/xbrldi";
        public static readonly XNamespace Iso4217 = "http://www.xbrl.org/2003/iso4217";

        public Instance()
        {
            Namespaces = new XmlNamespaceManager(new NameTable());
            Namespaces.AddNamespace("xbrli", Xbrli.NamespaceName);
            Namespaces.AddNamespace("link", Link.NamespaceName);
            Namespaces.AddNamespace("xlink", Xlink.NamespaceName);
            Namespaces.AddNamespace("xbrldi", Xbrldi.NamespaceName);
            Namespaces.AddNamespace("iso4217", Iso4217.NamespaceName);
            Contexts = new ContextCollection(this);
        }

        /// <summary>
        /// The prefixes declared on the written root element.
        /// </summary>
        public XmlNamespaceManager Namespaces { get; }

        public SchemaReference SchemaReference { get; set; }

        /// <summary>
        /// The reporting entity; a context added without an entity gets this one.
        /// </summary>
        public Entity Entity { get; set; }

        public ContextCollection Contexts { get; }

        public UnitCollection Units { get; } = new UnitCollection();

        public FactCollection Facts { get; } = new FactCollection();

        public FootNoteLink FootNoteLink { get; set; } = new FootNoteLink();

        /// <summary>
        /// Set by the callers that create an instance for a package; nothing in this model reads
        /// it.
        /// </summary>
        public bool CheckExplicitMemberDomainExists { get; set; }

        /// <summary>
        /// Adds an item fact. qname is "prefix:local" with a prefix declared in Namespaces; measure
        /// names the unit ("" or null for a non-numeric fact). When no unit has that measure,
        /// Facts.NewUnitAdded is raised so the owner can add it, and failing that a unit is made
        /// here.
        /// </summary>
        public Fact AddFact(Context context, string qname, string measure, string decimals, string precision, string value, string id)
        {
            Unit unit = null;
            if (!string.IsNullOrEmpty(measure))
            {
                if (!Units.Contains(measure))
                    Facts.OnNewUnitAdded(measure);
                unit = Units[measure];
                if (unit == null)
                {
                    unit = new Unit(NewUnitId(string.Join("_", measure.Split('/', '*').Select(LocalOf))), measure);
                    Units.Add(unit);
                }
            }
            Fact fact = new Fact
            {
                Metric = new XmlQualifiedName(qname, Namespaces.LookupNamespace(PrefixOf(qname))),
                Context = Contexts.Add(context),
                Unit = unit,
                Decimals = decimals,
                Precision = precision,
                Value = value,
                Id = id
            };
            Facts.Add(fact);
            return fact;
        }

        private string NewUnitId(string id)
        {
            string result = id;
            for (int i = 1; Units.Any(u => u.Id == result); i++)
                result = id + "_" + i;
            return result;
        }

        /// <summary>
        /// The facts of concept qname (namespace and local name, any prefix) in the context with
        /// id contextId.
        /// </summary>
        public IEnumerable<Fact> GetFactByQName(XmlQualifiedName qname, string contextId)
        {
            return Facts.Of(contextId, qname.Namespace, LocalOf(qname.Name)).ToList();
        }

        public static Instance FromFile(string path, bool validate)
        {
            using (Stream stream = File.OpenRead(path))
                return FromStream(stream, validate);
        }

        /// <summary>
        /// Reads an instance. A stream that is not well-formed XML or whose root is not xbrli:xbrl
        /// throws XmlException. With validate, a fact whose contextRef or unitRef names no
        /// context or unit throws XmlException too.
        /// </summary>
        public static Instance FromStream(Stream stream, bool validate)
        {
            Instance instance = new Instance();
            instance.Read(XDocument.Load(stream), validate);
            return instance;
        }

        public void ToFile(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(path, settings))
                ToXml().Save(writer);
        }

        internal static string PrefixOf(string qname)
        {
            int i = qname == null ? -1 : qname.IndexOf(':');
            return i < 0 ? "" : qname.Substring(0, i);
        }

        internal static string LocalOf(string qname)
        {
            int i = qname == null ? -1 : qname.IndexOf(':');
            return i < 0 ? qname : qname.Substring(i + 1);
        }

        internal static bool SameName(XmlQualifiedName a, XmlQualifiedName b)
        {
            return a.Namespace == b.Namespace && LocalOf(a.Name) == LocalOf(b.Name);
        }
    }
}
