/*
 * Tree element that additionally carries an href string.
 */
namespace XbrlTaxonomyNet
{
	public interface IHrefElement : IElement, IParentChild
	{
		string href { get; }
	}
}
