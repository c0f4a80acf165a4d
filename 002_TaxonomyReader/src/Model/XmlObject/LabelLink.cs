namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в label-линке
    /// </summary>
    internal class LabelLink
    {
        // Атрибуты
        internal string Type = string.Empty;
        /// <summary>
        /// Role defaults to an empty string when the label link has no role attribute.
        /// </summary>
        internal string Role = string.Empty;
    }
}
