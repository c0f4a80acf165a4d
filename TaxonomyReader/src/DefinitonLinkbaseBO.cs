/*
 * Groups the definition links read from one linkbase file, identified by its href and name.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class DefinitonLinkbaseBO
    {
        public string Href { get; set; }

        public string LinkBaseName { get; set; }

        public List<DefinitionLinkBO> DefintionLinks { get; set; }
    }
}
