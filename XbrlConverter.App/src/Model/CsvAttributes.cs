using System;

namespace XbrlConverter.Model
{
    /// <summary>
    /// A property read from a CSV column by CsvReader: Column is the header in the file (the property name when empty),
    /// Property the member filled, Required a column the file must have.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CsvColumnAttribute : Attribute
    {
        public string Column { get; set; }
        public string Property { get; set; }
        public bool Required { get; set; }

        public CsvColumnAttribute(string column = null)
        {
            Column = column;
        }
    }

    /// <summary>
    /// Names the kind of CSV file a record type is read from; CsvReader puts it in its messages.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CsvFileAttribute : Attribute
    {
        public string FileDescription { get; set; }

        public CsvFileAttribute(string fileDescription)
        {
            FileDescription = fileDescription;
        }
    }
}
