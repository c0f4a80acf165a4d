/*
 * Compiles one XPath 2.0 expression with Saxon and evaluates it against context items, retrying
 * when it meets either of two known error messages. The constructor resolves the expression's
 * variable names through the namespace manager. GetSelector then declares prefixes and variables
 * on a new compiler and loads one shared selector. Before each run, EvaluateExpression binds
 * variables and sets the context item on that selector. When the expression has no variables, it
 * caches results per context object. Each result is wrapped in an XPath2Value, and GetResult<T>
 * converts it to .NET types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Api;
using System.Xml.XPath;
using System.Xml;
using XPath2ExpressionNet.Utilities;

namespace XPath2ExpressionNet
{
	public class XPath2Expression : IExpression
	{
		protected string _expression;
		protected List<XmlQualifiedName> _variableNames;
		protected Processor _processor;

		protected XPathSelector _selector;

		protected XPathCompiler _compiler;
		protected XmlNamespaceManager _namespaces;
		protected string _baseUri;

		/// <summary>
		/// Per-context result cache, filled only for expressions without variables, since a result
		/// then depends on the context alone; keys compare as IExpressionContext objects.
		/// </summary>
		protected Dictionary<IExpressionContext, XPath2Value> _results = new Dictionary<IExpressionContext, XPath2Value>();
		public XPath2Expression(Processor processor, XmlNamespaceManager namespaces, string expression, string baseUri = "")
		{
			_expression = expression;
			_baseUri = baseUri;
			_namespaces = namespaces;
			_processor = processor;

			// Variable names must be known before GetSelector, because DeclareVariables reads them
			// while the compiler is being set up.
			_variableNames = GetVaribles(namespaces, expression);
			GetSelector();
		}

		protected void GetSelector()
		{
			_compiler = _processor.NewXPathCompiler();
			if (!string.IsNullOrEmpty(_baseUri))
				_compiler.BaseUri = _baseUri;
			// Declarations have to come before Compile, since Saxon resolves prefixes and variable
			// references at compile time.
			DeclareVariables();
			try
			{
				_selector = _compiler.Compile((_expression.InsertXsdate().CheckSelectorExpression())).Load();
			}
			catch (Exception e) when (e.Message.StartsWith("An untyped atomic value cannot be converted to a QName or NOTATION as required for the first argument of concept-label()"))
			{
				// Retry after the first compile fails with that message: every occurrence of
				// concept-label is renamed to concept-label-string before the same rewrites are
				// applied.
				_selector = (_compiler.Compile(_expression.Replace("concept-label", "concept-label-string").InsertXsdate().CheckSelectorExpression())).Load();
			}
			catch (Exception e) when (e.Message.StartsWith("Invalid date") && e.Message.EndsWith("must be two digits)"))
			{
				// The whole expression is compiled again with the repaired date literal in place of the bad one.
				_selector = (_compiler.Compile(WithRepairedDate(e.Message))).Load();
			}
		}

		/// <summary>
		/// The expression with the date literal that the error message quotes repaired: its year,
		/// month and day are split on '-' and month and day are zero-padded, so "2020-1-5" becomes
		/// "2020-01-05".
		/// </summary>
		private string WithRepairedDate(string message)
		{
			int nQuote = message.IndexOf('"');
			int n2ndQuote = message.IndexOf('"', nQuote + 1);
			// Takes the text between the first two double quotes in the message; with quotes at
			// positions 13 and 22 that is Substring(14, 8).
			string date = message.Substring(nQuote + 1, n2ndQuote - nQuote - 1);
			string[] components = date.Split('-');
			// The replacement runs on the rewritten expression, so it matches the text the
			// compiler saw, and it replaces every occurrence of the bad date text.
			return _expression.InsertXsdate().CheckSelectorExpression().Replace(date, $"{components[0]}-{components[1].PadLeft(2, '0')}-{components[2].PadLeft(2, '0')}");
		}
		protected List<XmlQualifiedName> GetVaribles(XmlNamespaceManager namespaces, string expression)
		{
			List<XmlQualifiedName> result = new List<XmlQualifiedName>();
			foreach (string variable in expression.GetVaribles())
			{
				XmlQualifiedName entry = null;
				string prefix = "";


				prefix = variable.GetPrefix();
				// A prefixed name such as p:x, with p mapped to a URI, becomes that URI plus the
				// local name x; an unprefixed name gets an empty namespace.
				if (prefix.Length > 0)
				{
					entry = new XmlQualifiedName(variable.GetLocalName(), namespaces.LookupNamespace(prefix));
				}
				else
				{
					entry = new XmlQualifiedName(variable);
				}
				result.Add(entry);
			}
			return result;
		}
		protected void DeclareVariables()
		{
			// Enumerating the manager yields prefixes; the empty default prefix is skipped, so
			// only named prefixes reach the compiler.
			foreach (string ns in _namespaces)
			{
				if (ns != null && ns != string.Empty)
				{
					_compiler.DeclareNamespace(ns, _namespaces.LookupNamespace(ns));
				}
			}
			foreach (XmlQualifiedName item in _variableNames)
			{
				// The prefix is looked up again from the namespace URI, so it is whichever prefix
				// the manager maps to that URI.
				_compiler.DeclareVariable(new QName(_namespaces.LookupPrefix(item.Namespace), item.Namespace, item.Name));
			}
		}
		/// <summary>
		/// Also false when the list is null, since the lifted comparison with null yields false.
		/// </summary>
		public bool HasVariables => _variableNames?.Count() > 0;
		public void BindVariables(List<IExpressionVariable> expressionVariables)
		{
			XdmValue value = null;
			foreach (IExpressionVariable variable in expressionVariables)
			{
				// Variables the expression does not mention are ignored; each bound value is set
				// on the shared selector.
				if (_variableNames.Contains(variable.Name))
				{
					value = variable.GetXdmValue();
					_selector.SetVariable(new QName(_namespaces.LookupPrefix(variable.Name.Namespace), variable.Name.Namespace, variable.Name.Name), value);
				}
			}
		}
		public XPath2Value EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
		{
			XPath2Value result = null;
			// Only variable-free expressions are served from the cache.
			if (!HasVariables && _results.TryGetValue(context, out result))
			{
				return result;
			}
			if (HasVariables && expressionVariables != null)
			{
				BindVariables(expressionVariables);
			}
			var item = context.GetXdmItem();
			_selector.ContextItem = item;

			try
			{
				result = new XPath2Value(_selector.Evaluate());
			}
			catch (DynamicError ex) when (ex.Message.StartsWith("No value has been supplied for variable"))
			{
				// The error text is scanned with the same name extraction used on the expression.
				// Each missing name is bound to an atomic value built from an empty string, and
				// evaluation runs once more.
				List<XmlQualifiedName> variables = GetVaribles(_namespaces, ex.Message);
				var testVariables = new List<IExpressionVariable>();
				foreach (var variable in variables)
				{
					var testVariable = new XPath2ExpressionVariable(variable, new XPath2XdmValueAdapter(new XdmAtomicValue("")), false);
					testVariables.Add(testVariable);
				}
				BindVariables(testVariables);

				result = new XPath2Value(_selector.Evaluate());
			}
			catch (DynamicError ex) when (ex.Message.StartsWith("Invalid date") && ex.Message.EndsWith("must be two digits)"))
			{
				// The date is rebuilt as in the compile-time retry, and the whole expression gets a
				// new selector with the same context item.
				XPathSelector testSelector = ( _compiler.Compile(WithRepairedDate(ex.Message))).Load();
				// Only this temporary selector gets the repaired date; _selector stays as
				// compiled, so the next call starts from it again.
				testSelector.ContextItem = item;

				XdmValue value = null;
				// Values are set directly on the temporary selector because BindVariables only
				// writes to _selector.
				foreach (IExpressionVariable variable in expressionVariables ?? new List<IExpressionVariable>())
				{
					if (_variableNames.Contains(variable.Name))
					{
						value = variable.GetXdmValue();
						testSelector.SetVariable(new QName(_namespaces.LookupPrefix(variable.Name.Namespace), variable.Name.Namespace, variable.Name.Name), value);
					}
				}

				result = new XPath2Value(testSelector.Evaluate());
			}
			if (!HasVariables)
			{
				// Reached only after a cache miss, so the key is new and Add does not meet a
				// duplicate.
				_results.Add(context, result);
			}
			return result;
		}
		public T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null)
		{
			return (EvaluateExpression(context, expressionVariables)).GetResult<T>() ;
		}
		public List<XmlQualifiedName> GetExpressionVariableNames()
		{
			if (!HasVariables)
			{
				return new List<XmlQualifiedName>();
			}
			// The internal list itself is returned, so changes made by the caller alter this
			// expression's names.
			return _variableNames;
		}
	}
}
