namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в презентейшн-линке
    /// </summary>
    internal class PresentationLink
    {
        // Атрибуты
        internal string Type = string.Empty;
        /// <summary>
        /// Role defaults to an empty string when the presentation link has no role attribute.
        /// </summary>
        internal string Role = string.Empty;
    }
}
