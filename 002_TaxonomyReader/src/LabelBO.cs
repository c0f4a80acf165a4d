/*
 * Holds one label resource with its role, language and text, plus a cached lowercase copy of Href.
 */
using System;

namespace TaxonomyReader
{
    [Serializable]
    public class LabelBO
    {
        public string Href { get; set; }
        public ArcRole ArcRole { get; set; }
        public string LabelRole { get; set; }
        public string Language { get; set; }
        public string Label { get; set; }
        public string LabelId { get; set; }
        public ArcUse Use { get; set; }

        /// <summary>
        /// NonSerialized, so the value is recomputed after binary deserialization.
        /// </summary>
        [NonSerialized]
        private string hrefLower;
        public string GetHrefLower()
        {
            if (Href == null)
            {
                hrefLower = null;
                return null;
            }
            // Computed only once, so a later change to Href is not reflected unless Href is set to
            // null first.
            if (hrefLower == null)
            {
                hrefLower = Href.ToLower();
            }
            return hrefLower;
        }
    }
}
