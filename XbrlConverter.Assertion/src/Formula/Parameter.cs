/*
 * Represents a formula parameter read from a linkbase resource: its name, declared type from the
 * as attribute, select expression and required flag. Its value is computed lazily. The first read
 * of Value with nothing set evaluates select against the root of the shared instance document,
 * with variable values supplied by the owning variable set.
 */
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula
{
    public class Parameter : FormulaResource
    {
        private string name;
        private string select;
        private VariableSet variableSet;

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string Select
        {
            get => select;
            set => select = value;
        }


        private string typeParameter;
        public string TypeParameter
        {
            get => typeParameter;
            set => typeParameter = value;
        }


        private XdmValue value;
        public XdmValue Value
        {
            get
            {
                // Only a non-null result is cached, so a null result is recomputed on every read.
                // An explicitly set value skips evaluation, and an empty select returns the stored
                // value, which is null by default.
                if (value == null && !String.IsNullOrEmpty(select))
                {
                    //если не найдено value значит следует вычислить выражение
                    value = EvaluateExpression(select);
                }
                return value;
            }
            set => this.value = value;
        }

        private bool required;
        public bool Required
        {
            get => required;
            set => required = value;
        }

        public Parameter( Resource resource, VariableSet variableSet, string label = null ) : base(resource, label)
        {
            this.variableSet = variableSet;

            foreach (XAttribute attribute in resource.ResourceXElement.Attributes())
            {
                if (attribute.Name.LocalName.Equals ("name"))
                {
                    this.name = attribute.Value;
                }

                if (attribute.Name.LocalName.Equals ("as"))
                {
                    this.typeParameter = attribute.Value;
                }

                if (attribute.Name.LocalName.Equals ("select"))
                {
                    this.select = attribute.Value?.Replace("http://", "https://") ?? "";
                }

                if (attribute.Name.LocalName.Equals ("required"))
                {
                    // Boolean.Parse accepts only true or false, ignoring case and surrounding
                    // spaces; values such as 1 or 0 throw FormatException.
                    this.required = Boolean.Parse (attribute.Value);
                }
            }
        }

        protected XdmValue EvaluateExpression(string expression)
        {
            var exp = XPath2ExpressionFactory.Instance.GetExpression (expression, PathFile);
            return exp.EvaluateExpression(XPath2ExpressionContextFactory.Instance.GetExpressionContext(InstanceDocument.Instance.ThisXDocument.Root),
                variableSet.GetVariableVals4Expression(exp.GetExpressionVariableNames(), new List<IExpressionVariable>(), includeNoInstanceVariableValues: false)
            );
        }
    }
}
