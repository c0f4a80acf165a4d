/*
 * Tree element that additionally carries an id string.
 */
namespace XbrlTaxonomyNet
{
	public interface IIdElement : IElement, IParentChild
	{
		string id { get; }
	}
}
