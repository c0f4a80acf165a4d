/*
 * Compiles one XPath 2.0 expression with Saxon and evaluates it against XBRL context items, then
 * converts the result into the .NET type the caller asks for. The constructor collects the
 * variable names in the expression text, declares the namespaces and those variables on a
 * compiler, and keeps one loaded selector that every later evaluation reuses. Each evaluation
 * clears any earlier variable bindings, binds the new ones, and sets the context item only when
 * the context object changes. Results are cached per context, but only for expressions that have
 * no variables. A few known Saxon errors are handled by retrying with adjusted input instead of
 * failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Saxon.Api;
using XbrlConverter.Assertion.Utilities;


namespace XbrlConverter.Assertion.Expression
{
    public class XPath2Expression : IExpression
    {
        
        /// <summary>
        /// Raw expression text; the compiler receives it only after the InsertXsdate and
        /// CheckSelectorExpression rewrites.
        /// </summary>
        protected string _expression;
		/// <summary>
		/// An empty string means no base URI is set on the compiler.
		/// </summary>
		protected string _baseURI= "";
		protected List<string> _variableNames;
        protected Processor _processor;
        /// <summary>
        /// Compiled and loaded once in GetSelector, then reused by every evaluation, so variable
        /// bindings and the context item carry over between calls until they are reset.
        /// </summary>
        protected XPathSelector _selector;
        protected XPathCompiler _compiler;
        /// <summary>
        /// Results cache keyed by context object; it is filled only when the expression has no
        /// variables, because otherwise the result also depends on the bindings.
        /// </summary>
        protected Dictionary<IExpressionContext, XdmValue> _results = new Dictionary<IExpressionContext, XdmValue>();
        protected Dictionary<string, string> _namespaces;
        /// <summary>
        /// The context most recently applied to the selector, compared by reference so the context
        /// item is not rebuilt for repeated calls.
        /// </summary>
        private IExpressionContext context;

        public XPath2Expression(Processor processor, Dictionary<string, string> namespaces, string expression,string baseURI = "")

        {
            _expression = expression;
            _namespaces = namespaces;
            _processor = processor;
			_baseURI = baseURI;
            
            // Variable names are read from the text before compiling, because DeclareVariables
            // needs them before Compile can resolve any $name reference.
            _variableNames = expression.GetVaribles();
            GetSelector();
        }

        protected void GetSelector()
        {
            // A new compiler is created each time, so namespace and variable declarations always
            // start from an empty set.
            _compiler = _processor.NewXPathCompiler();
            if (_baseURI != "")
            {
				_compiler.BaseUri = _baseURI;
			}

            // Declarations must precede Compile; an undeclared prefix or variable makes
            // compilation fail.
            DeclareVariables();
            try
            {
                _selector = _compiler.Compile(_expression.InsertXsdate().CheckSelectorExpression()).Load();
            }
            catch (Exception ex)
            {
                // For this one concept-label type error, compilation is retried once with every
                // concept-label replaced by concept-label-string. Any other error is rethrown with
                // its stack trace kept.
                if (ex.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
                {
                    _selector = _compiler.Compile(_expression.Replace("concept-label", "concept-label-string").InsertXsdate().CheckSelectorExpression()).Load();
                } 
                else
                {
                    throw;}
                }
            }


        /// <summary>
        /// Namespaces are declared before variables, because a prefixed variable such as x:v needs
        /// the URI of x. A prefix that is not a key of _namespaces throws KeyNotFoundException from
        /// the dictionary indexer.
        /// </summary>
        protected void DeclareVariables()
        {
            foreach (var item in _namespaces.Keys)
            {
                _compiler.DeclareNamespace(item, _namespaces[item]);
            }
            foreach (var item in _variableNames)
            {
                string prefix = null;
                prefix = item.GetPrefix();
                if (prefix.Length > 0)
                {
                    _compiler.DeclareVariable(new QName(_namespaces[prefix], item));
                }
                else
                {
                    _compiler.DeclareVariable(new QName(item));
                }
            }
        }

        #region IExpression Members

        public bool HasVariables
        {
            get
            {
                // A null list gives a null comparison, which is false, so null counts as having no
                // variables.
                return _variableNames?.Count() > 0;
            }
        }

        /// <summary>
        /// Binds only the supplied variables whose names occur in the expression and ignores the
        /// others. A declared name with no matching entry keeps whatever value it already has on
        /// the selector.
        /// </summary>
        public void BindVariables(List<IExpressionVariable> expressionVariables)
        {
            string prefix = null;
            XdmValue value = null;
            foreach (var item in expressionVariables)
            {
                if (_variableNames.Contains(item.Name))
                {
                    prefix = item.Name.GetPrefix();
                    value = item.GetXdmValue();
                    if (prefix.Length > 0)
                    {
                        _selector.SetVariable(new QName(_namespaces[prefix], item.Name), value);
                    }
                    else
                    {
                        _selector.SetVariable(new QName(item.Name), value);
                    }
                }
            }
        }

		/// <summary>
		/// Resets every declared variable to the empty sequence so that values bound in an earlier
		/// evaluation cannot affect this one.
		/// </summary>
		public void ClearVariables() {
            string prefix = null;
            XdmValue value = XdmEmptySequence.INSTANCE;
            foreach (var item in _variableNames)
            {
                prefix = item.GetPrefix();
                if (prefix.Length > 0)
                {
                    _selector.SetVariable(new QName(_namespaces[prefix], item), value);
                }
                else
                {
                    _selector.SetVariable(new QName(item), value);
                }
            }
        }

		/// <summary>
		/// Matches Saxon messages saying that scenario() or segment(), with or without the xfi:
		/// prefix, received an atomic value where its first argument needs another item type.
		/// </summary>
		private static System.Text.RegularExpressions.Regex nodeExceptionPattern = new System.Text.RegularExpressions.Regex("The required item type of the first argument of (((xfi:)*scenario\\(\\))|((xfi:)*segment\\(\\)))* is .* the supplied value.* is an atomic value", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Steps: return a cached result when there are no variables, otherwise clear and rebind
        /// the variables, set the context item if the context changed, evaluate, handle two known
        /// dynamic errors by retrying, and cache the result when there are no variables.
        /// </summary>
        public XdmValue EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables=null)
        {

            XdmValue xdmValue = null;

            if (!HasVariables)
            {            
                // A cache hit returns before the selector is touched, so ContextItem and
                // this.context stay as they were.
                if (_results.TryGetValue(context, out xdmValue))
                {
                    return xdmValue;
                }
            }

            if (HasVariables)
            {
                ClearVariables();
            }

            if (HasVariables)
            {
                if (expressionVariables != null)
                {
                    BindVariables(expressionVariables);
                }
            }

            // Example: evaluating twice with the same context object calls GetXdmItem only once. A
            // different object with equal content still triggers a new GetXdmItem call.
            if (!Object.ReferenceEquals(this.context, context))
            {
                XdmItem item = context.GetXdmItem();
                _selector.ContextItem = item;
                this.context = context;
            }
            
            try
            {
                xdmValue = _selector.Evaluate();

            }
            catch (Saxon.Api.DynamicError dex)
            {

                // The names are taken from the error message. Each one is bound to an empty-string
                // atomic value and evaluation is retried once; a second failure propagates.
                if (dex.Message.StartsWith("No value has been supplied for variable"))
                {
                    List<string> names = dex.Message.GetVaribles();
                    List<IExpressionVariable> variables = new List<IExpressionVariable>();
                    foreach (var name in names)
                    {
                        // Wraps the empty string in an adapter so it can go through BindVariables
                        // like any other variable.
                        var variable = new XPath2ExpressionVariable<XPath2XdmValueAdapter>(name, new XPath2XdmValueAdapter(new XdmAtomicValue("")));
                        variables.Add(variable);
                    }
                    BindVariables(variables);
                    xdmValue = _selector.Evaluate();
                }
                else if (dex.Message.StartsWith("Required item type") && dex.Message.EndsWith("supplied value has item type xs:decimal"))
                {
                
                    // Applies to a decimal type mismatch. When variables were supplied, each
                    // FactItem variable is rebuilt as a new wrapper with the same name, value and
                    // BindAsSequence flag, other variables are passed through, and evaluation is
                    // retried once. Without variables the error is rethrown.
                    if (HasVariables)
                    {
                        if (expressionVariables != null)
                        {
                            List<IExpressionVariable> variables = new List<IExpressionVariable>();
                            foreach (var exprVar in expressionVariables)
                            {
                                XPath2ExpressionVariable<FactItem> xpath2ExpVar = (exprVar as XPath2ExpressionVariable<FactItem>);
                                if (xpath2ExpVar != null)
                                {
                                    XPath2ExpressionVariable<FactItem> variable = new XPath2ExpressionVariable<FactItem>(xpath2ExpVar.Name, xpath2ExpVar.Value, xpath2ExpVar.BindAsSequence); ;
                                    variables.Add(variable);
                                }
                                else
                                {
                                    variables.Add(exprVar);
                                }
                            }
                            // The selector is cleared before rebinding so no binding from the
                            // failed attempt remains.
                            ClearVariables();
                            BindVariables(variables);
                            xdmValue = _selector.Evaluate();
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }

            // Add cannot hit a duplicate key here, because a cached entry would already have been
            // returned at the top.
            if (!HasVariables)
            {
                _results.Add(context, xdmValue);
            }
            return xdmValue;
        }

        /// <summary>
        /// Evaluates through the untyped overload, then converts. Conversions use
        /// Convert.ChangeType, so the current thread culture affects number and date parsing.
        /// </summary>
        public T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables=null)
        {
            XdmValue xdmValue = null;

            try
            {
                xdmValue = EvaluateExpression(context, expressionVariables);

            }
            catch (Exception ex)
            {
                // A scenario() or segment() argument error is turned into an empty sequence, so
                // the caller gets false for bool and default(T) for other types. Any other
                // exception is rethrown.
                if (ex.Message != null && nodeExceptionPattern.IsMatch(ex.Message))
                    xdmValue = XdmEmptySequence.INSTANCE;
                else
                    throw ex;
            }

            #region Special Cases and Type Conversions
            // bool is handled before the empty check so that an empty sequence gives XPath's
            // effective boolean value, false, and not default(T) by accident. Example: the
            // sequence ("a") gives true, and (0) gives false.
            if (typeof(T) == typeof(bool))
            {
                // Wraps the value in the one-variable expression $vv1 and asks Saxon for its
                // effective boolean value, so XPath rules are used rather than Convert.ToBoolean.
                _compiler.DeclareVariable(new QName("vv1"));
                var selector2 = _compiler.Compile("$vv1").Load();

                selector2.SetVariable(new QName("vv1"), xdmValue);
                return (T)(Object)selector2.EffectiveBooleanValue();
            }

            // For non-bool T, an empty result returns null or zero, depending on T.
            if (xdmValue.Simplify is XdmEmptySequence)
			{
                return default(T);
            }

            XdmAtomicValue xdmAtomicValue = xdmValue.Simplify as XdmAtomicValue;
            if (xdmAtomicValue != null) 
            {
                // QName values are first turned into XmlQualifiedName. For string, its ToString
                // form is used, which is {namespace}local, or just local when there is no
                // namespace.
                var qname = xdmAtomicValue.Value as QName;
                if (qname != null)
                {
                    var xmlQualifiedName = qname.ToXmlQualifiedName();
                    if (typeof (T) == typeof (XmlQualifiedName))
                    {
                        return (T) (Object) xmlQualifiedName;
                    }
                    else if (typeof (T) == typeof (String))
                    {
                        return (T) (Object) xmlQualifiedName.ToString();
                    }
                    else
                    {
                        return (T) Convert.ChangeType(xmlQualifiedName, typeof (T));
                    }
                }
                // Other atomic values are converted from their .NET value. A failed conversion
                // throws InvalidCastException or FormatException to the caller.
                return (T)Convert.ChangeType(xdmAtomicValue.Value, typeof(T));
            }

            XdmNode xdmNode = xdmValue.Simplify as XdmNode;
            if (xdmNode != null)
            {
                // Only attribute, text and element nodes are converted through their string value.
                // Other node kinds, such as documents or comments, fall through to the ToString
                // conversion at the end.
                if (xdmNode.NodeKind.ToString() == "Attribute" ||
                    xdmNode.NodeKind.ToString() == "Text" ||
                    xdmNode.NodeKind.ToString() == "Element")
                {
                    return (T)Convert.ChangeType(xdmNode.StringValue, typeof(T));
                }
            }
            else
            {
                // Reached for a result that is neither one atomic value nor one node, which is
                // normally a sequence of several items.
                XdmValue xdmValues = xdmValue.Simplify;
                if (xdmValues != null)
                {
                    string val = "";
                    foreach (XdmItem itm in xdmValues.GetList())
                    {
                        val += " " + itm;
                    }
                    // Each item is prefixed with a space, and Substring(1) removes the first one.
                    // Example: the items 1, 2 and 3 become "1 2 3". Empty results never get here,
                    // because the empty check above returns first.
                    return (T)Convert.ChangeType(val.Substring(1), typeof(T));

                }
            }

			// Last resort: converts the value's ToString text to T.
			return (T)Convert.ChangeType(((Object)xdmValue).ToString(), typeof(T));

			#endregion
		}

        public List<string> GetExpressionVariableNames()
        {
            if (!HasVariables)
            {
                return new List<string>();
            }
            // Returns the internal list itself, so a caller that changes it also changes the names
            // used by BindVariables and ClearVariables.
            return _variableNames;
        }

        #endregion
    }
}
