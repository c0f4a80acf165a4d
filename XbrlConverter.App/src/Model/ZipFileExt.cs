/*
 * Wraps a DotNetZip ZipFile that uses cp866 entry names, for reading and creating archives. Adds
 * lookups of file and directory entries by name, plus extraction to memory or to a temporary file.
 * Instances come from the static Create and Open factories. After Dispose, the ZipFile property
 * throws ObjectDisposedException, and the lookup, add and save helpers all go through that
 * property. ZipStreamExt opens a path either as a plain file or, when the path points inside a
 * .zip, as an entry of that archive, and owns both until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Ionic.Zip;

namespace XbrlConverter.Model
{
    public class ZipFileExt : IDisposable
    {
        /// <summary>
        /// cp866 is applied to entry names both when creating, through the ZipFile constructor, and
        /// when reading, through readOptions.
        /// </summary>
        private static Encoding encoding = Encoding.GetEncoding("cp866");

        private static ReadOptions readOptions = new ReadOptions
        {
            Encoding = (Encoding.GetEncoding("cp866"))
        };

        private ZipFile zipFile;

        public ZipFile ZipFile
        {
            get
            {
                CheckIsDisposed();
                return zipFile;
            }
        }

        /// <summary>
        /// Protected, so outside callers must use Create or Open, which set zipFile.
        /// </summary>
        protected ZipFileExt()
        {
        }

        private void CheckIsDisposed()
        {
            if (zipFile == null)
            {
                throw new ObjectDisposedException("ZipFileExt");
            }
        }

        public static ZipFileExt Create(string fileName)
        {
            ZipFileExt zip = new ZipFileExt
            {
                zipFile = new ZipFile(fileName, encoding)
            };
            return zip;
        }

        public static ZipFileExt Open(Stream stream)
        {
            ZipFileExt zip = new ZipFileExt
            {
                zipFile = ZipFile.Read(stream, readOptions)
            };
            return zip;
        }

        public static ZipFileExt Open(string zipFileName)
        {
            ZipFileExt zip = new ZipFileExt
            {
                zipFile = ZipFile.Read(zipFileName, readOptions)
            };
            return zip;
        }

        public ZipEntry GetDirEntry(string dirName)
        {
            // Normalizes the name to one trailing slash and matches by suffix, so "META-INF" also
            // finds "app/META-INF/". The first matching directory entry in archive order wins.
            string dn = dirName.TrimEnd('/') + "/";
            foreach (ZipEntry entry in ZipFile)
            {
                if (entry.IsDirectory && entry.FileName.EndsWith(dn))
                {
                    return entry;
                }
            }
            return null;
        }

        public ZipEntry GetFileEntry(string fileName)
        {
            foreach (ZipEntry entry in ZipFile)
            {
                // Needs an exact, case-sensitive match on the full entry path; directory entries
                // are skipped.
                if (!entry.IsDirectory && fileName.Equals(entry.FileName))
                {
                    return entry;
                }
            }
            return null;
        }

        public void RemoveFileEntry(string fileName)
        {
            ZipEntry entry = GetFileEntry(fileName);
            if (entry != null)
            {
                ZipFile.RemoveEntry(entry);
                // The removal is saved at once, unlike AddFileToZip, which needs an explicit Save.
                Save();
            }
        }

        public Stream GetFileFromZip(string fileName)
        {
            // The memory stream is rewound before it is returned so callers read from the start. A
            // missing entry throws FileNotFoundException.
            Stream outStream = new MemoryStream();
            ZipEntry entry = GetFileEntry(fileName);
            if (entry != null)
            {
                entry.Extract(outStream);
                outStream.Position = 0;
                return outStream;
            }
            throw new FileNotFoundException();
        }

        public Stream GetFileFromZipTmpFile(string fileName)
        {
            // create a temporary file just to store the unziped package part
            string tempfile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ZipEntry entry = GetFileEntry(fileName);
            if (entry != null)
            {
                // The temporary file is closed before it is reopened, so the extracted data is
                // flushed.
                using (Stream tempOutStream = new FileStream(tempfile, FileMode.Create))
                {
                    entry.Extract(tempOutStream);
                }

                //Connect the stream to let it delete the physical file in Dispose()
                return new TempFileStream(tempfile, FileMode.Open);
            }
            throw new FileNotFoundException();
        }

        public List<ZipEntry> GetFilesFromDirectoryZip(string fileName, string directory)
        {
            // Uses the DotNetZip selection syntax "name=..." within the given directory. Directory
            // entries are filtered out of the result.
            return ZipFile.SelectEntries("name=" + fileName, directory).Where(p => !p.IsDirectory).ToList();
        }

        public ZipEntry AddFileToZip(Stream inputStream, string fileName)
        {
            // DotNetZip reads inputStream when the archive is saved, so the stream must stay open
            // until Save or SaveAs.
            return ZipFile.AddEntry(fileName, inputStream);
        }

        public void Save()
        {
            ZipFile.Save();
        }

        public void SaveAs(string fileName)
        {
            ZipFile.Save(fileName);
        }

        public void Dispose()
        {
            if (zipFile != null)
            {
                zipFile.Dispose();
            }
            // Clearing the field makes repeated Dispose calls harmless and makes later ZipFile
            // access throw.
            zipFile = null;
        }
    }


    public class ZipStreamExt : IDisposable
    {
        private ZipFileExt zip;

        private Stream s;

        public Stream Open(string fileName)
        {
            // An existing plain file wins over reading the path as an archive entry.
            if (File.Exists(fileName))
            {
                s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                return s;
            }
            // сложная конструкция для отыскания файла в архиве   
            int i = fileName.IndexOf(".zip");
            if (i > 0)
            {
                string zipFile = fileName.Substring(0, i + 4);
                string path = fileName.Substring(i + 4).Replace('\\', '/').TrimStart('/');
                if (File.Exists(zipFile))
                {
                    return Open(zipFile, path);
                }
            }
            throw new FileNotFoundException("Файл не найден", fileName);
        }

        public Stream Open(string zipFile, string path)
        {
            zip = ZipFileExt.Open(zipFile);
            // If the archive has a META-INF directory, the entry path is resolved under that
            // directory's parent. With META-INF under "pkg/", "a/b.xsd" becomes "pkg/a/b.xsd".
            ZipEntry dir = zip.GetDirEntry("META-INF");
            string fileName = path;
            if (dir != null)
            {
                fileName = Path.Combine(dir.FileName.Substring(0, dir.FileName.IndexOf("META-INF")), path);
            }
            s = zip.GetFileFromZip(fileName);
            return s;
        }

        /// <summary>
        /// Also disposes the returned stream, so callers must finish reading before disposing this
        /// object.
        /// </summary>
        public void Dispose()
        {
            s?.Dispose();
            zip?.Dispose();
        }
    }

}
