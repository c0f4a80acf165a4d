/*
 * Holds one parsed schema with its imports, role types, linkbase references, elements, complex
 * types and namespaces, along with its linkbases and the schemas it imports. Three private maps
 * speed up lookups of elements by name, elements by id and labels by lowercased href, each built
 * from the public lists on first use. Namespace declarations are gathered recursively across
 * ImportedXsds into one xmlns attribute string, and HasError and XsdErrors carry the schema's
 * error state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace TaxonomyReader
{
    [Serializable]
    public class XsdBO
    {
        /// <summary>
        /// Each map keeps a list per key because names, ids or hrefs can repeat; none is refreshed
        /// on its own when the source lists change.
        /// </summary>
        private Dictionary<string, List<ElementBO>> ElementsDictName;
        private Dictionary<string, List<ElementBO>> ElementsDictId;
        private Dictionary<string, List<LabelBO>> LabelsDict;

        public string TargetNamespace { get; set; }

        public List<ImportBO> Imports { get; set; }

        public List<RoleTypeBO> RoleTypes { get; set; }

        public List<LinkBaseRefBO> LinkbaseRefs { get; set; }

        public List<ElementBO> Elements { get; set; }

        public List<ComplexType> ComplexTypes { get; set; }

        public List<String> Namespaces { get; set; }

        public SerializableDictionary<string, string> NamespacesDict { get; set; }

        public string NameSpacesAll
        {
            get
            {
                return GetAllNamespaces(this);
            }
        }

        /// <summary>
        /// Produces one xmlns:prefix="uri" pair per prefix, each followed by a space including the
        /// last; prefix ab with value urn:x gives xmlns:ab="urn:x" and a trailing space.
        /// </summary>
        private static string GetAllNamespaces(XsdBO taxonomy)
        {
            Dictionary<string, string> nmsps = new Dictionary<string, string>();

            GetNmspsFromTaxonomy(taxonomy, nmsps);

            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string, string> pair in nmsps)
            {
                builder.Append(string.Format("xmlns:{0}=\"{1}\" ", pair.Key, pair.Value));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Splits each entry at its first colon, so ab:urn:x gives prefix ab and value urn:x; an
        /// entry with no colon makes Substring throw. Prefixes xsd, xsi and xmlns are skipped, and
        /// the first declaration of a prefix wins because a schema's own list is read before its
        /// imports, which are visited depth first.
        /// </summary>
        private static void GetNmspsFromTaxonomy(XsdBO taxonomy, Dictionary<string, string> nmsps)
        {
            if (taxonomy.Namespaces != null)
            {
                foreach (String nmsp in taxonomy.Namespaces)
                {
                    var key = nmsp.Substring(0, nmsp.IndexOf(":"));

                    if (key == "xsd" || key == "xsi")
                    {
                        continue;
                    }

                    var val = nmsp.Substring(nmsp.IndexOf(":") + 1);

                    if (nmsps.ContainsKey(key) == false && key != "xmlns")
                    {
                        nmsps.Add(key, val);
                    }
                }
            }

            if (taxonomy.ImportedXsds != null && taxonomy.ImportedXsds.Count > 0)
            {
                foreach (XsdBO xsd in taxonomy.ImportedXsds)
                {
                    GetNmspsFromTaxonomy(xsd, nmsps);
                }
            }
        }

        public List<DefinitonLinkbaseBO> DefLink { get; set; }

        public List<PresentationLinkbaseBO> PresLink { get; set; }

        public List<CalculationLinkbaseBO> CalcLink { get; set; }

        public List<LabelLinkbaseBO> LabLink { set; get; }

        public List<XsdBO> ImportedXsds { set; get; }

        public bool HasError { set; get; }

        public XsdError XsdErrors { set; get; }

        public string ActualSchemaPath { get; set; }

        public string XsdName { get; set; }

        public override string ToString()
        {
            return XsdName;
        }

        /// <summary>
        /// Builds both element maps on first use; an unknown name returns a new empty list, while a
        /// known name returns the cached list, so changes to it alter later lookups.
        /// </summary>
        public List<ElementBO> GetElementsByName(string ElementName)
        {
            if (ElementsDictName == null)
                SetElements();

            List<ElementBO> _elements = null;

            if (!ElementsDictName.TryGetValue(ElementName, out _elements))
            {
                _elements = new List<ElementBO>();
            }

            return _elements;
        }

        public List<ElementBO> GetElementsById(string ElementId)
        {
            if (ElementsDictId == null)
                SetElements();

            List<ElementBO> _elements = null;

            if (!ElementsDictId.TryGetValue(ElementId, out _elements))
            {
                _elements = new List<ElementBO>();
            }

            return _elements;
        }

        /// <summary>
        /// Clears and refills both maps from Elements, so call it again after changing that list.
        /// Elements must not be null, and every element needs a non-null Name and Id, since
        /// Dictionary rejects null keys.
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

            List<ElementBO> _elements = null;

            foreach (ElementBO elem in Elements)
            {
                if (!ElementsDictName.TryGetValue(elem.Name, out _elements))
                {
                    _elements = new List<ElementBO>();

                    ElementsDictName.Add(elem.Name, _elements);
                }

                _elements.Add(elem);

                if (!ElementsDictId.TryGetValue(elem.Id, out _elements))
                {
                    _elements = new List<ElementBO>();

                    ElementsDictId.Add(elem.Id, _elements);
                }

                _elements.Add(elem);
            }
        }

        /// <summary>
        /// Keys are hrefs lowered with ToLower, but childHref is looked up as given, so callers
        /// must pass it in lower case; unlike the element lookups, a miss returns null. The map is
        /// built once from LabLink, which must be set, and every label needs a non-null Href.
        /// </summary>
        public List<LabelBO> GetLabelsByHref(string childHref)
        {
            List<LabelBO> _labels = null;

            if (LabelsDict == null)
            {
                LabelsDict = new Dictionary<string, List<LabelBO>>();

                foreach (LabelLinkbaseBO labLink in LabLink)
                {
                    foreach (LabelBO label in labLink.Labels)
                    {
                        if (!LabelsDict.TryGetValue(label.GetHrefLower(), out _labels))
                        {
                            _labels = new List<LabelBO>();

                            LabelsDict.Add(label.GetHrefLower(), _labels);
                        }

                        _labels.Add(label);
                    }
                }
            }

            _labels = null;

            LabelsDict.TryGetValue(childHref, out _labels);

            return _labels;
        }
    }

    /// <summary>
    /// Groups the error text for a schema's file problems with a list of undefined labels.
    /// </summary>
    [Serializable]
    public class XsdError
    {
        public string FileInvalid { get; set; }

        public string FileDownloadFailed { get; set; }

        public string FileNotFound { get; set; }

        public List<string> UndefinedLabels { get; set; }
    }
}
