namespace XbrlConverter.Model
{
    /// <summary>
    /// How a selection filter matches its text.
    /// </summary>
    public enum SelectionSearchModeEnum
    {
        /// <summary>
        /// Вхождение в строку
        /// </summary>
        Entrance=0,
        /// <summary>
        /// Точное совпадение
        /// </summary>
        Exact=1,
        // Other names of the search by entrance (table and tree search).
        Inclusive=Entrance,
        Partial=Entrance
    }
}
