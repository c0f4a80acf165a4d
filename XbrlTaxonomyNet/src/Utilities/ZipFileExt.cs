using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// Работа с архивами
    /// </summary>
    public class ZipFileExt : IDisposable
    {
        /// <summary>
        /// Entry names are read and written as cp866 so that non-ASCII names match between archives
        /// written and read here. On .NET 6 this code page needs the code-pages encoding provider
        /// registered before this type is first touched, or the type initializer throws.
        /// </summary>
        private static Encoding encoding = Encoding.GetEncoding("cp866");

        private static ReadOptions readOptions = new ReadOptions() { Encoding = Encoding.GetEncoding("cp866") };
        private ZipFile zipFile;

        protected ZipFileExt()
        {
        }

        /// <summary>
        /// Every member goes through this accessor, so any use after Dispose throws
        /// ObjectDisposedException.
        /// </summary>
        public ZipFile ZipFile { get { CheckIsDisposed(); return zipFile; } }

        /// <summary>
        /// Выбрасывает ObjectDisposedException в случае использования после Dispose
        /// </summary>
        private void CheckIsDisposed()
        {
            if (this.zipFile == null)
                throw new ObjectDisposedException("ZipFileExt");
        }

        public static ZipFileExt Create(string fileName)
        {
            return new ZipFileExt() { zipFile = new ZipFile(fileName, encoding) };
        }

        public static ZipFileExt Open(Stream stream)
        {
            return new ZipFileExt() { zipFile = ZipFile.Read(stream, readOptions) };
        }

        public static ZipFileExt Open(string zipFileName)
        {
            return new ZipFileExt() { zipFile = ZipFile.Read(zipFileName, readOptions) };
        }

        public ZipEntry GetDirEntry(string dirName)
        {
            // Adds exactly one trailing slash and matches by suffix, so "META-INF" also finds
            // "pkg/META-INF/". The first directory in archive order wins, and null means none was
            // found.
            var dir = dirName.TrimEnd('/') + "/";
            foreach (ZipEntry e in ZipFile)
            {
                if (e.IsDirectory && e.FileName.EndsWith(dir))
                    return e;
            }
            return null;
        }

        public ZipEntry GetFileEntry(string fileName)
        {
            foreach (ZipEntry e in ZipFile)
            {
                // The full path in the archive must match exactly, with forward slashes and the
                // same case.
                if (!e.IsDirectory && fileName.Equals(e.FileName))
                    return e;
            }
            return null;
        }

        public void RemoveFileEntry(string fileName)
        {
            ZipEntry entry = this.GetFileEntry(fileName);

            if (entry != null)
            {
                this.ZipFile.RemoveEntry(entry);
                // Removal is written to disk at once. An unknown name does nothing.
                this.Save();
            }
        }

        public Stream GetFileFromZip(string fileName)
        {
            // The whole entry is held in memory and rewound to position 0. The caller owns the
            // returned stream, and an unknown name throws FileNotFoundException.
            Stream strmOut = new MemoryStream();

            var file = GetFileEntry(fileName);
            if (file != null)
            {
                file.Extract(strmOut);
                strmOut.Position = 0;
                return strmOut;
            }
            throw new FileNotFoundException();
        }

        public List<ZipEntry> GetFilesFromDirectoryZip(string fileName, string directory)
        {
            // The name is passed into a DotNetZip selection expression limited to one archive
            // directory. Directory entries are dropped.
            return ZipFile.SelectEntries("name=" + fileName, directory).Where(p => !p.IsDirectory).ToList();
        }

        public ZipEntry AddFileToZip(Stream inputStream, string fileName)
        {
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
        /// <summary>
        /// Can be called more than once; only the first call disposes the archive.
        /// </summary>
        public void Dispose()
        {
            if (zipFile != null) zipFile.Dispose();
            zipFile = null;
        }

    }
}
