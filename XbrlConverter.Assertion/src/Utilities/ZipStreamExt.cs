/*
 * Opens a read-only stream for a path that names either a plain file or an entry inside a zip
 * archive. For an archive, the path is the archive path followed by the inner path. The stream and
 * archive most recently opened are kept in fields, and Dispose closes both. A returned stream
 * therefore must not be used after Dispose.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace XbrlConverter.Assertion.Utilities
{
    public class ZipStreamExt : IDisposable
    {
        ZipFileExt zip;
        Stream s;

        public Stream Open(string fileName)
        {
            if (File.Exists(fileName))
            {
                s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                return s;
            }
            else
            {
                // For example, "C:\t\a.zip\dir\x.xsd" splits into the archive "C:\t\a.zip" and the
                // entry "dir/x.xsd". The first case-sensitive ".zip" is used, and it must not be
                // at the start of the string.
                int i = fileName.IndexOf(".zip");
                if (i > 0)
                {
                    var zipFile = fileName.Substring(0, i + 4);
                    var path = fileName.Substring(i + 4).Replace('\\', '/').TrimStart('/');
                    if (File.Exists(zipFile))
                        return Open(zipFile, path);
                }
            }
            // Reached when the name is neither an existing file nor an existing archive followed
            // by an inner path.
            throw new FileNotFoundException("Файл не найден", fileName);
        }


        /// <summary>
        /// Each call overwrites the zip and s fields, so only the latest archive and stream are
        /// held for Dispose.
        /// </summary>
        public Stream Open(string zipFile, string path)
        {
            zip = ZipFileExt.Open(zipFile);

            ZipEntry meta = zip.GetDirEntry("META-INF");
            var fileToOpenInZip = path;
            if (meta != null)
            {
                // When the archive has a META-INF directory, the path is resolved against the
                // folder that contains it. For example, an entry "pkg/META-INF/" makes "x.xsd"
                // resolve under "pkg/".
                fileToOpenInZip = Path.Combine(meta.FileName.Substring(0, meta.FileName.IndexOf("META-INF")), path);
            }

            s = zip.GetFileFromZip(fileToOpenInZip);
            return s;
        }

        public void Dispose()
        {
            if (s != null) s.Dispose();
            if (zip != null) zip.Dispose();

        }
    }
}
