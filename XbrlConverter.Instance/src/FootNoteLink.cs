using System.Collections.Generic;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The link:footnoteLink of an instance: footnotes, locators of facts and the arcs from
    /// locators to footnotes.
    /// </summary>
    public class FootNoteLink
    {
        public List<FootNote> FootNotes { get; set; } = new List<FootNote>();

        public List<FootNoteArc> FootNoteArcs { get; set; } = new List<FootNoteArc>();

        public List<FootNoteFactLoc> Locators { get; set; } = new List<FootNoteFactLoc>();
    }

    /// <summary>
    /// A link:footnote resource.
    /// </summary>
    public class FootNote
    {
        public string Label { get; set; }

        public string Lang { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A link:footnoteArc (fact-footnote) from a locator label to a footnote label.
    /// </summary>
    public class FootNoteArc
    {
        public string FromLabel { get; set; }

        public string ToLabel { get; set; }
    }

    /// <summary>
    /// A link:loc pointing at the fact with id Id (href "#Id").
    /// </summary>
    public class FootNoteFactLoc
    {
        public string Id { get; set; }

        public string Label { get; set; }
    }
}
