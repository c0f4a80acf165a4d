/*
 * Holds one CSV data row as eleven raw string properties, each filled by finding its column's
 * position in a header map and reading that field from the row.
 */
using System;
using System.Collections.Generic;

namespace XBRLConverter.Model
{
    public class CsvValuesSource
    {
        public string Element_Label { get; set; }
        public string Element_URI { get; set; }
        public string Element_Name { get; set; }
        public string Value { get; set; }
        public string Nil { get; set; }
        public string Context { get; set; }
        public string Unit { get; set; }
        public string Tuple { get; set; }
        public string Precision { get; set; }
        public string Decimals { get; set; }
        public string Lang { get; set; }

        /// <summary>
        /// Every one of the eleven header names must be a key in header, or the lookup throws
        /// KeyNotFoundException, and each mapped index must lie within fields; for example, if
        /// "Value" maps to 3, Value becomes fields[3].
        /// </summary>
        public CsvValuesSource(Dictionary<string, int> header, string[] fields)
        {
            Element_Label = fields[header["Element Label"]];
            Element_URI = fields[header["Element URI"]];
            Element_Name = fields[header["Element Name"]];
            Value = fields[header["Value"]];
            Nil = fields[header["Nil"]];
            Context = fields[header["Context"]];
            Unit = fields[header["Unit"]];
            Tuple = fields[header["Tuple"]];
            Precision = fields[header["Precision"]];
            Decimals = fields[header["Decimals"]];
            Lang = fields[header["Lang"]];
        }
    }
}
