namespace XBRLConverter.Export
{
    /// <summary>
    /// Enum, определяющий тип строки, возвращаемой
    /// методами GetRow() и GetRowFull() перчислителя,
    /// возвращаемого методом GetEnumerator()
    /// </summary>
    public enum RowType
    {
        /// <summary>
        /// TableHeaderRow is 0, the value an unassigned RowType holds, and TebleRow is 1.
        /// </summary>
        TableHeaderRow,
        TebleRow
    }
}
