/*
 * Compiles one XPath 2.0 expression text with Saxon and evaluates it against expression contexts.
 * The constructor collects the variable names, declares prefixes and variables on a fresh
 * compiler, and loads one selector that every evaluation reuses: clear variables, bind the
 * supplied ones, set the context item, run. Results of variable-free expressions are cached per
 * context, and the generic overload converts results to bool, string, XmlQualifiedName or other
 * types through Convert.ChangeType.
 */
using Saxon.Api;
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Resources;

using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Linkbase;

using log4net;

namespace XBRLConverter.Assertion.Expression {
    public class XPath2Expression : IExpression {
        protected string _expression;
        protected List<string> _variableNames;
        protected Processor _processor;
        /// <summary>
        /// Shared by every evaluation; each call overwrites its bindings and context item, so
        /// evaluations must not interleave.
        /// </summary>
        protected XPathSelector _selector;
        protected XPathCompiler _compiler;
        protected Dictionary<string, string> _namespaces;
        /// <summary>
        /// Filled only for variable-free expressions, whose result depends on the context alone;
        /// keyed by the context object.
        /// </summary>
        protected Dictionary<IExpressionContext, XdmValue> _results = new Dictionary<IExpressionContext, XdmValue>();

        /// <summary>
        /// Namespaces is held by reference, so prefixes added later are seen by the binding lookups
        /// but were never declared to the compiler; compile errors surface from this constructor.
        /// </summary>
        public XPath2Expression(Processor processor, Dictionary<string, string> namespaces, string expression) {
            _expression = expression;
            _namespaces = namespaces;
            _processor = processor;
            _variableNames = expression.GetVaribles();
            GetSelector();
        }

        protected void GetSelector() {
            _compiler = _processor.NewXPathCompiler();
            DeclareVariables();
            try {
                _selector = _compiler.Compile(_expression.InsertXsdate().CheckSelectorExpression()).Load();
            }
            catch (Exception e) {
                // On the concept-label QName error, the text is recompiled once with each
                // concept-label renamed to concept-label-string; a second failure propagates, and
                // any other error is rethrown.
                if (e.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()")) {

                    _selector = _compiler.Compile(_expression.Replace("concept-label", "concept-label-string").InsertXsdate().CheckSelectorExpression()).Load();
                }
                else {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Must run before Compile, which rejects undeclared prefixes and variables.
        /// </summary>
        protected void DeclareVariables() {
            foreach (string key in _namespaces.Keys) {
                _compiler.DeclareNamespace(key, _namespaces[key]);
            }

            foreach (string variableName in _variableNames) {
                string prefix = null;
                prefix = variableName.GetPrefix();
                // A prefixed name requires its prefix as a key of the namespaces dictionary,
                // otherwise the indexer throws KeyNotFoundException; GetPrefix must not return
                // null.
                if (prefix.Length > 0) {
                    _compiler.DeclareVariable(new QName(_namespaces[prefix], variableName));
                }
                else {
                    _compiler.DeclareVariable(new QName(variableName));
                }
            }
        }

        public bool HasVariables {
            get {
                // A null name list gives null > 0, which is false.
                return _variableNames?.Count() > 0;
            }
        }

        /// <summary>
        /// Binds only those variables whose Name exactly matches a collected name, prefix included,
        /// and skips the rest.
        /// </summary>
        public void BindVariables(List<IExpressionVariable> expressionVariables) {
            string prefix = null;
            XdmValue xdmValue = null;
            foreach (var variable in expressionVariables) {
                if (_variableNames.Contains(variable.Name)) {
                    prefix = variable.Name.GetPrefix();
                    xdmValue = variable.GetXdmValue();
                    if (prefix.Length > 0) {
                        _selector.SetVariable(new QName(_namespaces[prefix], variable.Name), xdmValue);
                    }
                    else {
                        _selector.SetVariable(new QName(variable.Name), xdmValue);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every declared variable to the empty sequence, so a value bound for an earlier
        /// call cannot carry into one that omits it.
        /// </summary>
        public void ClearVariables() {
            string prefix = null;
            XdmValue xdmValue = XdmEmptySequence.INSTANCE;
            foreach (var variableName in _variableNames) {
                prefix = variableName.GetPrefix();
                if (prefix.Length > 0) {
                    _selector.SetVariable(new QName(_namespaces[prefix], variableName), xdmValue);
                }
                else {
                    _selector.SetVariable(new QName(variableName), xdmValue);
                }
            }
        }

        public XdmValue EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null) {
            XdmValue result = null;
            if (!HasVariables && _results.TryGetValue(context, out result)) {
                return result;
            }
            if (HasVariables) {
                ClearVariables();
            }
            if (HasVariables && expressionVariables != null) {
                BindVariables(expressionVariables);
            }

            var item = context.GetXdmItem();
            _selector.ContextItem = item;

            try {
                result = _selector.Evaluate();
            }
            catch (DynamicError de) {
                // The names are pulled from the missing-variable message, each is bound to an
                // empty string, and evaluation runs once more; errors from that retry propagate.
                if (de.Message.StartsWith("No value has been supplied for variable")) {
                    var variableNames = de.Message.GetVaribles();
                    List<IExpressionVariable> variables = new List<IExpressionVariable>();
                    foreach (var variableName in variableNames) {
                        var aVar = new XPath2ExpressionVariable<XPath2XdmValueAdapter>(variableName, new XPath2XdmValueAdapter(new XdmAtomicValue("")), false);
                        variables.Add(aVar);
                    }
                    BindVariables(variables);
                    result = _selector.Evaluate();
                }
                else {
                    throw de;
                }
            }
            if (!HasVariables) {
                _results.Add(context, result);
            }
            return result;
        }

        public T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null) {
            XdmValue xdmValue = EvaluateExpression(context, expressionVariables);
            // A bool comes from binding the result to $vv1 and taking the effective boolean value
            // of "$vv1": an empty result gives false, a node-first sequence gives true, and a
            // single string gives true unless it is empty. vv1 is declared on the shared compiler
            // at every such call.
            if (typeof(T) == typeof(bool)) {
                _compiler.DeclareVariable(new QName("vv1"));
                var selector = _compiler.Compile("$vv1").Load();
                selector.SetVariable(new QName("vv1"), xdmValue);
                return (T)(object)selector.EffectiveBooleanValue();
            }

            // An empty result gives default(T), for example null or 0.
            if (xdmValue.Simplify is XdmEmptySequence) {
                return default(T);
            }

            XdmAtomicValue xdmAtomicValue = null;
            if ((xdmAtomicValue = xdmValue.Simplify as XdmAtomicValue) != null) {
                QName qname = null;
                // A QName becomes an XmlQualifiedName, which is returned as is, as its ToString
                // text, or through Convert.ChangeType.
                if ((qname = xdmAtomicValue.Value as QName) != null) {
                    XmlQualifiedName qualifiedName = qname.ToXmlQualifiedName();
                    if (typeof(T) == typeof(XmlQualifiedName)) {
                        return (T)(object)qualifiedName;
                    }
                    else if (typeof(T) == typeof(string)) {
                        return (T)(object)qualifiedName.ToString();
                    }

                    return (T)Convert.ChangeType(qualifiedName, typeof(T));
                }

                return (T)Convert.ChangeType(xdmAtomicValue.Value, typeof(T));
            }
            XdmNode xdmNode = null;
            if ((xdmNode = xdmValue.Simplify as XdmNode) != null) {
                // Attribute, text and element nodes convert their string value; other node kinds
                // reach the ToString fallback at the end.
                if (xdmNode.NodeKind.ToString() == "Attribute" || xdmNode.NodeKind.ToString() == "Text" || xdmNode.NodeKind.ToString() == "Element") {
                    return (T)Convert.ChangeType(xdmNode.StringValue, typeof(T));
                }
            }
            else if (xdmValue.Simplify != null) {
                string val = "";
                foreach (var item in xdmValue.Simplify.GetList()) {
                    val += item.ToString();
                }

                return (T)Convert.ChangeType(val, typeof(T));
            }
            return (T)Convert.ChangeType(xdmValue.ToString(), typeof(T));
        }

        public List<string> GetExpressionVariableNames() {
            if (!HasVariables) {
                return new List<string>();
            }
            // Returns the internal list itself, so changes made by a caller alter which variables
            // BindVariables and ClearVariables handle.
            return _variableNames;
        }
    }
}
