using System;
using System.Collections;
using System.Collections.Generic;

namespace TaxonomyReader.Hash
{
    /// <summary>
    /// Контейнер на основе хэш-таблицы
    /// Ключи не уникальны, есть возможности переполнения на низких факторах заполнения
    /// Поэтому нужно обязательно следить
    /// </summary>
    /// <typeparam name="TKey">Тип ключа</typeparam>
    /// <typeparam name="TValue">Тип значения</typeparam>
    public class HashTable<TKey, TValue>
    {
        /// <summary>
        /// Коэффициент заполнения по умолчанию
        /// </summary>
        private const double DEFAULT_FILL_FACTOR = 0.75;

        /// <summary>
        /// множитель увеличения длины массива по умолчанию (кратность)
        /// </summary>
        private const double DEFAULT_MULTIPLE = 2.0;

        /// <summary>
        /// Длина массива по умолчанию
        /// </summary>
        private const int DEFAULT_CAPACITY = 4;

        /// <summary>
        /// Коэффициент заполнения
        /// </summary>
        private readonly double _fillFactor;

        /// <summary>
        /// множитель увеличения длины массива (кратность)
        /// </summary>
        private readonly double _multiple;

        /// <summary>
        /// количество элементов хэш-таблицы
        /// при которых достигается максимально возможный коэффициент заполнения
        /// и нужно увеличивать длину
        /// </summary>
        private int _maxItemsAtCurrentSize;

        /// <summary>
        /// количество элементов
        /// </summary>
        private int _count;

        /// <summary>
        /// массив
        /// </summary>
        private HashTableArray<TKey, TValue> _array;

        /// <summary>
        /// Получить количество элементов
        /// </summary>
        public int Count
        {
            // Count is kept by Add and Remove and is read without taking the lock.
            get { return _count; }
        }

        private object lockObject = new object();
        /// <summary>
        /// Конструктор
        /// </summary>
        public HashTable(int capacity, double fillFactor, double multiple)
        {
            if (capacity <= 0)
            {
                throw (new ArgumentException("Значение длины должено быть больше нуля", "capacity"));
            }

            if (fillFactor <= 0 || fillFactor > 1)
            {
                throw (new ArgumentException("Значение коэффициента заполнения должено быть больше 0 и не превышать 1", "fillFactor"));
            }

            // A multiple of 0 passes this check, and Add would then try to build an array of
            // length 0, which HashTableArray rejects.
            if (multiple < 0)
            {
                throw (new ArgumentException("Значение коэффициента увеличения заполнения должено быть больше 0", "multiple"));
            }

            _fillFactor = fillFactor;
            _multiple = multiple;
            _array = new HashTableArray<TKey, TValue>(capacity);
            // The + 1 makes the threshold strictly larger than capacity × fill factor; for
            // example, capacity 4 at 0.75 allows 4 items before growing on the fifth Add.
            _maxItemsAtCurrentSize = ((int)(capacity * _fillFactor)) + 1;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public HashTable()
            : this(DEFAULT_CAPACITY, DEFAULT_FILL_FACTOR, DEFAULT_MULTIPLE)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="capacity"></param>
        public HashTable(int capacity)
            : this(capacity, DEFAULT_FILL_FACTOR, DEFAULT_CAPACITY)
        {

        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="capacity"></param>
        /// <param name="fillFactor"></param>
        public HashTable(int capacity, double fillFactor)
            : this(capacity, fillFactor, DEFAULT_MULTIPLE)
        {

        }
        /// <summary>
        /// Добавить
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            lock (lockObject)
            {
                //расширяем таблицу при необходимости
                if (_count >= _maxItemsAtCurrentSize)
                {
                    // The new length is the old length times the multiple, rounded; for example, 4
                    // × 2.0 gives 8.
                    HashTableArray<TKey, TValue> newArray = new HashTableArray<TKey, TValue>(
                        Convert.ToInt32(Math.Round(_array.Capacity * _multiple, 0)));
                    // Every pair is rehashed, since a bucket index depends on the array length.
                    foreach (HashTableItemPair<TKey, TValue> item in _array.Items)
                    {
                        newArray.Add(item.Key, item.Value);
                    }
                    _array = newArray;

                    //пересчитать вместимость
                    _maxItemsAtCurrentSize = ((int)(_array.Capacity * _fillFactor)) + 1;
                }

                // Duplicate keys are not rejected; each Add stores another pair and increments the
                // count.
                _array.Add(key, value);
                _count++;
            }
        }

        /// <summary>
        /// Обновить
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Update(TKey key, TValue value)
        {
            lock (lockObject)
            {
                // Count stays the same because Update never adds a new item, even when the key is
                // absent.
                _array.Update(key, value);
            }
        }

        /// <summary>
        /// Очистить
        /// </summary>
        public void Clear()
        {
            lock (lockObject)
            {
                // Buckets are emptied but the array keeps its current length, and the growth
                // threshold is not reset.
                _array.Clear();
                _count = 0;
            }
        }

        /// <summary>
        /// Удалить
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(TKey key)
        {
            bool result = false;
            lock (lockObject)
            {
                 result = _array.Remove(key);
                // Count drops only when the bucket reports an actual removal.
                if (result)
                {
                    _count--;
                }
            }

            return result;
        }

        /// <summary>
        /// Покопаться
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // This read takes the lock, so it cannot run while Add is replacing the array.
            lock (lockObject)
            {
                return _array.TryGetValue(key, out value);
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

            // This is a linear scan over every pair rather than a bucket lookup, and it runs
            // under the lock.
            lock (lockObject)
            {
                foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
                {
                    // A pair whose key is null would throw here.
                    if (pair.Key.Equals(key))
                    {
                        yes = true;
                        break;
                    }
                }
            }

            return yes;
        }

        /// <summary>
        /// Проверить наличие значения
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ContainsValue(TValue value)
        {
            bool yes = false;

            lock (lockObject)
            {
                foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
                {
                    // A stored null value would throw NullReferenceException here.
                    if (pair.Value.Equals(value))
                    {
                        yes = true;
                        break;
                    }
                }
            }

            return yes;
        }

        /// <summary>
        /// Перечислитель
        /// </summary>
        /// <returns></returns>
        public IEnumerator<HashTableItemPair<TKey, TValue>> GetEnumerator()
        {
            // The enumeration is lazy and reads whichever array is current, so running Add during
            // enumeration can switch to a rebuilt array.
            foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
            {
                yield return pair;
            }
        }
    }
}
