/*
 * Holds one value row as text, together with objects built from it such as unit, scenario,
 * segment, period and footnote locator. Besides its named properties, an indexer reads or writes
 * any public property chosen by name through reflection. The class can be XML-serialized;
 * CsvParser and CsvContext are marked XmlIgnore and are left out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using XbrlConverter.Instance;

namespace XBRLConverter.Model
{
	public class CsvValues
	{
		private string _element_Label;
		private string _element_URI;
		private string _element_Name;
		private string _value;
		private string _nil;
		private string _context;
		private string _unit;
		private string _tuple;
		private string _precision;
		private string _decimals;
		private string _lang;
        private bool isFindNode;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; objects built this way have no
        /// parser attached.
        /// </summary>
        public CsvValues()
        {
        }

        public CsvValues(ParseCSV csvParser)
        {
            CsvParser = csvParser;
        }

        public bool IsMemberTyped { get; set; }

        [XmlIgnore]
        public ParseCSV CsvParser { get; set; }

        /// <summary>
        /// Matching is exact and case-sensitive. For example, this["Value"] reaches Value, but
        /// this["value"] gives null on read and does nothing on write.
        /// </summary>
        public object this[string key]
        {
            get
            {
                // The property list is looked up again on every access, so each call pays the
                // reflection cost.
                var props = GetType().GetProperties();
                var p = props.FirstOrDefault(x => x.Name == key);
                if (p == null)
                    return null;
                return p.GetValue(this, null);
            }
            set
            {
                var props = GetType().GetProperties();
                var p = props.FirstOrDefault(x => key == x.Name);
                if (p == null)
                    return;
                // SetValue throws if the value's type does not fit the property, for example an
                // int given to a string property.
                p.SetValue(this, value, null);
            }
        }

		public string Context
		{
			get { return _context; }
			set { _context = value; }
		}

		public string Decimals
		{
			get { return _decimals; }
			set { _decimals = value; }
		}

		public string Element_Label
		{
			get { return _element_Label; }
			set { _element_Label = value; }
		}

		public string Element_Name
		{
			get { return _element_Name; }
			set { _element_Name = value; }
		}

		public string Element_URI
		{
			get { return _element_URI; }
			set { _element_URI = value; }
		}

		public string Lang
		{
			get { return _lang; }
			set { _lang = value; }
		}

		public string Nil
		{
			get { return _nil; }
			set { _nil = value; }
		}

		public string Precision
		{
			get { return _precision; }
			set { _precision = value; }
		}

		public string Tuple
		{
			get { return _tuple; }
			set { _tuple = value; }
		}

		public string Unit
		{
			get { return _unit; }
			set { _unit = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

        /// <summary>
        /// Starts at 0 until a number is assigned.
        /// </summary>
        private int _numberString = 0;
        public int NumberString
        {
            get { return _numberString; }
            set { _numberString = value; }
        }

        public bool IsFindNode
        {
            get { return isFindNode; }
            set { isFindNode = value; }
        }

        [XmlIgnore]
        public CsvContext CsvContext { get; set; }

        public Unit UnitObj { get; set; }

        public Scenario ScenarioObj { get; set; }
        public Segment SegmentObj { get; set; }
        public FootNoteFactLoc Locator { get; set; }
        
        public List<string> TypedNodeId { get; set; }
        public TaxonomyReader.ContextElement ContextElement { get; set; }
        public Period Period { get; set; }
        public string Key { get; set; }
       
        public string KeyPathWithoutDate { get; set; }

        /// <summary>
        /// Нужны ли данные для начала периода
        /// </summary>
        public bool ExistForBegin { get; set; }
        /// <summary>
        /// Нужны ли данные для конца периода
        /// </summary>
        public bool ExistForEnd { get; set; }
        /// <summary>
        /// Нужны ли данные для всего периода
        /// </summary>
        public bool ExistForPeriod { get; set; }
    }
}
