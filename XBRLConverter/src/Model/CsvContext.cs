/*
 * Holds one context row as text and, when certain fields are assigned, builds objects from them.
 * Period becomes one or two dates. Scenario and Segment are parsed into objects using the schema
 * text passed to the constructor.
 */
using System;
using XbrlConverter.Instance;
using System.Linq;
using System.Windows;

namespace XBRLConverter.Model
{
	public class CsvContext
	{
		private string _xmlSchemas;
		private string _context_ID;
		private string _period;
		private string _identifier;
		private string _scheme;
		private string _segment;
		private string _scenario;

		/// <summary>
		/// Schema text that is later handed to the Scenario and Segment parsers.
		/// </summary>
		public CsvContext(string __xmlSchemas)
	    {
			_xmlSchemas = __xmlSchemas;
	    }



		public string Context_ID
		{
			get { return _context_ID; }
			set { _context_ID = value; }
		}

		public string Identifier
		{
			get { return _identifier; }
			set { _identifier = value; }
		}

		public string Period
		{
			get { return _period; }
			// The value must not be null. The text is split at commas: the first part becomes
			// Date1 and the second becomes Date2. Split always gives at least one part, so Date1
			// is always parsed and empty text throws. With only one date, Date2 keeps its earlier
			// value. Convert.ToDateTime uses the current culture.
			set { _period = value;
			string[] periodArr = value.Split(',');
			if (periodArr.Count() > 0)
				this.Date1 = Convert.ToDateTime(periodArr[0]);
			if (periodArr.Count() > 1) 
				this.Date2 = Convert.ToDateTime(periodArr[1]);
			}
		}


        

		public string Scenario
		{
			get { return _scenario; }
			set
			{
			    _scenario = value;
			    // Null or empty text leaves ScenarioCl as it was, while the raw text is still
			    // stored.
			    if (!string.IsNullOrEmpty(value))
			        this.ScenarioCl = XbrlConverter.Instance.Scenario.GetObj(value, _xmlSchemas);
			}
		}

		public string Scheme
		{
			get { return _scheme; }
			set { _scheme = value; }
		}

		public string Segment
		{
			get { return _segment; }
			set { _segment = value;
			// Null or empty text leaves SegmentObj as it was, while the raw text is still stored.
			if (! string.IsNullOrEmpty(value))
				_segmentObj = XbrlConverter.Instance.Segment.getObj(value, _xmlSchemas);
			}
		}

        private DateTime? date1;
        public DateTime? Date1
        {
            get { return date1; }
            set { date1 = value; }
        }

        private DateTime? date2 = null;
        public DateTime? Date2
        {
            get { return date2; }
            set { date2 = value; }
        }

        private Scenario _scenarioCl;
        public Scenario ScenarioCl
        {
            get { return _scenarioCl; }
            set { _scenarioCl = value; }
        }

        private Segment _segmentObj;
        public Segment SegmentObj
        {
            get { return _segmentObj; }
            set { _segmentObj = value; }
        }
    }
}
