/*
 * Builds a display title for a Z-axis header combination by joining its headers' trimmed labels
 * with commas, after dropping a trailing "test" or "0001-01-01" from each.
 */
using System.Collections.Generic;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Xlsx
{
    /// <summary>
    /// Уровень по оси Z дерева - группа комбинации аспектов относящихся к одному открытому намерению.
    /// </summary>
    public class ZLevel : AxisZHeaderCombination
    {
        public ZLevel()
        {
        }

        public ZLevel(List<AxisZ> list) : base(list)
        {
        }

        public string Title
        {
            get
            {
                // An empty combination gets the fixed title EMPTY_AXIS rather than an empty
                // string.
                if (AxisZHeaders.Count == 0)
                {
                    return "EMPTY_AXIS";
                }
                string result = "";
                foreach (var zHeader in AxisZHeaders)
                {
                    string label = zHeader.Label.Trim();
                    if (label.EndsWith("test"))
                    {
                        result = result + "," + label.Substring(0, label.Length - 4);
                    }
                    else if (label.EndsWith("0001-01-01"))
                    {
                        result = result + "," + label.Substring(0, label.Length - 10);
                    }
                    else
                    {
                        result = result + "," + label;
                    }
                }
                // Every label is prefixed with a comma, so the first one is cut here: labels "A"
                // and "B0001-01-01" build ",A,B", which becomes "A,B". Trimming happens before
                // stripping, so "X test" becomes "X " with its space kept.
                return result.Substring(1);
            }
        }
    }
}
