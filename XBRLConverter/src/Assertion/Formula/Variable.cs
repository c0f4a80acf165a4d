using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Saxon.Api;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Logging;
using XBRLConverter.XPath;
using XBRLConverter.XBRLDataModel;

namespace XBRLConverter.Assertion.Formula
{
    /// <summary>
    /// Variable class
    /// </summary>
    public class Variable : FormulaResource
    {
        /// <summary>
        /// Binds as sequence attribute (used to define variables of type seq(), sequence of item type)
        /// </summary>
        private bool bindAsSequence;
        public bool BindAsSequence
        {
            get { return bindAsSequence; }
            set { bindAsSequence = value; }
        }

        /// <summary>
        /// If variable is of type 'String' (i.e: seq(xs:string, ...)) and the sequence is empty the fallbackvalue is used for variable evaluation
        /// </summary>
        public string FallbackString { get; set; }

        /// <summary>
        /// If variable is of type 'Value' (i.e: seq(xs:numeric, ...)) and the sequence is empty the fallbackvalue is used for variable evaluation
        /// </summary>
        public int FallbackValue { get; set; }


        public Variable()
        {
        }

        /// <param name="resource"></param>
        public Variable(Resource resource, string label = null)
            : base(resource, label)
        {
            // Only the first attribute whose local name is bindAsSequence is read; the namespace
            // is ignored and later duplicates are skipped.
            foreach (var attribute in resource.ResourceXElement.Attributes())
            {
                if (attribute.Name.LocalName.Equals("bindAsSequence"))
                {
                    // The XML Schema forms "1" and "0" are read directly; other values go to
                    // Boolean.Parse, which accepts "true" or "false" (any case, trimmed).
                    BindAsSequence = attribute.Value.Trim() == "1" || (attribute.Value.Trim() != "0" && Boolean.Parse(attribute.Value));
                    break;
                }
            }

        }


        /// <summary>
        /// Returns list of resources which is linked to by the same variable effectivly the same linkrole 
        /// </summary>
        /// <returns></returns>
        public List<Resource> GetLinkResources()
        {
            // A variable without a resource or parent link gives a new empty list rather than
            // null, so callers can iterate without checks.
            return _resource?.ExtendedLinkParent?.Resources ?? new List<Resource>();
        }
        /// <summary>
        /// Returns list of arcs which is under the same link role as the variable
        /// </summary>
        /// <returns></returns>
        public List<Arc> GetLinkArcs()
        {
            // The same empty-list fallback applies to arcs when there is no resource or parent
            // link.
            return _resource?.ExtendedLinkParent?.Arcs ?? new List<Arc>();
        }

        /// <summary>
        /// Since this class will also be applied to variables with an xpath expression
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        protected string EvaluateExpression(string expression)
        {
            var xpath = XPath2Processor.Instance.Processor.NewXPathCompiler();

            // The literal empty sequence short-circuits to an empty string before any selector is
            // built, so no XPath evaluation runs for it.
            if (expression == "()") return string.Empty;

            var contextSelector = GetSelector(expression, xpath);

            // EvaluateSingle yields one item, so a multi-item result is reduced to its first item
            // as a string.
            return contextSelector.EvaluateSingle()?.ToString() ?? string.Empty;


        }


    }

    /// <summary>
    /// Contain the precomputed combination values and corresponding filter 
    /// </summary>
    public class VariableDependentFilterCombinationData
    {
        public VariableDependentFilter Filter;
        /// <summary>
        /// Index of the model variable this precomputed value belongs to.
        /// </summary>
        public int modelVariableIndex;
        /// <summary>
        /// XPath computed value
        /// </summary>
        public string modelValue;
    }
}
