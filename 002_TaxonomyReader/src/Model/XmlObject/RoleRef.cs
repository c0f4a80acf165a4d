namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в роль-рефе
    /// </summary>
    internal class RoleRef
    {
        // Атрибуты
        internal string RoleURI = string.Empty;
        /// <summary>
        /// All fields default to empty strings, so a missing attribute never yields null.
        /// </summary>
        internal string Type = string.Empty;
        internal string Href = string.Empty;
    }
}
