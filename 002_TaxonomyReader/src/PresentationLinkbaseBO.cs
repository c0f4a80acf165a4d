/*
 * Represents one presentation linkbase file by Href and name, and holds its presentation links,
 * which a property grid does not show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    public class PresentationLinkbaseBO
    {
        public string Href { get; set; }
        public string LinkBaseName { get; set; }

        [Browsable(false)]
        public List<PresentationLinkBO> PresentationLinks { get; set; }
    }
}
