/*
 * Pairs a report tree view item, given to the constructor, with a list of element strings.
 */
using System.Collections.Generic;
using TaxonomyReaderApp;

namespace XBRLConverter.Model
{
    public class ReportForSearch {
        public TreeViewItem Report { get; set; }
        
        public List<string> Elements
        {
            get
            {
                return _elements;
            }
            set
            {
                _elements = value;
            }
        }
        /// <summary>
        /// Starts empty, so Elements is non-null unless a caller assigns null.
        /// </summary>
        List<string> _elements = new List<string>();
        public ReportForSearch(TreeViewItem report)
        {
            Report = report;
        }
    }
}
