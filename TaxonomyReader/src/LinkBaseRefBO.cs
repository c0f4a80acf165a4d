/*
 * Describes one linkbase reference from a schema: its href, resolved path, link type, linkbase
 * type and arc role.
 */
using System;

namespace TaxonomyReader
{
    [Serializable]
    public class LinkBaseRefBO
    {
        public string Href { get; set; }

        public string ActualPath { get; set; }

        public XLinkType LinkType { get; set; }

        public LinkBaseType LinkBaseType { get; set; }

        public ArcRole ArcRole { set; get; }
    }
}
