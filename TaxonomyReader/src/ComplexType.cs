/*
 * Holds a complex type's name, base type and restriction for serialization.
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
