namespace XbrlConverter.Model
{
    /// <summary>
    /// Each direction is its own single-method interface, so a class can implement one without the
    /// other.
    /// </summary>
    public interface IGetFullNmspByPrefix
    {
        string GetFullNmspByPrefix(string pfx);
    }

    public interface IGetPrefixByFullNmsp
    {
        string GetPrefixByFullNmsp(string nmsp);
    }
}
