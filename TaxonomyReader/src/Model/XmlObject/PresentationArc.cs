/*
 * Holds one presentation arc. Order, Priority and Weight are kept as text like the other fields,
 * each starting empty, and PresentationLink_Id starts at zero.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class PresentationArc
{
    internal string ArcRole = string.Empty;
    internal string From = string.Empty;
    internal string Order = string.Empty;
    internal int PresentationLink_Id;
    internal string PreferredLabel = string.Empty;
    internal string Priority = string.Empty;
    internal string Title = string.Empty;
    internal string To = string.Empty;
    internal string Type = string.Empty;
    internal string Use = string.Empty;
    internal string Weight = string.Empty;
}
