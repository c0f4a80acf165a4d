/*
 * Bundles one AxisZ choice per Z header into a combination that compares as an unordered set. It
 * also gathers the tag selectors and constraints carried by the chosen header cells. Equals and
 * GetHashCode both ignore order, so combinations can serve as dictionary keys or be deduplicated
 * with the comparer below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
    public class AxisZHeaderCombination : IEquatable<AxisZHeaderCombination>
    {
        public List<AxisZ> AxisZHeaders { get; set; }
        public AxisZHeaderCombination()
        {
            AxisZHeaders = new List<AxisZ>();
        }
        public AxisZHeaderCombination(IEnumerable<AxisZ> list)
        {
           AxisZHeaders = new List<AxisZ>(list);
        }
        /// <summary>
        /// Keeps header order and skips empty selectors and repeats, so headers with tag selectors
        /// "a", "", "a" and "b" yield ["a", "b"].
        /// </summary>
        public List<string> GetTagSelectors()
        { 
            var res = new List<string>(); 
            foreach (var h in AxisZHeaders)
            {
                if (!string.IsNullOrEmpty(h.Headercell.tagSelector) && !res.Contains(h.Headercell.tagSelector))
                {
                    res.Add(h.Headercell.tagSelector);
                }
            }            
            return res;
        }

        public List<constrainttype> GetConstraints()
        {
            var res = new List<constrainttype>();
            foreach (var h in AxisZHeaders)
            {
                if (h.Headercell.constraint is not null)
                {
                    // Union drops constraints already collected under constrainttype's default
                    // equality, so repeats across headers appear once.
                    res = res.Union(h.Headercell.constraint).ToList();
                }
            }
            return res;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as AxisZHeaderCombination);
        }

        /// <summary>
        /// Order-insensitive: the counts must match and each item here must occur in the other, so
        /// [x, y] equals [y, x].
        /// </summary>
        public bool Equals(AxisZHeaderCombination other)
        {
            if (other == null || AxisZHeaders.Count != other.AxisZHeaders.Count) return false;
            foreach (var h in AxisZHeaders)
            {
                if (!other.AxisZHeaders.Contains(h))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int res = 0;
            // The sum is commutative, so the order of items does not change it, which matches
            // Equals; with item hashes 2 and 5 the result is 62 + 155 = 217 either way.
            foreach(var h in AxisZHeaders.OrderBy(p => p.IdOpenAspectNode))
            {
                res += 31 * h.GetHashCode();
            }
            return res;
        }
    }
    public class AxisZHeaderCombinationEqualityComparer : System.Collections.Generic.IEqualityComparer<AxisZHeaderCombination>
    {
        public bool Equals(AxisZHeaderCombination x, AxisZHeaderCombination y)
        {
            // Two nulls are equal; null and a non-null value are not.
            return x != null ? x.Equals(y) : y == null;            
        }

        public int GetHashCode(AxisZHeaderCombination obj)
        {
            return obj.GetHashCode();
        }
    }
}
