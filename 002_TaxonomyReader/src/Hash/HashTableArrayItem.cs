/*
 * Stores the entries of one hash table slot as a linked list of key/value pairs, searched linearly
 * with Equals on the key. The list is created by the first Add, so each reader treats a null list
 * as empty. Add rejects a key already present and Update rejects a missing one, while ContainsKey,
 * TryGetValue and Remove report absence through their return value.
 */
namespace TaxonomyReader.Hash
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class HashTableArrayItem<TKey, TValue>
    {
        /// <summary>
        /// Stays null until the first Add; Clear empties the list but does not set it back to null,
        /// so a cleared slot keeps its allocated list.
        /// </summary>
        private LinkedList<HashTableItemPair<TKey, TValue>> _items = null;

        /// <summary>
        /// Получить значения
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get
            {
                if (this._items != null)
                {
                    // Enumeration is deferred and walks the live list, so calling Add, Remove or
                    // Clear before the sequence is finished makes the LinkedList enumerator throw
                    // InvalidOperationException; Update only changes a pair's Value and does not
                    // disturb it.
                    foreach (var item in this._items)
                    {
                        yield return item.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Получить ключи
        /// </summary>
        public IEnumerable<TKey> Keys
        {
            get
            {
                if (this._items != null)
                {
                    foreach (var item in this._items)
                    {
                        yield return item.Key;
                    }
                }
            }
        }

        /// <summary>
        /// Получить элементы
        /// </summary>
        public IEnumerable<HashTableItemPair<TKey, TValue>> Items
        {
            get
            {
                if (this._items != null)
                {
                    foreach (var item in this._items)
                    {
                        yield return item;
                    }
                }
            }
        }


        /// <summary>
        /// Добавить
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение</param>
        public void Add(TKey key, TValue value)
        {
            if (this._items == null)
            {
                this._items = new LinkedList<HashTableItemPair<TKey, TValue>>();
            }
            else
            {
                // проверяем наличие ключа
                foreach (var item in this._items)
                {
                    // Stored keys cannot be null because the pair constructor refuses null, which
                    // is why Equals is called on the stored key rather than on the argument.
                    if (item.Key.Equals(key))
                    {
                        throw new ArgumentException(string.Format("Ключ {0} уже существует", key), "key");
                    }
                }
            }
            // New entries go to the end, so Keys, Values and Items return the remaining entries in
            // insertion order.
            this._items.AddLast(new HashTableItemPair<TKey, TValue>(key, value));
        }

        /// <summary>
        /// Проверить наличие ключа
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns>true ключ существует</returns>
        public bool ContainsKey(TKey key)
        {
            bool findKey = false;
            if (this._items != null)
            {
                foreach (var item in this._items)
                {
                    if (item.Key.Equals(key))
                    {
                        findKey = true;
                        break;
                    }
                }
            }
            return findKey;
        }

        /// <summary>
        /// Обновить значение
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение</param>
        public void Update(TKey key, TValue value)
        {
            bool findKey = false;
            if (this._items != null)
            {
                foreach (var item in this._items)
                {
                    if (item.Key.Equals(key))
                    {
                        // The pair is a reference type with a settable Value, so assigning here
                        // changes the stored entry in place without touching the list.
                        item.Value = value;
                        findKey = true;
                        break;
                    }
                }
            }

            if (findKey == false)
            {
                throw new ArgumentException(string.Format("Ключ {0} не найден", key), "key");
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // The out value is set to the type default first, so a miss returns false with null or
            // zero in value.
            value = default(TValue);
            bool findKey = false;
            if (this._items != null)
            {
                foreach (var item in this._items)
                {
                    if (item.Key.Equals(key))
                    {
                        value = item.Value;
                        findKey = true;
                        break;
                    }
                }
            }
            return findKey;
        }

        /// <summary>
        /// Удалить
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns>true если элемент удален</returns>
        public bool Remove(TKey key)
        {
            bool find = false;
            if (this._items != null)
            {
                // Walks nodes instead of using foreach so the matching node can be removed
                // directly; stopping at the first match is enough because Add never stores a key
                // twice.
                LinkedListNode<HashTableItemPair<TKey, TValue>> node = this._items.First;
                while (node != null)
                {
                    if (node.Value.Key.Equals(key) == true)
                    {
                        this._items.Remove(node);
                        find = true;
                        break;
                    }
                    node = node.Next;
                }
            }
            return find;
        }

        /// <summary>
        /// Очистить
        /// </summary>
        public void Clear()
        {
            if (this._items != null)
            {
                this._items.Clear();
            }
        }

    }
}
