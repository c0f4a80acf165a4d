using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;

namespace XbrlConverter.Model.ISO4217
{
    public class Utr
    {
        public Utr(string id,
string unitId,
string unitName,
string nsUnit,
string itemType,
string nsItemType,
DateTime? itemTypeDate,
string numeratorItemType,
string nsNumeratorItemType,
string dnominatorItemType,
string nsDenominatorItemType,
string symbol,
string definition,
string baseStandard,
string status,
DateTime versionDate)
        {
            Id = id;
            UnitId = unitId;
            UnitName = unitName;
            NsUnit = nsUnit;
            ItemType = itemType;
            NsItemType = nsItemType;
            ItemTypeDate = itemTypeDate;
            NumeratorItemType = numeratorItemType;
            NsNumeratorItemType = nsNumeratorItemType;
            DnominatorItemType = dnominatorItemType;
            NsDenominatorItemType = nsDenominatorItemType;
            Symbol = symbol;
            Definition = definition;
            BaseStandard = baseStandard;
            Status = status;
            VersionDate = versionDate;


        }
        public string Id { get; private set; }

        public string UnitId { get; private set; }

        public string UnitName { get; private set; }

        public string NsUnit { get; private set; }

        public string ItemType { get; private set; }

        public string NsItemType { get; private set; }

        public DateTime? ItemTypeDate { get; private set; }

        public string NumeratorItemType { get; private set; }

        public string NsNumeratorItemType { get; private set; }

        public string DnominatorItemType { get; private set; }

        public string NsDenominatorItemType { get; private set; }

        public string Symbol { get; private set; }

        public string Definition { get; private set; }

        public string BaseStandard { get; private set; }

        public string Status { get; private set; }

        public DateTime VersionDate { get; private set; }
    }
    // このソース コードは xsd によって自動生成されました, Version=4.6.1055.0。

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.xbrl.org/2009/utr")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.xbrl.org/2009/utr", IsNullable = false)]
    public class utr
    {

        private utrUnit[] unitsField;

        private System.DateTime lastUpdatedField;

        private decimal versionField;

        [System.Xml.Serialization.XmlArrayItemAttribute("unit", IsNullable = false)]
        public utrUnit[] units
        {
            get
            {
                return this.unitsField;
            }
            set
            {
                this.unitsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime lastUpdated
        {
            get
            {
                return this.lastUpdatedField;
            }
            set
            {
                this.lastUpdatedField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.xbrl.org/2009/utr")]
    public class utrUnit
    {

        private string unitIdField;

        private string unitNameField;

        private string nsUnitField;

        private string itemTypeField;

        private string nsItemTypeField;

        private System.DateTime itemTypeDateField;

        private bool itemTypeDateFieldSpecified;

        private string numeratorItemTypeField;

        private string nsNumeratorItemTypeField;

        private string denominatorItemTypeField;

        private string nsDenominatorItemTypeField;

        private string symbolField;

        private string definitionField;

        private string baseStandardField;

        private string statusField;

        private System.DateTime versionDateField;

        private string idField;

        public string unitId {
            get {
                return this.unitIdField;
            }
            set {
                this.unitIdField = value;
            }
        }

        public string unitName {
            get {
                return this.unitNameField;
            }
            set {
                this.unitNameField = value;
            }
        }

        public string nsUnit {
            get {
                return this.nsUnitField;
            }
            set {
                this.nsUnitField = value;
            }
        }

        public string itemType {
            get {
                return this.itemTypeField;
            }
            set {
                this.itemTypeField = value;
            }
        }

        public string nsItemType {
            get {
                return this.nsItemTypeField;
            }
            set {
                this.nsItemTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date")]
        public System.DateTime itemTypeDate {
            get {
                return this.itemTypeDateField;
            }
            set {
                this.itemTypeDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool itemTypeDateSpecified {
            get {
                return this.itemTypeDateFieldSpecified;
            }
            set {
                this.itemTypeDateFieldSpecified = value;
            }
        }

        public string numeratorItemType {
            get {
                return this.numeratorItemTypeField;
            }
            set {
                this.numeratorItemTypeField = value;
            }
        }

        public string nsNumeratorItemType {
            get {
                return this.nsNumeratorItemTypeField;
            }
            set {
                this.nsNumeratorItemTypeField = value;
            }
        }

        public string denominatorItemType {
            get {
                return this.denominatorItemTypeField;
            }
            set {
                this.denominatorItemTypeField = value;
            }
        }

        public string nsDenominatorItemType {
            get {
                return this.nsDenominatorItemTypeField;
            }
            set {
                this.nsDenominatorItemTypeField = value;
            }
        }

        public string symbol {
            get {
                return this.symbolField;
            }
            set {
                this.symbolField = value;
            }
        }

        public string definition {
            get {
                return this.definitionField;
            }
            set {
                this.definitionField = value;
            }
        }

        public string baseStandard {
            get {
                return this.baseStandardField;
            }
            set {
                this.baseStandardField = value;
            }
        }

        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date")]
        public System.DateTime versionDate {
            get {
                return this.versionDateField;
            }
            set {
                this.versionDateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
