/*
 * Exposes a settable open-aspect name and an aspect node for a child.
 */
namespace XbrlTaxonomyNet.Table
{
	internal interface IChildNodeOpenAspect
	{
		string ChildNodeOpenAspectName { get; set; }

		AspectNode ChildOpenAspectNode { get; set; }
	}
}
