/*
 * Holds one key/value entry of a hash table slot, with the key fixed at construction and the value
 * replaceable.
 */
namespace TaxonomyReader.Hash
{
    using System;

    public class HashTableItemPair<TKey, TValue>
    {
        /// <summary>
        /// Ключ
        /// </summary>
        public TKey Key { get; private set; }
        /// <summary>
        /// Значение
        /// </summary>
        public TValue Value { get; set; }

        public HashTableItemPair(TKey key, TValue value)
        {
            // A null key is refused here, so Key can always be used to call Equals.
            if (key == null)
            {
                throw new ArgumentNullException("key", "Значение ключа не может быть null");
            }

            this.Key = key;
            this.Value = value;
        }

    }
}
