/*
 * Plain data holder for one footnote row. It keeps every field as raw text: the footnote number,
 * its content and language, the extended link and locator roles, and the element, value, context,
 * unit and tuple it points to. The properties do no parsing or checking, so converting the text is
 * left to whoever reads them.
 */
namespace XBRLConverter.Model
{
	public class CsvFootNotes
	{

		private string _footnote_No;
		private string _content;
		private string _language;
		private string _extendedLinkRole;
		private string _locatorRole;
		private string _element_URI;
		private string _element_Name;
		private string _value;
		private string _context;
		private string _unit;
		private string _tuple;

		public string Content
		{
			get { return _content; }
			set { _content = value; }
		}

		public string Context
		{
			get { return _context; }
			set { _context = value; }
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

		public string ExtendedLinkRole
		{
			get { return _extendedLinkRole; }
			set { _extendedLinkRole = value; }
		}

		public string Footnote_No
		{
			get { return _footnote_No; }
			set { _footnote_No = value; }
		}

		public string Language
		{
			get { return _language; }
			set { _language = value; }
		}

		public string LocatorRole
		{
			get { return _locatorRole; }
			set { _locatorRole = value; }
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
	}
}
