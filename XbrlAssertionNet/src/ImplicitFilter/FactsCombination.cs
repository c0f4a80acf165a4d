/*
 * Holds one assignment of facts to variable names, together with the positions at which fallback
 * values were used, and is built through a nested Builder. The builder appends facts in order and
 * records each fallback's insertion index and the first such index; Build freezes the data into
 * immutable collections. Combinations are equal according to their fact mappings alone, and they
 * sort by earliest fallback position and then by how many fallbacks they hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.ImplicitFilter;

    public class FactsCombination : IComparable<FactsCombination>
    {
        private readonly IDictionary<XmlQualifiedName, IFactItem> facts;
        private readonly ISet<int> fallbackIndexes;
        /// <summary>
        /// int.MaxValue marks the absence of any fallback, so combinations without fallbacks sort
        /// after those that have one.
        /// </summary>
        private readonly int minFallbackIndex;

        private FactsCombination(IDictionary<XmlQualifiedName, IFactItem> facts, ISet<int> fallbackIndexes,
            int? minFallbackIndex)
        {
            this.facts = facts.ToImmutableDictionary();
            this.fallbackIndexes = fallbackIndexes.ToImmutableHashSet();
            if (minFallbackIndex == null)
                this.minFallbackIndex = int.MaxValue;
            else
                this.minFallbackIndex = minFallbackIndex.Value;
        }


        public IDictionary<XmlQualifiedName, IFactItem> Facts => facts;

        public ISet<int> FallbackIndexes => fallbackIndexes;

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        

        /// <summary>
        /// Returns true when every entry of the given map has an equal fact under the same key
        /// here; keys present only here are ignored.
        /// </summary>
        public bool Equals(IDictionary<XmlQualifiedName, IFactItem> facts)
        {
            foreach (var p in facts)
                if (!Equals(this.facts[p.Key], p.Value))
                    return false;
            return true;
        }

        public override bool Equals(object? o)
        {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            var facts1 = (FactsCombination)o;
            if (facts.Count != facts1.facts.Count) return false;
            // Compares this combination's keys against o; a key missing from o returns false.
            foreach (var p in facts)
                if (!facts1.facts.TryGetValue(p.Key, out var other) || !Equals(other, p.Value))
                    return false;
            return true;
        }

        public override int GetHashCode()
        {
            var result = 0;
            // Keys are ordered by their string form so that the hash does not depend on dictionary
            // enumeration order, which keeps it consistent with Equals.
            foreach (var p in facts.OrderBy(p => p.Key.ToString(), StringComparer.Ordinal))
            {
                result = 31 * result + p.Key.GetHashCode();
                result = 31 * result + p.Value.GetHashCode();
            }

            return result;
        }

        public int CompareTo(FactsCombination? o)
        {
            // A combination whose first fallback comes earlier sorts first; on a tie, the one with
            // more fallbacks comes first. A null argument makes int.CompareTo(object) return 1.
            var result = minFallbackIndex.CompareTo(o?.minFallbackIndex);
            if (result != 0) return result;
            return -fallbackIndexes.Count.CompareTo(o?.fallbackIndexes.Count);
        }

        public class Builder
        {
            private ISet<int> fallbackIndexes = new HashSet<int>();
            private IDictionary<XmlQualifiedName, IFactItem> facts = new Dictionary<XmlQualifiedName, IFactItem>();
            private int? minFallbackIndex;

            /// <summary>
            /// minFallbackIndex is copied from the cloned combination; later AddFact calls set it
            /// only if it is still unset.
            /// </summary>
            public Builder cloneCombination(FactsCombination combination)
            {
                fallbackIndexes = new HashSet<int>(combination.FallbackIndexes);
                // Maps int.MaxValue back to null so that the next fallback added can set the
                // minimum.
                minFallbackIndex = combination.minFallbackIndex == int.MaxValue
                    ? (int?)null
                    : combination.minFallbackIndex;
                facts = new Dictionary<XmlQualifiedName, IFactItem>(combination.Facts);
                return this;
            }


            public Builder AddFact(XmlQualifiedName qname, IFactItem fact)
            {
                // Dictionary.Add throws on a duplicate variable name.
                facts.Add(qname, fact);
                if (fact is FallbackValue)
                {
                    // facts.Count - 1 is the new fact's insertion position: adding A, then
                    // fallbacks B and C, gives fallback indexes {1, 2} and a minimum of 1.
                    fallbackIndexes.Add(facts.Count - 1);
                    if (minFallbackIndex == null) minFallbackIndex = facts.Count - 1;
                }

                return this;
            }

            public FactsCombination Build()
            {
                return new FactsCombination(facts, fallbackIndexes, minFallbackIndex);
            }
        }
    }
