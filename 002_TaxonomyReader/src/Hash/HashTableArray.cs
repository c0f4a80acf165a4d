/*
 * Stores key-value pairs in a fixed-length array of buckets: a key's hash code picks its slot, and
 * each bucket object holds every pair that lands there, so colliding or repeated keys share one
 * bucket. A bucket is created by the first Add to its slot and is never removed; Clear only
 * empties it. The length never changes, so HashTable grows by building a larger instance and
 * re-adding every pair from Items.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader.Hash
{
    /// <summary>
    /// Базовый массив хэт-таблицы
    /// отвечает за хэширование складывание структуры и доступ
    /// </summary>
    public class HashTableArray<TKey, TValue>
    {
        /// <summary>
        /// массив элементы (элементы нумеруются первыми)
        /// </summary>
        private HashTableArrayItem<TKey, TValue>[] _array;

        /// <summary>
        /// Длина массива
        /// </summary>
        public int Capacity
        {
            // The bucket count that GetIndex divides by, fixed at construction.
            get { return _array.Length; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="capacity"></param>
        public HashTableArray(int capacity)
        {
            // Rejecting zero or negative lengths keeps GetIndex from dividing by zero.
            if (capacity <= 0)
            {
                throw (new ArgumentException("Значение длины массива должно быть больше нуля", "capacity"));
            }
            _array = new HashTableArrayItem<TKey, TValue>[capacity];
        }

        /// <summary>
        /// Получить индекс по ключу
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private int GetIndex(TKey key)
        {
            // The remainder keeps the hash's sign, so Abs folds negatives into range: a hash of -7
            // with capacity 4 gives -7 % 4 = -3, so index 3. The remainder is always smaller than
            // Capacity in magnitude, so Abs never receives int.MinValue. A null reference key
            // throws NullReferenceException here.
            return Math.Abs(key.GetHashCode() % Capacity);
        }

        /// <summary>
        /// Добавить
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            int index = GetIndex(key);

            HashTableArrayItem<TKey, TValue> ourItem = _array[index];
            // Only Add allocates a bucket; every other lookup treats a null slot as absent.
            if (ourItem == null)
            {
                ourItem = new HashTableArrayItem<TKey, TValue>();
                _array[index] = ourItem;
            }
            // No check for an existing equal key happens here, so a repeated key is handed to the
            // same bucket again.
            ourItem.Add(key, value);
        }

        /// <summary>
        /// Удалить
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(TKey key)
        {
            bool result = false;
            HashTableArrayItem<TKey, TValue> ourItem = _array[GetIndex(key)];
            // A null slot means nothing with this key's index was added, so false is returned.
            if (ourItem != null)
            {
                result = ourItem.Remove(key);
            }

            return result;
        }

        /// <summary>
        /// Обновить
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Update(TKey key, TValue value)
        {
            HashTableArrayItem<TKey, TValue> ourItem = _array[GetIndex(key)];
            // Updating a key whose slot has no bucket does nothing.
            if (ourItem != null)
            {
                ourItem.Update(key, value);
            }
        }

        /// <summary>
        /// Покопаться
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // Assigned first so the out value is set even when no bucket exists and false is
            // returned.
            value = default(TValue);
            bool result = false;
            HashTableArrayItem<TKey, TValue> ourItem = _array[GetIndex(key)];
            if (ourItem != null)
            {
                result = ourItem.TryGetValue(key, out value);
            }

            return result;
        }

        /// <summary>
        /// Очистить
        /// </summary>
        public void Clear()
        {
            // Buckets are emptied, not dropped, so the array length and the bucket objects stay.
            for (int i = 0; i < Capacity; i++)
			{
                if (_array[i] != null)
                {
                    _array[i].Clear();
                }
			}
        }

        /// <summary>
        /// Проверить наличие ключа
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(TKey key)
        {
            bool yes = false;

            // Walks every key in every bucket instead of using GetIndex, so its cost grows with
            // the number of pairs.
            foreach (TKey ourKey in Keys)
            {
                if (ourKey.Equals(key))
                {
                    yes = true;
                    break;
                }
            }

            return yes;
        }

        /// <summary>
        /// Получить перечислитель значений
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get
            {
                // Values, Keys and Items are lazy iterators that visit slots in index order and
                // skip null ones, so order follows hash indexes, not insertion.
                foreach (HashTableArrayItem<TKey, TValue> itemBig in _array)
                {
                    if (itemBig != null)
                    {
                        foreach (TValue value in itemBig.Values)
                        {
                            yield return value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получить перечислитель ключей
        /// </summary>
        public IEnumerable<TKey> Keys
        {
            get
            {
                foreach (HashTableArrayItem<TKey, TValue> itemBig in _array)
                {
                    if (itemBig != null)
                    {
                        foreach (TKey key in itemBig.Keys)
                        {
                            yield return key;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получить перечислитель пар
        /// </summary>
        public IEnumerable<HashTableItemPair<TKey, TValue>> Items
        {
            get
            {
                foreach (HashTableArrayItem<TKey, TValue> itemBig in _array)
                {
                    if (itemBig != null)
                    {
                        foreach (HashTableItemPair<TKey, TValue> pair in itemBig.Items)
                        {
                            yield return pair;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Перечислитель
        /// </summary>
        /// <returns></returns>
        public IEnumerator<HashTableItemPair<TKey, TValue>> GetEnumerator()
        {
            // A public GetEnumerator lets foreach run over this class directly, yielding the same
            // sequence as Items.
            foreach (HashTableArrayItem<TKey, TValue> itemBig in _array)
            {
                if (itemBig != null)
                {
                    foreach (HashTableItemPair<TKey, TValue> pair in itemBig.Items)
                    {
                        yield return pair;
                    }
                }
            }
        }


    }
}
