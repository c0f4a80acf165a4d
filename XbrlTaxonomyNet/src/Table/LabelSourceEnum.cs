/*
 * Lists the label sources: given explicitly, or by the processor.
 */
namespace XbrlTaxonomyNet.Table
{
	public enum LabelSourceEnum
	{
		@explicit,
		processor
	}
}
