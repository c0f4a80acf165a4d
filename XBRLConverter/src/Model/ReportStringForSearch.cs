/*
 * A serializable entry for a search tree, holding a report name, its position in the tree and a
 * list of element strings.
 */
using System;
using System.Collections.Generic;

namespace XBRLConverter.Model
{
    /// <summary>
    /// класс для построения дерева для поиска
    /// </summary>
    [Serializable]
    public class ReportStringForSearch
    {
        /// <summary>
        /// Starts empty, so Elements is not null unless a null is assigned.
        /// </summary>
        private List<string> _elements = new List<string>();

        public string ReportName { get; set; } //название 
        public List<string> Elements { get => _elements; set => _elements = value; }
        public int NumberInTree { get; set; }
        public ReportStringForSearch(string reportName, int numberInTree)
        {
            ReportName = reportName;
            NumberInTree = numberInTree;
        }
    }
}
