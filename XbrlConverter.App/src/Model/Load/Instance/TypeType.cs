/*
 * The XLink type attribute values: simple, extended, title, resource, locator and arc.
 */
namespace XbrlConverter.Model.Load.Instance
{
	public enum TypeType
	{
		simple,

		extended,

		title,

		resource,

		locator,

		arc
	}
}
