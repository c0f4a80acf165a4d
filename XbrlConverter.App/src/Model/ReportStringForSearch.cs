/*
 * A plain record pairing a report name and its number in a tree with a list of strings. Elements
 * starts as an empty list, and the class is marked Serializable.
 */
using System;
using System.Collections.Generic;

namespace XbrlConverter.Model
{
    [Serializable]

    public class ReportStringForSearch
    {
        public ReportStringForSearch(string reportName, int numberInTree)
        {
            ReportName = reportName;
            NumberInTree = numberInTree;
        }

        public string ReportName { get; set; }
        public int NumberInTree { get; set; }

        List<string> _elements = new List<string>();

        public List<string> Elements { get { return this._elements; } set { this._elements = value; } }
    }
}
