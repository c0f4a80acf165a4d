namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в дефинишен-линке
    /// </summary>
    internal class DefinitionLink
    {
        // Атрибуты
        internal string Type = string.Empty;
        /// <summary>
        /// Role defaults to an empty string, so a link without a role attribute is never null here.
        /// </summary>
        internal string Role = string.Empty;
    }
}
