/*
 * Holds the saved state of a report package as plain properties, so that XmlSerializer can write
 * it as a PackageModel document and read it back. PackageZipFile stores it in the archive as
 * pkg.xml. PackageParameterValue pairs a qualified name with a text value.
 */
using TaxonomyReader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using System.Xml.Serialization;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Класс, представляющий сохраняемое состояние пакета
    /// </summary>
    [XmlRoot("PackageModel")]
    public class PackageModelPOCO
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. Properties left unset keep their
        /// initial values or stay null.
        /// </summary>
        public PackageModelPOCO()
        {
        }
        public int IndexOfAdditionalColumnsInGrid { get; set; } = 0;
        public string CatalogPath { get; set; }
        public string OgrnValue { get; set; }
        
        public string Name { get; set; }
        public ContextPeriod CurrentContextPeriod { get; set; }
        public DateTime? EndPeriod { get; set; }
        public ContextPeriod CurrentAdditionalContextPeriod { get; set; }
        /// <summary>
        /// Starts false, so a document without this element loads with no additional period
        /// required.
        /// </summary>
        public bool IsAdditionalPeriodNeeded { get; set; } = false;
        public ObservableCollection<ContextPeriod> ContextPeriods { get; set; }
        public EntryPoint EntryPoint { get; set; } = null;
        public string Version { get; set; }
        public string XsdPointEntryName { get; set; }
        
        public ObservableCollection<FileItem> Files { get; set; }
        
        public string OutXBRLFileName { get; set; }
        public List<XbrlConverter.Instance.Unit> Units { get; set; }
        public List<HycDimensionExt> OpenedDimensions { get; set; }
        public SerializableDictionary<string, DecimalsUnitsParameters> DecimalsUnitsPackageParameters { get; set; }
        /// <summary>
        /// Starts false; a stored document without this element therefore loads as not updated.
        /// </summary>
        public bool DefaultDecimalsUnitsPackageParametersUpdated { get; set; } = false;
        public SerializableDictionary<XmlQualifiedName, PackageParameterValue> PackageParameterValues { get; set; }
        public SerializableDictionary<string, List<DomainInfo>> DefaultFilter { get; set; }
        public SerializableDictionary<string, List<AxisFilter>> CustomFilter { get; set; }
    }
    public class PackageParameterValue
    {
        /// <summary>
        /// The empty constructor is required by XmlSerializer; the other one sets both values at
        /// once.
        /// </summary>
        public PackageParameterValue() { }
        public PackageParameterValue(XmlQualifiedName qName, string value)
        {
            this.QName = qName;
            this.Value = value;
        }        
        public XmlQualifiedName QName { get; set; }
        public string Value { get; set; }
    }

}
