/*
 * Base class sharing an href and element references; XmlIgnore keeps all but Href out of
 * XmlSerializer output, though binary output still includes them.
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
        public XsdBO XSD_OfElement { set; get; }

        [XmlIgnore]
        public string ElementId { set; get; }

        [XmlIgnore]
        public ElementBO Element { set; get; }

        [XmlIgnore]
        public string NmspAndName { get; set; }
    }
}
