/*
 * MessageSeverity keeps a severity locator's resource id and title only when its document URI
 * exactly equals the fixed standard severities document; otherwise both stay null. Message adds a
 * message resource's text and language to the FormulaResource data.
 */
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula
{
    public class MessageSeverity
    {
        public string HrefResourceId { get; set; }
        public string Title { get; set; }

        public MessageSeverity( Locator resource )
        {
            if (resource.HrefDocumentUri.Equals ("http://www.xbrl.org/2016/severities.xml"))
            {
                HrefResourceId = resource.HrefResourceId;
                Title = resource.Title;
            }
        }
    }

    public class Message : FormulaResource
    {
        private string lang;
        private string content;

        public string Lang
        {
            get => lang;
            set => lang = value;
        }

        public string Content
        {
            get => content;
            set => content = value;
        }

        public Message( Resource resource ) : base(resource)
        {
            // XElement.Value concatenates all descendant text, so Content holds the text with any
            // child markup tags dropped.
            Content = resource.ResourceXElement.Value;
            foreach (XAttribute attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("lang"))
                {
                    // Lang is matched by local name, so an xml:lang attribute fills it; it stays
                    // null when absent.
                    Lang = attr.Value;
                }
            }
        }
    }
}
