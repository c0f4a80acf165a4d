/*
 * Holds a label link's Role and Type, both empty strings until set.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class LabelLink
{
    internal string Role = string.Empty;
    internal string Type = string.Empty;
}
