/*
 * Holds one XDM value, built either from .NET values or from an evaluation result, and converts it
 * back to .NET types. Typed constructors wrap atomic values, and the date constructors type a
 * string through the shared XPath2Processor. GetResult<T> picks a path by target type and value
 * shape: the XPath effective boolean value for bool, default for empty, string conversion for
 * atomic values and for attribute or text nodes, and ToString for the rest.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XPath2ExpressionNet
{
	public class XPath2Value:IGetXdmValue
	{
		XPathCompiler _compiler;
		private XPathCompiler Compiler
		{
			get
			{
				// Created on first use and then reused; only the bool conversion compiles through
				// it.
				if (_compiler == null)
				{
					_compiler = XPath2Processor.Instance.Processor.NewXPathCompiler();
				}
				return _compiler;
			}
		}

		private XdmValue _value;
		public XPath2Value(XdmValue value) 
		{
			_value = value;
		}
		public XPath2Value(string value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(long value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(byte value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(decimal value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(float value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(double value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(bool value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(Uri value)
		{
			_value = new XdmAtomicValue(value);
		}

		public XPath2Value(XmlQualifiedName value)
		{
			// The prefix comes from the factory's shared namespace manager, looked up by the
			// namespace URI.
			var qName = new QName(XPath2ExpressionFactory.Instance.Namespaces.LookupPrefix(value.Namespace), value.Namespace, value.Name);
			_value = new XdmAtomicValue(qName);
		}
		

		public XPath2Value(IList<XdmItem> value)
		{
			_value = new XdmValue(value);
		}

		public XPath2Value(DateTime value)
		{
			// Any time of day is dropped, and the yyyy-MM-dd text is typed as xs:date.
			_value = new XdmAtomicValue(value.ToString("yyyy-MM-dd"), new QName("xs","http://www.w3.org/2001/XMLSchema", "date"), XPath2Processor.Instance.Processor);
		}

		public XPath2Value(string value, string xmlDateType)
		{
			// xmlDateType is a local name in the XML Schema namespace, such as dateTime or gYear.
			_value = new XdmAtomicValue(value, new QName("xs", "http://www.w3.org/2001/XMLSchema", xmlDateType), XPath2Processor.Instance.Processor);
		}
		public XdmValue Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public XdmValue GetXdmValue()
		{
			return _value;
		}

		public string GetString()
		{
			return GetResult<string>();
		}

		/// <summary>
		/// The QName result as an XmlQualifiedName; null when the result is not a single QName.
		/// </summary>
		public XmlQualifiedName GetXmlQName()
		{
			return ((Value.Simplify as XdmAtomicValue)?.Value as QName)?.ToXmlQualifiedName();
		}
		public T GetResult<T>()
		{
			if (typeof(T) == typeof(bool))
			{
				// vv1 is declared on the shared compiler at every bool conversion, and the value
				// is bound to it so Saxon computes the effective boolean value: empty gives false,
				// and a sequence starting with a node gives true.
				Compiler.DeclareVariable(new QName("vv1"));
				var selector = (Compiler.Compile("$vv1")).Load();

				selector.SetVariable(new QName("vv1"), Value);

				return (T)(object)selector.EffectiveBooleanValue();
			}
			else
			{
				if (Value.Simplify is XdmEmptySequence)
				{
					// Empty results give default(T), so 0 for int and null for string.
					return default(T);
				}
				XdmAtomicValue atomic = Value.Simplify as XdmAtomicValue;
				if (atomic != null)
				{
					var res = "";
					if ((atomic?.Value as QName) != null)
					{
						QName qName=atomic?.Value as QName;
						// A QName becomes its namespace URI, a colon and its local name.
						res = qName.Uri + ":" + qName.LocalName;
					}
					else
					{
						res = atomic?.Value?.ToString() ?? "";
					}
					if (typeof(T) == typeof(string))
					{
						return (T)(object)res;
					}
					// ChangeType here uses the current culture, unlike the node branch below,
					// which uses the invariant culture.
					return (T)Convert.ChangeType(res, typeof(T));
				}
				XdmNode node = Value.Simplify as XdmNode;
				if (node != null)
				{
					// Only attribute and text nodes convert through their string value; element,
					// document and other nodes, and multi-item sequences, fall through to
					// Value.ToString().
					if (node.NodeKind.ToString() == "Attribute" || node.NodeKind.ToString() == "Text")
					{
						if (typeof(T) == typeof(string))
						{
							return (T)(object)node.StringValue;
						}
						return (T)Convert.ChangeType(node.StringValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				return (T)Convert.ChangeType(Value.ToString(), typeof(T));
			}
		}

	}

}
