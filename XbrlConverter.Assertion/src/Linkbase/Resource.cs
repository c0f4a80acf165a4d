/*
 * Base class for xlink resources in an extended link. It keeps the source element and the owning
 * extended link, and copies the element's name, namespace, text, id and role into properties when
 * it is built. It reports itself as a resource, not a locator.
 */
using System;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Linkbase
{
    /// <summary>
    /// A class that inherits directly from <see cref="ExtendedLinkElement"/>. It 
    /// acts as the parent class for all xl:resources in the xbrl specs - link element.
    /// </summary>
    public class Resource : ExtendedLinkElement
    {
        private static int GlobalResourceIndex;
        /// <summary>
        /// Each new instance takes the next value of the shared static counter.
        /// </summary>
        private int resourceIndex = GlobalResourceIndex++;

        private string lang;
        
        private string content;
        private XElement resourceXElement;
        private ExtendedLink extendedLinkParent;
        public XElement ResourceXElement { get => resourceXElement; set => resourceXElement = value; }

        public Resource(XElement element, string label, string documentSource, ExtendedLink extendedLink) : base(label, documentSource)
        {
            this.extendedLinkParent = extendedLink;
            this.resourceXElement = element;
            
            LocalName = element.Name.LocalName;
            NamespaceUri = element.Name.NamespaceName;

            // Value joins all descendant text of the element, so nested markup is flattened into
            // plain text.
            Content = element.Value;
            // id and role are matched by local name only, whatever their namespace. A missing
            // attribute leaves an empty string, not null.
            var attrId = element.HasAttributes ? element.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("id")) : null;
            var attrRole = element.HasAttributes ? element.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("role")) : null;
            Id = attrId != null ? attrId.Value : "";
            Role = attrRole != null ? attrRole.Value : "";
        }

        /// <summary>
        /// The constructor never sets Lang, so it stays null until a caller or subclass assigns it.
        /// </summary>
        public virtual string Lang { get => lang; set => lang = value; }
        public virtual string Content { get => content; set => content = value; }
        public ExtendedLink ExtendedLinkParent { get => extendedLinkParent; set => extendedLinkParent = value; }

        public override bool IsLocator()
        {
            return false;
        }
        
        /// <summary>
        /// Is resource
        /// </summary>
        /// <returns></returns>
        public override bool IsResource()
        {
            return true;
        }
    }
}
