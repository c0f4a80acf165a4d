namespace XbrlTaxonomyNet.Table
{
	/// <summary>
	/// Table axis on which a breakdown lies.
	/// </summary>
	public enum Axis
	{
		x,
		y,
		z
	}
}
