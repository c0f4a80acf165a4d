/*
 * Groups the presentation trees of one extended link, identified by Href and ExtendedLinkRole. The
 * Presentations list is hidden from property grids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    public class PresentationLinkBO
    {
        public string Href { get; set; }
        public string ExtendedLinkRole { get; set; }
        [Browsable(false)]
        public List<PresentationBO> Presentations { get; set; }
    }
}
