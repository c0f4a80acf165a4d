/*
 * Reads a concept custom-attribute filter from its resource. It takes the value attribute and the
 * attribute's qname, and evaluates expressions once at construction without a variable set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public class ConceptCustomAttributeFilter : ConceptCoverFilter
	{
		private string _valueAttr;
		public string Value
		{
			get
			{
				return _valueAttr;
			}
			set
			{
				_valueAttr = value;
			}
		}
		private string _qName;
		public string QName
		{
			get
			{
				return _qName;
			}
			set
			{
				_qName = value;
			}
		}
		public ConceptCustomAttributeFilter(Resource resource, DTS dts) : base(resource, dts)
		{
			_valueAttr = (string)resource.ResourceXElement.Attribute(XName.Get("value")) ?? string.Empty;
			if (!string.IsNullOrEmpty(_valueAttr))
			{
				// The value attribute is treated as an expression and replaced by its evaluated
				// string.
				_valueAttr = EvaluateExpression<string>(_valueAttr, null, null, null);
			}

			var qNameElement = resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("attribute") && d.Name.LocalName.Equals("qname"); }).FirstOrDefault();
			if (qNameElement != null)
			{
				string expr = qNameElement.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				_qName = expr;
			}


			// When both forms are present, the evaluated qnameExpression overwrites the literal
			// qname read above.
			var qNameExpression = resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("attribute") && d.Name.LocalName.Equals("qnameExpression"); }).FirstOrDefault();
			if (qNameExpression != null)
			{
				string expr = qNameExpression.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				_qName = EvaluateExpression<string>(expr, null, null, null);
			}

		}
		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			this.dts = dts;

			return new List<FactItem>();
		}
	}
}
