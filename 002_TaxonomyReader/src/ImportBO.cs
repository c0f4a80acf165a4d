/*
 * Records one schema import: its namespace, its declared schema location and ActualPath.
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
