using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The dimension members (xbrldi:explicitMember and xbrldi:typedMember) of a scenario or a
    /// segment. Names are held as written, "prefix:local", with their namespace. Equality ignores
    /// the order of the members and the prefixes.
    /// </summary>
    public abstract class ScenarioSegment
    {
        private readonly Instance owner;

        protected ScenarioSegment(Instance owner)
        {
            this.owner = owner;
        }

        public ExplicitMemberCollection ExplicitMembers { get; } = new ExplicitMemberCollection();

        public TypedMemberCollection TypedMembers { get; } = new TypedMemberCollection();

        /// <summary>
        /// Adds dimQName = memberQName, e.g. ("dim:Region", "mem:North", dimNs, memNs). The
        /// prefixes are declared in the owning instance when it does not know them yet.
        /// </summary>
        public void AddExplicitMember(string dimQName, string memberQName, string dimNs, string memberNs)
        {
            Declare(dimQName, dimNs);
            Declare(memberQName, memberNs);
            ExplicitMembers.Add(new ExplicitMember(new XmlQualifiedName(dimQName, dimNs), new XmlQualifiedName(memberQName, memberNs)));
        }

        /// <summary>
        /// Adds a typed member: dimension dimQName whose domain element domainQName holds value.
        /// </summary>
        public void AddTypedMember(string dimQName, string domainQName, string value, string dimNs, string domainNs)
        {
            Declare(dimQName, dimNs);
            Declare(domainQName, domainNs);
            TypedMembers.Add(new TypedMember(new XmlQualifiedName(dimQName, dimNs), new XmlQualifiedName(domainQName, domainNs), value));
        }

        private void Declare(string qname, string ns)
        {
            string prefix = Instance.PrefixOf(qname);
            if (owner != null && prefix.Length > 0 && !string.IsNullOrEmpty(ns) && !owner.Namespaces.HasNamespace(prefix))
                owner.Namespaces.AddNamespace(prefix, ns);
        }

        /// <summary>
        /// Reads the members below element (a scenario or segment element, or any wrapper).
        /// </summary>
        internal void Read(XElement element)
        {
            foreach (XElement m in element.Descendants(Instance.Xbrldi + "explicitMember"))
                ExplicitMembers.Add(new ExplicitMember(Resolve(m, (string)m.Attribute("dimension")), Resolve(m, m.Value)));
            foreach (XElement m in element.Descendants(Instance.Xbrldi + "typedMember"))
            {
                XElement domain = m.Elements().FirstOrDefault();
                string domainPrefix = domain == null ? null : m.GetPrefixOfNamespace(domain.Name.Namespace);
                XmlQualifiedName domainName = domain == null ? XmlQualifiedName.Empty
                    : new XmlQualifiedName(string.IsNullOrEmpty(domainPrefix) ? domain.Name.LocalName : domainPrefix + ":" + domain.Name.LocalName, domain.Name.NamespaceName);
                TypedMembers.Add(new TypedMember(Resolve(m, (string)m.Attribute("dimension")), domainName, domain?.Value));
            }
        }

        private static XmlQualifiedName Resolve(XElement scope, string qname)
        {
            qname = qname?.Trim() ?? "";
            string prefix = Instance.PrefixOf(qname);
            XNamespace ns = prefix.Length == 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
            return new XmlQualifiedName(qname, ns?.NamespaceName ?? "");
        }

        internal IEnumerable<XElement> ToXml()
        {
            foreach (ExplicitMember m in ExplicitMembers)
                yield return new XElement(Instance.Xbrldi + "explicitMember", new XAttribute("dimension", m.Dimension.Name), m.Value.Name);
            foreach (TypedMember m in TypedMembers)
                yield return new XElement(Instance.Xbrldi + "typedMember", new XAttribute("dimension", m.Dimension.Name),
                    new XElement(XNamespace.Get(m.Domain.Namespace) + Instance.LocalOf(m.Domain.Name), m.Value));
        }

        internal bool IsEmpty => ExplicitMembers.Count == 0 && TypedMembers.Count == 0;

        /// <summary>
        /// A missing scenario or segment equals an empty one.
        /// </summary>
        internal static bool AreEqual(ScenarioSegment a, ScenarioSegment b)
        {
            if (a == null || a.IsEmpty)
                return b == null || b.IsEmpty;
            if (b == null || a.GetType() != b.GetType())
                return false;
            return a.ExplicitMembers.Count == b.ExplicitMembers.Count && a.TypedMembers.Count == b.TypedMembers.Count
                && a.ExplicitMembers.All(b.ExplicitMembers.Contains) && a.TypedMembers.All(b.TypedMembers.Contains);
        }

        internal static int HashOf(ScenarioSegment s)
        {
            if (s == null)
                return 0;
            int hash = 0;
            foreach (ExplicitMember m in s.ExplicitMembers)
                hash ^= m.GetHashCode();
            foreach (TypedMember m in s.TypedMembers)
                hash ^= m.GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            return obj is ScenarioSegment s && AreEqual(this, s);
        }

        public override int GetHashCode()
        {
            return HashOf(this);
        }

        protected static T Parse<T>(T result, string xml, string xmlSchemas) where T : ScenarioSegment
        {
            result.Read(XElement.Parse("<members " + xmlSchemas + ">" + xml + "</members>"));
            return result;
        }
    }

    /// <summary>
    /// The xbrli:scenario of a context.
    /// </summary>
    public class Scenario : ScenarioSegment
    {
        public Scenario() : base(null)
        {
        }

        public Scenario(Instance owner) : base(owner)
        {
        }

        /// <summary>
        /// Reads a scenario from its XML text. xmlSchemas holds the namespace declarations
        /// (xmlns:prefix="uri" ...) for the prefixes the text uses.
        /// </summary>
        public static Scenario GetObj(string xml, string xmlSchemas)
        {
            return Parse(new Scenario(), xml, xmlSchemas);
        }
    }

    /// <summary>
    /// The xbrli:segment of an entity.
    /// </summary>
    public class Segment : ScenarioSegment
    {
        public Segment() : base(null)
        {
        }

        public Segment(Instance owner) : base(owner)
        {
        }

        /// <summary>
        /// Reads a segment from its XML text, as Scenario.GetObj.
        /// </summary>
        public static Segment getObj(string xml, string xmlSchemas)
        {
            return Parse(new Segment(), xml, xmlSchemas);
        }
    }

    public class ExplicitMemberCollection : List<ExplicitMember>
    {
    }

    public class TypedMemberCollection : List<TypedMember>
    {
    }

    /// <summary>
    /// An xbrldi:explicitMember: Dimension and Value are "prefix:local" names with their namespace.
    /// </summary>
    public class ExplicitMember
    {
        public ExplicitMember(XmlQualifiedName dimension, XmlQualifiedName value)
        {
            Dimension = dimension;
            Value = value;
        }

        public XmlQualifiedName Dimension { get; set; }

        public XmlQualifiedName Value { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ExplicitMember m && Instance.SameName(Dimension, m.Dimension) && Instance.SameName(Value, m.Value);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Instance.LocalOf(Dimension.Name), Dimension.Namespace, Instance.LocalOf(Value.Name), Value.Namespace);
        }
    }

    /// <summary>
    /// An xbrldi:typedMember: the dimension, the element of its typed domain and the element's
    /// text.
    /// </summary>
    public class TypedMember
    {
        public TypedMember(XmlQualifiedName dimension, XmlQualifiedName domain, string value)
        {
            Dimension = dimension;
            Domain = domain;
            Value = value;
        }

        public XmlQualifiedName Dimension { get; set; }

        public XmlQualifiedName Domain { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            return obj is TypedMember m && Instance.SameName(Dimension, m.Dimension) && Instance.SameName(Domain, m.Domain) && Value == m.Value;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Instance.LocalOf(Dimension.Name), Dimension.Namespace, Value);
        }
    }
}
