/*
 * Holds one definition arc. Every text field starts as an empty string, not null, and
 * DefinitionLink_Id starts at zero until it is set.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class DefinitionArc
{
    internal string ArcRole = string.Empty;
    internal string Closed = string.Empty;
    internal string ContextElement = string.Empty;
    internal int DefinitionLink_Id;
    internal string From = string.Empty;
    internal string Order = string.Empty;
    internal string Priority = string.Empty;
    internal string TargetRole = string.Empty;
    internal string Title = string.Empty;
    internal string To = string.Empty;
    internal string Type = string.Empty;
    internal string Use = string.Empty;
}
