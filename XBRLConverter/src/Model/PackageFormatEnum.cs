namespace XBRLConverter.Model
{
    /// <summary>
    /// Типы файла пакета
    /// </summary>
    public enum PackageFormatEnum
    {
        /// <summary>
        /// Member names are lowercase, so ToString() gives "pkgx" and "pkg". pkgx is 0 and is the
        /// default.
        /// </summary>
        pkgx,
        pkg
    }
}
