namespace XPath2ExpressionNet
{
	/// <summary>
	/// The context an expression is evaluated against: it gives the context item.
	/// </summary>
	public interface IExpressionContext : IGetXdmItem
	{
	}
}
