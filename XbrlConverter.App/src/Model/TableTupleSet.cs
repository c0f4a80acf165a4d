/*
 * A set of TableTuple values kept in one HashSet with two lookup indexes, which group tuples by
 * Member2.AspectName and by Member2 itself. Add and Remove change the indexes only when the main
 * set actually changed. Every mutating set operation goes through Add or Remove, so all three
 * collections stay in step. Read-only set queries go straight to the main set. A lookup for an
 * unknown key returns a new empty set that is not stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NP.Utilities;

namespace XbrlConverter.Model
{
    public class TableTupleSet : ISet<TableTuple>
    {
        private HashSet<TableTuple> set = new();
        Dictionary<string, HashSet<TableTuple>> tuplesByAspect = new();
        Dictionary<TupleMember, HashSet<TableTuple>> tuplesByTupleMember2 = new();

        /// <summary>
        /// Returns the stored bucket itself, so edits to it change the index; an unknown aspect
        /// gets a throwaway empty set, and adding to that set has no effect.
        /// </summary>
        public HashSet<TableTuple> GetTuplesByAspect(string aspect)
        {
            if (!tuplesByAspect.TryGetValue(aspect, out HashSet<TableTuple> list))
            {
                list = new HashSet<TableTuple>(0);
            }

            return list;
        }

        public HashSet<TableTuple> GetTuplesByTupleMember2(TupleMember tm2)
        {
            if (!tuplesByTupleMember2.TryGetValue(tm2, out HashSet<TableTuple> list))
            {
                list = new HashSet<TableTuple>(0);
            }

            return list;
        }

        /// <summary>
        /// Adds to the index only, not to the main set; Add calls it after the main set accepts the
        /// tuple, and direct callers must keep the two in step themselves.
        /// </summary>
        public void AddToTuplesByAspectDict(TableTuple tuple)
        {
            if (!tuplesByAspect.TryGetValue(tuple.Member2.AspectName, out HashSet<TableTuple> list))
            {
                list = new HashSet<TableTuple>();
                tuplesByAspect.Add(tuple.Member2.AspectName, list);
            }

            list.Add(tuple);
        }

        public void AddToTuplesByTupleMember2Dict(TableTuple tuple)
        {
            if (!tuplesByTupleMember2.TryGetValue(tuple.Member2, out HashSet<TableTuple> list))
            {
                list = new HashSet<TableTuple>();
                tuplesByTupleMember2.Add(tuple.Member2, list);
            }

            list.Add(tuple);
        }

        /// <summary>
        /// Buckets stay in the dictionary even after they become empty.
        /// </summary>
        public void RemoveFromTuplesByAspectDict(TableTuple tuple)
        {
            if (tuplesByAspect.TryGetValue(tuple.Member2.AspectName, out HashSet<TableTuple> list))
            {
                list.Remove(tuple);
            }
        }

        public void RemoveFromTuplesByTupleMember2Dict(TableTuple tuple)
        {
            if (tuplesByTupleMember2.TryGetValue(tuple.Member2, out HashSet<TableTuple> list))
            {
                list.Remove(tuple);
            }
        }

        void ICollection<TableTuple>.Add(TableTuple item)
        {
            if (set.Add(item))
            {
                AddToTuplesByAspectDict(item);
                AddToTuplesByTupleMember2Dict(item);
            }
        }

        /// <summary>
        /// A tuple already in the set returns false and leaves both indexes untouched.
        /// </summary>
        public bool Add(TableTuple item)
        {
            if (set.Add(item))
            {
                AddToTuplesByAspectDict(item);
                AddToTuplesByTupleMember2Dict(item);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Clear()
        {
            // Both indexes must be emptied too, or lookups would still return tuples that are no
            // longer in the set.
            set.Clear();
            tuplesByTupleMember2.Clear();
            tuplesByAspect.Clear();
        }

        public bool Contains(TableTuple item)
        {
            return set.Contains(item);
        }

        public void CopyTo(TableTuple[] array, int arrayIndex)
        {
            set.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// A null other is ignored. Other is copied to a list first, so when other is this set,
        /// removing items does not disturb its enumeration.
        /// </summary>
        public void ExceptWith(IEnumerable<TableTuple> other)
        {
            if (other != null)
            {
                other.ToList().DoForEach(p => this.Remove(p));
            }
        }

        public IEnumerator<TableTuple> GetEnumerator()
        {
            return set.GetEnumerator();
        }

        public void IntersectWith(IEnumerable<TableTuple> other)
        {
            var keep = new HashSet<TableTuple>(other);
            // ToList collects the tuples to drop before Remove runs, because removing from set
            // while enumerating it would invalidate the enumerator.
            foreach (var item in set.Where(p => !keep.Contains(p)).ToList())
            {
                Remove(item);
            }
        }

        public bool IsProperSubsetOf(IEnumerable<TableTuple> other)
        {
            return set.IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<TableTuple> other)
        {
            return set.IsProperSupersetOf(other);
        }

        public bool IsSubsetOf(IEnumerable<TableTuple> other)
        {
            return set.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<TableTuple> other)
        {
            return set.IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<TableTuple> other)
        {
            return set.Overlaps(other);
        }

        public bool Remove(TableTuple item)
        {
            if (set.Remove(item))
            {
                RemoveFromTuplesByAspectDict(item);
                RemoveFromTuplesByTupleMember2Dict(item);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetEquals(IEnumerable<TableTuple> other)
        {
            return set.SetEquals(other);
        }

        public void SymmetricExceptWith(IEnumerable<TableTuple> other)
        {
            // Copying other into a HashSet drops duplicates, so each item toggles once: with this
            // {A} and other [A, B, B], A is removed and B is added once.
            foreach (var item in new HashSet<TableTuple>(other))
            {
                if (!Remove(item))
                {
                    Add(item);
                }
            }
        }

        public void UnionWith(IEnumerable<TableTuple> other)
        {
            if (other != null)
            {
                // A null other is ignored; tuples already present are skipped by Add.
                other.DoForEach(p => this.Add(p));
            }
        }

        public int Count => set.Count;

        public bool IsReadOnly => false;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return set.GetEnumerator();
        }
    }
}
