/*
 * Provides the single shared aspect set that GetFactAspects returns for items that are not facts.
 * It equals only itself and hashes to -2, which keeps it apart from the empty set's -1.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace XbrlAssertionNet.ImplicitFilter;

    public class FactFallbackAspects : FactAspects
    {
        private static readonly FactFallbackAspects instance = new(ImmutableHashSet.Create<FactAspect>());

        private FactFallbackAspects(ISet<FactAspect> aspects) : base(aspects)
        {
        }

        public static FactFallbackAspects Instance => instance;

        public override bool Equals(object? o)
        {
            return this == o;
        }

        public override int GetHashCode()
        {
            return -2;
        }
    }
