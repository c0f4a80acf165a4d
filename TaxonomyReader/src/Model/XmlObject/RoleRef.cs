/*
 * Holds a role reference's Href, RoleURI and Type, each empty by default.
 */
namespace TaxonomyReader.Model.XmlObject;

internal class RoleRef
{
    internal string Href = string.Empty;
    internal string RoleURI = string.Empty;
    internal string Type = string.Empty;
}
