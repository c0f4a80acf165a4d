/*
 * Represents one label linkbase file by Href and name, with the labels read from it.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class LabelLinkbaseBO
    {
        public string Href { get; set; }
        public string LinkBaseName { get; set; }
        public List<LabelBO> Labels { get; set; }
    }
}
