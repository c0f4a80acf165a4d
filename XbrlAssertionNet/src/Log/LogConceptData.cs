/*
 * Records a concept's qualified name and a display label for logging; when no label is given, it
 * is looked up in the taxonomy.
 */
using System.Xml;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.Log
{
    public class LogConceptData {
        public XmlQualifiedName ConceptQname { get; }
        public string Label { get; }

        public LogConceptData(XmlQualifiedName conceptQname, string label, ITaxonomyXBRL taxonomyXBRL)
        {
            this.ConceptQname = conceptQname;
            // Only a null label triggers the lookup, so an explicit empty string is kept without
            // taxonomy access; otherwise taxonomyXBRL must be non-null.
            this.Label = label ?? GetLabel(conceptQname, taxonomyXBRL);
        }

        public LogConceptData(XmlQualifiedName conceptQname, ITaxonomyXBRL taxonomyXBRL)
            : this(conceptQname, null, taxonomyXBRL)
        {
        }
        public string ConceptNamespace { get { return ConceptQname.Namespace; } }
        public string ConceptName { get { return ConceptQname.Name; } }

        private static string GetLabel(XmlQualifiedName conceptQname, ITaxonomyXBRL taxonomyXBRL)
        {
            IConcept concept = taxonomyXBRL.GetConceptByQname(conceptQname);
            if (concept == null)
                return "";
            // Takes the first Russian standard-role label; a missing concept or label gives an
            // empty string.
            string result = taxonomyXBRL.GetConceptLabelByHref(concept.href, "ru", "http://www.xbrl.org/2003/role/label").FirstOrDefault();
            if (result == null)
                return "";
            return result;
        }

        /// <summary>
        /// Falls back to the concept's local name when Label is null or empty.
        /// </summary>
        public string GetBestDescription(ITaxonomyXBRL taxonomyXBRL)
        {
            String result = Label;
            if (string.IsNullOrEmpty(this.Label))
                result = ConceptName;
            return result;
        }
    }
}
