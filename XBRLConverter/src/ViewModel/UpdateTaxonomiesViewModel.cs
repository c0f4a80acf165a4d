/*
 * Imports a taxonomy version from a zip archive and keeps the history of imported versions. The
 * archive path in Arhiv drives LoadFile_HttpCommandExecute, which reads the archive's Taxonomy.xml
 * entry into Taxonomy_xml on a task. LoadTaxonomy then extracts the whole archive into
 * Taxonomies\<Ver> beside the executable and merges every Entry_point.xml found there into one
 * entry_point.xml. On success a BackgroundWorker passes each merged entry point to
 * TaxonomyReader.TaxonomyLoader; an empty result string appends the version to ListFile and saves
 * it to Config\SaveHistoryTaxonom.xml, and any other outcome deletes the version folder.
 * Taxonomy_xml, ListFile and the BusyContent/IsBusy pair are the state shared by these steps, and
 * the settings properties read and write a ConfigUpdateProg object directly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Ionic.Zip;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using XBRLConverter.Log.Logger;
using XBRLConverter.Model;

namespace XBRLConverter.ViewModel
{
    /// <summary>
    /// View model for the taxonomy update window; both IDataErrorInfo members return null, so bound
    /// fields never report a validation error.
    /// </summary>
    public class UpdateTaxonomiesViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Folder beside the executable that holds one subfolder per imported version, e.g. &lt;exe
        /// dir&gt;\Taxonomies\&lt;Ver&gt;; the name is also handed to the taxonomy loader.
        /// </summary>
        public const string TaxonomiesNameFolder = "Taxonomies";

        private RelayCommand _loadFileHttpCommand;
        private RelayCommand _selectFileLoc;
        private RelayCommand _selectFileLocArhiv;
        private RelayCommand _createEntryPoints;
        private RelayCommand _loadTaxonomyReader;
        private RelayCommand _saveVerListTaxonom;
        private RelayCommand _selectFileTaxonomForAutoUpdate;
        private RelayCommand _saveConfigUpdateProg;
        /// <summary>
        /// Bound to the window's PreviewKeyDown so that Escape can cancel a running load.
        /// </summary>
        private RelayCommand<KeyEventArgs> _previewKeyDownWindow;

        /// <summary>
        /// Version description read from the archive's Taxonomy.xml; its Ver picks the target
        /// folder and its StartDate sets the end date of the previous version.
        /// </summary>
        private ItemListTaxomInfo _taxonomy_xml;
        private ObservableCollection<ItemListTaxomInfo> _listFile;

        private bool _ok;
        private bool _isBusy;

        private Action _rejectAction;
        private Action _successAction;

        /// <summary>
        /// Settings object behind PathLoc_TaxonomyXml, IsAutoUpdateTaxonom and
        /// UrlFileTaxonomForAutoUpdate, which keep no value of their own, so it must exist before
        /// any of those properties is used.
        /// </summary>
        private ConfigUpdateProg _cup;
        /// <summary>
        /// Creates the settings object first, because the PathLoc_TaxonomyXml check below reads
        /// through it, then loads the history and defaults a blank local path to taxonomy.xml in
        /// the executable's folder.
        /// </summary>
        public UpdateTaxonomiesViewModel(bool autoUpdateNow)
        {
            _cup = new ConfigUpdateProg();

            Loadlst();

            if (string.IsNullOrWhiteSpace(PathLoc_TaxonomyXml))
                PathLoc_TaxonomyXml = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "taxonomy.xml");
        }

        /// <summary>
        /// Default busy text; IsBusy puts this text back whenever it is set to false.
        /// </summary>
        private string _busyContent = "Идет загрузка...";

        /// <summary>
        /// Extracts the archive into the version folder and builds the merged entry_point.xml
        /// there; returns false after showing a message when no description is loaded, the version
        /// is already current, or any step throws.
        /// </summary>
        private bool LoadTaxonomy(string archivePath)
        {
            try
            {
                if (Taxonomy_xml == null)
                {
                    MessageBox.Show("Загрузите taxonomy_xml ", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // The current version is the last entry, in list order, that has no EndDate;
                // importing the same Ver again is refused before anything on disk changes.
                var f = ListFile.Where(f1 => !f1.EndDate.HasValue);
                var f1LastNoEndDate = f.Any() ? f.Last() : null;
                if (f1LastNoEndDate != null && f1LastNoEndDate.Ver == Taxonomy_xml.Ver)
                {
                    MessageBox.Show("Эта версия таксономии уже загружена и является текущей", "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                // Throws for a Ver that resolves outside the Taxonomies folder; the outer catch
                // turns that into the error box and a false result.
                var taxonomyPath = GetVersionDirectotyPath();

                // Any earlier extraction of this version is removed so old files cannot mix with
                // the new ones; a missing folder or a failed delete is ignored, and
                // CreateDirectory follows either way.
                try
                {
                    Directory.Delete(taxonomyPath, true);
                }
                catch (Exception)
                { }
                Directory.CreateDirectory(taxonomyPath);

                BusyContent = "Разархиваци таксономии";
                // Entry names in the archive are decoded with DOS code page 866, both here and
                // when the description is read.
                ReadOptions r = new ReadOptions { Encoding = Encoding.GetEncoding("cp866") };

                using (var zip = ZipFile.Read(archivePath, r))
                {
                    // Reports progress after each extracted entry, e.g. "3 of 120", through
                    // BusyContent.
                    zip.ExtractProgress += (o, e) =>
                    {
                        if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_AfterExtractEntry)
                        {
                            BusyContent = string.Format("Разархивировано {0} из {1}", e.EntriesExtracted, e.EntriesTotal);
                        }
                    };
                    zip.ExtractAll(taxonomyPath);
                }

                BusyContent = "Создании точек входа...";
                CreateUnionEntryPoints(taxonomyPath);
            }
            catch (Exception e)
            {
                MessageBox.Show("Невозможно загрузить файл : " + archivePath + "\r\n" +
                    "Возможно не правильно указан путь к файлу. \r\n", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Log.Error(e.ToString(), e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accumulator shared by CreateUnionEntryPoints and the recursive LoadEntryPoints; each
        /// merge starts it again as an empty set.
        /// </summary>
        private HashSet<EntryPoint> entryPoints;

        /// <summary>
        /// Depth-first walk: reads each Entry_point.xml in d, rewrites its paths relative to
        /// serializedDirPath (the version root), adds the entries to entryPoints, then repeats for
        /// every subfolder.
        /// </summary>
        private void LoadEntryPoints(DirectoryInfo d, string serializedDirPath)
        {
            foreach (FileInfo f in d.GetFiles("Entry_point.xml"))
            {
                XmlSerializer ser = new XmlSerializer(typeof(HashSet<EntryPoint>));
                using (FileStream fs = new FileStream(f.FullName, FileMode.Open, FileAccess.Read))
                {
                    var reader = System.Xml.XmlReader.Create(fs);

                    HashSet<EntryPoint> ee_point = (HashSet<EntryPoint>)ser.Deserialize(reader);

                    foreach (EntryPoint entryPoint in ee_point)
                    {
                        // Cutting the root prefix off d.FullName leaves the folder relative to the
                        // version root, with a leading separator for a subfolder: root C:\T\2.0
                        // and d C:\T\2.0\a\b give \a\b, so the catalog path becomes
                        // \a\b\catalog.xml.
                        entryPoint.PathCatalogXml = Path.Combine(d.FullName.Substring(serializedDirPath.Length), "catalog.xml");
                        entryPoint.PathToXsd = Path.Combine(d.FullName.Substring(serializedDirPath.Length), entryPoint.PathToXsd);

                        // Forward slashes become backslashes so that the '..' step below only has
                        // to search for one separator.
                        entryPoint.PathToXsd = entryPoint.PathToXsd.Replace("/", "\\");

                        // Only the first '..' is collapsed, together with the folder name before
                        // it: \a\b\..\c\x.xsd has i = 5, the last backslash at or before index 3
                        // is at 2, and the result is \a plus \c\x.xsd, giving \a\c\x.xsd.
                        int i = entryPoint.PathToXsd.IndexOf("..");
                        if (i > 0)
                        {
                            int l = entryPoint.PathToXsd.LastIndexOf("\\", i - 2);
                            entryPoint.PathToXsd = entryPoint.PathToXsd.Substring(0, l) + entryPoint.PathToXsd.Substring(i + 2);
                        }

                        entryPoints.Add(entryPoint);
                    }
                }
            }

            // The subfolders are walked after the current folder's own file, so entries are added
            // folder by folder from the top down.
            DirectoryInfo[] subDir = d.GetDirectories();
            for (int i = 0; i < subDir.Length; i++)
            {
                BusyContent = string.Format("Обработка каталога {0} из {1}", i, subDir.Length);
                LoadEntryPoints(subDir[i], serializedDirPath);
            }
        }

        /// <summary>
        /// Rebuilds entry_point.xml at the version root from all Entry_point.xml files under path.
        /// </summary>
        private void CreateUnionEntryPoints(string path)
        {
            entryPoints = new HashSet<EntryPoint>();

            var taxonomyDir = new DirectoryInfo(path);

            string xmlEntryPoint = Path.Combine(path, "entry_point.xml");

            // The old merged file is deleted before the walk; on a case-insensitive file system
            // the search for Entry_point.xml would also match it and read it back in as input.
            if (File.Exists(xmlEntryPoint))
            {
                try
                {
                    File.Delete(xmlEntryPoint);
                }
                catch (Exception)
                { }
            }

            LoadEntryPoints(taxonomyDir, path);

            XmlSerializer ser = new XmlSerializer(typeof(HashSet<EntryPoint>));

            // FileMode.Create replaces any existing file, so the merged set is the only content
            // written.
            using (FileStream fs = new FileStream(xmlEntryPoint, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(fs, entryPoints);
            }
        }

        /// <summary>
        /// Folder for the version in Taxonomy_xml, so callers need Taxonomy_xml to be set.
        /// </summary>
        private string GetVersionDirectotyPath()
        {
            var taxonomyPath = CombineVersionPath(Taxonomy_xml.Ver);

            return taxonomyPath;
        }

        /// <summary>
        /// Joins the version to the Taxonomies folder and checks that the full path stays inside
        /// it: version 2.0 gives &lt;exe dir&gt;\Taxonomies\2.0, while ..\x throws
        /// ArgumentException.
        /// </summary>
        private static string CombineVersionPath(string version)
        {
            var baseDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), TaxonomiesNameFolder);
            var versionPath = Path.Combine(baseDir, version);
            // The trailing separator makes the prefix test match whole folder names only; it also
            // makes the version "." throw, because "." resolves to the base folder itself, which
            // has no trailing separator.
            var basePrefix = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(versionPath).StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Недопустимое имя версии таксономии: " + version);
            return versionPath;
        }

        /// <summary>
        /// Writes entry_point.xml for a version that is already extracted. Only the immediate
        /// subfolders of the version root are scanned, only for their own .xsd files, and PathToXsd
        /// is stored relative to the version folder.
        /// </summary>
        private void CreateEntryPointsCommandExecute()
        {
            if (Taxonomy_xml == null)
            {
                MessageBox.Show("Загрузите taxonomy_xml ", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var taxonomyPath = CombineVersionPath(Taxonomy_xml.Ver);
            HashSet<EntryPoint> localEntryPoints = new HashSet<EntryPoint>();

            var taxonomyDir = new DirectoryInfo(taxonomyPath);
            int i = 0;
            // я типо пробегаю по папкам таксономии, нахожу xsd и записываю их в точку входа, которую сериализую. У остальных  полей у точки входа просто рандом данные 
            foreach (DirectoryInfo d in taxonomyDir.GetDirectories())
            {
                foreach (FileInfo f in d.GetFiles("*.xsd"))
                {
                    localEntryPoints.Add(new EntryPoint
                    {
                        NFOType = "dfdfdf" + (i++),
                        ReportType = "fgsdgsdrgs" + (i++),
                        PathToXsd = f.FullName.Substring(taxonomyPath.Length + 1),
                    });
                }
            }

            Directory.CreateDirectory(taxonomyPath);

            string xmlEntryPoint = Path.Combine(taxonomyPath, "entry_point.xml");

            XmlSerializer ser = new XmlSerializer(typeof(HashSet<EntryPoint>));

            // Overwrites any existing entry_point.xml with the scanned set.
            using (FileStream fs = new FileStream(xmlEntryPoint, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(fs, localEntryPoints);
            }

        }

        /// <summary>
        /// Starts the loader on a new BackgroundWorker and returns at once; the busy text is set
        /// first so the window shows progress while DoWork runs.
        /// </summary>
        public void LoadTaxonomyReaderCommandExecute()
        {
            try
            {
                IsBusy = true;
                BusyContent = "Готовлю таксономию к работе ...";

                // Kept in a field so that the Escape handler can see whether a load is running and
                // cancel it.
                bwFindData = new BackgroundWorker() { WorkerSupportsCancellation = true };
                bwFindData.DoWork += BwFindData_DoWork;
                bwFindData.RunWorkerCompleted += BwFindData_RunWorkerCompleted;
                bwFindData.ProgressChanged += BwFindData_ProgressChanged;
                bwFindData.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Logger.Log.Error("LoadTaxonomyReaderCommandExecute", e);
            }
        }

        private void BwFindData_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var bw = sender as BackgroundWorker;
            if (bw.CancellationPending)
            {
            }
        }

        /// <summary>
        /// Final step of an import: an error or cancellation shows a message and removes the
        /// extracted folder, an empty result records the version, and any other result is shown as
        /// the error text.
        /// </summary>
        private void BwFindData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            if (e.Error != null || e.Cancelled)
            {
                if (e.Error != null)
                    Logger.Log.Error(e.Error);
                MessageBox.Show("Ошибка загрузки: \r\n" + (e.Error != null ? e.Error.Message : "Загрузка была прервана"), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);

                RemoveExtractedFiles();
                return;
            }
            // DoWork stores an empty string as its result for success and a message otherwise, so
            // only "" counts as a loaded version.
            if (e.Result.ToString() == "")
            {
                // The previous open-ended version is closed the day before the new one starts: a
                // new StartDate of day D sets EndDate to D minus one day on the last entry without
                // an end date.
                var f = ListFile.Where(f1 => !f1.EndDate.HasValue);
                var f1LastNoEndDate = f.Any() ? f.Last() : null;
                if (f1LastNoEndDate != null)
                    f1LastNoEndDate.EndDate = Taxonomy_xml.StartDate.Value.AddDays(-1);

                // The new entry has no EndDate of its own yet, so it becomes the current version
                // for the next duplicate check.
                ListFile.Add(Taxonomy_xml);

                var location = Assembly.GetExecutingAssembly().Location;

                string path = Path.Combine(Path.GetDirectoryName(location), @"Config\SaveHistoryTaxonom.xml");

                XmlSerializer ser = new XmlSerializer(typeof(ObservableCollection<ItemListTaxomInfo>));

                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    // The history file is rewritten in full from ListFile, as in
                    // SaveVerListTaxonomCommandExecute.
                    ser.Serialize(fs, ListFile);
                }

                MessageBox.Show("Новая версия таксономии загружена", "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Ошибка загрузки: \r\n" + e.Result?.ToString(), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);

                RemoveExtractedFiles();
            }
        }

        /// <summary>
        /// Deletes the folder of the version in Taxonomy_xml and ignores errors, so an import that
        /// fails leaves no partly loaded version on disk.
        /// </summary>
        private void RemoveExtractedFiles()
        {
            var taxonomyPath = GetVersionDirectotyPath();
            if (Directory.Exists(taxonomyPath))
            {
                try
                {
                    Directory.Delete(taxonomyPath, true);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the string it stores in e.Result is what
        /// RunWorkerCompleted tests.
        /// </summary>
        private void BwFindData_DoWork(object sender, DoWorkEventArgs e)
        {
            var bw = sender as BackgroundWorker;

            // Cancellation is checked here only before the work starts; later requests are noticed
            // inside LoadTaxonomyReaderCommandExecuteWait and come back as a message string.
            if (bw.CancellationPending)
            {
                e.Cancel = true;
            }
            else
                e.Result = LoadTaxonomyReaderCommandExecuteWait(bw);
        }

        private BackgroundWorker bwFindData;
        /// <summary>
        /// Sets entryPointsFilePath to the version folder and returns its Serialized subfolder with
        /// a trailing backslash, e.g. &lt;exe dir&gt;\Taxonomies\2.0\Serialized\.
        /// </summary>
        public string GetSerializedDirPath(string version, ref string entryPointsFilePath)
        {
            entryPointsFilePath = CombineVersionPath(version);

            return Path.Combine(entryPointsFilePath, "Serialized") + "\\";
        }

        /// <summary>
        /// Loads every entry point listed in the version's entry_point.xml through
        /// TaxonomyReader.TaxonomyLoader; returns "" on success or a message when the description
        /// or file is missing or the load is cancelled.
        /// </summary>
        private string LoadTaxonomyReaderCommandExecuteWait(BackgroundWorker _worker)
        {
            if (Taxonomy_xml == null)
            {
                return "Загрузите taxonomy_xml";
            }


            var entryPointsFilePath = "";
            var serializedDirPath = GetSerializedDirPath(Taxonomy_xml.Ver, ref entryPointsFilePath);

            // The Serialized folder is created before any loader is built with it as its output
            // path.
            Directory.CreateDirectory(serializedDirPath);

            string xmlEntryPoint = Path.Combine(entryPointsFilePath, "entry_point.xml");  // путь к файлу entry_point.xml

            if (File.Exists(xmlEntryPoint))
            {
                XmlSerializer serr = new System.Xml.Serialization.XmlSerializer(typeof(HashSet<EntryPoint>));
                using (FileStream fsr = new FileStream(xmlEntryPoint, FileMode.Open, FileAccess.Read))
                {
                    var reader = System.Xml.XmlReader.Create(fsr);

                    HashSet<EntryPoint> localEPoint = (HashSet<EntryPoint>)serr.Deserialize(reader);

                    foreach (EntryPoint item in localEPoint)
                    {
                        // Plain string joining relies on PathToXsd starting with a separator, as
                        // LoadEntryPoints makes it for entries found in subfolders.
                        var xsdPath = entryPointsFilePath + item.PathToXsd;

                        // The parent of the version folder, i.e. the Taxonomies folder itself.
                        string prntLocation = Path.GetDirectoryName(entryPointsFilePath);

                        TaxonomyReader.TaxonomyLoader taxonomyLoader = new TaxonomyReader.TaxonomyLoader(prntLocation, serializedDirPath, null,
                            Taxonomy_xml.Ver, TaxonomiesNameFolder, item.PathCatalogXml, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                        // Cancellation is checked once per entry point, before its load begins;
                        // the worker is also passed into the loader.
                        if (_worker.CancellationPending) return "Загрузка была прервана";

                        // A failure in one entry point is logged and the loop goes on to the next,
                        // so the overall result can still be "".
                        try
                        {
                            taxonomyLoader.LoadEntireTaxonomy(xsdPath, true, _worker);
                        }
                        catch (Exception e)
                        {
                            Logger.Log.Error(e);
                        }
                    }
                }
            }
            else
            {
                return "Не найден файл entry_point.xml";
            }
            return "";
        }

        /// <summary>
        /// Reads the version history from Config\SaveHistoryTaxonom.xml, or creates that file with
        /// an empty list when it is absent.
        /// </summary>
        private void Loadlst()
        {
            var location = Assembly.GetExecutingAssembly().Location;

            string path = Path.Combine(Path.GetDirectoryName(location), @"Config\SaveHistoryTaxonom.xml");

            if (File.Exists(path))
            {
                XmlSerializer ser = new XmlSerializer(typeof(ObservableCollection<ItemListTaxomInfo>));
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var reader = System.Xml.XmlReader.Create(fs);

                    ListFile = (ObservableCollection<ItemListTaxomInfo>)ser.Deserialize(reader);
                }
            }
            else
            {
                ListFile = new ObservableCollection<ItemListTaxomInfo>();
                XmlSerializer ser = new XmlSerializer(typeof(ObservableCollection<ItemListTaxomInfo>));
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    ser.Serialize(fs, ListFile);
                }

            }
        }

        /// <summary>
        /// Writes ListFile to the history file, replacing what was there.
        /// </summary>
        private void SaveVerListTaxonomCommandExecute()
        {
            var location = Assembly.GetExecutingAssembly().Location;

            string path = Path.Combine(Path.GetDirectoryName(location), @"Config\SaveHistoryTaxonom.xml");

            XmlSerializer ser = new XmlSerializer(typeof(ObservableCollection<ItemListTaxomInfo>));

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(fs, ListFile);
            }
        }

        #region Свойства и команды

        /// <summary>
        /// Never returns null: a missing list is replaced by an empty one on first read.
        /// </summary>
        public ObservableCollection<ItemListTaxomInfo> ListFile
        {
            get
            {
                return _listFile ?? (_listFile = new ObservableCollection<ItemListTaxomInfo>());
            }
            set
            {
                _listFile = value;
            }
        }

        private string arhiv;

        /// <summary>
        /// Enabled only while an archive path is set.
        /// </summary>
        public ICommand LoadFile_HttpCommand
        {
            get
            {
                return _loadFileHttpCommand
                    ?? (_loadFileHttpCommand = new RelayCommand(
                                          LoadFile_HttpCommandExecute,
                                          () => !string.IsNullOrEmpty(Arhiv))
                                      );
            }
        }

        public ICommand SaveVerListTaxonom
        {
            get
            {
                return _saveVerListTaxonom
                    ?? (_saveVerListTaxonom = new RelayCommand(
                                          SaveVerListTaxonomCommandExecute)
                                      );
            }
        }

        public ICommand SelectFileLoc
        {
            get
            {
                return _selectFileLoc
                    ?? (_selectFileLoc = new RelayCommand(SelectFileLocCommandExecute));
            }
        }

        public ICommand SelectFileTaxonomForAutoUpdate
        {
            get
            {
                return _selectFileTaxonomForAutoUpdate
                    ?? (_selectFileTaxonomForAutoUpdate = new RelayCommand(SelectFileTaxonomForAutoUpdateExecute));
            }
        }

        public ICommand SaveConfigUpdateProg
        {
            get
            {
                return _saveConfigUpdateProg
                    ?? (_saveConfigUpdateProg = new RelayCommand(SaveConfigUpdateProgExecute));
            }
        }

        public ICommand SelectFileLocArhiv
        {
            get
            {
                return _selectFileLocArhiv
                    ?? (_selectFileLocArhiv = new RelayCommand(
                                          SelectFileLocArhivCommandExecute));
            }
        }

        public ICommand CreateEntryPoints
        {
            get
            {
                return _createEntryPoints
                    ?? (_createEntryPoints = new RelayCommand(
                                          CreateEntryPointsCommandExecute));
            }
        }

        public ICommand LoadTaxonomyReader
        {
            get
            {
                return _loadTaxonomyReader
                    ?? (_loadTaxonomyReader = new RelayCommand(
                                          LoadTaxonomyReaderCommandExecute));
            }
        }


        /// <summary>
        /// Stores the chosen file as the local taxonomy path in the settings object; cancelling the
        /// dialog leaves it unchanged.
        /// </summary>
        private void SelectFileLocCommandExecute()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            var result = openFileDialog.ShowDialog();

            if (result == true)
            {
                PathLoc_TaxonomyXml = openFileDialog.FileName;
            }
        }

        private void SelectFileTaxonomForAutoUpdateExecute()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            var result = openFileDialog.ShowDialog();

            if (result == true)
            {
                UrlFileTaxonomForAutoUpdate = openFileDialog.FileName;
            }
        }


        /// <summary>
        /// Saves the settings only when the auto-update path is filled in and the file exists;
        /// otherwise it shows why and saves nothing.
        /// </summary>
        private void SaveConfigUpdateProgExecute()
        {
            if (_cup != null)
            {
                if (string.IsNullOrEmpty(_cup.UrlFileTaxonomForAutoUpdate))
                {
                    MessageBox.Show("Сохранение не возможно! Путь к файлу не заполнен  ", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (!File.Exists(_cup.UrlFileTaxonomForAutoUpdate))
                {
                    MessageBox.Show("Сохранение не возможно! Файл не найден : " + _cup.UrlFileTaxonomForAutoUpdate, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                _cup.SaveObj();
                MessageBox.Show("Настройки успешно сохранены", "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The dialog offers only .zip files.
        /// </summary>
        private void SelectFileLocArhivCommandExecute()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Файлы архива zip|*.zip;";
            var result = openFileDialog.ShowDialog();

            if (result == true)
                Arhiv = openFileDialog.FileName;
        }

        /// <summary>
        /// Whole import started from the archive path: reads the description, extracts and merges
        /// on a task, then starts the loader if that succeeded. As an async void method it returns
        /// to its caller at the first await.
        /// </summary>
        private async void LoadFile_HttpCommandExecute()
        {
            try
            {
                bool flLoad = false;
                // Archive reading and extraction run off the calling thread; IsBusy and
                // BusyContent are updated from inside the task.
                await Task.Factory.StartNew(() =>
                {
                    IsBusy = true;
                    BusyContent = "Загружаю архив...";

                    ReadOptions r = new ReadOptions { Encoding = Encoding.GetEncoding("cp866") };

                    using (ZipFile zip = ZipFile.Read(Arhiv, r))
                    {
                        ZipEntry f = null;
                        // Any exception from the entry lookup is swallowed and leaves f null,
                        // which is reported as a missing description.
                        try
                        {
                            f = zip["Taxonomy.xml"];
                        }
                        catch
                        { }
                        if (f == null)
                            MessageBox.Show("В архиве " + Path.GetFileName(Arhiv) + " не найден файл с описанием версии таксономии.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                        {
                            BusyContent = "Загружаю описание...";
                            string entryDir = Path.GetDirectoryName(Arhiv);
                            string location = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                            string tempDir = Path.Combine(location, "Temp");
                            string tempфмUrl = Path.Combine(tempDir, "taxonomy.xml");
                            // The previous temporary copy is removed first so that extraction does
                            // not run into an existing file.
                            if (File.Exists(tempфмUrl))
                                File.Delete(tempфмUrl);
                            f.Extract(tempDir);
                            // Parses the extracted description, with the archive path passed
                            // alongside, and makes it the version the later steps use.
                            Taxonomy_xml = ItemListTaxomInfo.LoadItem(tempфмUrl, Arhiv);

                            BusyContent = "Обработка таксономии...";
                            flLoad = LoadTaxonomy(Arhiv);
                        }
                    }
                    IsBusy = false;
                });

                // The loader starts only after the task has finished and LoadTaxonomy returned
                // true.
                if (flLoad)
                    LoadTaxonomyReaderCommandExecute();

            }
            catch (Exception e)
            {
                IsBusy = false;
                Logger.Log.Error(e);
            }
        }

        /// <summary>
        /// Public entry to the same import as the command; Arhiv must already hold the archive
        /// path, and the call returns before the import finishes.
        /// </summary>
        public void UpdateTaxonom()
        {
            LoadFile_HttpCommandExecute();
        }
        #endregion

        public Action RejectAction
        {
            get { return _rejectAction; }
            set
            {
                _rejectAction = value;
                RaisePropertyChanged("RejectAction");
            }
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set
            {
                _successAction = value;
                RaisePropertyChanged("SuccessAction");
            }
        }

        public ICommand PreviewKeyDown_Window
        {
            get
            {
                return _previewKeyDownWindow
                    ?? (_previewKeyDownWindow = new RelayCommand<KeyEventArgs>(PreviewKeyDown_WindowExecute));
            }
        }

        /// <summary>
        /// Escape cancels only while the loader worker is running and only after the user confirms;
        /// CancelAsync sets the flag that DoWork and the per-entry check read.
        /// </summary>
        private void PreviewKeyDown_WindowExecute(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                if (bwFindData != null && bwFindData.IsBusy)
                    if (MessageBox.Show("Вы уверены ,что хотите прервать загрузку?", "Загрузка таксономии", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        bwFindData.CancelAsync();
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get { return null; }
        }

        public string Error
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Changes raise a notification even when the same object is assigned again.
        /// </summary>
        public ItemListTaxomInfo Taxonomy_xml
        {
            get
            {
                return _taxonomy_xml;
            }
            set
            {
                _taxonomy_xml = value;
                RaisePropertyChanged("Taxonomy_xml");
            }
        }

        /// <summary>
        /// A notification is raised only when the value actually changes, which also lets the load
        /// command re-check whether it is enabled.
        /// </summary>
        public string Arhiv
        {
            get { return arhiv; }
            set
            {
                if (arhiv != value)
                {
                    arhiv = value;
                    RaisePropertyChanged("Arhiv");
                }
            }
        }

        /// <summary>
        /// Stored only in the settings object; the constructor sets a default here when the stored
        /// value is blank.
        /// </summary>
        public string PathLoc_TaxonomyXml
        {
            get
            {
                return _cup.UrlFileTaxonomForLocalUpdate;
            }
            set
            {
                _cup.UrlFileTaxonomForLocalUpdate = value;
                RaisePropertyChanged("PathLoc_TaxonomyXml");
            }
        }

        public bool IsAutoUpdateTaxonom
        {
            get
            {
                return _cup.IsAutoUpdateTaxonom;
            }
            set
            {
                _cup.IsAutoUpdateTaxonom = value;
                RaisePropertyChanged("IsAutoUpdateTaxonom");
            }
        }

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                _busyContent = value;
                RaisePropertyChanged("BusyContent");
            }
        }

        /// <summary>
        /// Setting false also resets BusyContent to the default text before IsBusy raises its own
        /// notification.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                if (!_isBusy)
                    BusyContent = "Идет загрузка...";

                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// True when no description is loaded or when the loaded Ver matches the current version,
        /// the last history entry without an EndDate; the same test as in LoadTaxonomy.
        /// </summary>
        public bool Ok
        {
            get
            {
                if (Taxonomy_xml == null)
                    return true;
                var f = ListFile.Where(f1 => !f1.EndDate.HasValue);
                var f1LastNoEndDate = f.Any() ? f.Last() : null;
                if (f1LastNoEndDate != null && f1LastNoEndDate.Ver == Taxonomy_xml.Ver)
                    return true;
                return false;
            }
            set { _ok = value; }
        }

        /// <summary>
        /// Stored only in the settings object, where SaveConfigUpdateProgExecute checks it before
        /// saving.
        /// </summary>
        public string UrlFileTaxonomForAutoUpdate
        {
            get { return _cup.UrlFileTaxonomForAutoUpdate; }
            set
            {
                _cup.UrlFileTaxonomForAutoUpdate = value;
                RaisePropertyChanged("UrlFileTaxonomForAutoUpdate");
            }
        }
    }
}
