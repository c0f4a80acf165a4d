/*
 * Classes mapped by XmlSerializer for saved report settings. Each of them carries an Id written as
 * an XML attribute. EPInfo maps string keys to lists of DomainInfo, EPCustomInfo maps string keys
 * to lists of AxisFilter, and AxisFilter holds its own list of DomainInfo members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    [Serializable]
    public class DomainInfo
    {
        [XmlAttribute]
        public string Id { get; set; }
        /// <summary>
        /// The constructor and DefaultValue both use true. The serializer leaves the attribute out
        /// when it is true, and when the attribute is missing the value read back stays true from
        /// the constructor.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsSelected { get; set; }
        public DomainInfo()
        {
            this.IsSelected = true;
        }
    }
    [Serializable]
    public class AxisFilter
    {
        [XmlAttribute]
        public string Id { get; set; }
        /// <summary>
        /// XmlElement writes each member as a repeated element directly under AxisFilter, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement]
        public List<DomainInfo> Members { get; set; }
        public AxisFilter()
        {
        }
    }
    [Serializable]
    public class EPInfo
    {
        [XmlAttribute]
        public string Id { get; set; }
        public SerializableDictionary<string, List<DomainInfo>> AcisList { get; set; }

        public EPInfo()
        {
        }
    }
    [Serializable]
    public class EPCustomInfo
    {
        [XmlAttribute]
        public string Id { get; set; }
        public SerializableDictionary<string, List<AxisFilter>> DocumentList { get; set; }
        public EPCustomInfo()
        {
        }
    }
}
