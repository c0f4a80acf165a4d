// Stands in for Saxon-HE for .NET (Saxon.Api): the item and sequence types the extension
// functions declare, read by the stand-in's dispatcher to check and convert arguments.
namespace Saxon.Api
{
	public abstract class XdmItemType
	{
		internal abstract string Display { get; }
	}

	public class XdmAnyItemType : XdmItemType
	{
		public static readonly XdmAnyItemType Instance = new XdmAnyItemType();
		internal override string Display => "item()";
	}

	public class XdmAnyNodeType : XdmItemType
	{
		public static readonly XdmAnyNodeType Instance = new XdmAnyNodeType();
		internal override string Display => "node()";
	}

	public class XdmNodeKind : XdmItemType
	{
		public static readonly XdmNodeKind Element = new XdmNodeKind();
		internal override string Display => "element()";
	}

	public class XdmAtomicType : XdmItemType
	{
		internal const string XS = "http://www.w3.org/2001/XMLSchema";
		public static readonly XdmAtomicType STRING = new XdmAtomicType(new QName("xs", XS, "string"));
		/// <summary>xs:anyAtomicType, any atomic value (xfi:concept-label's first argument).</summary>
		public static readonly XdmAtomicType Instance = new XdmAtomicType(new QName("xs", XS, "anyAtomicType"));

		internal readonly QName Name;
		private XdmAtomicType(QName name) { Name = name; }

		public static XdmAtomicType BuiltInAtomicType(QName name) => new XdmAtomicType(name);

		internal override string Display => "xs:" + Name.LocalName;
	}

	public class XdmSequenceType
	{
		internal readonly XdmItemType ItemType;
		/// <summary>'?' zero or one, '*' any number, '+' one or more, ' ' exactly one.</summary>
		internal readonly char Occurrence;

		public XdmSequenceType(XdmItemType itemType, char occurrenceIndicator)
		{
			ItemType = itemType;
			Occurrence = occurrenceIndicator;
		}
	}
}
