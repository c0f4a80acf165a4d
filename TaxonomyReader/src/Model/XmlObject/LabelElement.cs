/*
 * Holds one label's text fields, each empty by default, and LabelLink_Id as an integer that starts
 * at zero.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class LabelElement
{
    internal string Id = string.Empty;
    internal string Label = string.Empty;
    internal string Lang = string.Empty;
    internal int LabelLink_Id;
    internal string Role = string.Empty;
    internal string Text = string.Empty;
    internal string Type = string.Empty;
}
