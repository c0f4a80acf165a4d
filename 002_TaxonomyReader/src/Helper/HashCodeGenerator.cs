namespace TaxonomyReader.Helper
{
    internal static class HashCodeGenerator
    {
        /// <summary>
        /// Значение хэш-функции по умолчанию
        /// </summary>
        private const int DEFAULT_HASH_VALUE = 5381;

        /// <summary>
        /// Получить хэш из строки
        /// </summary>
        /// <param name="string1"></param>
        /// <returns></returns>
        internal static int GetHashFromString(string string1)
        {
            // Unlike GetHashFromComplex, a null string here throws NullReferenceException.
            return string1.GetHashCode();
        }

        /// <summary>
        /// Получить хэш из int и строки
        /// </summary>
        /// <param name="int1"></param>
        /// <param name="string1"></param>
        /// <returns></returns>
        internal static int GetHashFromComplex(int int1, string string1)
        {
            // 5381 << 5 is 172192, so the result is (172192 + int1) XOR the string's hash; for
            // example, int1 = 1 gives 172193 XOR hash.
            int hash = DEFAULT_HASH_VALUE;
            // Null is treated as empty, so a null string and an empty string hash the same.
            string1 = string1 ?? string.Empty;
            return ((hash << 5) + int1) ^ string1.GetHashCode();
        }

        /// <summary>
        /// Получить хэш из int и двух строк
        /// </summary>
        /// <param name="int1"></param>
        /// <param name="string1"></param>
        /// <param name="string2"></param>
        /// <returns></returns>
        internal static int GetHashFromComplex(int int1, string string1, string string2)
        {
            // The strings are joined before hashing, so ("ab","c") and ("a","bc") give the same
            // hash.
            return GetHashFromComplex(int1, string1 + string2);
        }

        /// <summary>
        /// Получить хэш из int
        /// </summary>
        /// <param name="int1"></param>
        /// <returns></returns>
        internal static int GetHashFromInt(int int1)
        {
            // This is 172192 + int1, so equal ints always give equal hashes and large ints wrap
            // around on overflow.
            return (DEFAULT_HASH_VALUE << 5) + int1;
        }
    }
}
