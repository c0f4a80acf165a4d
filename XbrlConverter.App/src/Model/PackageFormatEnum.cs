/*
 * The two package formats; pkgx is value 0 and so the default.
 */
namespace XbrlConverter.Model
{
    public enum PackageFormatEnum
    {
        pkgx,
        pkg
    }
}
