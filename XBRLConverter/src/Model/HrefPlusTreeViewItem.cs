/*
 * Pairs an href string with a tree view item.
 */
using TaxonomyReader;

using TaxonomyReaderApp;

namespace XBRLConverter.Model
{
    public class HrefPlusTreeViewItem {
        public string Href { get; set; }

        public TreeViewItem Item { get; set; }
    }
}
