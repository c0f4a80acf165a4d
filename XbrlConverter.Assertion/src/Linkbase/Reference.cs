using System;
using System.Globalization;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Linkbase
{
    /// <summary>
    /// A class as the model object for reference parsed from the linkbase file using class 'XDocument'.
    /// </summary>
    public class Reference : Resource
    {
        public string ReferenceText { get; private set; }
        public CultureInfo Culture { get; private set; }

        // Constructor that creates a reference based on the referenceElement
        // This should be well formed based on Appendix A of specs
        internal Reference(XElement referenceElement, string label, string linkbaseSource, ExtendedLink extendedLink) 
            : base(referenceElement, label, linkbaseSource, extendedLink)
        {
            // Overrides the id attribute read by the base constructor, so references are keyed by
            // their xlink:label.
            this.Id = label;
            if (referenceElement.Elements().Count() > 0)
            {
                // Only the text of the first child element is kept.
                ReferenceText = referenceElement.Elements().ElementAt(0).Value;
            }
            var ns = referenceElement.GetNamespaceOfPrefix("xlink");
            // Resolved through the "xlink" prefix, so that prefix must be declared in scope. The
            // "xml" prefix below is always bound.
            Role = (string)referenceElement.Attribute(ns + "role") ?? string.Empty;

            var ns_lang = referenceElement.GetNamespaceOfPrefix("xml");
            var lang = (string)referenceElement.Attribute(ns_lang + "lang") ?? string.Empty;
            // An empty lang gives the invariant culture. An unrecognised tag can throw
            // CultureNotFoundException.
            Culture = new CultureInfo(lang);
        }
    }
}
