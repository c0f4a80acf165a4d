/*
 * Keeps facts whose concept matches one of the filter's qnames. Literal qnames are read at
 * construction. Qname expressions are stored and evaluated on each call against the variable set.
 * Each name is resolved to a namespace and looked up in the DTS. The matching facts for each name
 * are unioned, or intersected under Complement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public class ConceptNameFilter : ConceptCoverFilter
	{
		private List<string> conceptNameValues;
		public List<string> ConceptNameValues
		{
			get
			{
				return conceptNameValues;
			}
			set
			{
				conceptNameValues = value;
			}
		}
		private List<string> conceptNameExpressions;
		public ConceptNameFilter(Resource resource, VariableSet variableSet, DTS dts) : base(resource, dts)
		{
			ResourceName = resource.ResourceXElement.Name.LocalName;
			_genLink = resource.ExtendedLinkParent.ExtendedLinkRole.ToString();
			conceptNameValues = new List<string>();
			conceptNameExpressions = new List<string>();
			// Descendants named qname or qnameExpression are collected at any depth under the
			// resource.
			foreach (XElement conceptNameOwnValue in resource.ResourceXElement.Descendants().Where((d) => { return d.Name.LocalName.Equals("qname"); }))
			{
				string val = conceptNameOwnValue.Value;
				val = val.TrimEnd().TrimStart();
				val = Regex.Replace(val, @"\s+", @" ");
				conceptNameValues.Add(val);
			}

			foreach (XElement conceptNameValueFromExpression in resource.ResourceXElement.Descendants().Where((d) => { return d.Name.LocalName.Equals("qnameExpression"); }))
			{
				string expr = conceptNameValueFromExpression.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				conceptNameExpressions.Add(expr);
			}
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			this.dts = dts;
			List<FactItem> results = null;
			var conceptNamesToFind = new List<string>(ConceptNameValues);
			if (conceptNameExpressions.Any())
			{
				foreach (var expr in conceptNameExpressions)
				{
					conceptNamesToFind.Add(EvaluateExpression<string>(expr, variableSet, null, null));
				}
			}

			foreach (string conceptName in conceptNamesToFind)
			{
				// The variable named localName receives GetPrefix's result and drives the
				// namespace lookup. The variable named prefix receives GetLocalName's result and
				// becomes the qualified name's name part.
				string localName = conceptName.GetPrefix();
				string prefix = conceptName.GetLocalName();
				// Without a prefix, the target namespace of the document holding the variable
				// set's link is used.
				string ns = variableSet.ParentLink.ParentDocument.TargetNamespace;

				if (localName != null && !localName.Equals(string.Empty))
				{
					ns = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(localName);
					if (string.IsNullOrEmpty(ns))
					{
						// Prefixes unknown to that document fall back to the DTS namespace
						// manager.
						ns = dts.NamsepaceManager.LookupNamespace(localName);
					}
				}
				XmlQualifiedName qname = new XmlQualifiedName(prefix, ns);

				var relatedConcept = dts.GetConceptByQname(qname);
				if (relatedConcept != null)
				{

					IEnumerable<FactItem> related;
					// With Complement each name yields all facts except its own concept, and the
					// results are intersected, so only facts matching none of the names pass.
					if (Complement)
					{
						related = itemsToFilter.Where((t) =>
						{
							return !t.Concept.Qname.Equals(relatedConcept.Qname);
						});
					}
					else
					{
						related = itemsToFilter.Where((t) =>
						{
							return t.Concept.Qname.Equals(relatedConcept.Qname);
						});
					}
					// Without Complement, an empty match is skipped so it cannot set the first
					// result. Under Complement every match set is applied. For names A and B over
					// facts a, b, c, the result is {a, b} normally and {c} when complemented.
					if (related.Any() || Complement)
					{
						if (results != null)
						{
							results = Complement ? results.Intersect(related).ToList() : results.Union(related).ToList();

						}
						else
						{
							results = related.ToList();
						}
					}
				}
				else
				{
					// Names that do not resolve to a concept are logged at info level and skipped.
					// If none resolve, results stays null and an empty list is returned.
					log.Info("Не найден концепт " + conceptName);
				}
			}
			if (results != null)
				return results.ToList();
			else
				return new List<FactItem>();
		}
	}
}
