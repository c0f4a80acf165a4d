// Stands in for Saxon-HE for .NET (Saxon.Api): integrated extension functions. Each
// definition is registered in XPath2's (process-wide) FunctionTable through a dispatcher
// that finds the definition on the Processor that runs the evaluation, checks and converts
// the arguments as the declared XdmSequenceTypes say, and calls either Call form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Wmhelp.XPath2;
using Wmhelp.XPath2.Value;

namespace Saxon.Api
{
	public abstract class ExtensionFunctionDefinition
	{
		public abstract QName FunctionName { get; }
		public virtual int MinimumNumberOfArguments => 1;
		public virtual int MaximumNumberOfArguments => 1;
		public abstract XdmSequenceType[] ArgumentTypes { get; }
		public abstract XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes);
		public virtual bool TrustResultType => false;
		public virtual bool DependsOnFocus => false;
		public virtual bool HasSideEffects => false;
		public abstract ExtensionFunctionCall MakeFunctionCall();
	}

	public abstract class ExtensionFunctionCall
	{
		public virtual void SupplyStaticContext(StaticContext context) { }
		public virtual void CopyLocalData(ExtensionFunctionCall destination) { }

		/// <summary>The form the engine calls; unless overridden it hands on to the IXdmEnumerator form.</summary>
		public virtual IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
		{
			return Call(arguments.Select(a => (IXdmEnumerator)a).ToArray(), context);
		}

		public virtual IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
		{
			throw new NotSupportedException(GetType().Name + " overrides neither Call form");
		}
	}

	public class StaticContext { }

	public class DynamicContext
	{
		public XdmItem ContextItem { get; }
		internal DynamicContext(XdmItem contextItem) { ContextItem = contextItem; }
	}

	internal static class FunctionDispatcher
	{
		private static readonly HashSet<string> _registered = new HashSet<string>();
		private static readonly string[] _ordinals = { "first", "second", "third", "fourth", "fifth", "sixth" };

		/// <summary>fn:node-name with Saxon's message for an atomic argument, which callers match on.</summary>
		internal static void RegisterBuiltIns()
		{
			FunctionTable.Inst.Add("http://www.w3.org/2003/11/xpath-functions", "node-name", 1, XPath2ResultType.QName, (ctx, provider, args) =>
			{
				List<XdmItem> items = XdmValue.Wrap(args[0]).GetList();
				if (items.Count > 1)
					throw new DynamicError("A sequence of more than one item is not allowed as the first argument of fn:node-name()");
				if (items.Count == 1 && items[0] is XdmAtomicValue atomic)
					throw new DynamicError($"The required item type of the first argument of fn:node-name() is node(); the supplied value {Quote(atomic)} is an atomic value");
				QName name = items.Count == 0 ? null : ((XdmNode)items[0]).NodeName;
				return name == null ? Undefined.Value : new QNameValue(name.Prefix, name.LocalName, name.Uri, new System.Xml.NameTable());
			}, true);
		}

		internal static void Register(ExtensionFunctionDefinition definition)
		{
			QName name = definition.FunctionName;
			lock (_registered)
			{
				for (int arity = definition.MinimumNumberOfArguments; arity <= definition.MaximumNumberOfArguments; arity++)
				{
					if (!_registered.Add(name.ClarkName + "#" + arity))
						continue;
					string uri = name.Uri, local = name.LocalName;
					int n = arity;
					FunctionTable.Inst.Add(uri, local, arity, XPath2ResultType.Any, (ctx, provider, args) => Dispatch(uri, local, n, provider, args), true);
				}
			}
		}

		private static object Dispatch(string uri, string local, int arity, IContextProvider provider, object[] args)
		{
			ExtensionFunctionDefinition definition = Processor.Current?.FindFunction(uri, local, arity);
			if (definition == null)
				throw new DynamicError($"Cannot find a {arity}-argument function named Q{{{uri}}}{local}()");
			ExtensionFunctionCall call = definition.MakeFunctionCall();
			call.SupplyStaticContext(new StaticContext());

			XdmSequenceType[] types = definition.ArgumentTypes ?? new XdmSequenceType[0];
			var arguments = new IEnumerator<XdmItem>[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				XdmSequenceType type = types.Length == 0 ? null : types[Math.Min(i, types.Length - 1)];
				arguments[i] = new XdmValue(Convert(definition, i, type, XdmValue.Wrap(args[i]).GetList())).GetEnumerator();
			}
			XdmItem contextItem = provider?.Context == null ? null : XdmValue.WrapItem(provider.Context);

			var result = new List<XdmItem>();
			IEnumerator<XdmItem> e = call.Call(arguments, new DynamicContext(contextItem));
			// A node made with new XdmNode() and never set stands for no node.
			while (e != null && e.MoveNext())
				if (!(e.Current is XdmNode node && node.Navigator == null))
					result.Add(e.Current);
			return new XdmValue(result).ToXPath2();
		}

		/// <summary>Saxon's function conversion rules for one argument.</summary>
		private static List<XdmItem> Convert(ExtensionFunctionDefinition definition, int index, XdmSequenceType type, List<XdmItem> items)
		{
			if (type == null)
				return items;
			string where = $"{_ordinals[Math.Min(index, _ordinals.Length - 1)]} argument of {Display(definition.FunctionName)}()";
			if (items.Count == 0 && (type.Occurrence == ' ' || type.Occurrence == '+'))
				throw new DynamicError($"An empty sequence is not allowed as the {where}");
			if (items.Count > 1 && (type.Occurrence == ' ' || type.Occurrence == '?'))
				throw new DynamicError($"A sequence of more than one item is not allowed as the {where}");

			var converted = new List<XdmItem>();
			foreach (XdmItem item in items)
			{
				if (type.ItemType is XdmAnyNodeType || type.ItemType is XdmNodeKind)
				{
					if (item is XdmAtomicValue atomic)
						throw new DynamicError($"The required item type of the {where} is {type.ItemType.Display}; the supplied value {Quote(atomic)} is an atomic value");
					if (type.ItemType is XdmNodeKind && ((XdmNode)item).NodeKind != System.Xml.XmlNodeType.Element)
						throw new DynamicError($"The required item type of the {where} is element(); the supplied value is a {((XdmNode)item).NodeKind.ToString().ToLowerInvariant()} node");
					converted.Add(item);
				}
				else if (type.ItemType is XdmAtomicType atomicType)
				{
					// Atomization: a node gives its string value as xs:untypedAtomic, which is cast to the required type.
					object raw = item is XdmNode node ? new UntypedAtomic(node.StringValue) : ((XdmAtomicValue)item).Raw;
					if (!(raw is UntypedAtomic))
						converted.Add(item is XdmNode ? new XdmAtomicValue(raw, true) : item);
					else if (atomicType == XdmAtomicType.Instance)
						converted.Add(new XdmAtomicValue(raw, true));
					else if (atomicType.Name.LocalName == "QName")
						throw new DynamicError($"An untyped atomic value cannot be converted to a QName or NOTATION as required for the {where}");
					else
						converted.Add(new XdmAtomicValue(raw.ToString(), atomicType.Name, null));
				}
				else
					converted.Add(item);
			}
			return converted;
		}

		private static string Display(QName name) => name.Prefix.Length > 0 ? name.Prefix + ":" + name.LocalName : "Q{" + name.Uri + "}" + name.LocalName;

		private static string Quote(XdmAtomicValue value) => value.Raw is string || value.Raw is UntypedAtomic ? "\"" + value + "\"" : value.ToString();
	}
}
