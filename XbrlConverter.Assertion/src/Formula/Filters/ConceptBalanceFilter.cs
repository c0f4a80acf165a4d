/*
 * Keeps facts whose concept balance equals the balance attribute. The Complement setting keeps
 * those whose balance differs instead.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public class ConceptBalanceFilter : ConceptCoverFilter
	{
		private string balance;
		public string Balance
		{
			get
			{
				return balance;
			}
			set
			{
				balance = value;
			}
		}

		public ConceptBalanceFilter(Resource resource, DTS dts) : base(resource, dts)
		{
			// A missing balance attribute gives an empty string, which then matches only concepts
			// whose BalanceString equals it exactly.
			balance = (string)resource.ResourceXElement.Attribute(XName.Get("balance")) ?? string.Empty;
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			this.dts = dts;
			List<FactItem> toReturn = new List<FactItem>();
			foreach (FactItem item in itemsToFilter)
			{
				if (Complement)
				{
					// "none" is matched against an empty BalanceString. Under Complement a concept
					// with balance "credit" passes a "none" filter, while one with no balance is
					// dropped.
					if (Balance == "none" ? item.Concept.BalanceString != "" : !item.Concept.BalanceString.Equals(Balance))
					{
						toReturn.Add(item);
					}
				}
				else
				{
					// Other values compare exactly. Balance "debit" keeps only concepts whose
					// BalanceString is "debit".
					if (Balance == "none" ? item.Concept.BalanceString == "" : item.Concept.BalanceString.Equals(Balance))
					{
						toReturn.Add(item);
					}
				}
			}

			return toReturn;
		}
	}
}
