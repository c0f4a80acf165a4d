/*
 * Keeps facts by the elements that enclose them in the instance document. The constructor reads
 * the ancestor name from the filter resource, either as a literal qname or by evaluating a qname
 * expression. EvaluateFilter then tests each fact element's ancestors against that name and
 * reverses the test when Complement is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{   
    public class AncestorFilter : Filter
    {
        /// <summary>
        /// Holds the ancestor QName text. It stays null if the resource has neither a qname nor a
        /// qnameExpression child under an element named ancestor.
        /// </summary>
        private string ancestor = null;
        /// <summary>
        /// ancestor
        /// </summary>
        public String Ancestor
        {
            get { return ancestor; }
            set { ancestor = value; }
        }
        public AncestorFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            var qnameAncestor = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("ancestor") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
            if (qnameAncestor != null)
            {
                string evalStr = qnameAncestor.Value;
                evalStr = evalStr.TrimEnd().TrimStart();
                evalStr = Regex.Replace(evalStr, @"\s+", " "); //with single space
                ancestor = evalStr;
            }

            // This lookup runs after the literal qname one, so when both are present the evaluated
            // expression replaces the literal value.
            var qnameExpAncestor = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("ancestor") && d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
            if (qnameExpAncestor != null)
            {
                string evalStr = qnameExpAncestor.Value;
                evalStr = evalStr.TrimEnd().TrimStart();
                evalStr = Regex.Replace(evalStr, @"\s+", " "); //replace with single space
                ancestor = EvaluateExpression<string>(evalStr, null, null, null);
            }

        }
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            var result = new List<FactItem>();
            foreach (var itemToFilter in itemsToFilter)
            {
                // Drops everything up to the first colon, so "xbrli:xbrl" becomes "xbrl". With no
                // colon, IndexOf gives -1 and the whole name is kept. Matching then uses the local
                // name only, so an ancestor with that name in any namespace counts.
                string ancestor = Ancestor.Substring(Ancestor.IndexOf(':') + 1);
                if (Complement)
                {
                    if (itemToFilter.FactElement.Ancestors().Where(a => a.Name.LocalName.Equals(ancestor)).Count() <= 0)
                        result.Add(itemToFilter);
                }
                else
                {
                    if (itemToFilter.FactElement.Ancestors().Where(a => a.Name.LocalName.Equals(ancestor)).Count() > 0)
                        result.Add(itemToFilter);
                }

            }
            return result;
        }
    }
}
