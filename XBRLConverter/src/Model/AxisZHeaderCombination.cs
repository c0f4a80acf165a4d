/*
 * Represents one choice of value per Z-axis dimension, used as the key for a table slice. It
 * merges the tag selectors and constraints of its chosen header cells. Two combinations compare as
 * sets: they are equal when they hold the same number of entries and every entry of one is
 * contained in the other, whatever the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using XBRLConverter.XML.xbrl_org_2014_table_model;

namespace XBRLConverter.Model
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
        /// Skips empty selectors and keeps only the first copy of each, so two headers sharing a
        /// selector yield one entry, in header order.
        /// </summary>
        public List<string> GetTagSelectors()
        {
            var selectors = new List<string>();
            foreach(var axisZ in AxisZHeaders)
            {
                if (!string.IsNullOrEmpty(axisZ.Headercell.tagSelector))
                    if(! selectors.Contains(axisZ.Headercell.tagSelector))
                        selectors.Add(axisZ.Headercell.tagSelector);
            }
            return selectors;
        }

        /// <summary>
        /// Each header's constraints are merged with Union, so items the default comparer treats as
        /// equal appear once; headers with no constraint list add nothing.
        /// </summary>
        public List<constrainttype> GetConstraints()
        {
            List<constrainttype> constraints = new();
            foreach (var axisZ in AxisZHeaders)
            {
                if (axisZ.Headercell.constraint != null)
                    constraints = constraints.Union(axisZ.Headercell.constraint).ToList();
            }
            return constraints;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as AxisZHeaderCombination);
        }

        public bool Equals(AxisZHeaderCombination? other)
        {
            if (other == null || AxisZHeaders.Count != other.AxisZHeaders.Count)
                return false;
            foreach (AxisZ z in AxisZHeaders)
            {
                if (!other.AxisZHeaders.Contains(z))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sums the entry hashes, so the result does not depend on entry order, in line with the
        /// order-free Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var z in AxisZHeaders.OrderBy(p => p.IdOpenAspectNode))
            {
                hash += 31 * z.GetHashCode();
            }
            return hash;
        }
    }
    
    public class AxisZHeaderCombinationEqualityComparer : IEqualityComparer<AxisZHeaderCombination>
    {
        public bool Equals(AxisZHeaderCombination x, AxisZHeaderCombination y)
        {
            // Two nulls are equal; a null and a non-null are not.
            return x?.Equals(y) ?? (y == null);
        }

        public int GetHashCode(AxisZHeaderCombination obj)
        {
            return obj.GetHashCode();
        }
    }
}
