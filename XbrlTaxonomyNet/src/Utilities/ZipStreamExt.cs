/*
 * Opens a read-only stream for either a plain file on disk or an entry inside a zip archive named
 * in the path, keeping the stream and archive in fields so Dispose releases both.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace XbrlTaxonomyNet.Utilities
{
    public class ZipStreamExt : IDisposable
    {
        private ZipFileExt zip;
        private Stream s;       

        public Stream Open(string fileName)
        {
            if (File.Exists(fileName))
            {
                s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                return s;
            }

            // Case-sensitive, first match only; e.g. "C:\t\a.zip\dir\x.xsd" splits into archive
            // "C:\t\a.zip" and entry "dir/x.xsd".
            int ix = fileName.IndexOf(".zip");

            if (ix > 0)
            {
                var zipName = fileName.Substring(0, ix + 4);
                var curName = fileName.Substring(ix + 4).Replace('\\', '/').TrimStart('/');

                if (File.Exists(zipName))
                {
                    return Open(zipName, curName);
                }
            }

            throw new FileNotFoundException("Файл не найден", fileName);
        }

        public Stream Open(string zipFile, string path)
        {
            zip = ZipFileExt.Open(zipFile);

            var d = zip.GetDirEntry("META-INF");

            var curName = path;

            if (d != null)
            {
                // When a META-INF entry exists, the text before "META-INF" in its name (e.g.
                // "pkg/") is prefixed to the entry path.
                curName = Path.Combine(d.FileName.Substring(0, d.FileName.IndexOf("META-INF")),path);
            }

            s = zip.GetFileFromZip(curName);

            return s;
        }

        public void Dispose()
        {
            // Both are null-checked, since either open may not have run.
            s?.Dispose();
            zip?.Dispose();
        }
    }
}
