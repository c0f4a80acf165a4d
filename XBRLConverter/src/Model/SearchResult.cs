/*
 * A search result node with label, element, hrefs and tree item, linked into a tree through Parent
 * and Children, with match and expansion flags.
 */
using System.Collections.Generic;
using TaxonomyReader;
using TaxonomyReaderApp;

namespace XBRLConverter.Model
{
    public class SearchResult
    {
        public LabelBO Label { get; set; }
        public ElementBO Element { get; set; }
        /// <summary>
        /// Neither list is created here, so both stay null until assigned.
        /// </summary>
        public List<HrefPlusTreeViewItem> PresentationHrefs { get; set; }
        public List<SearchResult> Children { get; set; }
        public SearchResult Parent { get; set; }
        public bool IsResultFind { get; set; }
        public TreeViewItem Item { get; set; }
        public bool IsChildrenExpanded { get; set; }        
    }
}
