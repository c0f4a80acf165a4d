namespace XbrlConverter.Instance
{
    /// <summary>
    /// The link:schemaRef of an instance: the xlink:type (always "simple") and the xlink:href of
    /// the taxonomy entry point.
    /// </summary>
    public class SchemaReference
    {
        public SchemaReference(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
