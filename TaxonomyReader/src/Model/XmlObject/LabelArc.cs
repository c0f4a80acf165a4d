/*
 * Holds one label arc's text fields, each empty by default, and the LabelLink_Id integer, which is
 * zero until assigned.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class LabelArc
{
    internal string ArcRole = string.Empty;
    internal string From = string.Empty;
    internal int LabelLink_Id;
    internal string Title = string.Empty;
    internal string To = string.Empty;
    internal string Type = string.Empty;
    internal string Use = string.Empty;
}
