/*
 * Represents one calculation linkbase file by Href and name, and holds the calculation links read
 * from it.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class CalculationLinkbaseBO
    {
        public string Href { get; set; }
        public string LinkBaseName { get; set; }
        public List<CalculationLinkBO> CalculationLinks { get; set; }
    }
}
