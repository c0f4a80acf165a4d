/*
 * Builds data-type restrictions for taxonomy concepts from an XML qualified name and checks string
 * values against them. The factory yields a date restriction only for the XML Schema date type and
 * null otherwise. Check validates a value, while Info and ErrorInfo supply the messages.
 */
using System;
using System.Xml;
using System.Linq.Expressions;

namespace XBRLConverter.Taxonomy
{
    public class ConceptRestrictionDataType: ConceptRestriction
    {
        public XmlQualifiedName DataType { get; set; }
        protected ConceptRestrictionDataType(XmlQualifiedName dataType)
        {
            DataType = dataType;
        }
        
        public static ConceptRestrictionDataType CreateConceptRestrictionDataType(XmlQualifiedName dataType)
        {
            // Name and namespace must match exactly and case-sensitively.
            if (dataType != null && dataType.Name.Equals("date") && dataType.Namespace.Equals("http://www.w3.org/2001/XMLSchema"))
                return new ConceptRestrictionDate(dataType);
            // Any other type, such as xs:string, yields null, so callers must handle a missing
            // restriction.
            return null;
        }

        public override string Info
        {
            get { return "Тип данных: " + DataType.Name; }
        }

        public override string ErrorInfo
        {
            get { return "Значение не подходит для типа данных: " + DataType.Name; }
        }

        /// <summary>
        /// Accepts every value, including null.
        /// </summary>
        public override bool Check(string value)
        {
            return true;
        }
    }

    public class ConceptRestrictionDate : ConceptRestrictionDataType
    {
        public ConceptRestrictionDate(XmlQualifiedName dataType)
            : base(dataType)
        {
        }

        public override string Info
        {
            get { return "Тип данных: " + DataType.Name + ", формат YYYY-MM-DD"; }
        }

        public override string ErrorInfo
        {
            get { return "Значение не подходит для типа данных: " + DataType.Name + ". Требуется строка в формате YYYY-MM-DD"; }
        }

        public override bool Check(string value)
        {
            DateTime stDate;
            // Only the exact pattern passes: "2024-03-05" is accepted, while "2024-3-5",
            // surrounding spaces or "2024-02-30" fail.
            return DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out stDate);
        }
    }
}
