using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;

namespace XbrlConverter.Model.ISO4217
{
    // このソース コードは xsd によって自動生成されました, Version=4.6.1055.0。

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ISO_4217CcyNtry
    {
        private string ctryNmField;

        private ISO_4217CcyNtryCcyNm ccyNmField;

        private string ccyField;

        private ushort ccyNbrField;
        private bool ccyNbrFieldSpecified;
        private string ccyMnrUntsField;
        public string CtryNm
        {
            get
            {
                return this.ctryNmField;
            }
            set
            {
                this.ctryNmField = value;
            }
        }

        public ISO_4217CcyNtryCcyNm CcyNm
        {
            get
            {
                return this.ccyNmField;
            }
            set
            {
                this.ccyNmField = value;
            }
        }

        public string Ccy
        {
            get
            {
                return this.ccyField;
            }
            set
            {
                this.ccyField = value;
            }
        }

        public ushort CcyNbr
        {
            get
            {
                return this.ccyNbrField;
            }
            set
            {
                this.ccyNbrField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcyNbrSpecified
        {
            get
            {
                return this.ccyNbrFieldSpecified;
            }
            set
            {
                this.ccyNbrFieldSpecified = value;
            }
        }

        public string CcyMnrUnts
        {
            get
            {
                return this.ccyMnrUntsField;
            }
            set
            {
                this.ccyMnrUntsField = value;
            }
        }
    }
}
