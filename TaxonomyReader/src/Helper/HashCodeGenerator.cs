/*
 * Turns strings and ints into int hash codes with one shift, add and XOR formula.
 */
namespace TaxonomyReader.Helper;

internal static class HashCodeGenerator
{
    private const int DEFAULT_HASH_VALUE = 5381;

    internal static int GetHashFromString(string string1)
    {
        return string1.GetHashCode();
    }

    internal static int GetHashFromComplex(int int1, string string1)
    {
        var iHash = DEFAULT_HASH_VALUE;
        string1 ??= string.Empty;

        // Addition binds tighter than XOR, so this is ((5381 << 5) + int1) ^ hash; with int1 = 1
        // that gives 172193 ^ hash, and a null string is hashed as empty.
        return (iHash << 5) + int1 ^ string1.GetHashCode();
    }

    internal static int GetHashFromComplex(int int1, string string1, string string2)
    {
        return GetHashFromComplex(int1, string1 + string2);
    }

    internal static int GetHashFromInt(int int1)
    {
        return (DEFAULT_HASH_VALUE << 5) + int1;
    }
}
