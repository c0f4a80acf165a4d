namespace XbrlConverter.Export
{
    /// <summary>
    /// Ok is the first member, so it is 0, the value an unassigned field of this type holds.
    /// </summary>
    public enum CheckCountOfLeafsResult
    {
        Ok,
        Zeros,
        GreaterThanSetValue
    }
}
