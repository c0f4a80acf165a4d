using System.Xml;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// Names in this model are held as "prefix:local" in XmlQualifiedName.Name.
    /// </summary>
    public static class QNameExtensions
    {
        /// <summary>
        /// The local part of the name: "dim:Region" gives "Region", "Region" stays "Region".
        /// </summary>
        public static string LocalName(this XmlQualifiedName qname)
        {
            return Instance.LocalOf(qname.Name);
        }
    }
}
