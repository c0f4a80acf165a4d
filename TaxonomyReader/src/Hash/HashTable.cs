using System;
using System.Collections.Generic;

namespace TaxonomyReader.Hash;

#region Объявление хеш-таблицы

/// <summary>
///     Хеш-таблица
/// </summary>
/// <typeparam name="TKey"></typeparam>
/// <typeparam name="TValue"></typeparam>
public class HashTable<TKey, TValue>
{
    #region Константы по умолчанию

    /// <summary>
    ///     Коэффициент заполнения массива хранилища хеш-таблицы
    /// </summary>
    private const double DEFAULT_FILL_FACTOR = .75;

    /// <summary>
    ///     Коэффициент для увеличения длины массива хранилища хеш-таблицы
    /// </summary>
    private const double DEFAULT_MULTIPLE = 2.0;

    /// <summary>
    ///     Длина массива хранилища хеш-таблицы по-умолчанию
    /// </summary>
    private const int DEFAULT_CAPACITY = 4;

    #endregion

    #region Поля объекта

    /// <summary>
    ///     Массив хранилище хеш-таблицы
    /// </summary>
    private HashTableArray<TKey, TValue> _array = null;

    /// <summary>
    ///     Максимальное кол-во хранимых элементов для текущей длины внутреннего массива
    /// </summary>
    private int _maxItemsAtCurrentSize = 0;

    /// <summary>
    ///     Кол-во хранимых элементов в хеш-таблице
    /// </summary>
    private int _count = 0;

    /// <summary>
    ///     Коэффициент заполнения массива хранилища хеш-таблицы
    /// </summary>
    private readonly double _fillFactor = DEFAULT_FILL_FACTOR;

    /// <summary>
    ///     Коэффициент для увеличения длины массива хранилища хеш-таблицы
    /// </summary>
    private readonly double _multiple = DEFAULT_MULTIPLE;

    #endregion

    /// <summary>
    ///     Кол-во хранимых элементов в хеш-таблице
    /// </summary>
    public int Count => _count;

    /// <summary>
    ///     Конструктор хеш-таблицы с параметрами по умолчанию
    /// </summary>
    public HashTable()
        : this(DEFAULT_CAPACITY, DEFAULT_FILL_FACTOR, DEFAULT_MULTIPLE)
    {
    }

    /// <summary>
    ///     Конструктор хеш-таблицы
    /// </summary>
    /// <param name="capacity">Длина массива хранилища хеш-таблицы</param>
    public HashTable(int capacity)
        : this(capacity, DEFAULT_FILL_FACTOR, 4.0)
    {
    }

    /// <summary>
    ///     Конструктор хеш-таблицы
    /// </summary>
    /// <param name="capacity">Длина массива хранилища хеш-таблицы</param>
    /// <param name="fillFactor">Коэффициент заполнения массива хранилища хеш-таблицы</param>
    public HashTable(int capacity, double fillFactor)
        : this(capacity, fillFactor, DEFAULT_MULTIPLE)
    {
    }

    /// <summary>
    /// Add, Update, Clear, Remove and the lookups all take this lock.
    /// </summary>
    private object lockObject = new();

    /// <summary>
    ///     Конструктор хеш-таблицы
    /// </summary>
    /// <param name="capacity">Длина массива хранилища хеш-таблицы</param>
    /// <param name="fillFactor">Коэффициент заполнения массива хранилища хеш-таблицы</param>
    /// <param name="multiple">
    ///     Коэффициент для увеличения длины массива хранилища хеш-таблицы и сохранения коэффициента
    ///     заполнения
    /// </param>
    public HashTable(int capacity, double fillFactor, double multiple)
    {
        // Capacity must be at least 1, because it becomes the array length and the divisor used to
        // pick a bucket.
        if (capacity <= 0)
        {
            throw new ArgumentException("Значение длины должено быть больше нуля", "capacity");
        }

        if (fillFactor <= 0 || fillFactor > 1)
        {
            throw new ArgumentException(
                "Значение коэффициента заполнения должено быть больше 0 и не превышать 1", "fillFactor");
        }

        // A multiple of 0 is accepted by this check.
        if (multiple < 0)
        {
            throw new ArgumentException(
                "Значение коэффициента увеличения заполнения должено быть больше 0", "multiple");
        }

        _fillFactor = fillFactor;
        _multiple = multiple;
        _array = new HashTableArray<TKey, TValue>(capacity);
        // The threshold rounds down and then adds one. Example: capacity 4 at 0.75 gives 3 + 1 = 4
        // items before growth.
        _maxItemsAtCurrentSize = (int)(capacity * _fillFactor) + 1;
    }

    /// <summary>
    ///     Добавить в таблицу элемент по ключу
    /// </summary>
    /// <param name="key">Ключ для добавления</param>
    /// <param name="value">Значение для добавления</param>
    /// <exception cref="ArgumentException">Возникает, если уже существует элемент с таким ключом</exception>
    public void Add(TKey key, TValue value)
    {
        lock (lockObject)
        {
            // Growth happens before the new item is inserted. With the defaults, the fifth Add
            // grows the array from 4 to 8 slots.
            if (_count >= _maxItemsAtCurrentSize)
            {
                // Пересоздаем - увеличиваем длину
                HashTableArray<TKey, TValue> newArray =
                    new HashTableArray<TKey, TValue>(Convert.ToInt32(Math.Round((_array.Capacity * _multiple), 0)));

                // Перегружаем в новый массив
                foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
                {
                    // Every pair is rehashed, because its bucket index depends on the array
                    // length. Re-adding also repeats the duplicate-key check.
                    newArray.Add(pair.Key, pair.Value);
                }

                _array = newArray;
                // The threshold is recomputed for the new length. Example: 8 slots at 0.75 gives
                // 7.
                _maxItemsAtCurrentSize = (int)(_array.Capacity * _fillFactor) + 1;
            }

            // A duplicate key throws here, before the count is increased, so Count stays accurate.
            _array.Add(key, value);
            _count = _count + 1;
        }
    }

    /// <summary>
    ///     Изменить в таблице значение по ключу
    /// </summary>
    /// <param name="key">Ключ для обновления</param>
    /// <param name="value">Значение для обновления</param>
    /// <exception cref="ArgumentException">Возникает, если не существует элемента с таким ключом</exception>
    public void Update(TKey key, TValue value)
    {
        lock (lockObject)
        {
            // Inside the array, a key whose bucket is empty is ignored without an error, so a
            // missing key is checked here.
            if (!_array.TryGetValue(key, out _))
            {
                throw new ArgumentException(string.Format("Ключ {0} не найден", key), "key");
            }

            _array.Update(key, value);
        }
    }

    /// <summary>
    ///     Очистка хеш-таблицы
    /// </summary>
    public void Clear()
    {
        lock (lockObject)
        {
            // Bucket objects are kept and only emptied, so the array length does not shrink.
            _array.Clear();
            _count = 0;
        }
    }

    /// <summary>
    ///     Удалить в таблице элемент по ключу
    /// </summary>
    /// <param name="key">Ключ для удаления</param>
    public bool Remove(TKey key)
    {
        bool result = false;

        lock (lockObject)
        {
            result = _array.Remove(key);

            if (result)
            {
                // The count goes down only when a pair was actually removed.
                _count = _count - 1;
            }
        }

        return result;
    }

    /// <summary>
    ///     Получить значение из таблицы по ключу
    /// </summary>
    /// <param name="key">Ключ для получения</param>
    /// <param name="value">Значение результата</param>
    /// <returns>Возвращает истину, если найдено значение по ключу</returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
        // This reads from the current array while holding the lock.
        lock (lockObject)
        {
            return _array.TryGetValue(key, out value);
        }
    }

    /// <summary>
    ///     Содержит таблица ключ?
    /// </summary>
    /// <param name="key">Ключ для проверки</param>
    /// <returns>Истина, если таблица содержит ключ</returns>
    public bool ContainsKey(TKey key)
    {
        bool result = false;

        lock (lockObject)
        {
            foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
            {
                // This is a full linear scan over all pairs, not a lookup by bucket.
                if (pair.Key.Equals(key))
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    ///     Содержит таблица значение значение?
    /// </summary>
    /// <param name="value">Значение для проверки</param>
    /// <returns>Истина, если таблица содержит значение</returns>
    public bool ContainsValue(TValue value)
    {
        bool result = false;

        lock (lockObject)
        {
            foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
            {
                // The static Equals is used so that null values compare without throwing.
                if (Equals(pair.Value, value))
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    ///     Получить все пары из таблицы
    /// </summary>
    /// <returns>Коллекция с парами</returns>
    public IEnumerator<HashTableItemPair<TKey, TValue>> GetEnumerator()
    {
        // Enumeration is lazy. It walks whichever array is current when iteration starts.
        foreach (HashTableItemPair<TKey, TValue> pair in _array.Items)
        {
            yield return pair;
        }
    }
}
#endregion

#region Объявление массива хранилище хеш-таблицы

/// <summary>
///     Массив хранилище хеш-таблицы
/// </summary>
public class HashTableArray<TKey, TValue>
{
    #region Поля объекта

    /// <summary>
    ///     Внутренняя структура для хранения пар "Ключ - Значение"
    /// </summary>
    private HashTableArrayItem<TKey, TValue>[] _array = null;

    #endregion

    /// <summary>
    ///     Длина массива хранилища хеш-таблицы
    /// </summary>
    public int Capacity => _array.Length;

    /// <summary>
    ///     Конструктор массива хранилища хеш-таблицы
    /// </summary>
    /// <param name="capacity">Длина массива</param>
    public HashTableArray(int capacity)
    {
        // A length of zero would make the modulo in GetIndex divide by zero.
        if (capacity <= 0)
        {
            throw new ArgumentException("Значение длины массива должно быть больше нуля", "capacity");
        }

        _array = new HashTableArrayItem<TKey, TValue>[capacity];
    }

    /// <summary>
    ///     Получить индекс внутреннего массива по хеш-коду ключа
    /// </summary>
    /// <param name="key">Ключ</param>
    /// <returns>Индекс внутреннего массива</returns>
    private int GetIndex(TKey key)
    {
        // The remainder's size is always below Capacity, so Abs cannot overflow, and the index
        // falls in [0, Capacity).
        return Math.Abs(key.GetHashCode() % this.Capacity);
    }

    /// <summary>
    ///     Добавить в массив элемент по ключу
    /// </summary>
    /// <param name="key">Ключ для добавления</param>
    /// <param name="value">Значение для добавления</param>
    /// <exception cref="ArgumentException">Возникает, если уже существует элемент с таким ключом</exception>
    public void Add(TKey key, TValue value)
    {
        int index = GetIndex(key);
        // Buckets are created on first use. An empty slot stays null.
        HashTableArrayItem<TKey, TValue> items = _array[index];

        // Если в ячейке массива еще нет значений, то создаем объект
        if (items == null)
        {
            items = new HashTableArrayItem<TKey, TValue>();
            _array[index] = items;
        }

        // Добавляем новый элемент в связанный список
        items.Add(key, value);
    }

    /// <summary>
    ///     Удалить в массиве элемент по ключу
    /// </summary>
    /// <param name="key">Ключ для удаления</param>
    public bool Remove(TKey key)
    {
        bool result = false;
        HashTableArrayItem<TKey, TValue> items = _array[GetIndex(key)];

        if (items != null)
        {
            result = items.Remove(key);
        }

        return result;
    }

    /// <summary>
    ///     Изменить в массиве значение по ключу
    /// </summary>
    /// <param name="key">Ключ для обновления</param>
    /// <param name="value">Значение для обновления</param>
    /// <exception cref="ArgumentException">Возникает, если в непустой ячейке не существует элемента с таким ключом</exception>
    public void Update(TKey key, TValue value)
    {
        HashTableArrayItem<TKey, TValue> items = _array[GetIndex(key)];

        // Вызываем метод изменения в вложенном элементе
        items?.Update(key, value);
    }

    /// <summary>
    ///     Получить значение из массива по ключу
    /// </summary>
    /// <param name="key">Ключ для получения</param>
    /// <param name="value">Значение результата</param>
    /// <returns>Возвращает истину, если найдено значение по ключу</returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
        // The out value is set to its default first, so a miss on an empty bucket still assigns
        // it.
        value = default;

        bool result = false;
        HashTableArrayItem<TKey, TValue> items = _array[GetIndex(key)];

        if (items != null)
        {
            result = items.TryGetValue(key, out value);
        }

        return result;
    }

    /// <summary>
    ///     Очистка массива
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < this.Capacity; i++)
        {
            // Empty slots are null and are skipped.
            _array[i]?.Clear();
        }
    }

    /// <summary>
    ///     Содержит массив ключ?
    /// </summary>
    /// <param name="key">Ключ для проверки</param>
    /// <returns>Истина, если массив содержит ключ</returns>
    public bool ContainsKey(TKey key)
    {
        bool result = false;

        foreach (TKey sKey in this.Keys)
        {
            // A full scan of the keys rather than a lookup in one bucket.
            if (sKey.Equals(key))
            {
                result = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    ///     Получить все значения из массива
    /// </summary>
    /// <returns>Коллекция со значениями</returns>
    public IEnumerable<TValue> Values
    {
        get
        {
            // Pairs are yielded in slot order, and in insertion order within each slot.
            foreach (HashTableArrayItem<TKey, TValue> values in _array)
            {
                if (values != null)
                {
                    foreach (TValue value in values.Values)
                    {
                        yield return value;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Получить все ключи из массива
    /// </summary>
    /// <returns>Коллекция с ключами</returns>
    public IEnumerable<TKey> Keys
    {
        get
        {
            foreach (HashTableArrayItem<TKey, TValue> values in _array)
            {
                if (values != null)
                {
                    foreach (TKey key in values.Keys)
                    {
                        yield return key;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Получить все пары из массива
    /// </summary>
    /// <returns>Коллекция с парами</returns>
    public IEnumerable<HashTableItemPair<TKey, TValue>> Items
    {
        get
        {
            foreach (HashTableArrayItem<TKey, TValue> values in _array)
            {
                if (values != null)
                {
                    foreach (HashTableItemPair<TKey, TValue> value in values.Items)
                    {
                        yield return value;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Получить все пары из массива
    /// </summary>
    /// <returns>Коллекция с парами</returns>
    public IEnumerator<HashTableItemPair<TKey, TValue>> GetEnumerator()
    {
        foreach (HashTableArrayItem<TKey, TValue> values in _array)
        {
            if (values != null)
            {
                foreach (HashTableItemPair<TKey, TValue> value in values.Items)
                {
                    yield return value;
                }
            }
        }
    }
}
#endregion

#region Объявление ячейки массива хранилище хеш-таблицы

/// <summary>
///     Ячейка массива хранилище хеш-таблицы
/// </summary>
public class HashTableArrayItem<TKey, TValue>
{
    #region Поля объекта

    /// <summary>
    ///     Внутренняя структура для хранения пар "Ключ - Значение"
    /// </summary>
    private LinkedList<HashTableItemPair<TKey, TValue>> _items = null;

    #endregion

    /// <summary>
    ///     Получить все значения из ячейки
    /// </summary>
    /// <returns>Коллекция со значениями</returns>
    public IEnumerable<TValue> Values
    {
        get
        {
            if (_items != null)
            {
                foreach (HashTableItemPair<TKey, TValue> item in _items)
                {
                    yield return item.Value;
                }
            }
        }
    }

    /// <summary>
    ///     Получить все ключи из ячейки
    /// </summary>
    /// <returns>Коллекция с ключами</returns>
    public IEnumerable<TKey> Keys
    {
        get
        {
            if (_items != null)
            {
                foreach (HashTableItemPair<TKey, TValue> item in _items)
                {
                    yield return item.Key;
                }
            }
        }
    }

    /// <summary>
    ///     Получить все пары из ячейки
    /// </summary>
    /// <returns>Коллекция с парами</returns>
    public IEnumerable<HashTableItemPair<TKey, TValue>> Items
    {
        get
        {
            if (_items != null)
            {
                foreach (HashTableItemPair<TKey, TValue> item in _items)
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    ///     Добавить в ячейку элемент по ключу
    /// </summary>
    /// <param name="key">Ключ для добавления</param>
    /// <param name="value">Значение для добавления</param>
    /// <exception cref="ArgumentException">Возникает, если уже существует элемент с таким ключом</exception>
    public void Add(TKey key, TValue value)
    {
        if (_items == null)
        {
            _items = new LinkedList<HashTableItemPair<TKey, TValue>>();
        }
        else
        {
            // Keys must be unique within the cell. The check compares with Equals on the stored
            // key.
            foreach (HashTableItemPair<TKey, TValue> item in _items)
            {
                if (item.Key.Equals(key))
                {
                    throw new ArgumentException(string.Format("Ключ {0} уже существует", key), "key");
                }
            }
        }

        // New pairs go to the end, so the chain keeps insertion order.
        _items.AddLast(new HashTableItemPair<TKey, TValue>(key, value));
    }

    /// <summary>
    ///     Содержит ключ?
    /// </summary>
    /// <param name="key">Ключ для проверки</param>
    /// <returns>Истина, если содержит ключ</returns>
    public bool ContainsKey(TKey key)
    {
        bool result = false;

        if (_items != null)
        {
            foreach (HashTableItemPair<TKey, TValue> item in _items)
            {
                if (item.Key.Equals(key))
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    ///     Изменить в ячейке значение по ключу
    /// </summary>
    /// <param name="key">Ключ для обновления</param>
    /// <param name="value">Значение для обновления</param>
    /// <exception cref="ArgumentException">Возникает, если не существует элемента с таким ключом</exception>
    public void Update(TKey key, TValue value)
    {
        bool if_error = true;

        if (_items != null)
        {
            foreach (HashTableItemPair<TKey, TValue> item in _items)
            {
                if (item.Key.Equals(key))
                {
                    // The pair is changed in place, so references to this pair that were already
                    // handed out see the new value.
                    item.Value = value;
                    if_error = false;
                    break;
                }
            }
        }

        // An update to a cell that was never filled also throws.
        if (if_error)
        {
            throw new ArgumentException(string.Format("Ключ {0} не найден", key), "key");
        }
    }

    /// <summary>
    ///     Получить значение из ячейки по ключу
    /// </summary>
    /// <param name="key">Ключ для получения</param>
    /// <param name="value">Значение результата</param>
    /// <returns>Возвращает истину, если найдено значение по ключу</returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
        value = default;
        bool result = false;

        if (_items != null)
        {
            foreach (HashTableItemPair<TKey, TValue> item in _items)
            {
                if (item.Key.Equals(key))
                {
                    value = item.Value;
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    ///     Удалить в ячейке запись по ключу
    /// </summary>
    /// <param name="key">Ключ для удаления</param>
    public bool Remove(TKey key)
    {
        bool result = false;

        if (_items != null)
        {
            LinkedListNode<HashTableItemPair<TKey, TValue>> node = _items.First; // Текущий элемент
            while (node != null)
            {
                // Only the first matching node is removed. Add guarantees there is at most one.
                if (node.Value.Key.Equals(key))
                {
                    _items.Remove(node);
                    result = true;
                    break;
                }

                node = node.Next;
            }
        }

        return result;
    }

    /// <summary>
    ///     Очистка ячейки
    /// </summary>
    public void Clear()
    {
        if (_items != null)
        {
            // The list object is kept for reuse, and only its nodes are dropped.
            _items.Clear();
        }
    }
}
#endregion

#region Объявление вспомогательного класса пар "Ключ - Значение" для таблицы

/// <summary>
///     Вспомогательный класс пар "Ключ - Значение" для таблицы
/// </summary>
/// <typeparam name="TKey"></typeparam>
/// <typeparam name="TValue"></typeparam>
public class HashTableItemPair<TKey, TValue>
{
    /// <summary>
    ///     Ключ
    /// </summary>
    public TKey Key { get; private set; }

    /// <summary>
    ///     Значение
    /// </summary>
    public TValue Value { get; set; }

    /// <summary>
    ///     Конструктор пары "Ключ - Значение" для таблицы
    /// </summary>
    /// <param name="key">Ключ</param>
    /// <param name="value">Значение</param>
    public HashTableItemPair(TKey key, TValue value)
    {
        // Null keys are rejected here. All lookups call Equals and GetHashCode on a key.
        if (key == null)
        {
            throw new ArgumentNullException("key", "Значение ключа не может быть null");
        }

        Key = key;
        Value = value;
    }
}
#endregion
