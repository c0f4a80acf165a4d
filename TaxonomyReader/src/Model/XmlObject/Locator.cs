/*
 * Holds a locator's Href, Label, Title and Type as strings that start empty, plus an integer
 * Parent_Id.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class Locator
{
    internal string Href = string.Empty;
    internal string Label = string.Empty;
    internal int Parent_Id;
    internal string Title = string.Empty;
    internal string Type = string.Empty;
}
