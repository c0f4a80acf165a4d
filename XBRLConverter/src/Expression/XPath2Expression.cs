/*
 * Compiles one XPath expression string with Saxon and evaluates it against expression contexts.
 * The constructor first collects the variable names that the GetVaribles string extension finds in
 * the text. GetSelector then declares every namespace prefix and those variables on a new
 * compiler, compiles the text and loads one selector that later evaluations reuse.
 * EvaluateExpression binds the matching variables, sets the context item, runs the selector and
 * wraps the result in an XPath2Value. Results are cached per context only when the expression has
 * no variables. Two Saxon error messages, a missing variable value and a date part that is not two
 * digits, lead to a retry instead of a failure.
 */
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using XBRLConverter.Expression.Utilities;
using XBRLConverter.Expression.Functions;

namespace XBRLConverter.Expression
{
    public class XPath2Expression : IExpression
    {
        /**************************************************************
         * Data elements
         *************************************************************/

        protected string _expression;
        /// <summary>
        /// Qualified names parsed from the expression text at construction. They decide which
        /// variables are declared on the compiler, which supplied variables get bound, and whether
        /// results are cached.
        /// </summary>
        protected List<XmlQualifiedName> _variableNames;
        protected Processor _processor;

        /// <summary>
        /// The one loaded selector used by every normal evaluation. Its context item and any
        /// variable values set on it stay in place from one call to the next, so a later call
        /// without variables still sees the earlier bindings.
        /// </summary>
        protected XPathSelector _selector;
        protected XPathCompiler _compiler;
        protected XmlNamespaceManager _namespaces;
        /// <summary>
        /// Results keyed by context, filled only for expressions with no variables.
        /// XPath2ExpressionContext does not override Equals, so its instances match by reference.
        /// The context factory hands out one context object per XmlNode, which is what lets a
        /// repeated node hit this cache.
        /// </summary>
        protected Dictionary<IExpressionContext, XPath2Value> _results = new Dictionary<IExpressionContext, XPath2Value>();

        /**************************************************************
         * Constructor
         *************************************************************/ 

        public XPath2Expression(Processor processor, XmlNamespaceManager namespaces, string expression)
        {
            _expression = expression;
            _namespaces = namespaces;
            _processor = processor;
            // The variable names have to be set before GetSelector runs, because DeclareVariables
            // reads them and Saxon needs every variable declared on the compiler before Compile.
            _variableNames = GetVaribles(namespaces, expression);

            GetSelector();
        }

        /**************************************************************
         * Compiling the selector
         *************************************************************/ 

        protected void GetSelector()
        {
            // The compiler is kept in a field because EvaluateExpression compiles a one-off
            // selector with it when the date retry is needed.
            _compiler = _processor.NewXPathCompiler();
            DeclareVariables();
            
            try
            {
                // The text is compiled only after the InsertXsdate and CheckSelectorExpression
                // transforms. Any exception that neither branch below matches is rethrown. A
                // second compile failure inside either branch propagates unchanged.
                _selector = _compiler.Compile(_expression.InsertXsdate().CheckSelectorExpression()).Load();
            }
            catch (Exception e)
            {

                // On this concept-label error, every occurrence of concept-label in the raw
                // expression becomes concept-label-string, and the text is compiled again after
                // the same transforms.
                if ( e.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
                    _selector = _compiler.Compile(_expression.Replace("concept-label","concept-label-string").InsertXsdate().CheckSelectorExpression()).Load();
                else if (e.Message.StartsWith("Invalid date") && e.Message.EndsWith("must be two digits)"))
                {
                    // The rejected date is the text between the first two double quotes of the
                    // message. The whole expression is compiled again with that date zero-padded
                    // in place, e.g. "2015-1-5" becomes "2015-01-05". A value with
                    // fewer than three dash-separated parts throws IndexOutOfRangeException.
                    var firstIndex = e.Message.IndexOf('\"');
                    var secondIndex = e.Message.IndexOf('\"',firstIndex + 1);
                    var value = e.Message.Substring(firstIndex + 1, secondIndex - firstIndex - 1);
                    var arr = value.Split('-');
                    _selector = _compiler.Compile(_expression.InsertXsdate().CheckSelectorExpression().Replace(value, string.Format("{0}-{1}-{2}",arr[0],arr[1].PadLeft(2,'0'),arr[2].PadLeft(2,'0')))).Load();
                }
                else throw e;
            }
        }

        /// <summary>
        /// Get varibles in the expression
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        protected List<XmlQualifiedName> GetVaribles(XmlNamespaceManager namespaces, string expression)
        {
            var names = new List<XmlQualifiedName>();
            // Each name comes back as raw text from the string extension and is split into a
            // prefix and a local part here.
            var vars = expression.GetVaribles();
            foreach (var varname in vars)
            {
                XmlQualifiedName qname = null;
                string prefix = null;
                prefix = varname.GetPrefix();
                // A prefixed name takes its namespace URI from the manager. A prefix the manager
                // does not know gives a null from LookupNamespace. An unprefixed name gets no
                // namespace.
                if (prefix.Length > 0)
                    qname = new XmlQualifiedName(varname.GetLocalName(), namespaces.LookupNamespace(prefix));
                else qname = new XmlQualifiedName(varname);
                names.Add(qname);
            }
            return names;
        }

        /// <summary>
        /// Declare varibles
        /// </summary>
        protected void DeclareVariables()
        { 
            // Enumerating the manager yields prefixes. The empty default-namespace prefix is
            // skipped, so unprefixed names in the expression are not put into that namespace.
            foreach(string p in _namespaces)
            {
                if( p != null && p != string.Empty)
                {
                    _compiler.DeclareNamespace(p, _namespaces.LookupNamespace(p));
                }
            }

            foreach (XmlQualifiedName qname in _variableNames)
            {
                // The namespace is turned back into a prefix so that the declared QName carries
                // the same prefix the expression text uses.
                _compiler.DeclareVariable(new QName(_namespaces.LookupPrefix(qname.Namespace), qname.Namespace, qname.Name));
            }
        }

        /**************************************************************
         * Implement members access
         *************************************************************/

        public bool HasVariables
        {
            // This is false when the list is null as well as when it is empty, because the lifted
            // comparison null > 0 evaluates to false.
            get { return _variableNames?.Count() > 0; }
        }

        /// <summary>
        /// Binds the given expressionVariables to the XPath
        /// </summary>
        /// <param name="expressionVariables"></param>
        public void BindVariables(List<IExpressionVariable> expressionVariables)
        {
            XdmValue value = null;
            foreach(var expressionVariable in expressionVariables)
            {
                // Supplied variables whose names do not appear in the expression are ignored
                // rather than passed to Saxon. Saxon rejects values for variables that were never
                // declared.
                if( !_variableNames.Contains(expressionVariable.Name))
                {
                    continue;
                }
                value = expressionVariable.GetXdmValue(); 
                // The value comes from the variable's GetXdmValue, so it honours BindAsSequence:
                // only the first item is bound unless a sequence is requested.
                _selector.SetVariable(new QName(_namespaces.LookupPrefix(expressionVariable.Name.Namespace), expressionVariable.Name.Namespace, expressionVariable.Name.Name), value);
            }
        }

        /// <summary>
        /// Execute this expression
        /// </summary>
        /// <param name="context"></param>
        /// <param name="expressionVariables"></param>
        /// <returns></returns>
        public XPath2Value EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
        {
            XPath2Value retValue = null;
            // A variable-free expression gives the same result for the same context, so a cached
            // result is returned without evaluating again.
            if( ! HasVariables && _results.TryGetValue( context, out retValue))
            {
                return retValue;
            }

            // Variables are bound only when the caller supplies some. Otherwise the selector keeps
            // whatever values an earlier call bound.
            if( HasVariables && expressionVariables != null )  BindVariables(expressionVariables);
            XdmItem item = context.GetXdmItem();
            
            // The context item is the first child node that the context builds from its XmlNode.
            // It is set on the shared selector before each evaluation.
            _selector.ContextItem = item;
            try
            {
                retValue = new XPath2Value(_selector.Evaluate());
            }
            catch (Saxon.Api.DynamicError e)
            {
                if( e.Message.StartsWith("No value has been supplied for variable"))
                {
                    // The variable name is read out of Saxon's error text with the same parser
                    // used on the expression, and that variable is then bound to an empty-string
                    // atomic value.
                    var varnames = GetVaribles(_namespaces, e.Message);
                    var varsTmp = new List<IExpressionVariable>();
                    foreach( var varname in varnames)
                    {
                        // The name still passes through the filter in BindVariables, so only
                        // variables declared in this expression receive the empty string. The
                        // binding stays on _selector for later calls.
                        XPath2ExpressionVariable variable = new XPath2ExpressionVariable(varname, new XPath2XdmValueAdapter(new XdmAtomicValue("")));
                        varsTmp.Add(variable);
                    }
                    BindVariables(varsTmp);

                    retValue = new XPath2Value(_selector.Evaluate());
                }
                else if (e.Message.StartsWith("Invalid date") && e.Message.EndsWith("must be two digits)"))
                {
                    // This uses the same zero-padding as in GetSelector. Here a one-off selector
                    // is compiled and given the context item and the matching variables, and
                    // _selector is left unchanged.
                    var firstIndex = e.Message.IndexOf('\"');
                    var secondIndex = e.Message.IndexOf('\"', firstIndex + 1);
                    var value = e.Message.Substring(firstIndex + 1, secondIndex - firstIndex - 1);
                    var arr = value.Split('-');
                    var selector = _compiler.Compile(_expression.InsertXsdate().CheckSelectorExpression().Replace(value, string.Format("{0}-{1}-{2}", arr[0], arr[1].PadLeft(2, '0'), arr[2].PadLeft(2, '0')))).Load();
                    selector.ContextItem = item;
                    XdmValue v = null;
                    if (expressionVariables != null)
                    {
                        foreach (var expressionVariable in expressionVariables)
                        {
                            if (!_variableNames.Contains(expressionVariable.Name))
                            {
                                continue;
                            }
                            v = expressionVariable.GetXdmValue();
                            selector.SetVariable(new QName(_namespaces.LookupPrefix(expressionVariable.Name.Namespace), expressionVariable.Name.Namespace, expressionVariable.Name.Name), v);
                        }
                    }
                    retValue = new XPath2Value(selector.Evaluate());
                }
                else throw e;
            }

            // Add is reached only after TryGetValue missed for a variable-free expression, so the
            // key is never already present here.
            if ( ! HasVariables) _results.Add(context, retValue);
            
            return retValue;
        }

        public T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
        {
            var value = EvaluateExpression(context, expressionVariables);
            return value.GetResult<T>();
        }

        public List<XmlQualifiedName> GetExpressionVariableNames()
        {
            // When there are variables, the internal list itself is returned rather than a copy,
            // so any change a caller makes to it also changes this expression's bookkeeping.
            return this.HasVariables ? _variableNames : new List<XmlQualifiedName>();
        }
    }
}
