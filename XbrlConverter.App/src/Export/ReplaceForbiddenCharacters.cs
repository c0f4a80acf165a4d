/*
 * Delegate type that takes a file name and a substitution string and returns a string.
 */
namespace XbrlConverter.Export
{
    public delegate string ReplaceForbiddenCharacters(string fileName, string substitution);
}
