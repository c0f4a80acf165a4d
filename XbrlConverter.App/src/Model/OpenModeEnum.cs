namespace XbrlConverter.Model
{
    /// <summary>
    /// Decides whether a file opened by the user is read as a single report or as a package.
    /// </summary>
    public enum OpenModeEnum
    {
        /// <summary>
        /// Открываем файл как отчет
        /// </summary>
        xbrl,
        /// <summary>
        /// Открываем файл как пакет
        /// </summary>
        package,
        /// <summary>
        /// Режим не выбран
        /// </summary>
        none
    }
}
