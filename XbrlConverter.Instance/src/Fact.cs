using System.Xml;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// An item fact. Metric is the element name as written, "prefix:local", with its namespace.
    /// </summary>
    public class Fact
    {
        public XmlQualifiedName Metric { get; set; }

        public Context Context { get; set; }

        public Unit Unit { get; set; }

        public string Id { get; set; }

        public string Value { get; set; }

        public string Decimals { get; set; }

        public string Precision { get; set; }

        /// <summary>
        /// The footnote locator pointing at this fact. A fact without an id is written with the
        /// locator's id.
        /// </summary>
        public FootNoteFactLoc Locator { get; set; }

        /// <summary>
        /// Free slot for the caller's own data; not written.
        /// </summary>
        public object ExternalObject { get; set; }

        /// <summary>
        /// Free mark for the caller's own processing; not written.
        /// </summary>
        public bool flagProcessed { get; set; }
    }
}
