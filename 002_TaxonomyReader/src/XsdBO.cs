/*
 * Holds a parsed schema: its target namespace, imports, role types, linkbase references, elements,
 * complex types, linkbases by kind and imported schemas. NameSpacesAll walks this schema and its
 * imported schemas to build a string of xmlns attributes. Element and label lookups use private
 * dictionaries built on first use from Elements and LabLink. SetElements can rebuild the element
 * indexes after Elements changes, while the label index is built only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TaxonomyReader
{
    [Serializable]
    public class XsdBO
    {
        public string TargetNamespace { get; set; }
        public List<ImportBO> Imports { get; set; }
        public List<RoleTypeBO> RoleTypes { get; set; }
        public List<LinkBaseRefBO> LinkbaseRefs { get; set; }
        public List<ElementBO> Elements { get; set; }
        public List<ComplexType> ComplexTypes { get; set; }
        public List<string> Namespaces { get; set; }
        public SerializableDictionary<string, string> NamespacesDict { get; set; }

        /// <summary>
        /// Recomputed on every read by walking the whole import tree, so each read costs a full
        /// traversal.
        /// </summary>
        public string NameSpacesAll
        {
            get
            {
                return GetAllNamespaces(this);
            }
        }

        private static string GetAllNamespaces(XsdBO taxonomy)
        {
            Dictionary<string, string> nmsps = new Dictionary<string, string>();

            GetNmspsFromTaxonomy(taxonomy, nmsps);

            StringBuilder nmspFromTaxonomy = new StringBuilder();

            // Each prefix becomes xmlns:prefix="uri" followed by a space, so the result ends with
            // a trailing space.
            foreach (KeyValuePair<string, string> pair in nmsps)
                nmspFromTaxonomy.Append(string.Format("xmlns:{0}=\"{1}\" ", pair.Key, pair.Value));

            return nmspFromTaxonomy.ToString();
        }

        /// <summary>
        /// Collects prefix-to-namespace pairs depth first, this schema before its imports. The
        /// first schema to use a prefix keeps it, and a later schema with the same prefix is
        /// ignored.
        /// </summary>
        private static void GetNmspsFromTaxonomy(XsdBO taxonomy, Dictionary<string, string> nmsps)
        {
            if (taxonomy.Namespaces != null)
            {
                foreach (string nmspNstd in taxonomy.Namespaces)
                {
                    // Each entry is a prefix, a colon and a namespace. Only the first colon
                    // splits, so p:urn:x gives prefix p and namespace urn:x.
                    string nstd = nmspNstd.Substring(0, nmspNstd.IndexOf(":"));

                    // The xsd and xsi prefixes are skipped here, and a bare xmlns prefix is
                    // skipped in the check below.
                    if (nstd == "xsd" || nstd == "xsi")
                        continue;

                    string nmsp = nmspNstd.Substring(nmspNstd.IndexOf(":") + 1);

                    if (!nmsps.ContainsKey(nstd) && nstd != "xmlns")
                        nmsps.Add(nstd, nmsp);
                }
            }

            if (taxonomy.ImportedXsds != null && taxonomy.ImportedXsds.Count > 0)
            {
                foreach (XsdBO importedXsd in taxonomy.ImportedXsds)
                    GetNmspsFromTaxonomy(importedXsd, nmsps);
            }
        }

        public List<DefinitonLinkbaseBO> DefLink { get; set; }
        public List<PresentationLinkbaseBO> PresLink { get; set; }
        public List<CalculationLinkbaseBO> CalcLink { get; set; }
        public List<LabelLinkbaseBO> LabLink { get; set; }
        public List<XsdBO> ImportedXsds { get; set; }
        public bool HasError { get; set; }
        public XsdError XsdErrors { get; set; }
        public string ActualSchemaPath { get; set; }
        public string XsdName { get; set; }
        public override string ToString()
        {
            return XsdName;
        }

        /// <summary>
        /// Both indexes map to lists because several elements can share a name or id. SetElements
        /// builds them together.
        /// </summary>
        private Dictionary<string, List<ElementBO>> ElementsDictName;
        private Dictionary<string, List<ElementBO>> ElementsDictId;

        /// <summary>
        /// Builds the indexes on first use. An unknown name yields a new empty list, and a known
        /// name yields the cached list itself.
        /// </summary>
        public List<ElementBO> GetElementsByName(string ElementName)
        {
            if (ElementsDictName == null)
            {
                SetElements();
            }
            List<ElementBO> list;
            if (!ElementsDictName.TryGetValue(ElementName, out list))
                list = new List<ElementBO>();
            return list;
        }

        public List<ElementBO> GetElementsById(string ElementId)
        {
            if (ElementsDictId == null)
            {
                SetElements();
            }
            List<ElementBO> list;
            if (!ElementsDictId.TryGetValue(ElementId, out list))
                list = new List<ElementBO>();
            return list;
        }

        /// <summary>
        /// Clears and refills both indexes from Elements, so calling it again picks up elements
        /// that were added or removed.
        /// </summary>
        public void SetElements()
        {
            if (ElementsDictName == null)
            {
                ElementsDictName = new Dictionary<string, List<ElementBO>>();
            }
            ElementsDictName.Clear();
            if (ElementsDictId == null)
            {
                ElementsDictId = new Dictionary<string, List<ElementBO>>();
            }
            ElementsDictId.Clear();
            List<ElementBO> list = null;
            foreach (ElementBO elem in Elements)
            {
                if (!ElementsDictName.TryGetValue(elem.Name, out list))
                {
                    list = new List<ElementBO>();
                    ElementsDictName.Add(elem.Name, list);
                }
                list.Add(elem);
                if (!ElementsDictId.TryGetValue(elem.Id, out list))
                {
                    list = new List<ElementBO>();
                    ElementsDictId.Add(elem.Id, list);
                }
                list.Add(elem);
            }
        }

        /// <summary>
        /// Label index keyed by lowercase Href and built only once from all label linkbases.
        /// </summary>
        private Dictionary<string, List<LabelBO>> LabelsDict;
        public List<LabelBO> GetLabelsByHref(string childHref)
        {
            List<LabelBO> list = null;
            if (LabelsDict == null)
            {
                LabelsDict = new Dictionary<string, List<LabelBO>>();
                foreach (LabelLinkbaseBO lblink in LabLink)
                {
                    foreach (LabelBO label in lblink.Labels)
                    {
                        if (!LabelsDict.TryGetValue(label.GetHrefLower(), out list))
                        {
                            list = new List<LabelBO>();
                            LabelsDict.Add(label.GetHrefLower(), list);
                        }
                        list.Add(label);
                    }
                }
            }
            list = null;
            // The key is matched as given, so childHref must already be lowercase. Unlike the
            // element lookups, this returns null rather than an empty list when nothing matches.
            LabelsDict.TryGetValue(childHref, out list);
            return list;
        }
    }
}
