/*
 * Multimap from a string key to a list of values. Add appends to the key's list and creates the
 * list on first use. The indexer getter creates and stores an empty list for a missing key, so
 * simply reading a key adds it to Keys. A null key makes the underlying Dictionary throw
 * ArgumentNullException.
 */
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Taxonomy
{
    public class DictionaryMap<V>
    {
        private Dictionary<string, List<V>> _dictionary = new Dictionary<string, List<V>>();

        public void Add(string key, V value)
        {
            List<V> lv;
            if (_dictionary.TryGetValue(key, out lv))
            {
                lv.Add(value);
                return;
            }
            lv = new List<V>();
            lv.Add(value);
            _dictionary[key] = lv;
        }

        public IEnumerable<string> Keys
        {
            get { return _dictionary.Keys; }
        }

        /// <summary>
        /// The setter stores the given list as the key's list, replacing any existing list, so
        /// later Add calls append to that same list object.
        /// </summary>
        public List<V> this[string key]
        {
            get
            {
                List<V> lv;
                if (!_dictionary.TryGetValue(key, out lv))
                {
                    lv = new List<V>();
                    _dictionary[key] = lv;
                }
                return lv;
            }
            set
            {
                List<V> lv;
                if (!_dictionary.TryGetValue(key, out lv))
                {
                    lv = new List<V>();
                    _dictionary[key] = lv;
                }
                _dictionary[key] = value;
            }
        }

        /// <summary>
        /// Removes every key along with its list.
        /// </summary>
        public void Clear()
        {
            _dictionary?.Clear();
        }
    }
}
