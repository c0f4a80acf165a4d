using System.Xml;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// An item fact. Metric is the element name as written, "prefix:local", with its namespace.
    /// </summary>
    public class Fact
    {
        private Context context;

        public XmlQualifiedName Metric { get; set; }

        /// <summary>
        /// Setting it moves the fact, when it is in an instance's facts, to its new context in
        /// their index.
        /// </summary>
        public Context Context
        {
            get => context;
            set
            {
                Owner?.Unindex(this);
                context = value;
                Owner?.Index(this);
            }
        }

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

        internal FactCollection Owner { get; set; }

        /// <summary>
        /// The fact's place in the order its collection took the facts in.
        /// </summary>
        internal long Order { get; set; }
    }
}
