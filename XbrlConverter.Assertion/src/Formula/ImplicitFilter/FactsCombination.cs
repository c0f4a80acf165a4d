/*
 * Holds an immutable ordered list of facts together with the positions of the fallback facts among
 * them, and orders combinations by where the first fallback occurs. FactsCombinationBuilder
 * collects facts one at a time and records fallback positions as they are added. Build copies
 * these into immutable collections, and CloneCombination seeds a builder from an existing
 * combination so it can be extended.
 */
using System.Collections.Immutable;
using XbrlConverter.Assertion.Instance;

namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Fact combination.
/// </summary>
public class FactsCombination : IComparable<FactsCombination>
{
    private readonly IImmutableList<FactItem> facts;
    private readonly IImmutableSet<int> fallbackIndexes;
    /// <summary>
    /// Position of the first fallback fact, or int.MaxValue when there is none, so combinations
    /// without fallbacks sort after those that have any.
    /// </summary>
    private readonly int minFallbackIndex;

    private FactsCombination(List<FactItem> facts, HashSet<int> fallbackIndexes, int? minFallbackIndex)
    {
        this.facts = ImmutableList.CreateRange(facts);
        this.fallbackIndexes = ImmutableSortedSet.CreateRange(fallbackIndexes);
        if (minFallbackIndex == null)
        {
            this.minFallbackIndex = int.MaxValue;
        }
        else
        {
            this.minFallbackIndex = (int)minFallbackIndex;
        }
    }

    /// <summary>
    /// Facts.
    /// </summary>
    public IImmutableList<FactItem> Facts => facts;

    /// <summary>
    /// Fallback indexes
    /// </summary>
    public IImmutableSet<int> FallbackIndexes => fallbackIndexes;

    /// <summary>
    /// Get builder.
    /// </summary>
    public static FactsCombinationBuilder Builder => new FactsCombinationBuilder();

    /// <inheritdoc />
    public int CompareTo(FactsCombination? other)
    {
        if (other == null)
        {
            // A null other makes this combination sort first.
            return -1;
        }

        // For example, [fact, fallback, fallback] has a first fallback at 1 and [fallback, fact,
        // fact] has one at 0, so the second combination sorts first.
        var compare1 = minFallbackIndex.CompareTo(other.minFallbackIndex);
        if (compare1 != 0)
        {
            return compare1;
        }

        // When the first fallback position is equal, the negated comparison puts the combination
        // with more fallbacks first.
        return -fallbackIndexes.Count.CompareTo(other.fallbackIndexes.Count);
    }
    /// <summary>
    /// Fact combination builder.
    /// </summary>
    public class FactsCombinationBuilder
    {
        private HashSet<int> fallbackIndexes = new HashSet<int>();

        private List<FactItem> facts = new List<FactItem>();

        private int? minFallbackIndex;

        /// <summary>
        /// Clone combination.
        /// </summary>
        /// <param name="combination"></param>
        public FactsCombinationBuilder CloneCombination(FactsCombination combination)
        {
            fallbackIndexes = new HashSet<int>(combination.FallbackIndexes);
            facts = new List<FactItem>(combination.Facts);
            // Converts the int.MaxValue marker back to null, so later AddFact calls can still
            // record a first fallback.
            minFallbackIndex = combination.minFallbackIndex == int.MaxValue ? null : combination.minFallbackIndex;
            return this;
        }

        /// <summary>
        /// Add fact.
        /// </summary>
        /// <param name="fact"></param>
        public FactsCombinationBuilder AddFact(FactItem fact)
        {
            facts.Add(fact);
            if (fact.IsFallback)
            {
                // The index is the fact's own position, which is the count minus one after the
                // add; minFallbackIndex is set only by the first fallback added.
                fallbackIndexes.Add(facts.Count - 1);
                if (!minFallbackIndex.HasValue)
                {
                    minFallbackIndex = facts.Count - 1;
                }
            }

            return this;
        }

        /// <summary>
        /// Build combination.
        /// </summary>
        /// <returns></returns>
        public FactsCombination Build()
        {
            return new FactsCombination(facts, fallbackIndexes, minFallbackIndex);
        }
    }
}
