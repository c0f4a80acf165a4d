/*
 * Groups values into sets keyed by a four-string tuple. Add creates the set on first use. The
 * indexer getter also creates and stores an empty set for an unknown key, so a read adds that key
 * to Keys. Each set holds a repeated value only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Utilities
{
	public class MultiMap<V>
	{
		private Dictionary<Tuple<string, string, string, string>, HashSet<V>> _dictionary = new Dictionary<Tuple<string, string, string, string>, HashSet<V>>();

		public void Add(Tuple<string, string, string, string> key, V value)
		{
			HashSet<V> v;
			if (_dictionary.TryGetValue(key, out v))
			{
				v.Add(value);
			}
			else
			{
				v = new HashSet<V>();
				v.Add(value);
				_dictionary[key] = v;
			}
		}

		public IEnumerable<Tuple<string, string, string, string>> Keys
		{
			get
			{
				return _dictionary.Keys;
			}
		}

        //Вместо nullable - возвращает пустой hashset, если по ключу ничего не было
        public HashSet<V> this[Tuple<string, string, string, string> key]
		{
			get
			{
				HashSet<V> v;
				if (!_dictionary.TryGetValue(key, out v))
				{
					v = new HashSet<V>();
                    // The stored set itself is returned, so adding to it changes the map directly.
                    _dictionary[key] = v;
				}

				return v;
			}
			set
			{
				_dictionary[key] = value;
			}
		}

		public void Clear()
		{
			_dictionary?.Clear();
		}
	}
}
