/*
 * Base for taxonomy nodes that share an Href. The XmlIgnore properties, which link a node to its
 * schema and element, are left out of XML output but are still included in binary serialization.
 */
using System;
using System.Xml.Serialization;

namespace TaxonomyReader
{
    [Serializable]
    public class TaxonomyObject
    {
        public string Href { get; set; }

        [XmlIgnore]
        public XsdBO XSD_OfElement { get; set; }

        [XmlIgnore]
        public string ElementId { get; set; }

        [XmlIgnore]
        public ElementBO Element { get; set; }
       
        [XmlIgnore]
        public string NmspAndName { get; set; }
    }
}
