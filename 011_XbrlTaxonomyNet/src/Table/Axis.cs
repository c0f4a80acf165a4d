namespace XbrlTaxonomyNet.Table
{
	/// <summary>
	/// Table axis on which a breakdown lies.
	/// </summary>
	public enum Axis
	{
		x,
		y,
		z,
		// Other names of the same axes.
		X = x,
		Y = y,
		Z = z,
		XAxis = x,
		YAxis = y,
		ZAxis = z
	}
}
