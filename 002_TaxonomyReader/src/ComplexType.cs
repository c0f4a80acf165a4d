/*
 * Plain serializable record of a named type with its base type and restriction text.
 */
using System;

namespace TaxonomyReader
{
    [Serializable]
    public class ComplexType
    {
        public string name;
        public string baseType;
        public string restriction;
    }
}
