/*
 * Wraps a zip archive holding a report package: the XBRL instance at the root as xbrl.xml, the
 * serialized package model as pkg.xml, and attachments under the attachments folder. Objects come
 * only from Create or Open. Every member goes through the ZipFileExt property or CheckIsDisposed,
 * which throw ObjectDisposedException once Dispose has cleared the archive. Methods that add,
 * replace or delete an entry save the archive immediately, so the file on disk follows each
 * change. The instance and package-model methods convert between archive entries and in-memory
 * objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using System.Xml.Serialization;
using XbrlConverter.Instance;
using System.Xml;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Класс пакета представляет собой формат zip с папками(директориями).
    /// В корне архива в коаталоге attachments помещаются вложения пакета.
    /// В корне архива должны находиться XBRL инстанс (сериализованный в XbrlInstace) и Пакет отчета(PackageModel в Pkg.xml)
    /// из XbrlParser загружается XBRL инстанс и информация от пкаете (PackageModel): специфические оси/лица, связанная с НФО информация и т.д.
    /// После сборки XBRL отчета, для помощи при дальнейших корректировках, сохраняется XML файл PackageModel
    /// </summary>
    public class PackageZipFile : IDisposable
    {
        /// <summary>
        /// Protected so callers must use Create or Open, which set the archive field.
        /// </summary>
        protected PackageZipFile()
        {
        }
        private ZipFileExt zipFileExt;
        /// <summary>
        /// One serializer, built once for PackageModelPOCO and shared by all objects of this class.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer packageModelPOCOSerializer = new XmlSerializer(typeof(PackageModelPOCO));

        public const string xbrlFileName = "xbrl.xml";
        public const string pkgFileName = "pkg.xml";
        public const string attachmentsDirName = "attachments"; // при добавлении указывается отдельно

        /// <summary>
        /// Settings for reading pkg.xml. Whitespace is dropped, no external resources are resolved
        /// because the resolver is null, no validation runs, and invalid characters are not
        /// rejected.
        /// </summary>
        private static XmlReaderSettings XmlReaderSettings = new XmlReaderSettings
        {
            IgnoreWhitespace = true,
            IgnoreProcessingInstructions = false,
            IgnoreComments = false,
            XmlResolver = null,
            ValidationType = ValidationType.None, // меняется из-за плохого XSD файла
            CheckCharacters = false
        };

        /// <summary>
        /// Writes indented UTF-8 without a byte order mark and drops repeated namespace
        /// declarations.
        /// </summary>
        private static XmlWriterSettings XmlWriterSettings = new()
        {
            Indent = true,
            NamespaceHandling = NamespaceHandling.OmitDuplicates,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        public static PackageZipFile Create(string fileName)
        {
            return new PackageZipFile() { zipFileExt = ZipFileExt.Create(fileName) };
        }

        public static PackageZipFile Open(string fileName)
        {
            return new PackageZipFile() { zipFileExt = ZipFileExt.Open(fileName) };
        }

        public string FileName => ZipFileExt.ZipFile.Name;

        private ZipFileExt ZipFileExt
        {
            get
            {
                CheckIsDisposed();
                return zipFileExt;
            }
        }

        /// <summary>
        /// The archive field doubles as the disposed flag, since Dispose sets it to null.
        /// </summary>
        private void CheckIsDisposed()
        {
            if (zipFileExt == null)
                throw new ObjectDisposedException("PackageZipFile");
        }

        public Stream GetXbrl()
        {
            return ZipFileExt.GetFileFromZipTmpFile(xbrlFileName);
        }
        public Stream GetPkg()
        {
            return ZipFileExt.GetFileFromZipTmpFile(pkgFileName);
        }

        /// <summary>
        /// Removes any existing xbrl.xml first, then adds the new content and saves, so the call
        /// replaces the entry rather than appending a second one.
        /// </summary>
        public void AddXbrl(Stream stream)
        {
            ZipFileExt.RemoveFileEntry(xbrlFileName);
            ZipFileExt.AddFileToZip(stream, xbrlFileName);
            Save();
        }
        public void AddPkg(Stream stream)
        {
            ZipFileExt.RemoveFileEntry(pkgFileName);
            ZipFileExt.AddFileToZip(stream, pkgFileName);
            Save();
        }
        /// <summary>
        /// Lists the files under the attachments folder, skipping null results, and maps each zip
        /// entry's file name and comment to an attachment.
        /// </summary>
        public List<PackageAttachment> GetAttachments()
        {
            return this.ZipFileExt.GetFilesFromDirectoryZip("*.*", attachmentsDirName)
                .Where(p => p != null).Select(p => new PackageAttachment(p.FileName, p.Comment)).ToList();
        }

        /// <summary>
        /// Keeps only the last path segment and joins it to the folder with a forward slash, as zip
        /// entry names use. For example, "C:\docs\a.pdf" becomes "attachments/a.pdf".
        /// </summary>
        private string GetAttacmentFileName(string fileName)
        {
            return Path.Combine(attachmentsDirName, Path.GetFileName(fileName)).Replace('\\', '/');
        }

        /// <summary>
        /// Stores the stream under the attachment's bare file name, replacing any entry of that
        /// name. It writes the description as the entry comment and then saves. The returned
        /// attachment carries the stripped name, not the caller's path.
        /// </summary>
        public PackageAttachment PutAttachment(PackageAttachment attachment, Stream stream)
        {           
            PackageAttachment putAttachment = new PackageAttachment(Path.GetFileName(attachment.ZipFileName), attachment.Description);
            
            string zipFileName = GetAttacmentFileName(putAttachment.ZipFileName);
            ZipFileExt.RemoveFileEntry(zipFileName);
            ZipFileExt.AddFileToZip(stream, zipFileName).Comment = attachment.Description;
            this.Save();
            return putAttachment;
        }
        /// <summary>
        /// Only changes the comment of an existing entry. If no entry matches, nothing changes, but
        /// the archive is still saved.
        /// </summary>
        public PackageAttachment UpdateAttachmentComment(PackageAttachment attachment)
        {
            PackageAttachment putAttachment = new PackageAttachment(Path.GetFileName(attachment.ZipFileName), attachment.Description);
            string zipFileName = GetAttacmentFileName(putAttachment.ZipFileName);
            var entry = this.ZipFileExt.ZipFile.Entries.Where(p => p.FileName == zipFileName).FirstOrDefault();
            if (entry != null)
                entry.Comment = putAttachment.Description;
            this.Save();
            return putAttachment;

        }
        /// <summary>
        /// Returns null when no entry matches. Otherwise the returned name is the full entry name
        /// inside the archive, including the folder.
        /// </summary>
        public PackageAttachment GetAttachment(string fileName)
        {
            string zipFileName = GetAttacmentFileName(fileName);
            return ZipFileExt.ZipFile.Entries.Where(p => p.FileName == zipFileName)
                .Select(p => new PackageAttachment(p.FileName, p.Comment)).FirstOrDefault();
        }

        /// <summary>
        /// Only the file-name part of the argument is used, so any directory in it is ignored.
        /// </summary>
        public Stream ReadAttachment(string fileName)
        {
            string zipFileName = GetAttacmentFileName(fileName);
            return ZipFileExt.GetFileFromZip(zipFileName);
        }

        /// <summary>
        /// A missing attachment is ignored, and nothing is saved.
        /// </summary>
        public void DeleteAttachment(string fileName)
        {
            string zipFileName = GetAttacmentFileName(fileName);
            ZipEntry zipEntry = ZipFileExt.GetFileEntry(zipFileName);
            if (zipEntry != null)
            {
                ZipFileExt.ZipFile.RemoveEntry(zipEntry);
                Save();
            }
        }

        public void SaveAs(string fileName)
        {
            ZipFileExt.SaveAs(fileName);
        }

        public void Save()
        {
            ZipFileExt.Save();
        }

        /// <summary>
        /// The entry stream is disposed as soon as parsing finishes.
        /// </summary>
        public Instance.Instance GetXbrlInstance()
        {
            CheckIsDisposed();
            using (Stream stream = GetXbrl())
                return Instance.Instance.FromStream(stream, false);
        }

        /// <summary>
        /// Serialises through a randomly named temporary file, which is added as xbrl.xml. The file
        /// is deleted in finally whether or not writing or adding succeeded.
        /// </summary>
        public void PutXbrlInstance(Instance.Instance instance)
        {
            CheckIsDisposed();
            string tmpFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                instance.ToFile(tmpFileName);
                // The using block closes the file stream before the finally block runs, so no open
                // handle remains when the temporary file is deleted.
                using (FileStream fs = new FileStream(tmpFileName, FileMode.Open))
                    AddXbrl(fs);
            }
            finally
            {
                File.Delete(tmpFileName);
            }

        }

        /// <summary>
        /// Deserialises pkg.xml with the shared reader settings. Malformed content makes
        /// XmlSerializer throw InvalidOperationException.
        /// </summary>
        public PackageModelPOCO GetPackageModel()
        {
            CheckIsDisposed();
            using (Stream stream = GetPkg())
            using (XmlReader reader = XmlReader.Create(stream, XmlReaderSettings))
                return (PackageModelPOCO)packageModelPOCOSerializer.Deserialize(reader);
        }

        public void PutPackageModel(PackageModelPOCO poco)
        {
            CheckIsDisposed();
            using (MemoryStream ms = new MemoryStream())
            {
                // The writer is disposed before rewinding so that all buffered output reaches the
                // memory stream. Resetting Position to 0 then lets AddPkg read it from the start.
                using (XmlWriter writer = XmlWriter.Create(ms, XmlWriterSettings))
                    packageModelPOCOSerializer.Serialize(writer, poco);
                ms.Position = 0;
                this.AddPkg(ms);
            }
        }

        /// <summary>
        /// Вставка файла вложения в пакет отчетности из указанного файла.
        /// </summary>
        /// <param name="attachmrntFilePath">Путь к файлу вложения в файловой системе.</param>
        /// <param name="name">Описание вложения.</param>
        public void PutAttachmentFromFile(string attachmrntFilePath, string name="")
        {
            // The full path is passed on, and PutAttachment strips it down to the bare file name
            // for the entry.
            CheckIsDisposed();
            using (FileStream fs = new FileStream(attachmrntFilePath, FileMode.Open, FileAccess.Read))
            {
                string zipFileName = Path.GetFileName(attachmrntFilePath);
                this.PutAttachment(new PackageAttachment(attachmrntFilePath, name), fs);
            }

        }

        /// <summary>
        /// A second call does nothing. Afterwards every other member throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            this.zipFileExt?.Dispose();
            this.zipFileExt = null;
        }
    }

}
