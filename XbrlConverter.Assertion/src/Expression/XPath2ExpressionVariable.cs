/*
 * Named binding for an XPath variable whose value comes from any IGetXdmValue source. Unless it is
 * bound as a sequence, a value with several items is reduced to its first item.
 */
using Saxon.Api;
using XbrlConverter.Assertion.Utilities;


namespace XbrlConverter.Assertion.Expression
{
	public class XPath2ExpressionVariable<T> : IExpressionVariable, IGetXdmValue
		where T : IGetXdmValue
	{
        public XPath2ExpressionVariable(string name, T value, bool bindAsSequence=false)
        {
            Name = name;
            Value = value;
            BindAsSequence = bindAsSequence;
        }

		public bool BindAsSequence { get; set; }

		public string Name { get; set; }

		public T Value { get; set; }

		/// <summary>
		/// Example: a value of three facts with BindAsSequence false gives only the first fact.
		/// Single-item and empty values are returned unchanged.
		/// </summary>
		public virtual XdmValue GetXdmValue()
        {
            IGetXdmValue value = Value;
            var xdmValue = value.GetXdmValue();
            if (!BindAsSequence && xdmValue.Count > 1)
            {
                return xdmValue.GetEnumerator().GetFirst<XdmItem>();
            }
            return xdmValue;
        }
	}
}
