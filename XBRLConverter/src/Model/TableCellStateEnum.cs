namespace XBRLConverter.Model
{
    /// <summary>
    /// Состояние ячейки
    /// </summary>
    public enum TableCellStateEnum
    {
        /// <summary>
        /// Empty is the first member, so it is the default value of this enum.
        /// </summary>
        Empty,
        Queried,
        New,
        Modified
    }
}
