/*
 * Defines XML-serializable filter settings: selectable domain members, grouped per axis, and
 * dictionaries keyed by string that map to those member or axis lists.
 */
using TaxonomyReader;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace XbrlConverter.Model
{
    [Serializable]
    public class DomainInfo
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        [DefaultValue(true)]
        public bool IsSelected { get; set; }

        public DomainInfo()
        {
            IsSelected = true;
        }
    }

    [Serializable]
    public class AxisFilter
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get; set; }
        /// <summary>
        /// Members are written as repeated elements with no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public List<DomainInfo> Members { get; set; }
    }

    [Serializable]
    public class EPInfo
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get; set; }
        public SerializableDictionary<string, List<DomainInfo>> AcisList { get; set; }
    }

    [Serializable]
    public class EPCustomInfo
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get; set; }
        public SerializableDictionary<string, List<AxisFilter>> DocumentList { get; set; }
    }
}
