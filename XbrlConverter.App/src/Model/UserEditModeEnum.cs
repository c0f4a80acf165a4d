namespace XbrlConverter.Model
{
    /// <summary>
    /// None is -1, so a default of 0 means table entry.
    /// </summary>
    public enum UserEditModeEnum
    {
        /// <summary>
        /// Режим отсутствия - вводить нельзя
        /// </summary>
        None = -1,

        /// <summary>
        /// Режие ввода в таблицу
        /// </summary>
        Table = 0,

        /// <summary>
        /// Режим ввода по дереву
        /// </summary>
        Tree = 1
    }
}
