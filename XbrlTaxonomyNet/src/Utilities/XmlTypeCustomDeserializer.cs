namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// Marks an XML class whose elements are read in place by the XmlTypeDeserializer named in Type
    /// instead of XmlSerializer. With ContainsElements the loader goes on to read the element's
    /// children as taxonomy elements under it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class XmlTypeCustomDeserializer : Attribute
    {
        public XmlTypeCustomDeserializer(Type type, bool containsElements = false)
        {
            Type = type;
            ContainsElements = containsElements;
        }

        public Type Type { get; set; }

        public bool ContainsElements { get; set; }
    }
}
