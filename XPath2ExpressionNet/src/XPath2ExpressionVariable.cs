/*
 * Binds a named variable to a value source. Unless BindAsSequence is set, a multi-item value is
 * cut to its first item, and the numeric subclass passes the result through TryConvertToDecimal.
 */
using System.Numerics;
using System.Xml;
using Saxon.Api;
using XPath2ExpressionNet.Utilities;

namespace XPath2ExpressionNet
{
	public class XPath2ExpressionVariable : IExpressionVariable, IGetXdmValue
	{
		public XmlQualifiedName Name { get; set; }
		public bool BindAsSequence { get; set; }
		public IGetXdmValue Value { get; set; }

		public XPath2ExpressionVariable(XmlQualifiedName name, IGetXdmValue value, bool bindAsSequence=false)
		{
			Name = name;
			Value = value;
			BindAsSequence = bindAsSequence;
		}

		public virtual XdmValue GetXdmValue()
		{
			XdmValue xdmValue = Value.GetXdmValue();
			// With BindAsSequence false, a three-item sequence binds only its first item; single
			// items and empty values pass through unchanged.
			if (!BindAsSequence && xdmValue.Count>1)
			{
				xdmValue = xdmValue.GetEnumerator().GetFirst<XdmItem>();
			}
			return xdmValue;
		}
	}

	internal  class XPath2ExpressionVariableNumeric : XPath2ExpressionVariable
	{
		public XPath2ExpressionVariableNumeric(XmlQualifiedName name, IGetXdmValue value, bool bindAsSequence = false):base(name,value,bindAsSequence) { }
		public override XdmValue GetXdmValue()
		{
			return (base.GetXdmValue()).TryConvertToDecimal();
		}
	}
}
