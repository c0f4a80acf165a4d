using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using TaxonomyReader;
using XbrlConverter.Config;
using XbrlConverter.Model;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис загрузки и сохранения пакета отчетности. A .pkgx package is one zip (pkg.xml, xbrl.xml,
    /// attachments/); a .pkg package is the serialized package model beside its XBRL file and attached
    /// files in the package folder.
    /// </summary>
    public class PackageService : IPackageService
    {
        private static readonly XmlSerializer pocoSerializer = new XmlSerializer(typeof(PackageModelPOCO));

        private readonly IDataService _data;
        private readonly IPathService _path;

        public PackageService(IDataService data, IPathService path)
        {
            _data = data;
            _path = path;
        }

        public PackageFormatEnum PackageFormat { get; private set; } = PackageFormatEnum.pkgx;

        public SettingInfo Settings { get; } = new SettingInfo();

        private string PackageFilePath => Path.Combine(_data.Package.PathForPackage, _data.Package.Name + "." + PackageFormat);

        public async Task LoadPackage(string path)
        {
            PackageFormat = Enum.Parse<PackageFormatEnum>(Path.GetExtension(path).TrimStart('.'), true);
            PackageModelPOCO poco;
            Instance.Instance instance = null;
            if (PackageFormat == PackageFormatEnum.pkgx)
            {
                using (PackageZipFile zip = PackageZipFile.Open(path))
                {
                    poco = zip.GetPackageModel();
                    instance = zip.GetXbrlInstance();
                }
            }
            else
            {
                using (FileStream fs = File.OpenRead(path))
                    poco = (PackageModelPOCO)pocoSerializer.Deserialize(fs);
                string xbrlFile = Path.Combine(Path.GetDirectoryName(path), poco.OutXBRLFileName ?? "");
                if (File.Exists(xbrlFile))
                    instance = Instance.Instance.FromFile(xbrlFile, false);
            }
            if (!IsTaxonomyLoaded(poco.Version))
                throw new TaxonomyVersionIsNotLoadedException($"Таксономия версии {poco.Version} не установлена.", poco.Version);

            PackageModel package = new PackageModel(poco, OpenModeEnum.package)
            {
                PathForPackage = Path.GetDirectoryName(path),
                PackageFullPath = path
            };
            await OpenPackage(package, instance);
        }

        /// <summary>
        /// The taxonomy and entry point are those whose schema the report's schemaRef names; the
        /// newest installed version that has it is taken. The package is opened for viewing.
        /// </summary>
        public async Task LoadXbrl(string path, INotifyPropertyChanged owner)
        {
            Instance.Instance instance = Instance.Instance.FromFile(path, false);
            string href = instance.SchemaReference?.Value;
            foreach (TaxonomiesTaxonomyDescription description in (TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions ?? new TaxonomiesTaxonomyDescription[0]).OrderByDescending(d => d.DateBegin))
            {
                string ver = description.Version.ToString();
                if (!description.Complete || !TaxonomiesConfig.Instance.TaxonomyIsLoaded(description))
                    continue;
                EntryPoint entryPoint = GetEntryPoints(ver).FirstOrDefault(ep => ("http:/" + ep.PathToXsd?.Replace("\\", "/")) == href);
                if (entryPoint == null)
                    continue;

                DateTime end = instance.Contexts.Select(c => c.Period.Instant != DateTime.MinValue ? c.Period.Instant : c.Period.EndDate).DefaultIfEmpty(DateTime.Today).Max();
                string ogrn = instance.Contexts.FirstOrDefault()?.Entity?.Identifier?.Value;
                PackageModel package = new PackageModel(ogrn, Path.GetFileNameWithoutExtension(path), Path.GetDirectoryName(path),
                    new ContextPeriod(new DateTime(end.Year, 1, 1), end), null, OpenModeEnum.xbrl)
                {
                    EntryPoint = entryPoint,
                    Version = ver,
                    XsdPointEntryName = "Taxonomies/" + ver + entryPoint.PathToXsd,
                    EndPeriod = end,
                    PackageFullPath = path
                };
                await OpenPackage(package, instance);
                return;
            }
            throw new TaxonomyVersionIsNotLoadedException($"Не установлена таксономия с точкой входа {href}.", href);
        }

        private List<EntryPoint> GetEntryPoints(string ver)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<EntryPoint>));
            using (ZipStreamExt zse = new ZipStreamExt())
            using (Stream stream = zse.Open(Path.Combine(_path.GetPathToTaxonomy(ver), "META-INF/entry_point.xml")))
                return (List<EntryPoint>)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Makes the package current (the view refreshes on the package message), loads its
        /// taxonomy and takes the open dimensions and periods found in its report.
        /// </summary>
        private async Task OpenPackage(PackageModel package, Instance.Instance instance)
        {
            if (instance != null)
                package.XBRLInstance = instance;
            _data.Package = package;
            SetPeriodsByInstance();
            await _data.LoadTaxonomyInformationProvider(_path.GetPathToTaxonomy(package.Version), _path.GetPathToEp(package.Version, package.XsdPointEntryName));
            package.AspectTupleInstanceCreator = new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, package.XBRLInstance);
            package.IsChanged = false;
        }

        public void ClosePackage(bool savePackage = false)
        {
            if (_data.Package == null)
                return;
            if (savePackage)
                SavePackage(true);
            _data.Package = null;
            PackageFormat = PackageFormatEnum.pkgx;
        }

        public void SavePackage(bool saveInstance = true)
        {
            PackageModel package = _data.Package;
            string path = PackageFilePath;
            if (PackageFormat == PackageFormatEnum.pkgx)
            {
                using (PackageZipFile zip = File.Exists(path) ? PackageZipFile.Open(path) : PackageZipFile.Create(path))
                {
                    zip.PutPackageModel(package.GetPOCO());
                    if (saveInstance)
                        zip.PutXbrlInstance(package.XBRLInstance);
                }
            }
            else
            {
                if (saveInstance)
                    SaveInstance();
                using (FileStream fs = File.Create(path))
                    pocoSerializer.Serialize(fs, package.GetPOCO());
            }
            package.PackageFullPath = path;
            package.IsChanged = false;
            WeakReferenceMessenger.Default.Send(new App.Messages.InstanceSavedMessage());
        }

        /// <summary>
        /// Without a path the report goes to the package folder under the package's XBRL file name.
        /// </summary>
        public string SaveInstance(string path = null)
        {
            if (path == null)
            {
                path = _data.Package.GetFilePath();
                _data.Package.OutXBRLFileName = Path.GetFileName(path);
            }
            _data.Package.XBRLInstance.ToFile(path);
            return path;
        }

        /// <summary>
        /// With an empty version: whether any taxonomy is installed.
        /// </summary>
        public bool IsTaxonomyLoaded(string ver)
        {
            try
            {
                return (TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions ?? new TaxonomiesTaxonomyDescription[0])
                    .Any(d => (string.IsNullOrEmpty(ver) || d.Version.ToString() == ver) && d.Complete && TaxonomiesConfig.Instance.TaxonomyIsLoaded(d));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Every typed dimension of the taxonomy gets its open dimension in the package.
        /// </summary>
        public void CreateOpenDimensionsInPackage()
        {
            foreach (XbrlTaxonomyNet.Concept concept in _data.TaxonomyInfo.Taxonomy.Concepts.Where(c => !string.IsNullOrEmpty(c.TypedDomainRef)))
            {
                string href = Utility.GetConverterHref(concept.href);
                if (!_data.Package.OpenedDimensions.Any(d => d.Href == href))
                    _data.Package.OpenedDimensions.Add(new HycDimensionExt { Qname = concept.Qname, Href = href, IsTyped = true, TypedDomainRef = concept.TypedDomainRef, Domains = new List<HycDomain>() });
            }
        }

        /// <summary>
        /// The typed member values used in the contexts of the report's facts become members of their open dimensions.
        /// </summary>
        public void SetOpenDimensionMembersByInstance()
        {
            var known = _data.Package.OpenedDimensions.SelectMany(d => d.Domains.Select(m => (d, m.DisplayName))).ToHashSet();
            foreach (Instance.TypedMember member in _data.Package.XBRLInstance.Facts.Select(f => f.Context).Distinct().Where(c => c?.Scenario != null).SelectMany(c => c.Scenario.TypedMembers))
            {
                HycDimensionExt dimension = _data.Package.OpenedDimensions.FirstOrDefault(d => d.Qname?.Namespace == member.Dimension.Namespace && d.Qname?.Name == Instance.QNameExtensions.LocalName(member.Dimension));
                if (dimension != null && known.Add((dimension, member.Value)))
                    dimension.Domains.Add(AxisMember.GetNewTypeHycDomain(member.Value));
            }
        }

        public void SetPeriodsByInstance()
        {
            _data.Package.ContextPeriodsManager.AddAllPeriodsFromInstance(_data.Package.XBRLInstance);
        }

        public List<PackageAttachment> GetAttachments()
        {
            using (PackageZipFile zip = PackageZipFile.Open(PackageFilePath))
                return zip.GetAttachments();
        }

        public PackageAttachment GetAttachment(string fileName)
        {
            using (PackageZipFile zip = PackageZipFile.Open(PackageFilePath))
                return zip.GetAttachment(fileName);
        }

        public void UpdateAttachmentComment(string fileName, string comment)
        {
            using (PackageZipFile zip = PackageZipFile.Open(PackageFilePath))
                zip.UpdateAttachmentComment(new PackageAttachment(fileName, comment));
            FileItem item = _data.Package.Files.FirstOrDefault(f => f.Name == fileName);
            if (item != null)
                item.Description = comment;
        }

        public void DeleteAttachment(string fileName)
        {
            if (PackageFormat == PackageFormatEnum.pkg)
                File.Delete(Path.Combine(_data.Package.PathForPackage, fileName));
            else
                using (PackageZipFile zip = PackageZipFile.Open(PackageFilePath))
                    zip.DeleteAttachment(fileName);
            FileItem item = _data.Package.Files.FirstOrDefault(f => f.Name == fileName);
            if (item != null)
                _data.Package.Files.Remove(item);
        }

        public void PutAttachmentFromFile(string attachmentFilePath, string name = "")
        {
            string fileName = Path.GetFileName(attachmentFilePath);
            if (PackageFormat == PackageFormatEnum.pkg)
                File.Copy(attachmentFilePath, Path.Combine(_data.Package.PathForPackage, fileName), true);
            else
                using (PackageZipFile zip = PackageZipFile.Open(PackageFilePath))
                    zip.PutAttachmentFromFile(attachmentFilePath, name);
            if (!_data.Package.Files.Any(f => f.Name == fileName))
                _data.Package.Files.Add(new FileItem { Name = fileName, Description = name });
        }

        /// <summary>
        /// A .pkgx package is one file; a .pkg package owns its folder, so all its files move.
        /// </summary>
        public void MovePackageFiles(string oldDir, string newDir)
        {
            if (PackageFormat == PackageFormatEnum.pkg)
            {
                foreach (string file in Directory.GetFiles(oldDir).Where(f => f != _data.Package.PackageFullPath))
                    File.Move(file, Path.Combine(newDir, Path.GetFileName(file)));
            }
            MovePackageFile();
        }

        public void RenamePackage(string oldName, string newName)
        {
            MovePackageFile();
        }

        /// <summary>
        /// The package file goes from where it was opened or last saved to the package's current
        /// folder and name.
        /// </summary>
        private void MovePackageFile()
        {
            string oldPath = _data.Package.PackageFullPath;
            if (File.Exists(oldPath) && oldPath != PackageFilePath)
                File.Move(oldPath, PackageFilePath, true);
            _data.Package.PackageFullPath = PackageFilePath;
        }

        /// <summary>
        /// Builds the package to send: a zip named after the report holding the report and the
        /// attached files.
        /// </summary>
        public void ExportPackageFile(string path, bool overwrite = false)
        {
            PackageModel package = _data.Package;
            string xbrlFileName = package.GetXbrlFileName();
            string zipPath = Path.Combine(path, Path.ChangeExtension(xbrlFileName, ".zip"));
            if (File.Exists(zipPath))
            {
                if (!overwrite)
                    throw new FileAlreadyExistsException($"Файл {zipPath} уже существует.", zipPath);
                File.Delete(zipPath);
            }
            string tmpFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                package.XBRLInstance.ToFile(tmpFileName);
                using (ZipFileExt zip = ZipFileExt.Create(zipPath))
                using (FileStream fs = File.OpenRead(tmpFileName))
                {
                    zip.AddFileToZip(fs, xbrlFileName);
                    List<Stream> attachments = new List<Stream>();
                    try
                    {
                        foreach (FileItem file in package.Files)
                        {
                            Stream stream = ReadAttachment(file.Name);
                            attachments.Add(stream);
                            zip.AddFileToZip(stream, file.Name);
                        }
                        zip.Save();
                    }
                    finally
                    {
                        attachments.ForEach(s => s.Dispose());
                    }
                }
            }
            finally
            {
                File.Delete(tmpFileName);
            }
        }

        private Stream ReadAttachment(string fileName)
        {
            if (PackageFormat == PackageFormatEnum.pkg)
                return File.OpenRead(Path.Combine(_data.Package.PathForPackage, fileName));
            using (PackageZipFile zip = PackageZipFile.Open(PackageFilePath))
                return zip.ReadAttachment(fileName);
        }
    }
}
