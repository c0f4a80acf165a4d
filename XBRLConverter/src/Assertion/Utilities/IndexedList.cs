/*
 * A list of IIndexable items kept in two integer-keyed indexes and an optional string lookup. One
 * index is keyed by IdIndexable and the other by NameIndexable; each pairs a List that keeps order
 * with a Dictionary for key lookup. The string lookup exists only when T carries a
 * SearchMemberAttribute naming a public property. The IList members act on the id side only. The
 * name side is filled only by AddByName and the list constructor, and is emptied only by Clear.
 * Writes to the integer indexes happen under a lock on a private object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XBRLConverter.Assertion.Utilities
{
    public class IndexedList<T> : IList<T> where T : IIndexable
    {
        /// <summary>
        /// The id pair and the name pair are filled separately, so an item can be in one side
        /// without being in the other.
        /// </summary>
        private readonly List<T> _mainCollectionById;
        private readonly List<T> _mainCollectionByName;
        private readonly Dictionary<int, T> _indexedCollectionById;
        private readonly Dictionary<int, T> _indexedCollectionByName;
        private object _SyncRoot = new object();

        /// <summary>
        /// This is null when T has no usable SearchMemberAttribute.
        /// </summary>
        private StringNameLookupCollection<T> _namedCollection;

        public IndexedList()
        {
            _indexedCollectionById = new Dictionary<int, T>();
            _indexedCollectionByName = new Dictionary<int, T>();
            _mainCollectionById = new List<T>();
            _mainCollectionByName = new List<T>();

            InitNamedCollection();
        }

        /// <summary>
        /// Unlike AddById and AddByName, this constructor uses Dictionary.Add directly. A duplicate
        /// IdIndexable or NameIndexable in the list therefore throws ArgumentException.
        /// </summary>
        public IndexedList(List<T> list)
            : this()
        {
            foreach (T item in list)
            {
                _indexedCollectionById.Add(item.IdIndexable, item);
                _mainCollectionById.Add(item);
                // This constructor also fills the string lookup when it is available.
                if (_namedCollection != null)
                {
                    _namedCollection.Add(item);
                }
                _indexedCollectionByName.Add(item.NameIndexable, item);
                _mainCollectionByName.Add(item);
            }
        }

        /// <summary>
        /// The StringNameLookupCollection constructor throws when T is not set up for string
        /// lookup. The exception is swallowed, leaving null, and StringNameLookupAvailable then
        /// returns false.
        /// </summary>
        private void InitNamedCollection()
        {
            try
            {
                _namedCollection = new StringNameLookupCollection<T>();
            }
            catch
            {
                _namedCollection = null;
            }
        }

        #region IList<T>
        public int IndexOf(T item)
        {
            lock (_SyncRoot)
            {
                return _mainCollectionById.IndexOf(item);
            }
        }

        /// <summary>
        /// Unlike Add, a duplicate id throws here. The name side is not updated.
        /// </summary>
        public void Insert(int index, T item)
        {
            if (_indexedCollectionById.ContainsKey(item.IdIndexable))
            {
                throw new ArgumentException(string.Format("Item with key '{0}' already exists.", item.IdIndexable));
            }
            lock (_SyncRoot)
            {
                _mainCollectionById.Insert(index, item);
                _indexedCollectionById.Add(item.IdIndexable, item);

                if (_namedCollection != null)
                {
                    _namedCollection.Add(item);
                }
            }
        }

        /// <summary>
        /// The index is a position in the id list, as in the indexer below.
        /// </summary>
        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, before anything is changed.
            var item = _mainCollectionById[index];
            lock (_SyncRoot)
            {
                _mainCollectionById.Remove(item);
                // Only the id side loses the item. Its name-side entries stay.
                _indexedCollectionById.Remove(item.IdIndexable);
            }

            if (_namedCollection != null)
            {
                _namedCollection.Remove(item);
            }
        }

        public T this[int index]
        {
            // Reads by position in the id list, as the setter and RemoveAt do.
            get { return _mainCollectionById[index]; }
            set
            {
                // The setter reads the old item first so that its id key and string key can be
                // removed.
                var prevItem = _mainCollectionById[index];
                lock (_SyncRoot)
                {
                    // The item is replaced in place. A different id also replaces the old id key.
                    if (prevItem.IdIndexable == value.IdIndexable)
                    {                      
                        _mainCollectionById[index] = value;
                        _indexedCollectionById[value.IdIndexable] = value;
                    }
                    else
                    {
                        // This check keeps each id key tied to a single position.
                        if (_indexedCollectionById.ContainsKey(value.IdIndexable))
                        {
                            throw new ArgumentException(string.Format("Item with key '{0}' already exists.", value.IdIndexable));
                        }
                        _mainCollectionById[index] = value;
                        _indexedCollectionById.Remove(prevItem.IdIndexable);
                        _indexedCollectionById.Add(value.IdIndexable, value);
                    }
                }
                // The old item is removed first, since adding an item whose key is already present is
                // ignored by the string lookup.
                if (_namedCollection != null)
                {
                    _namedCollection.Remove(prevItem);
                    _namedCollection.Add(value);
                }                
            }
        }

        /// <summary>
        /// The argument is a NameIndexable key, not a position. A missing key throws
        /// KeyNotFoundException, so callers check ContainsKeyByName first, as
        /// TaxonomySchema.GetConceptByName does.
        /// </summary>
        public T GetItemByName(int index)
        {
            return _indexedCollectionByName[index];
        }

        /// <summary>
        /// This returns the internal list itself, so changes made through it do not reach the
        /// dictionaries or the string lookup.
        /// </summary>
        public List<T> GetList()
        {
            return _mainCollectionById;
        }
        #endregion

        #region ICollection<T>
        /// <summary>
        /// A duplicate id is ignored without an error, and only the id side is filled.
        /// </summary>
        public void Add(T item)
        {
            if (_indexedCollectionById.ContainsKey(item.IdIndexable))
            {
                return;
            }
            lock (_SyncRoot)
            {
                _mainCollectionById.Add(item);
                _indexedCollectionById.Add(item.IdIndexable, item);
            }

            if (_namedCollection != null)
            {
                _namedCollection.Add(item);
            }
        }

        /// <summary>
        /// Same steps as Add: a duplicate id is skipped and the name side is not touched.
        /// </summary>
        public void AddById(T item)
        {
            if (_indexedCollectionById.ContainsKey(item.IdIndexable))
            {
                return;
            }
            lock (_SyncRoot)
            {
                _mainCollectionById.Add(item);
                _indexedCollectionById.Add(item.IdIndexable, item);
            }

            if (_namedCollection != null)
            {
                _namedCollection.Add(item);
            }
        }

        /// <summary>
        /// Fills only the name side, but still offers the item to the string lookup. An item
        /// already added by id has the same string key there, so that second offer is dropped.
        /// </summary>
        public void AddByName(T item)
        {
            if (_indexedCollectionByName.ContainsKey(item.NameIndexable))
            {
                return;
            }
            lock (_SyncRoot)
            {
                _mainCollectionByName.Add(item);
                _indexedCollectionByName.Add(item.NameIndexable, item);
            }

            if (_namedCollection != null)
            {
                _namedCollection.Add(item);
            }
        }

        /// <summary>
        /// The string lookup is rebuilt rather than cleared, so it is null again if T lacks the
        /// attribute.
        /// </summary>
        public void Clear()
        {
            lock (_SyncRoot)
            {
                _mainCollectionById.Clear();
                _indexedCollectionById.Clear();
                _mainCollectionByName.Clear();
                _indexedCollectionByName.Clear();
            }
            InitNamedCollection();
        }

        /// <summary>
        /// Membership is decided by id key only, not by item equality.
        /// </summary>
        public bool Contains(T item)
        {
            lock (_SyncRoot)
            {
                return _indexedCollectionById.ContainsKey(item.IdIndexable);
            }
        }

        /// <summary>
        /// Same check as ContainsKeyById.
        /// </summary>
        public bool ContainsKey(int key)
        {
            lock (_SyncRoot)
            {
                return _indexedCollectionById.ContainsKey(key);
            }
        }

        public bool ContainsKeyById(int key)
        {
            lock (_SyncRoot)
            {
                return _indexedCollectionById.ContainsKey(key);
            }
        }

        public bool ContainsKeyByName(int key)
        {
            lock (_SyncRoot)
            {
                return _indexedCollectionByName.ContainsKey(key);
            }
        }


        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_SyncRoot)
            {
                _mainCollectionById.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// The count covers the id side only. Items added only by name are not counted.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_SyncRoot)
                {
                    return _mainCollectionById.Count();
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Because of the short-circuit, the dictionary entry is removed only if the list removal
        /// succeeded. The name side is not touched.
        /// </summary>
        public bool Remove(T item)
        {
            lock (_SyncRoot)
            {
                var isRemoved = _mainCollectionById.Remove(item) &&
                                _indexedCollectionById.Remove(item.IdIndexable);
                if (isRemoved && _namedCollection != null)
                {
                    _namedCollection.Remove(item);
                }
                return isRemoved;
            }
        }
        #endregion

        #region IEnumerable<T>
        /// <summary>
        /// This enumerates the id list without taking the lock. Changing the list during
        /// enumeration makes the List enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _mainCollectionById.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        // Поиск по строковому идентификатору

        public T GetByStringName(string name)
        {
            // An unknown name returns default(T). Only a missing lookup throws.
            if (_namedCollection == null)
            {
                throw new InvalidOperationException("Элементы списка не поддерживают поиск по строковому идентификатору");
            }
            return _namedCollection[name];
        }

        public bool StringNameLookupAvailable()
        {
            return _namedCollection != null;
        }

    }
}
