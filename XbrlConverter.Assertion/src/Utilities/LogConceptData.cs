/*
 * Serializable snapshot of a concept's namespace, name, id and label for log output. LoadData
 * copies the identity fields from a Concept, leaves Label untouched, and does nothing when given
 * null.
 */
using System;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Utilities
{
    [Serializable]
    public class LogConceptData
    {
        public string ConceptNamespace { get; set; }
        public string ConceptName { get; set; }

        public string ConceptId { get; set; }

        public string Label { get; set; }

        public string GetBestDescription() 
        {
            // Falls back to the concept name when the label is null or empty, so the result can
            // still be null if neither was set.
            if (string.IsNullOrEmpty(Label))
                return ConceptName;
            return Label;
        }

        public void LoadData(Concept concept)
        {
            if (concept != null)
            {
                this.ConceptId = concept.Id;
                this.ConceptNamespace = concept.Qname.Namespace;
                this.ConceptName = concept.Name;
            }
        }
    }
}
