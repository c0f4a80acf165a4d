namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в label-арке
    /// </summary>
    internal class LabelArc
    {
        /// <summary>
        /// Id label-линка
        /// </summary>
        internal int LabelLink_Id;

        // Атрибуты
        internal string Type = string.Empty;
        /// <summary>
        /// Attribute fields start empty, so an attribute absent from the label arc reads as an
        /// empty string.
        /// </summary>
        internal string ArcRole = string.Empty;
        internal string From = string.Empty;
        internal string To = string.Empty;
        internal string Use = string.Empty;
        internal string Title = string.Empty;
    }
}
