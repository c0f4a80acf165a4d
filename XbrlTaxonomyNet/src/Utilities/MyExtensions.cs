using System.Text.RegularExpressions;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// String helpers for prefixed names and XPath variable references.
    /// </summary>
    public static class MyExtensions
    {
        /// <summary>
        /// Part after the last ':', or the whole string when it has no prefix.
        /// </summary>
        public static string GetLocalName(this string qname)
        {
            return qname.Substring(qname.LastIndexOf(':') + 1);
        }

        /// <summary>
        /// Part before the last ':' (a prefix, or a namespace URI written before the local name), or an
        /// empty string when there is none.
        /// </summary>
        public static string GetPrefix(this string qname)
        {
            int ix = qname.LastIndexOf(':');
            return ix > 0 ? qname.Substring(0, ix) : string.Empty;
        }

        /// <summary>
        /// Names referenced as $name or $prefix:name in an XPath expression, each once, without the '$'.
        /// </summary>
        public static IEnumerable<string> GetVariables(this string expression)
        {
            return Regex.Matches(expression, @"(?<=\$)(\w+:)?[a-zA-Z_]\w*([\-\.]\w+)*").Select(m => m.Value).Distinct();
        }

        /// <summary>
        /// Labels of the table model.
        /// </summary>
        public static labeltype[] getTMLabels(this List<Table.Label> labels)
        {
            return labels.Select(p => new labeltype() { Value = p.Value, Role = p.Role, Lang = p.Lang }).ToArray();
        }
    }
}
