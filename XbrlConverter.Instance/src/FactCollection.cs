using System;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The facts of an instance, kept also by their context's id (Add, Remove, RemoveAt, Clear and
    /// a fact's Context setter keep that index). NewUnitAdded is raised with the measure of a fact
    /// that is added with a measure the instance has no unit for, so the owner can supply that
    /// unit.
    /// </summary>
    public class FactCollection : List<Fact>
    {
        private readonly Dictionary<string, List<Fact>> byContextId = new Dictionary<string, List<Fact>>();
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
            byContextId.Clear();
        }

        /// <summary>
        /// The facts whose context has id contextId, in the collection's order.
        /// </summary>
        internal IEnumerable<Fact> OfContext(string contextId)
        {
            return byContextId.GetValueOrDefault(contextId) ?? Enumerable.Empty<Fact>();
        }

        internal void Index(Fact fact)
        {
            if (fact.Context?.Id == null)
                return;
            if (!byContextId.TryGetValue(fact.Context.Id, out List<Fact> facts))
                byContextId.Add(fact.Context.Id, facts = new List<Fact>());
            facts.Insert(facts.FindLastIndex(f => f.Order < fact.Order) + 1, fact);
        }

        internal void Unindex(Fact fact)
        {
            if (fact.Context?.Id != null)
                byContextId[fact.Context.Id].Remove(fact);
        }
    }
}
