/*
 * Groups the calculation arcs of one extended link, identified by its Href and ExtendedLinkRole,
 * as a list of CalculationBO trees.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class CalculationLinkBO
    {
        public string Href { get; set; }
        public string ExtendedLinkRole { get; set; }
        public List<CalculationBO> Calculations { get; set; }
    }
}
