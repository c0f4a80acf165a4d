namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в label-элементе
    /// </summary>
    internal class LabelElement
    {        
        /// <summary>
        /// Id label-линка
        /// </summary>
        internal int LabelLink_Id;
        
        // Атрибуты
        internal string Id = string.Empty;
        /// <summary>
        /// Attribute fields start empty, so an absent attribute reads as an empty string.
        /// </summary>
        internal string Type = string.Empty;
        internal string Role = string.Empty;
        internal string Lang = string.Empty;

        // Внутренности
        internal string Label = string.Empty;
        /// <summary>
        /// Label and Text hold the element's inner content rather than its attributes, and both
        /// default to empty.
        /// </summary>
        internal string Text = string.Empty;
    }
}
