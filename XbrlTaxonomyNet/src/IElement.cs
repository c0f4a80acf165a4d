/*
 * Tree node that also exposes its owning taxonomy, element type and wrapped object.
 */
using System;

namespace XbrlTaxonomyNet
{
	public interface IElement : IParentChild
	{
		TaxonomyXBRL Taxonomy { get; }

		Type ElementType { get; }

		object ElementObject { get; }
	}
}
