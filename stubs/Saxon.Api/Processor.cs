// Stands in for Saxon-HE for .NET (Saxon.Api): Processor, DocumentBuilder, XPathCompiler,
// XPathExecutable, XPathSelector and DynamicError, evaluating XPath 2.0 with the XPath2
// package (Wmhelp.XPath2) over System.Xml documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Wmhelp.XPath2;

namespace Saxon.Api
{
	public class Feature<T>
	{
		public static readonly Feature<string> STRIP_WHITESPACE = new Feature<string>("strip-whitespace");
		internal readonly string Name;
		private Feature(string name) { Name = name; }
	}

	public class Processor
	{
		/// <summary>The processor whose evaluation runs on this thread: extension functions are looked up on it.</summary>
		[ThreadStatic]
		internal static Processor Current;

		static Processor()
		{
			FunctionDispatcher.RegisterBuiltIns();
		}

		private readonly List<ExtensionFunctionDefinition> _functions = new List<ExtensionFunctionDefinition>();
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		public XmlResolver XmlResolver { get; set; }

		public DocumentBuilder NewDocumentBuilder() => new DocumentBuilder(this);

		public XPathCompiler NewXPathCompiler() => new XPathCompiler(this);

		public void SetProperty<T>(Feature<T> feature, T value)
		{
			_properties[feature.Name] = value;
		}

		internal bool StripWhitespace => _properties.TryGetValue("strip-whitespace", out object v) && "all".Equals(v);

		public void RegisterExtensionFunction(ExtensionFunctionDefinition function)
		{
			lock (_functions)
				_functions.Add(function);
			FunctionDispatcher.Register(function);
		}

		/// <summary>The last definition registered with that name and an arity range holding the arity.</summary>
		internal ExtensionFunctionDefinition FindFunction(string uri, string local, int arity)
		{
			lock (_functions)
				return _functions.FindLast(f => f.FunctionName.Uri == uri && f.FunctionName.LocalName == local
					&& f.MinimumNumberOfArguments <= arity && arity <= f.MaximumNumberOfArguments);
		}
	}

	public class DocumentBuilder
	{
		private readonly Processor _processor;
		internal DocumentBuilder(Processor processor) { _processor = processor; }

		/// <summary>
		/// Copies the node into a new document (an element becomes the document's child) and keeps the
		/// namespaces in scope on the original element.
		/// </summary>
		public XdmNode Build(XmlNode node)
		{
			var doc = new XmlDocument { PreserveWhitespace = true };
			if (node is XmlDocument source)
			{
				foreach (XmlNode child in source.ChildNodes)
					if (child.NodeType != XmlNodeType.XmlDeclaration && child.NodeType != XmlNodeType.DocumentType)
						doc.AppendChild(doc.ImportNode(child, true));
			}
			else
			{
				XmlNode copy = doc.AppendChild(doc.ImportNode(node, true));
				if (copy is XmlElement element)
				{
					foreach (var ns in node.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.ExcludeXml))
					{
						string attribute = ns.Key.Length == 0 ? "xmlns" : "xmlns:" + ns.Key;
						if (!element.HasAttribute(attribute))
							element.SetAttribute(attribute, ns.Value);
					}
				}
			}
			if (_processor.StripWhitespace)
				foreach (XmlNode ws in doc.SelectNodes("//text()[normalize-space()='']").Cast<XmlNode>().ToList())
					ws.ParentNode.RemoveChild(ws);
			return new XdmNode(doc.CreateNavigator());
		}

		public XdmNode Build(Uri uri)
		{
			var doc = new XmlDocument { PreserveWhitespace = !_processor.StripWhitespace, XmlResolver = _processor.XmlResolver ?? new XmlUrlResolver() };
			doc.Load(uri.AbsoluteUri);
			return new XdmNode(doc.CreateNavigator());
		}
	}

	public class XPathCompiler
	{
		private readonly Processor _processor;
		private readonly XmlNamespaceManager _namespaces = new XmlNamespaceManager(new NameTable());
		private readonly List<QName> _variables = new List<QName>();

		internal XPathCompiler(Processor processor) { _processor = processor; }

		public string BaseUri { get; set; }

		/// <summary>The xml and xmlns prefixes are bound already.</summary>
		public void DeclareNamespace(string prefix, string uri)
		{
			if (prefix != "xml" && prefix != "xmlns")
				_namespaces.AddNamespace(prefix, uri);
		}

		public void DeclareVariable(QName name)
		{
			if (!_variables.Contains(name))
				_variables.Add(name);
		}

		/// <summary>Static errors (syntax, unknown function or prefix) are thrown here.</summary>
		public XPathExecutable Compile(string source)
		{
			var executable = new XPathExecutable(_processor, source, _namespaces, _variables.ToList());
			executable._first = executable.CompileExpression();
			return executable;
		}
	}

	public class XPathExecutable
	{
		private readonly Processor _processor;
		private readonly string _source;
		private readonly XmlNamespaceManager _namespaces;
		private readonly List<QName> _variables;
		/// <summary>Compiled by Compile to find static errors, and given to the first Load.</summary>
		internal XPath2Expression _first;

		internal XPathExecutable(Processor processor, string source, XmlNamespaceManager namespaces, List<QName> variables)
		{
			_processor = processor;
			_source = source;
			_namespaces = new XmlNamespaceManager(namespaces.NameTable);
			foreach (var ns in namespaces.GetNamespacesInScope(XmlNamespaceScope.Local))
				_namespaces.AddNamespace(ns.Key, ns.Value);
			_variables = variables;
		}

		/// <summary>Each selector gets its own compiled expression: one XPath2 expression is not safe to share.</summary>
		public XPathSelector Load()
		{
			return new XPathSelector(_processor, System.Threading.Interlocked.Exchange(ref _first, null) ?? CompileExpression(), _variables);
		}

		internal XPath2Expression CompileExpression()
		{
			try
			{
				return XPath2Expression.Compile(_source, _namespaces);
			}
			catch (XPath2Exception e)
			{
				throw new DynamicError(XPathSelector.SaxonMessage(e), e);
			}
		}
	}

	public class XPathSelector : IEnumerable<XdmItem>
	{
		private readonly Processor _processor;
		private readonly XPath2Expression _expression;
		private readonly List<QName> _declared;
		private readonly Dictionary<XmlQualifiedName, XdmValue> _values = new Dictionary<XmlQualifiedName, XdmValue>();

		internal XPathSelector(Processor processor, XPath2Expression expression, List<QName> declared)
		{
			_processor = processor;
			_expression = expression;
			_declared = declared;
		}

		public XdmItem ContextItem { get; set; }

		public void SetVariable(QName name, XdmValue value)
		{
			_values[name.ToXmlQualifiedName()] = value;
		}

		public XdmValue Evaluate() => Run(XdmValue.Wrap);

		public XdmItem EvaluateSingle()
		{
			XdmValue value = Evaluate();
			return value.Count == 0 ? null : value.GetList()[0];
		}

		public bool EffectiveBooleanValue() => Run(CoreFuncs.GetBooleanValue);

		public IEnumerator<XdmItem> GetEnumerator() => Evaluate().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>Evaluates on this thread with the selector's processor, and takes the result before it leaves.</summary>
		private T Run<T>(Func<object, T> take)
		{
			foreach (QName name in _declared)
				if (!_values.ContainsKey(name.ToXmlQualifiedName()))
					throw new DynamicError("No value has been supplied for variable $" + name);
			Processor saved = Processor.Current;
			Processor.Current = _processor;
			try
			{
				var variables = _values.ToDictionary(v => v.Key, v => v.Value.ToXPath2());
				IContextProvider provider = ContextItem == null ? null : new NodeProvider(ContextItem.ToXPathItem());
				return take(_expression.Evaluate(provider, variables));
			}
			catch (XPath2Exception e)
			{
				throw new DynamicError(SaxonMessage(e), e);
			}
			finally
			{
				Processor.Current = saved;
			}
		}

		/// <summary>XPath2's message in the wording callers match on where Saxon's differs.</summary>
		internal static string SaxonMessage(XPath2Exception e)
		{
			Match date = Regex.Match(e.Message, @"^Input string ""?(-?\d+-(\d+)-(\d+))""? has invalid format for type xs:date");
			if (date.Success && (date.Groups[2].Length == 1 || date.Groups[3].Length == 1))
				return $"Invalid date \"{date.Groups[1].Value}\" ({(date.Groups[2].Length == 1 ? "Month" : "Day")} must be two digits)";
			return e.Message;
		}
	}

	public class DynamicError : Exception
	{
		public DynamicError(string message) : base(message) { }
		internal DynamicError(string message, Exception innerException) : base(message, innerException) { }
	}
}
