/*
 * Carries one definition arc as plain fields: the integer id of its definition link and the arc's
 * attributes as strings, with no parsing or checks.
 */
namespace TaxonomyReader.Model.XmlObject
{
    /// <summary>
    /// Изменения в дефинишен-арке
    /// </summary>
    internal class DefinitionArc
    {
        /// <summary>
        /// Id дефинишен-линка
        /// </summary>
        internal int DefinitionLink_Id;

        // Атрибуты
        internal string Type = string.Empty;
        /// <summary>
        /// Every attribute starts as an empty string, so an attribute never set reads as empty
        /// text, not null.
        /// </summary>
        internal string ArcRole = string.Empty;
        internal string From = string.Empty;
        internal string To = string.Empty;
        internal string Title = string.Empty;
        internal string Order = string.Empty;
        internal string ContextElement = string.Empty;
        internal string Closed = string.Empty;
        internal string Use = string.Empty;
        internal string Priority = string.Empty;
        internal string TargetRole = string.Empty;
    }
}
