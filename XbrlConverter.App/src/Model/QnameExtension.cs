/*
 * Parses "prefix:name" strings into an XmlQualifiedName: the text after the last colon becomes the
 * name, everything before it the namespace, and both are trimmed.
 */
using System.Xml;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model;

public static class QnameExtension
{
    public static XmlQualifiedName GetQname(this string aspectNameString)
    {
        XmlQualifiedName dimensionQname = null;
        var tokens = aspectNameString.Split(':');
        if (tokens.Length > 1)
        {
            var qname = tokens[tokens.Length - 1];
            // For "ns:sub:Name", 11 - 4 - 1 keeps "ns:sub".
            var ns = aspectNameString.Substring(0, aspectNameString.Length - qname.Length - 1);
            dimensionQname = new XmlQualifiedName(qname.Trim(), ns.Trim());
        }
        else
        {
            dimensionQname = new XmlQualifiedName(aspectNameString.Trim());
        }

        return dimensionQname;
    }
}
