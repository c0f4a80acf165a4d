// Stands in for Saxon-HE for .NET (Saxon.Api): the XDM value classes the code calls
// (XdmValue, XdmItem, XdmAtomicValue, XdmNode, XdmEmptySequence, QName, the enumerators),
// holding XPath2 (Wmhelp.XPath2) typed values and System.Xml navigators.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Wmhelp.XPath2;
using Wmhelp.XPath2.Value;

namespace net.sf.saxon.om
{
	// Stands in for Saxon-HE's net.sf.saxon.om: what Unwrap() gives; Equals is XPath value equality.
	public interface Sequence { }
	public interface Item : Sequence { }
}

namespace Saxon.Api
{
	public enum XdmAxis { Attribute, Child, Descendant, Namespace }

	public interface IXdmEnumerator : IEnumerator<XdmItem> { }

	public class EmptyEnumerator : IXdmEnumerator
	{
		public static readonly EmptyEnumerator INSTANCE = new EmptyEnumerator();
		public XdmItem Current => null;
		object IEnumerator.Current => null;
		public bool MoveNext() => false;
		public void Reset() { }
		public void Dispose() { }
	}

	public class EmptyEnumerator<T> : IEnumerator<T>
	{
		public static readonly EmptyEnumerator<T> INSTANCE = new EmptyEnumerator<T>();
		public T Current => default(T);
		object IEnumerator.Current => null;
		public bool MoveNext() => false;
		public void Reset() { }
		public void Dispose() { }
	}

	internal class XdmListEnumerator : IXdmEnumerator
	{
		private readonly IList<XdmItem> _items;
		private int _pos = -1;
		public XdmListEnumerator(IList<XdmItem> items) { _items = items; }
		public XdmItem Current => _items[_pos];
		object IEnumerator.Current => Current;
		public bool MoveNext() => ++_pos < _items.Count;
		public void Reset() { _pos = -1; }
		public void Dispose() { }
	}

	public class XdmValue : IEnumerable<XdmItem>
	{
		private readonly List<XdmItem> _items;

		protected XdmValue() { }

		public XdmValue(IEnumerable items)
		{
			_items = new List<XdmItem>();
			foreach (object o in items)
			{
				if (o is XdmItem item) _items.Add(item);
				else if (o is XdmValue value) _items.AddRange(value.GetList());
			}
		}

		public virtual int Count => _items.Count;

		public virtual List<XdmItem> GetList() => _items;

		public virtual IXdmEnumerator GetEnumerator() => new XdmListEnumerator(GetList());
		IEnumerator<XdmItem> IEnumerable<XdmItem>.GetEnumerator() => GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>The empty sequence, the single item, or the value itself.</summary>
		public XdmValue Simplify
		{
			get
			{
				switch (Count)
				{
					case 0: return XdmEmptySequence.INSTANCE;
					case 1: return GetList()[0];
					default: return this;
				}
			}
		}

		public virtual net.sf.saxon.om.Sequence Unwrap() => new Unwrapped(GetList());

		public override string ToString() => string.Join(" ", GetList().Select(i => i.ToString()));

		/// <summary>An XPath2 result (iterator, navigator or typed value) as an XDM value.</summary>
		internal static XdmValue Wrap(object raw)
		{
			var items = new List<XdmItem>();
			if (raw is XPath2NodeIterator iter)
			{
				foreach (XPathItem i in iter.Clone())
					items.Add(WrapItem(i));
			}
			else if (raw is XPathItem xi)
				items.Add(WrapItem(xi));
			else if (raw != null && raw != Undefined.Value)
				items.Add(new XdmAtomicValue(raw, true));
			if (items.Count == 0) return XdmEmptySequence.INSTANCE;
			if (items.Count == 1) return items[0];
			return new XdmValue(items);
		}

		internal static XdmItem WrapItem(XPathItem i)
		{
			if (i is XPathNavigator nav) return new XdmNode(nav.Clone());
			return new XdmAtomicValue(((XPath2Item)i).TypedValue, true);
		}

		/// <summary>The value as XPath2 takes it for a variable or an argument.</summary>
		internal object ToXPath2()
		{
			var items = GetList();
			if (items.Count == 0) return EmptyIterator.Shared;
			if (items.Count == 1 && items[0] is XdmAtomicValue a) return a.Raw;
			return new NodeIterator(items.Select(i => i.ToXPathItem()).ToList());
		}
	}

	/// <summary>Result of Unwrap(): Equals compares items as XPath eq (nodes by identity).</summary>
	internal class Unwrapped : net.sf.saxon.om.Item
	{
		private readonly IList<XdmItem> _items;
		public Unwrapped(IList<XdmItem> items) { _items = items; }

		public override bool Equals(object obj)
		{
			var other = obj as Unwrapped;
			if (other == null || other._items.Count != _items.Count) return false;
			for (int i = 0; i < _items.Count; i++)
			{
				XdmItem a = _items[i], b = other._items[i];
				if (a is XdmNode || b is XdmNode)
				{
					if (!a.Equals(b)) return false;
					continue;
				}
				try
				{
					if (CoreFuncs.OperatorEq(((XdmAtomicValue)a).Raw, ((XdmAtomicValue)b).Raw) != CoreFuncs.True) return false;
				}
				catch (XPath2Exception)
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode() => _items.Count;
	}

	public abstract class XdmItem : XdmValue
	{
		public override int Count => 1;
		public override List<XdmItem> GetList() => new List<XdmItem> { this };
		public abstract bool IsAtomic();
		public abstract string GetStringValue();
		public override net.sf.saxon.om.Item Unwrap() => new Unwrapped(GetList());
		internal abstract XPathItem ToXPathItem();
	}

	public class XdmEmptySequence : XdmValue
	{
		public static readonly XdmEmptySequence INSTANCE = new XdmEmptySequence();
		private XdmEmptySequence() : base(new List<XdmItem>()) { }
	}

	public class XdmAtomicValue : XdmItem
	{
		private const string XS = "http://www.w3.org/2001/XMLSchema";
		/// <summary>The XPath2 typed value (Integer, decimal, double, float, bool, string, QNameValue, AnyUriValue, DateValue ...).</summary>
		internal readonly object Raw;

		internal XdmAtomicValue(object raw, bool xpath2Value)
		{
			Raw = raw is int || raw is long || raw is short || raw is byte || raw is sbyte || raw is uint || raw is ushort || raw is ulong
				? Integer.ToInteger(raw) : raw;
		}

		public XdmAtomicValue(string value) { Raw = value; }
		public XdmAtomicValue(long value) { Raw = new Integer(value); }
		public XdmAtomicValue(decimal value) { Raw = value; }
		public XdmAtomicValue(double value) { Raw = value; }
		public XdmAtomicValue(float value) { Raw = value; }
		public XdmAtomicValue(bool value) { Raw = value; }
		public XdmAtomicValue(Uri value) { Raw = new AnyUriValue(value); }
		public XdmAtomicValue(QName value) { Raw = new QNameValue(value.Prefix, value.LocalName, value.Uri, new NameTable()); }

		/// <summary>The lexical form cast to the built-in type named; a bad lexical form throws.</summary>
		public XdmAtomicValue(string lexicalForm, QName type, Processor processor)
		{
			var nsmgr = new XmlNamespaceManager(new NameTable());
			nsmgr.AddNamespace("xs", XS);
			var vars = new Dictionary<XmlQualifiedName, object> { { new XmlQualifiedName("v"), lexicalForm } };
			try
			{
				Raw = XPath2Expression.Compile($"xs:{type.LocalName}($v)", nsmgr).Evaluate(null, vars);
			}
			catch (XPath2Exception e)
			{
				throw new ArgumentException(XPathSelector.SaxonMessage(e), e);
			}
		}

		/// <summary>As Saxon gives it: long, decimal, double, float, bool, QName, Uri, else the string value.</summary>
		public object Value
		{
			get
			{
				switch (Raw)
				{
					case Integer i: return (long)i;
					case decimal _:
					case double _:
					case float _:
					case bool _:
						return Raw;
					case QNameValue q: return new QName(q.Prefix, q.NamespaceUri, q.LocalName);
					case AnyUriValue u: return new Uri(u.Value, UriKind.RelativeOrAbsolute);
					default: return ToString();
				}
			}
		}

		public override bool IsAtomic() => true;
		public override string GetStringValue() => XPath2Convert.ToString(Raw);
		public override string ToString() => GetStringValue();
		internal override XPathItem ToXPathItem() => new XPath2Item(Raw);
	}

	public class XdmNode : XdmItem
	{
		internal XPathNavigator Navigator;

		public XdmNode() { }
		internal XdmNode(XPathNavigator navigator) { Navigator = navigator; }

		public XmlNodeType NodeKind
		{
			get
			{
				switch (Navigator.NodeType)
				{
					case XPathNodeType.Root: return XmlNodeType.Document;
					case XPathNodeType.Element: return XmlNodeType.Element;
					case XPathNodeType.Attribute: return XmlNodeType.Attribute;
					case XPathNodeType.Comment: return XmlNodeType.Comment;
					case XPathNodeType.ProcessingInstruction: return XmlNodeType.ProcessingInstruction;
					case XPathNodeType.Namespace: return XmlNodeType.None;
					default: return XmlNodeType.Text;
				}
			}
		}

		/// <summary>Null for nodes without a name (document, text, comment, the default namespace).</summary>
		public QName NodeName
		{
			get
			{
				switch (Navigator.NodeType)
				{
					case XPathNodeType.Element:
					case XPathNodeType.Attribute:
						return new QName(Navigator.Prefix, Navigator.NamespaceURI, Navigator.LocalName);
					case XPathNodeType.ProcessingInstruction:
						return new QName(Navigator.LocalName);
					case XPathNodeType.Namespace:
						return Navigator.LocalName.Length == 0 ? null : new QName(Navigator.LocalName);
					default:
						return null;
				}
			}
		}

		public string StringValue => Navigator.Value;

		public string OuterXml => Navigator.OuterXml;

		/// <summary>Null when the attribute is absent.</summary>
		public string GetAttributeValue(QName name)
		{
			var nav = Navigator.Clone();
			return nav.MoveToAttribute(name.LocalName, name.Uri) ? nav.Value : null;
		}

		public IEnumerator<XdmNode> EnumerateAxis(XdmAxis axis) => Axis(axis, null).GetEnumerator();

		public IEnumerator<XdmNode> EnumerateAxis(XdmAxis axis, QName nodeName) => Axis(axis, nodeName).GetEnumerator();

		public IEnumerable<XdmNode> EnumerableOverAxis(XdmAxis axis) => Axis(axis, null);

		private IEnumerable<XdmNode> Axis(XdmAxis axis, QName name)
		{
			var nav = Navigator.Clone();
			switch (axis)
			{
				case XdmAxis.Attribute:
					if (nav.MoveToFirstAttribute())
						do { if (Matches(nav, name)) yield return new XdmNode(nav.Clone()); } while (nav.MoveToNextAttribute());
					break;
				case XdmAxis.Namespace:
					if (nav.MoveToFirstNamespace(XPathNamespaceScope.All))
						do { if (name == null || name.LocalName == nav.LocalName) yield return new XdmNode(nav.Clone()); } while (nav.MoveToNextNamespace(XPathNamespaceScope.All));
					break;
				case XdmAxis.Child:
					if (nav.MoveToFirstChild())
						do { if (Matches(nav, name)) yield return new XdmNode(nav.Clone()); } while (nav.MoveToNext());
					break;
				case XdmAxis.Descendant:
					foreach (XPathNavigator d in nav.SelectDescendants(XPathNodeType.All, false))
						if (Matches(d, name)) yield return new XdmNode(d.Clone());
					break;
			}
		}

		/// <summary>A name test matches nodes of the axis' principal kind (element, or attribute) with that name.</summary>
		private static bool Matches(XPathNavigator nav, QName name)
		{
			if (name == null) return true;
			return (nav.NodeType == XPathNodeType.Element || nav.NodeType == XPathNodeType.Attribute)
				&& nav.LocalName == name.LocalName && nav.NamespaceURI == name.Uri;
		}

		public override bool IsAtomic() => false;
		public override string GetStringValue() => Navigator.Value;
		public override string ToString() => Navigator.NodeType == XPathNodeType.Element || Navigator.NodeType == XPathNodeType.Root ? Navigator.OuterXml : Navigator.Value;
		internal override XPathItem ToXPathItem() => Navigator.Clone();

		/// <summary>Node identity: the same node reached twice is equal.</summary>
		public override bool Equals(object obj) => obj is XdmNode other && Navigator != null && other.Navigator != null && Navigator.IsSamePosition(other.Navigator);

		public override int GetHashCode() => Navigator?.UnderlyingObject != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Navigator.UnderlyingObject) : 0;
	}

	public sealed class QName
	{
		public static readonly QName XS_BOOLEAN = new QName("xs", XdmAtomicType.XS, "boolean");
		public static readonly QName XS_STRING = new QName("xs", XdmAtomicType.XS, "string");
		public static readonly QName XS_QNAME = new QName("xs", XdmAtomicType.XS, "QName");
		public static readonly QName XS_INTEGER = new QName("xs", XdmAtomicType.XS, "integer");

		public string Prefix { get; }
		public string Uri { get; }
		public string LocalName { get; }

		/// <summary>A name in no namespace.</summary>
		public QName(string local) : this("", "", local) { }

		/// <summary>The lexical name may carry a prefix (prefix:local).</summary>
		public QName(string uri, string lexical)
		{
			int colon = lexical.IndexOf(':');
			Prefix = colon < 0 ? "" : lexical.Substring(0, colon);
			LocalName = lexical.Substring(colon + 1);
			Uri = uri ?? "";
		}

		public QName(string prefix, string uri, string local)
		{
			Prefix = prefix ?? "";
			Uri = uri ?? "";
			LocalName = local;
		}

		public string ClarkName => Uri.Length == 0 ? LocalName : "{" + Uri + "}" + LocalName;

		public XmlQualifiedName ToXmlQualifiedName() => new XmlQualifiedName(LocalName, Uri);

		public override bool Equals(object obj) => obj is QName other && other.LocalName == LocalName && other.Uri == Uri;
		public override int GetHashCode() => ClarkName.GetHashCode();
		public override string ToString() => Prefix.Length == 0 ? LocalName : Prefix + ":" + LocalName;
	}
}
