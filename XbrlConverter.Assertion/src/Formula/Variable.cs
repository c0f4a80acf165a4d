/*
 * Wraps a linkbase resource as a formula variable. The constructor reads its bindAsSequence
 * attribute, and two accessors expose the resources and arcs of the enclosing extended link. The
 * fallback properties are only stored here. EvaluateExpression compiles an XPath expression
 * through the shared processor and returns its single result as text.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Saxon.Api;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula
{
    public class Variable : FormulaResource
    {
        private bool bindAsSequence;

        public bool BindAsSequence { get => bindAsSequence; set => bindAsSequence = value; }
        public string FallbackString { get; set; } = null;
        public decimal? FallbackValue { get; set; } = null;

        public Variable(Linkbase.Resource resource, string label = null) : base(resource, label)
        {
            foreach (var variableAttribute in resource.ResourceXElement.Attributes())
            {
                if (variableAttribute.Name.LocalName.Equals("bindAsSequence"))
                {
                    // "1" gives true and "0" gives false; any other text goes to bool.Parse, so
                    // "true" or "false" work and anything else throws a FormatException.
                    BindAsSequence = variableAttribute.Value.Trim() == "1" || (variableAttribute.Value.Trim() != "0" && bool.Parse(variableAttribute.Value));
                    return;
                }
            }
        }

        public List<Linkbase.Resource> GetLinkResources()
        {
            // If the resource or its parent link is null, a new empty list is returned instead of
            // null.
            return this._resource?.ExtendedLinkParent?.Resources ?? new List<Linkbase.Resource>();
        }

        public List<Linkbase.Arc> GetLinkArcs()
        {
            return this._resource?.ExtendedLinkParent?.Arcs ?? new List<Linkbase.Arc>();
        }

        protected string EvaluateExpression(string expression)
        {
            XPathCompiler compiler = XPath2Processor.Instance.Processor.NewXPathCompiler();
            // The empty sequence "()" returns an empty string without building a selector; a null
            // result below also ends as an empty string.
            if (expression == "()")
            {
                return string.Empty;
            }

            var selector = GetSelector(expression, compiler);
            return selector.EvaluateSingle()?.ToString() ?? string.Empty;
        }
    }
}
