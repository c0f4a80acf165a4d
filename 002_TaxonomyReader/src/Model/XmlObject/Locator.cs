namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в локаторе
    /// </summary>
    internal class Locator
    {
        /// <summary>
        /// Id родительского элемента
        /// </summary>
        internal int Parent_Id;

        // Атрибуты
        internal string Type = string.Empty;
        /// <summary>
        /// Parent_Id links the locator to its owning element by id; the attribute fields below
        /// start empty.
        /// </summary>
        internal string Href = string.Empty;
        internal string Label = string.Empty;
        internal string Title = string.Empty;
    }
}
