/*
 * Holds a presentation link's Role and Type, both empty strings until set.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class PresentationLink
{
    internal string Role = string.Empty;
    internal string Type = string.Empty;
}
