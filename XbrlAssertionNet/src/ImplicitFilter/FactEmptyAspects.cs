/*
 * Provides a single shared empty aspect set that equals only itself and always hashes to -1, so it
 * never equals another instance, even one that is also empty.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace XbrlAssertionNet.ImplicitFilter;

    public class FactEmptyAspects : FactAspects
    {
        private static readonly FactEmptyAspects instance = new(ImmutableHashSet.Create<FactAspect>());

        private FactEmptyAspects(ISet<FactAspect> aspects) : base(aspects)
        {
        }

        public static FactEmptyAspects Instance => instance;

        public override bool Equals(object? o)
        {
            return this == o;
        }

        public override int GetHashCode()
        {
            return -1;
        }
    }
