/*
 * Keeps facts whose concept type matches the filter's type qname. The type is given either
 * literally or through an expression evaluated at construction. Strict mode compares only the
 * concept's declared type name. Otherwise a match on the concept's XSD type string also counts,
 * and Complement inverts whichever test applies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public class ConceptDataTypeFilter : ConceptCoverFilter
	{
		private bool strict;
		public bool Strict
		{
			get
			{
				return strict;
			}
			set
			{
				strict = value;
			}
		}

		private string qName;
		public string QName
		{
			get
			{
				return qName;
			}
			set
			{
				qName = value;
			}
		}
		public ConceptDataTypeFilter(Resource resource, DTS dts) : base(resource, dts)
		{
			// bool.Parse accepts "true" or "false" ignoring case. A missing strict attribute falls
			// back to an empty string, which makes the parse throw FormatException.
			strict = bool.Parse((string)resource.ResourceXElement.Attribute(XName.Get("strict")) ?? string.Empty);


			var qNameExpression = resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("type") && d.Name.LocalName.Equals("qnameExpression"); }).FirstOrDefault();
			if (qNameExpression != null)
			{
				string expr = qNameExpression.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				qName = EvaluateExpression<string>(expr, null, null, null);
			}

			// Read after the expression, so a literal qname overrides an evaluated one when both
			// exist.
			var qNameElement = resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("type") && d.Name.LocalName.Equals("qname"); }).FirstOrDefault();
			if (qNameElement != null)
			{
				string expr = qNameElement.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				qName = expr;
			}
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			this.dts = dts;
			List<FactItem> toReturn = new List<FactItem>();
			foreach (FactItem item in itemsToFilter)
			{
				// Only the part after the first colon is compared: "xbrli:monetaryItemType" gives
				// "monetaryItemType". A name without a colon gives IndexOf -1, so Substring(0)
				// keeps it whole.
				var localElementType = QName.Substring(QName.IndexOf(':') + 1);
				if (Strict)
				{
					if (Complement)
					{
						if (!item.Concept.Type.Name.Equals(localElementType))
						{
							toReturn.Add(item);
						}
					}
					else
					{
						if (item.Concept.Type.Name.Equals(localElementType))
						{
							toReturn.Add(item);
						}
					}
				}
				else
				{
					var elementType = item.Concept.XsdType.ToString();
					if (Complement)
					{
						// Complement here needs both comparisons to fail, the exact inverse of the
						// OR used when not complemented.
						if (!elementType.Equals(localElementType) && !item.Concept.Type.Name.Equals(localElementType))
						{
							toReturn.Add(item);
						}
					}
					else
					{
						if (elementType.Equals(localElementType) || item.Concept.Type.Name.Equals(localElementType))
						{
							toReturn.Add(item);
						}
					}
				}
			}

			return toReturn;
		}
	}
}
