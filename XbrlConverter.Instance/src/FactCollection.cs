using System;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The facts of an instance, kept also by their context's id and concept (Add, Remove,
    /// RemoveAt, Clear and a fact's Context setter keep that index). NewUnitAdded is raised with
    /// the measure of a fact that is added with a measure the instance has no unit for, so the
    /// owner can supply that unit.
    /// </summary>
    public class FactCollection : List<Fact>
    {
        private readonly Dictionary<(string, string, string), List<Fact>> byKey = new Dictionary<(string, string, string), List<Fact>>();
        private long added;

        public event Action<string> NewUnitAdded;

        internal void OnNewUnitAdded(string measure)
        {
            NewUnitAdded?.Invoke(measure);
        }

        public new void Add(Fact fact)
        {
            base.Add(fact);
            fact.Order = ++added;
            fact.Owner = this;
            Index(fact);
        }

        public new bool Remove(Fact fact)
        {
            if (!base.Remove(fact))
                return false;
            Unindex(fact);
            fact.Owner = null;
            return true;
        }

        public new void RemoveAt(int index)
        {
            Unindex(this[index]);
            this[index].Owner = null;
            base.RemoveAt(index);
        }

        public new void Clear()
        {
            ForEach(f => f.Owner = null);
            base.Clear();
            byKey.Clear();
        }

        /// <summary>
        /// The facts of the concept with namespace ns and local name localName in the context with
        /// id contextId, in the collection's order.
        /// </summary>
        internal IEnumerable<Fact> Of(string contextId, string ns, string localName)
        {
            return byKey.GetValueOrDefault((contextId, ns, localName)) ?? Enumerable.Empty<Fact>();
        }

        private static (string, string, string) KeyOf(Fact fact) => (fact.Context?.Id, fact.Metric.Namespace, Instance.LocalOf(fact.Metric.Name));

        internal void Index(Fact fact)
        {
            var key = KeyOf(fact);
            if (!byKey.TryGetValue(key, out List<Fact> facts))
                byKey.Add(key, facts = new List<Fact>());
            facts.Insert(facts.FindLastIndex(f => f.Order < fact.Order) + 1, fact);
        }

        internal void Unindex(Fact fact)
        {
            byKey[KeyOf(fact)].Remove(fact);
        }
    }
}
