using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Instance
{
	/// <summary>
	/// Контекст экземпляра: идентификатор, период и элементы segment и scenario,
	/// прочитанные из элемента context.
	/// </summary>
	public class Context
	{
		public string Id { get; private set; }

		public bool IsInstantPeriod { get; private set; }

		public DateTime InstantDate { get; private set; }

		public DateTime PeriodStartDate { get; private set; }

		public DateTime PeriodEndDate { get; private set; }

		public XElement SegmentElement { get; private set; }

		public XElement ScenarioElement { get; private set; }

		/// <summary>
		/// Elements are matched by local name; a forever period leaves all dates unset.
		/// </summary>
		public Context(XElement contextElement)
		{
			Id = (string)contextElement.Attribute("id");
			XElement period = Child(contextElement, "period");
			XElement instant = Child(period, "instant");
			IsInstantPeriod = instant != null;
			if (instant != null)
				InstantDate = XmlConvert.ToDateTime(instant.Value.Trim(), XmlDateTimeSerializationMode.Unspecified);
			XElement startDate = Child(period, "startDate");
			XElement endDate = Child(period, "endDate");
			if (startDate != null && endDate != null)
			{
				PeriodStartDate = XmlConvert.ToDateTime(startDate.Value.Trim(), XmlDateTimeSerializationMode.Unspecified);
				PeriodEndDate = XmlConvert.ToDateTime(endDate.Value.Trim(), XmlDateTimeSerializationMode.Unspecified);
			}
			SegmentElement = Child(Child(contextElement, "entity"), "segment");
			ScenarioElement = Child(contextElement, "scenario");
		}

		private static XElement Child(XElement parent, string localName)
		{
			return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
		}
	}
}
