namespace XbrlConverter.Model
{
    /// <summary>
    /// Header is 0, so an unassigned search mode reads as Header.
    /// </summary>
    public enum CellTypeSearchModeEnum
    {
        /// <summary>
        /// Поиск только заголовков
        /// </summary>
        Header,
        /// <summary>
        /// Поиск только ячейки
        /// </summary>
        Cell,
        // The tree search's name for the search of headers (row labels).
        All = Header
    }
}
