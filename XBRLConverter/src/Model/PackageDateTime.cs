using System;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Информация о названии и дате пакета таксономии.
    /// </summary>
    public class PackageDateTime
    {
        public string Name { get; set; }
        /// <summary>
        /// An unset Date reads as DateTime.MinValue, since DateTime is a value type.
        /// </summary>
        public DateTime Date { get; set; }
    }
}
