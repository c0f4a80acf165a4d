/*
 * Enumerates the child and descendant axes, each with or without self.
 */
namespace XbrlTaxonomyNet.Filters
{
	public enum MemberModelAxis
	{
		childorself,
		child,
		descendant,
		descendantorself
	}
}
