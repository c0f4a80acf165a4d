using System.Collections.Generic;

namespace XbrlConverter.Model.Load.Instance
{
    /// <summary>
    /// A link:footnoteLink as read from the source. Invalid marks elements refused by the checks.
    /// </summary>
    public class FootnoteLinkType
    {
        public List<FootnoteType> Footnotes { get; } = new List<FootnoteType>();

        public List<FootnoteArcType> FootnoteArcs { get; } = new List<FootnoteArcType>();

        public List<FootnoteLocatorType> FootnoteLocators { get; } = new List<FootnoteLocatorType>();
    }

    public class FootnoteType
    {
        public string Label { get; set; }

        public string Lang { get; set; }

        public string Role { get; set; }

        public string Value { get; set; }

        public bool Invalid { get; set; }
    }

    public class FootnoteArcType
    {
        public string From { get; set; }

        public string To { get; set; }

        public string Arcrole { get; set; }

        public bool Invalid { get; set; }
    }

    public class FootnoteLocatorType
    {
        public string Href { get; set; }

        public string Label { get; set; }

        public bool Invalid { get; set; }
    }
}
