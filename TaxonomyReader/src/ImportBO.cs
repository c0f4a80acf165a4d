/*
 * Records one schema import: its namespace, declared location and resolved path.
 */
using System;

namespace TaxonomyReader
{
    [Serializable]
    public class ImportBO
    {
        public string Namespace { get; set; }

        public string SchemaLocation { get; set; }

        public string ActualPath { get; set; }
    }
}
