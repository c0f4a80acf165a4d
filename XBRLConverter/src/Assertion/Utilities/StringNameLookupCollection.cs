/*
 * Maps string keys to items, reading each key by reflection from the property named by T's
 * SearchMemberAttribute. The constructor throws unless T carries that attribute naming a public
 * property, and IndexedList uses that exception to decide whether string lookup is available.
 * Adding never replaces an existing entry: an item whose key is already present is dropped. Remove
 * deletes the entry under the key of the given item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace XBRLConverter.Assertion.Utilities
{
    public class StringNameLookupCollection<T> : INamedCollection<T>
    {
        private Dictionary<string, T> lookupDict;
        private object _SyncRoot = new object();
        private Type elementType = typeof(T);

        private string searchMemberName;

        public StringNameLookupCollection()
        {
            if (!ElementHasSearchMemberAttribute())
            {
                throw new InvalidOperationException("Требуется настроить тип элемента коллекции для поиска по строке");
            }
            lookupDict = new Dictionary<string, T>();
        }

        private bool ElementHasSearchMemberAttribute()
        {
            Type tType = typeof(T);
            object[] atts = tType.GetCustomAttributes(typeof(SearchMemberAttribute), false);
            // Only attributes declared directly on T are read, and AllowMultiple being false means
            // at most one can be found.
            if (atts != null && atts.Count() == 1)
            {
                string memberName = ((SearchMemberAttribute)atts[0]).SearchMemberName;
                // GetMembers returns public members only, so the named property must be public. A
                // name with no matching property leaves searchMemberName unset and the constructor
                // throws.
                var searchMember = tType.GetMembers()
                        .FirstOrDefault(item => item.MemberType == MemberTypes.Property && item.Name.Equals(memberName));
                if (searchMember != null)
                {
                    searchMemberName = memberName;
                }
            }
            return !string.IsNullOrWhiteSpace(searchMemberName);
        }

        private string GetKey(T item)
        {
            if (string.IsNullOrWhiteSpace(searchMemberName))
            {
                throw new InvalidOperationException("Не настроена коллекция для поиска по строке");
            }
            try
            {
                // Any failure while reading the property or casting its value to string is printed
                // to the console and yields a null key.
                return (string)elementType.GetProperty(searchMemberName).GetValue(item, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public T this[string key]
        {
            get
            {
                T item;
                // A missing key returns default(T).
                lookupDict.TryGetValue(key, out item);
                return item;
            }
            set
            {
                T existing;
                // If the key already exists, the set returns without changing anything, so the
                // first item stored under a key is the one kept.
                var dictContainsKey = lookupDict.TryGetValue(key, out existing);
                lock (_SyncRoot)
                {
                    if (dictContainsKey)
                    {
                        return;
                    }
                    lookupDict.Add(key, value);
                }
            }
        }

        public bool Add(T item)
        {
            if (item == null)
            {
                return false;
            }
            string key = GetKey(item);
            this[key] = item;
            return true;
        }

        public bool Remove(T item)
        {
            if (item == null)
            {
                return false;
            }
            string key = GetKey(item);

            lock (_SyncRoot)
            {
                try
                {
                    lookupDict.Remove(key);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
