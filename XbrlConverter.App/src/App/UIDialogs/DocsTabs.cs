namespace XbrlConverter.App.UIDialogs
{
    /// <summary>
    /// Tab order matches the index values, starting from the all-docs tab at 0.
    /// </summary>
    public enum DocsTabs
    {
        AllDocs = 0,
        TableDocs,
        AxisDocs,
        ConceptDocs,
        MemberDocs,
    }
}
