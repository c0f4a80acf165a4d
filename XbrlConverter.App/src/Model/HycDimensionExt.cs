/*
 * Root element is named "HycDimension" for XML serialization; the class adds a qualified-name
 * property to TaxonomyReader.HycDimension.
 */
namespace XbrlConverter.Model
{
    [System.Xml.Serialization.XmlRoot("HycDimension")]
    public class HycDimensionExt : TaxonomyReader.HycDimension
    {
        private System.Xml.XmlQualifiedName _qname;

        public System.Xml.XmlQualifiedName Qname
        {
            get
            {
                return _qname;
            } 
            set
            {
                _qname = value;
            }
        }
    }
}
