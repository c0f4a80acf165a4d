/*
 * Row shapes for three CSV files: "footnote", "unit" and "value". A footnote row carries the
 * note's text, language and two roles, plus the element URI, element name, value, context and unit
 * of the fact it attaches to. These are the same five fields FactKey compares. A unit row pairs an
 * ID with its content text. A value row describes one fact with optional nil, tuple, precision,
 * decimals and language columns. Every column is kept as a raw string; none is parsed here.
 */
namespace XbrlConverter.Model
{
    [CsvFile("footnote")]
    public class XbrlCsvFootnote
    {
        /// <summary>
        /// Optional, so a footnote row may have no number.
        /// </summary>
        [CsvColumn("Footnote No.")]
        public string FootnoteNo { get; set; }
        [CsvColumn(Required = true)]
        public string Content { get; set; }
        [CsvColumn(Required = true)]
        public string Language { get; set; }
        [CsvColumn(Required = true)]
        public string ExtendedLinkRole { get; set; }
        [CsvColumn(Required = true)]
        public string LocatorRole { get; set; }
        [CsvColumn("Element URI", Required = true)]
        public string ElementURI { get; set; }
        [CsvColumn("Element Name", Required = true)]
        public string ElementName {get;set;}
        /// <summary>
        /// Optional, unlike the element and context columns it sits with, so an empty value still
        /// forms part of the fact's identifying fields.
        /// </summary>
        [CsvColumn()]
        public string Value { get; set; }
        [CsvColumn(Required = true)]
        public string Context { get; set; }
        [CsvColumn()]
        public string Unit { get; set; }
        /// <summary>
        /// Optional tuple text, passed through unparsed as in the value file.
        /// </summary>
        [CsvColumn()]
        public string Tuple { get; set; }
    }

    [CsvFile("unit")]
    public class XbrlCsvUnit
    {
        /// <summary>
        /// Uses the explicit header "Unit ID"; both columns in this file are required.
        /// </summary>
        [CsvColumn("Unit ID", Required = true)]
        public string UnitID { get; set; }
        [CsvColumn(Required = true)]
        public string Content { get; set; }
    }

    [CsvFile("value")]
    public class XbrlCsvValue
    {
        /// <summary>
        /// Element Label is optional; the element is named by the required URI and Name columns.
        /// </summary>
        [CsvColumn("Element Label")]
        public string ElementLabel { get; set; }
        [CsvColumn("Element URI", Required = true)]
        public string ElementURI { get; set; }
        [CsvColumn("Element Name", Required = true)]
        public string ElementName { get; set; }
        [CsvColumn()]
        public string Value { get; set; }
        /// <summary>
        /// Nil is kept as raw text; whether a fact is nil is not decided in this class.
        /// </summary>
        [CsvColumn()]
        public string Nil { get; set; }
        [CsvColumn(Required = true)]
        public string Context { get; set; }
        [CsvColumn()]
        public string Unit { get; set; }
        [CsvColumn()]
        public string Tuple { get; set; }
        /// <summary>
        /// Precision and Decimals are both optional strings, and this class does not check whether
        /// both or neither are present.
        /// </summary>
        [CsvColumn()]
        public string Precision { get; set; }
        [CsvColumn()]
        public string Decimals { get; set; }
        [CsvColumn()]
        public string Lang { get; set; }
        
    }

}
