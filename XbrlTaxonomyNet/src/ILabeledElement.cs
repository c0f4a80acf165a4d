/*
 * Tree element that additionally carries a label string.
 */
namespace XbrlTaxonomyNet
{
	public interface ILabeledElement : IElement, IParentChild
	{
		string label { get; }
	}
}
