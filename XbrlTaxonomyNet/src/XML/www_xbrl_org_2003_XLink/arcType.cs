/*
 * Extends the base XLink arc type with three XML attributes in the XBRL XLink namespace: "use",
 * "order" and "priority". All three are value types, so there is no null state.
 */
using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;

namespace XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink {
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xbrl.org/2003/XLink")]
    public class arcType : XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.arcTypeXlink {
        
        /// <summary>
        /// A decimal keeps fractional orders such as 1.5 exactly, and it reads as 0 when the
        /// attribute is absent.
        /// </summary>
        private decimal orderField;
        
        /// <summary>
        /// If the attribute is missing on read, the value is useEnum's zero member, and it is still
        /// written on output.
        /// </summary>
        private useEnum useField;
        
        /// <summary>
        /// Reads as 0 when the attribute is absent, so an explicit 0 and a missing value look the
        /// same.
        /// </summary>
        private int priorityField;
        
        [System.Xml.Serialization.XmlAttributeAttribute("use")]
        public useEnum use {
            get {
                return this.useField;
            }
            set {
                this.useField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("order")]
        public decimal order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("priority")]
        public int priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
    }
}
