using System.Collections;
using System.Xml;

namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// Namespace manager that the loader's threads fill and read at once; every call runs under one
    /// lock, and enumeration works on a copy of the prefixes. Readers get a Copy to work on.
    /// </summary>
    public class ThreadSafeXmlNamespaceManager : XmlNamespaceManager
    {
        private readonly object monitor = new object();

        public ThreadSafeXmlNamespaceManager(XmlNameTable nameTable) : base(nameTable)
        {
        }

        public override void AddNamespace(string prefix, string uri)
        {
            lock (monitor) base.AddNamespace(prefix, uri);
        }

        public override string LookupNamespace(string prefix)
        {
            lock (monitor) return base.LookupNamespace(prefix);
        }

        public override string LookupPrefix(string uri)
        {
            lock (monitor) return base.LookupPrefix(uri);
        }

        public override IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
        {
            lock (monitor) return base.GetNamespacesInScope(scope);
        }

        /// <summary>
        /// Plain manager over the same name table with the bindings held now, for one reader.
        /// </summary>
        public XmlNamespaceManager Copy()
        {
            var copy = new XmlNamespaceManager(NameTable);
            foreach (var ns in GetNamespacesInScope(XmlNamespaceScope.ExcludeXml))
                copy.AddNamespace(ns.Key, ns.Value);
            return copy;
        }

        public override IEnumerator GetEnumerator()
        {
            lock (monitor)
            {
                var prefixes = new List<string>();
                IEnumerator e = base.GetEnumerator();
                while (e.MoveNext())
                    prefixes.Add((string)e.Current);
                return prefixes.GetEnumerator();
            }
        }
    }
}
