using System.Xml.Serialization;

namespace XbrlConverter.Model.ISO4217
{
    /// <summary>
    /// Root of the ISO 4217 list of historic denominations (list-three.xml), whose root element is
    /// also ISO_4217: ISO_4217/HstrcCcyTbl/HstrcCcyNtry{CtryNm, CcyNm, Ccy, CcyNbr, WthdrwlDt}.
    /// </summary>
    [XmlRoot("ISO_4217", Namespace = "", IsNullable = false)]
    public class ISO_4217Historical
    {
        [XmlArrayItem("HstrcCcyNtry", IsNullable = false)]
        public ISO_4217HstrcCcyNtry[] HstrcCcyTbl { get; set; }
    }

    /// <summary>
    /// Currency name of a historic entry; IsFund="true" marks a fund code.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class ISO_4217HstrcCcyNtryCcyNm
    {
        [XmlAttribute]
        public bool IsFund { get; set; }

        [XmlIgnore]
        public bool IsFundSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
