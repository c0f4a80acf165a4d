/*
 * Carries one presentation arc as plain fields: the integer id of its presentation link and the
 * arc's attributes, each starting as an empty string.
 */
namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в презентейшн-арке
    /// </summary>
    internal class PresentationArc
    {
        /// <summary>
        /// Id презентейшн -линка
        /// </summary>
        internal int PresentationLink_Id;
        
        // Атрибуты
        internal string Type = string.Empty;
        internal string ArcRole = string.Empty;
        internal string From = string.Empty;
        internal string To = string.Empty;
        /// <summary>
        /// Order, Weight and Priority are held as text, not numbers; no conversion happens here.
        /// </summary>
        internal string Order = string.Empty;
        internal string Use = string.Empty;
        internal string Weight = string.Empty;
        internal string Title = string.Empty;
        internal string Priority = string.Empty;
        internal string PreferredLabel = string.Empty;
    }
}
