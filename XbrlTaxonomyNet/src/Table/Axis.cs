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
		ZAxis = z,
		// Names the program uses: the x axis holds the columns, the z axis the openings (sheets);
		// an open axis edited from a header cell is taken as the row axis.
		COLUMN = x,
		OPENINGS = z,
		OPENAXIS = y
	}
}
