using System.Xml.Serialization;

namespace XbrlConverter.Model.ISO4217
{
    /// <summary>
    /// Root of the ISO 4217 list of current currencies (list-one.xml):
    /// ISO_4217/CcyTbl/CcyNtry{CtryNm, CcyNm, Ccy, CcyNbr, CcyMnrUnts}.
    /// </summary>
    [XmlRoot("ISO_4217", Namespace = "", IsNullable = false)]
    public class ISO_4217
    {
        [XmlArrayItem("CcyNtry", IsNullable = false)]
        public ISO_4217CcyNtry[] CcyTbl { get; set; }
    }

    /// <summary>
    /// Currency name of a current entry; IsFund="true" marks a fund code.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class ISO_4217CcyNtryCcyNm
    {
        [XmlAttribute]
        public bool IsFund { get; set; }

        [XmlIgnore]
        public bool IsFundSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
