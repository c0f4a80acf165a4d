namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// Reads taxonomy files from a package zip that stays open until Dispose. A file name is the
    /// zip path followed by the path inside the package, which is taken relative to the folder that
    /// holds META-INF, as in ZipStreamExt.
    /// </summary>
    public class ZipTaxonomyFileProvider : ITaxonomyFileProvider
    {
        private readonly string zipFileName;
        private readonly ZipFileExt zip;
        private readonly string root = "";

        public ZipTaxonomyFileProvider(string zipFileName)
        {
            this.zipFileName = zipFileName;
            zip = ZipFileExt.Open(zipFileName);
            var d = zip.GetDirEntry("META-INF");
            if (d != null)
            {
                root = d.FileName.Substring(0, d.FileName.IndexOf("META-INF"));
            }
        }

        public Stream GetFileByName(string fileName)
        {
            if (!fileName.StartsWith(zipFileName))
            {
                throw new FileNotFoundException("Файл не найден", fileName);
            }
            var path = fileName.Substring(zipFileName.Length).Replace('\\', '/').TrimStart('/');
            // The loader reads files from several threads, and the archive is not thread-safe.
            lock (zip)
            {
                return zip.GetFileFromZip(root + path);
            }
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }
}
