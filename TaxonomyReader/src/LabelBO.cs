/*
 * Each LabelBO is one label with its role, language, text and the href of the element it labels;
 * LabelLinkbaseBO groups those of one file.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class LabelBO
    {
        public string Href { set; get; }

        [NonSerialized] private string hrefLower;

        public ArcRole ArcRole { get; set; }

        public string LabelRole { get; set; }

        public string Language { get; set; }

        public string Label { get; set; }

        public string LabelId { get; set; }

        public ArcUse Use { get; set; }

        public string GetHrefLower()
        {
            if (this.Href == null)
            {
                this.hrefLower = null;

                return null;
            }

            // The lowered value is cached on first use and kept even if Href later changes to
            // another non-null value; only a null Href resets the cache.
            if (this.hrefLower == null) this.hrefLower = this.Href.ToLower();

            return this.hrefLower;
        }
    }

    [Serializable]
    public class LabelLinkbaseBO
    {
        public string Href { get; set; }

        public string LinkBaseName { get; set; }

        public List<LabelBO> Labels { get; set; }
    }
}
