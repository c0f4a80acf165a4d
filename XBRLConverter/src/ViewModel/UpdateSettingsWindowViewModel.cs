/*
 * Backs the update settings window and carries out program updates. The constructor loads the
 * settings from ConfigUpdateProg.xml beside the executing assembly, or creates that file with the
 * "updateAppUrl" app setting, then subscribes to Settings changes so that CanSave, CanUrlUpdate
 * and CanDirectoryUpdate are re-raised for the commands that depend on them. Three entry points
 * share one installation path: the archive command extracts a chosen local zip, while the URL
 * command and the static AutoUpdateSoftware first fetch ConfigUpdateProgRem.xml, compare its
 * four-part Version with the assembly version and download the archive into Temp\Update.zip. Each
 * extracts into the Temp folder through ExtractArchive, which checks every entry path first; on
 * confirmation it calls CheckWorkPackage on the main view model, starts Temp\Setup.exe and exits.
 * IsBusy and BusyHeader are the progress state the long-running commands set and clear.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Ionic.Zip;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using XBRLConverter.Infrastructure;
using XBRLConverter.Log.Logger;
using XBRLConverter.Model;

namespace XBRLConverter.ViewModel
{
    /// <summary>
    /// The owner of the window supplies SaveAction and CancelAction, which the save and cancel
    /// commands invoke after their own work.
    /// </summary>
    public class UpdateSettingsWindowViewModel : ViewModelBase
    {
        #region Fields

        private bool _isBusy;

        private string _busyHeader;

        private UpdateSettings _settings;

        /// <summary>
        /// Full path of ConfigUpdateProg.xml in the assembly folder. It is assigned only in the
        /// constructor and is later used as the save target and as the fallback folder for the file
        /// dialog.
        /// </summary>
        private readonly string _filePath;

        private RelayCommand _saveEditableCommand;

        private RelayCommand _cancelEditableCommand;

        private RelayCommand _updateFromArchiveCommand;

        private RelayCommand _updateFromUrlCommand;

        private RelayCommand _setDeafultUrlCommand;

        /// <summary>
        /// Invoked by SaveEditableCommandExecute after SaveSettings finishes, whether or not the
        /// save succeeded.
        /// </summary>
        private Action _saveAction;

        /// <summary>
        /// Invoked by the cancel command. Edits already made to Settings stay in memory.
        /// </summary>
        private Action _cancelAction;

        private RelayCommand _chooseUpdateFileCommand;
        #endregion

        #region Constructors

        public UpdateSettingsWindowViewModel()
        {
            try
            {
                try
                {
                    // If GetDirectoryName returns null, the empty fallback leaves a bare file name
                    // that resolves against the current directory.
                    _filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
                        "ConfigUpdateProg.xml");

                    if (File.Exists(_filePath))
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer formatter = new XmlSerializer(typeof(UpdateSettings));
                                // XmlSerializer reports malformed XML as
                                // InvalidOperationException, not IOException. That exception skips
                                // the inner catches and reaches the outer catch, leaving Settings
                                // null and the subscription below not attached.
                                Settings = (UpdateSettings)formatter.Deserialize(fs);
                            }

                            // The app setting is used here only as an in-memory default for a file
                            // that has no URL. The file is not rewritten until the user saves.
                            if (string.IsNullOrWhiteSpace(Settings.UpdateUrl))
                            {
                                try
                                {
                                    Settings.UpdateUrl = System.Configuration.ConfigurationManager.AppSettings["updateAppUrl"];
                                }
                                catch (Exception ex)
                                {
                                    Log.Logger.Log.Error("При чтении конфигурации обновления произошла ошибка получения ссылки на ресурс для обновления.", ex);
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            Log.Logger.Log.Error("При чтении конфигурации обновления произошла ошибка файловой системы.", ex);
                        }
                    }
                    else
                    {
                        // A missing file is created right away with the default URL, so
                        // AutoUpdateSoftware finds a configuration on later runs.
                        string updateUrl = string.Empty;
                        try
                        {
                            updateUrl = System.Configuration.ConfigurationManager.AppSettings["updateAppUrl"];
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Log.Error("При чтении конфигурации обновления произошла ошибка получения ссылки на ресурс для обновления.", ex);
                        }

                        Settings = new UpdateSettings { UpdateUrl = updateUrl };
                        try
                        {
                            // OpenOrCreate creates the file here, because the branch is reached
                            // only when File.Exists returned false.
                            using (FileStream fs = new FileStream(_filePath, FileMode.OpenOrCreate))
                            {
                                XmlSerializer formatter = new XmlSerializer(typeof(UpdateSettings));
                                formatter.Serialize(fs, Settings);
                            }
                        }
                        catch (IOException ex)
                        {
                            Log.Logger.Log.Error("При чтении конфигурации обновления произошла ошибка файловой системы.", ex);
                        }
                    }
                }
                catch (IOException ex)
                {
                    Log.Logger.Log.Error("При чтении файла конфигурации произошла ошибка файловой системы", ex);
                }

                // This subscription goes to the instance loaded above. If Settings is replaced
                // later, the new object is not hooked.
                Settings.PropertyChanged += Settings_PropertyChanged;
                // The handler ignores its arguments, so the null call just raises the three Can*
                // notifications once for the initial values.
                Settings_PropertyChanged(null, null);

                Log.Logger.Log.Info("Инициализация модели обновления ПО");
            }
            catch (Exception ex)
            {
                // Failure only logs. Settings may then be null, which the command predicates test
                // through CanSave and the Settings null checks.
                IsBusy = false;
                Log.Logger.Log.Error("При инициализации модели обновления ПО, произошла ошибка", ex);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Raises a notification on every assignment, even if the value is unchanged, so bindings
        /// always refresh.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string BusyHeader
        {
            get { return _busyHeader; }
            set
            {
                _busyHeader = value;
                RaisePropertyChanged(() => BusyHeader);
            }
        }

        public UpdateSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                RaisePropertyChanged(() => Settings);
            }
        }

        /// <summary>
        /// Saving is allowed if an update file path is set, or if the URL is a well-formed absolute
        /// URI. For example, an empty path with the URL "updates" gives false, because a relative
        /// string fails IsWellFormedUriString.
        /// </summary>
        public bool CanSave => Settings != null &&
                               (!string.IsNullOrWhiteSpace(Settings.UpdateDirectory) ||
                                (!string.IsNullOrWhiteSpace(Settings.UpdateUrl) &&
                                 Uri.IsWellFormedUriString(Settings?.UpdateUrl, UriKind.Absolute)));

        /// <summary>
        /// Same URL test as CanSave, but the file path is not considered. A null Settings gives
        /// false through the null-conditional operator.
        /// </summary>
        public bool CanUrlUpdate => !string.IsNullOrWhiteSpace(Settings?.UpdateUrl) && Uri.IsWellFormedUriString(Settings?.UpdateUrl, UriKind.Absolute);

        /// <summary>
        /// UpdateDirectory holds the path of the chosen .zip file, set by
        /// ChooseUpdateFileCommandExecute, so this tests File.Exists on every query rather than
        /// testing a folder.
        /// </summary>
        public bool CanDirectoryUpdate => !string.IsNullOrWhiteSpace(Settings?.UpdateDirectory) && File.Exists(Settings?.UpdateDirectory);

        public Action SaveAction
        {
            get { return _saveAction; }
            set
            {
                _saveAction = value;
                RaisePropertyChanged(() => SaveAction);
            }
        }

        public Action CancelAction
        {
            get { return _cancelAction; }
            set
            {
                _cancelAction = value;
                RaisePropertyChanged(() => CancelAction);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and then cached. The can-execute lambdas read
        /// the Can* properties live, so they follow Settings without being rebuilt.
        /// </summary>
        public ICommand ChooseUpdateFileCommand => _chooseUpdateFileCommand ?? (_chooseUpdateFileCommand = new RelayCommand(ChooseUpdateFileCommandExecute, () => Settings != null));

        public ICommand SaveEditableCommand => _saveEditableCommand ?? (_saveEditableCommand = new RelayCommand(SaveEditableCommandExecute, () => CanSave));

        /// <summary>
        /// This command has no can-execute predicate, so cancel is always enabled.
        /// </summary>
        public ICommand СancelEditableCommand => _cancelEditableCommand ?? (_cancelEditableCommand = new RelayCommand(СancelEditableCommandExecute));

        /// <summary>
        /// Enabled only when the stored zip path points to an existing file.
        /// </summary>
        public ICommand UpdateFromArchiveCommand => _updateFromArchiveCommand ?? (_updateFromArchiveCommand = new RelayCommand(UpdateFromArchiveCommandExecute, () => CanDirectoryUpdate));

        /// <summary>
        /// Enabled only when the URL is an absolute, well-formed URI. The handler still turns every
        /// later failure into an error message.
        /// </summary>
        public ICommand UpdateFromUrlCommand => _updateFromUrlCommand ?? (_updateFromUrlCommand = new RelayCommand(UpdateFromUrlCommandExecute, () => CanUrlUpdate));

        /// <summary>
        /// Always enabled. The handler itself catches a null Settings or a configuration error.
        /// </summary>
        public ICommand SetDeafultUrlCommand => _setDeafultUrlCommand ?? (_setDeafultUrlCommand = new RelayCommand(SetDeafultUrlCommandCommandExecute));
        #endregion

        #region Static Methods

        /// <summary>
        /// Очищает каталог обновлений
        /// </summary>
		public static void ClearUpdateDirectory()
        {
            // Empties the Temp folder beside the assembly, deleting each file and then each
            // subdirectory recursively, or creates the folder if it is absent. Errors are logged
            // and not rethrown, so callers continue even if some content remains.
            try
            {
                string executeLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "Temp");

                if (Directory.Exists(executeLocation))
                {
                    DirectoryInfo directory = new DirectoryInfo(executeLocation);

                    foreach (FileInfo file in directory.GetFiles()) { file.Delete(); }

                    foreach (DirectoryInfo subDirectory in directory.GetDirectories()) { subDirectory.Delete(true); }
                }
                else
                {
                    Directory.CreateDirectory(executeLocation);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("При очистке каталога обновлений произошла ошибка", ex);
            }
        }

        /// <summary>
        /// Распаковывает архив обновлений, проверяя, что все элементы остаются внутри каталога назначения
        /// </summary>
        private static void ExtractArchive(string archivePath, string targetDirectory)
        {
            // Normalises the target to an absolute path ending in exactly one separator, so the
            // prefix test matches only real children. For example, target C:\App\Temp becomes
            // C:\App\Temp\; an entry "..\x.dll" resolves to C:\App\x.dll and fails. Without the
            // trailing separator, C:\App\TempOther\a would pass.
            string baseDirectory = Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (ZipFile zip = new ZipFile(archivePath))
            {
                // All entries are checked before anything is written, so one rejected entry leaves
                // the target folder untouched.
                foreach (ZipEntry entry in zip)
                {
                    string entryPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.FileName));

                    // The comparison is ordinal and ignores case, which matches Windows path
                    // comparison.
                    if (!entryPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException($"Архив обновлений содержит недопустимый путь: {entry.FileName}");
                    }
                }

                zip.ExtractAll(targetDirectory);
            }
        }

        /// <summary>
        /// The method is async void, so callers cannot await it or see its exceptions. Every
        /// failure is caught at the end and shown in a message box. It reads the configuration file
        /// itself and does not use an instance Settings.
        /// </summary>
        public static async void AutoUpdateSoftware()
        {
            try
            {
                string executeLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
                string configFile = Path.Combine(executeLocation, "ConfigUpdateProg.xml");

                if (File.Exists(configFile))
                {
                    UpdateSettings settings;

                    using (FileStream fs = new FileStream(configFile, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer formatter = new XmlSerializer(typeof(UpdateSettings));

                        settings = (UpdateSettings)formatter.Deserialize(fs);
                    }

                    // The serializer can yield null for an empty root element, so a null result is
                    // reported as an unreadable file.
                    if (settings == null)
                    {
                        throw new ApplicationException("Не удалось прочитать файл конфигурации обновлений.");
                    }

                    // если в настройках есть признак автоматического обновления
                    if (settings.IsAutoUpdate)
                    {
                        // The trailing slash makes the relative URI below append to the last
                        // segment instead of replacing it. For example, base "/upd" plus
                        // "ConfigUpdateProgRem.xml" would resolve to "/ConfigUpdateProgRem.xml",
                        // but base "/upd/" gives "/upd/ConfigUpdateProgRem.xml". A null or
                        // relative UpdateUrl throws here and reaches the outer catch.
                        Uri updateUrl = new Uri(settings.UpdateUrl.TrimEnd('/') + "/"); // нужно для разрешения относительного пути
                        Uri pathToConfigFileRemote = new Uri(updateUrl, "ConfigUpdateProgRem.xml"); // ссылка на конфин файл обновлений

                        IWebProxy proxy = null;
                        bool linkAvailable;
                        Exception error = null;
                        try
                        {
                            // CheckInternet returns the proxy to use and the availability through
                            // out parameters. If it throws, the link counts as unavailable and the
                            // exception is kept as the inner exception.
                            InternetAccessChecker.CheckInternet(out proxy, out linkAvailable, pathToConfigFileRemote.AbsoluteUri);
                        }
                        catch (Exception ex)
                        {
                            linkAvailable = false;
                            error = ex;
                        }

                        if (!linkAvailable)
                        {
                            // If the check returned false without throwing, error is null and only
                            // the base text is shown.
                            throw new ApplicationException("Сервер обновлений не доступен." + error?.Message, error);
                        }

                        HttpClientDownloader client;

                        // One downloader is created with the proxy found above and is reused for
                        // both the configuration and the archive download.
                        client = new HttpClientDownloader { Proxy = proxy };
                        byte[] file = await client.DownloadDataAsync(pathToConfigFileRemote);

                        UpdateSettings remoteSettings;
                        using (MemoryStream ms = new MemoryStream(file))
                        using (XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            XmlSerializer formatter = new XmlSerializer(typeof(UpdateSettings));
                            remoteSettings = (UpdateSettings)formatter.Deserialize(reader);
                        }

                        if (remoteSettings != null)
                        {
                            Version progVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            // The server version must have exactly four dot-separated parts. A
                            // part that fails TryParse becomes 0, so "2.1.x.5" becomes 2.1.0.5. A
                            // negative part makes the Version constructor throw, and a null
                            // Version throws on Split; both reach the outer catch.
                            string[] versionArgs = remoteSettings.Version.Split('.');
                            int bigVersion = 0, secondVersion = 0, build = 0, date = 0;

                            if (versionArgs.Length == 4)
                            {
                                int.TryParse(versionArgs[0], out bigVersion);
                                int.TryParse(versionArgs[1], out secondVersion);
                                int.TryParse(versionArgs[2], out build);
                                int.TryParse(versionArgs[3], out date);
                            }
                            else
                            {
                                throw new ApplicationException($"Номер версии в файле конфигурации на сервере указан с ошибкой. Получена строка: {remoteSettings.Version}");
                            }

                            Version pkgVersion = new Version(bigVersion, secondVersion, build, date);

                            if (progVersion >= pkgVersion)
                            {
                                Log.Logger.Log.Info("Программа не требует обновлений");
                            } // текущая версия программы ниже чем на сервере
                            else if (MessageBox.Show("Обнаружена новая версия программы, загрузить сейчас?", "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                            {
                                // Resolved against the base URL, the remote UpdateDirectory may be
                                // a relative file name or an absolute URI. An absolute value
                                // replaces the base entirely.
                                pathToConfigFileRemote = new Uri(updateUrl, remoteSettings.UpdateDirectory); // ссылка на ахив с обновлениями

                                file = await client.DownloadDataAsync(pathToConfigFileRemote);

                                // если программа загружена, то распаковываем и обновляем
                                string updateFilename = Path.Combine(executeLocation, "Temp", "Update.zip");

                                // This path does not call ClearUpdateDirectory, so it relies on
                                // Temp existing. If Temp is absent, WriteAllBytes throws, and the
                                // error is reported through the outer catch.
                                File.WriteAllBytes(updateFilename, file);

                                // Extraction runs on a worker thread. A failure there is only
                                // logged and returns false, so the method ends with no message to
                                // the user.
                                bool completeDownload = await Task<bool>.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        // Update.zip is extracted into the same Temp folder it was
                                        // written to.
                                        ExtractArchive(updateFilename, Path.Combine(executeLocation, "Temp")); // распаковка архива обновлений
                                        return true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Logger.Log.Error("При распаковке архива произошла ошибка", ex);
                                        return false;
                                    }
                                });

                                // если программа обновилась, то запускаем установку обновлений и закрываем текущую программу
                                if (completeDownload)
                                {
                                    if (MessageBox.Show("Загружена новая версия программы, обновить сейчас?", "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                    {
                                        // CheckWorkPackage on the main view model runs before the
                                        // installer starts, while this process is still alive.
                                        MainViewModel mainViewModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

                                        mainViewModel.CheckWorkPackage();

                                        Process.Start(Path.Combine(executeLocation, "Temp", "Setup.exe"));

                                        // Environment.Exit ends the process at once, leaving
                                        // Setup.exe running on its own. Nothing after this line
                                        // executes.
                                        Environment.Exit(0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new ApplicationException("Не удалось прочитать файл конфигурации с сервера обновлений");
                        }
                    }
                }
                else
                {
                    // Without a configuration file, automatic update is skipped silently, with
                    // only an info log entry. The window's constructor creates this file when it
                    // is missing.
                    Log.Logger.Log.Info("Не найден файл конфигурации обновлений.");
                }
            }
            catch (Exception exc)
            {
                // Every failure, including a failure to reach the server, is both logged and shown
                // to the user.
                Log.Logger.Log.Error("При попытке автообновления произошла ошибка", exc);
                MessageBox.Show("При попытке автообновления произошла ошибка:\n" + exc.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The command's predicate guarantees that Settings is non-null before this runs.
        /// </summary>
        private void ChooseUpdateFileCommandExecute()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Файл обновления|*.zip"
                };

                if (!string.IsNullOrWhiteSpace(Settings.UpdateDirectory))
                {
                    try
                    {
                        // If the stored path is invalid and GetDirectoryName throws, the dialog
                        // falls back to the configuration file's folder.
                        dialog.InitialDirectory = Path.GetDirectoryName(Settings.UpdateDirectory);
                    }
                    catch (Exception)
                    {
                        dialog.InitialDirectory = Path.GetDirectoryName(_filePath);
                    }
                }

                if (dialog.ShowDialog() == true)
                {
                    // Only a confirmed choice replaces the stored path. That path is the file that
                    // CanDirectoryUpdate checks and the archive command extracts.
                    Settings.UpdateDirectory = dialog.FileName;
                }

                // The entry is logged whether the dialog was confirmed or cancelled.
                Log.Logger.Log.Info("Выбор файла для обновления");
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("При выборе файла для обновления произошла ошибка", ex);
            }
        }

        private async Task SaveSettings()
        {
            try
            {
                // Missing configuration path or settings is reported and stops the save. The
                // caller still invokes SaveAction afterwards.
                if (string.IsNullOrWhiteSpace(_filePath) || Settings == null)
                {
                    Log.Logger.Log.Error("Не задан путь к конфигурации или не заданы настройки");
                    MessageBox.Show("Не задан путь к конфигурации или не заданы настройки", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                IsBusy = true;

                // Serialization runs on a worker thread while IsBusy shows progress. An
                // IOException inside is only logged; other exceptions come back through the await
                // to the catch below.
                await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // File.CreateText truncates an existing file, so the whole settings object
                        // replaces the old contents.
                        using (TextWriter writer = File.CreateText(_filePath))
                        {
                            XmlSerializer formatter = new XmlSerializer(typeof(UpdateSettings));

                            formatter.Serialize(writer, Settings);
                        }
                    }
                    catch (IOException ex)
                    {
                        Log.Logger.Log.Error("При сохранении конфигурации обновления произошла ошибка файловой системы.", ex);
                    }
                });

                IsBusy = false;
            }
            catch (Exception exc)
            {
                IsBusy = false;
                Log.Logger.Log.Error("При сохранении конфигурации обновления произошла ошибка", exc);
                MessageBox.Show("При сохранении конфигурации обновления произошла ошибка:\n" + exc.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Event Handlers
        /// <summary>
        /// Both arguments are ignored, so any property change, and the constructor's null call,
        /// re-raises all three derived flags.
        /// </summary>
        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => CanSave);
            RaisePropertyChanged(() => CanUrlUpdate);
            RaisePropertyChanged(() => CanDirectoryUpdate);
        }

        /// <summary>
        /// SaveSettings catches all of its own errors, so SaveAction runs even after a failed or
        /// skipped save.
        /// </summary>
        private async void SaveEditableCommandExecute()
        {
            await SaveSettings();

            SaveAction?.Invoke();
            Log.Logger.Log.Info("Сохранение настроек обновления.");
        }

        /// <summary>
        /// Nothing is reverted: edits already applied to Settings remain in memory until the object
        /// is reloaded.
        /// </summary>
        private void СancelEditableCommandExecute()
        {
            CancelAction?.Invoke();
            Log.Logger.Log.Info("Отмена изменений настроек обновления.");
        }

        /// <summary>
        /// Installs from the locally chosen zip with no version check. Temp is cleared first so
        /// that leftovers from an earlier update do not mix with the new files.
        /// </summary>
        private async void UpdateFromArchiveCommandExecute()
        {
            try
            {
                IsBusy = true;
                BusyHeader = "Распаковка архива обновлений";

                string executeLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";

                // Clearing runs on a worker thread and finishes before extraction starts, because
                // the result is awaited.
                await Task.Factory.StartNew(ClearUpdateDirectory);

                bool completeDownload = await Task<bool>.Factory.StartNew(() =>
                {
                    try
                    {
                        // UpdateDirectory holds the zip file path chosen in the dialog.
                        ExtractArchive(Settings.UpdateDirectory, Path.Combine(executeLocation, "Temp")); // распаковка архива обновлений
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Log.Error("При распаковке архива произошла ошибка", ex);
                        return false;
                    }
                });

                // если программа обновилась, то запускаем установку обновлений и закрываем текущую программу
                if (completeDownload)
                {
                    if (MessageBox.Show("Загружена новая версия программы, обновить сейчас?", "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        MainViewModel mainViewModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

                        mainViewModel.CheckWorkPackage();

                        Process.Start(Path.Combine(executeLocation, "Temp", "Setup.exe"));

                        Environment.Exit(0);
                    }
                }

                // Reached when extraction failed or the user declined to install. A failed
                // extraction has already been logged, and no message is shown.
                BusyHeader = "";
                IsBusy = false;
            }
            catch (Exception exc)
            {
                BusyHeader = "";
                IsBusy = false;
                Log.Logger.Log.Error("При попытке обновления из архива произошла ошибка", exc);
                MessageBox.Show("При попытке обновления из архива произошла ошибка:\n" + exc.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uses the in-memory Settings, including unsaved edits, rather than rereading the file on
        /// disk.
        /// </summary>
        private async void UpdateFromUrlCommandExecute()
        {
            try
            {
                IsBusy = true;
                BusyHeader = "Проверка сети";

                string executeLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
                string configFile = Path.Combine(executeLocation, "ConfigUpdateProg.xml");

                // The branch is entered if either condition holds, but the work below reads only
                // Settings. With Settings null it ends at the ApplicationException further down.
                if (File.Exists(configFile) || Settings != null)
                {
                    UpdateSettings settings = Settings;

                    if (settings != null)
                    {
                        // The trailing slash lets the relative names below append to the URL path
                        // instead of replacing its last segment. A null UpdateUrl throws here and
                        // ends in the error message.
                        Uri updateUrl = new Uri($"{settings.UpdateUrl.TrimEnd('/')}/"); // нужно для разрешения относительного пути
                        Uri pathToConfigFileRemote = new Uri(updateUrl, "ConfigUpdateProgRem.xml"); // ссылка на конфин файл обновлений

                        IWebProxy proxy = null;
                        bool linkAvailable;
                        Exception error = null;

                        try
                        {
                            InternetAccessChecker.CheckInternet(out proxy, out linkAvailable, pathToConfigFileRemote.AbsoluteUri);
                        }
                        catch (Exception ex)
                        {
                            linkAvailable = false;
                            // Busy state is cleared early so the indicator is gone before the
                            // exception below is raised. The finally block clears it again.
                            IsBusy = false;
                            BusyHeader = "";
                            error = ex;
                        }

                        if (!linkAvailable)
                        {
                            throw new ApplicationException("Сервер обновлений не доступен. " + error?.Message, error);
                        }

                        BusyHeader = "Проверка версии";

                        // This client carries the proxy from the connectivity check and serves
                        // both downloads.
                        WebClient client = new WebClient { Proxy = proxy };

                        byte[] file = await client.DownloadDataTaskAsync(pathToConfigFileRemote);

                        UpdateSettings remoteSettings;
                        using (MemoryStream ms = new MemoryStream(file))
                        using (XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            XmlSerializer formatter = new XmlSerializer(typeof(UpdateSettings));
                            remoteSettings = (UpdateSettings)formatter.Deserialize(reader);
                        }

                        if (remoteSettings != null)
                        {
                            Version progVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            // Same rule as in AutoUpdateSoftware: exactly four parts are required,
                            // and an unparsable part becomes 0.
                            string[] versionArgs = remoteSettings.Version.Split('.');
                            int bigVersion = 0, secondVersion = 0, build = 0, date = 0;

                            if (versionArgs.Length == 4)
                            {
                                int.TryParse(versionArgs[0], out bigVersion);
                                int.TryParse(versionArgs[1], out secondVersion);
                                int.TryParse(versionArgs[2], out build);
                                int.TryParse(versionArgs[3], out date);
                            }
                            else
                            {
                                throw new ApplicationException($"Номер версии в файле конфигурации на сервере указан с ошибкой. Получена строка: {remoteSettings.Version}");
                            }

                            Version pkgVersion = new Version(bigVersion, secondVersion, build, date);

                            // When the installed version is equal or newer, busy state is cleared
                            // before the modal message, so the indicator does not stay over the
                            // dialog.
                            if (progVersion >= pkgVersion)
                            {
                                Log.Logger.Log.Info("Программа не требует обновлений ");
                                IsBusy = false;
                                BusyHeader = "";
                                MessageBox.Show("Программа не требует обновлений", "Обновление", MessageBoxButton.OK, MessageBoxImage.Information);
                            } // текущая версия программы ниже чем на сервере
                            else if (MessageBox.Show("Обнаружена новая версия программы, загрузить сейчас?", "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                            {
                                BusyHeader = "Скачивание дистрибутива";

                                // The archive location comes from the server file's
                                // UpdateDirectory, resolved against the update URL.
                                pathToConfigFileRemote = new Uri(updateUrl, remoteSettings.UpdateDirectory); // ссылка на ахив с обновлениями

                                file = await client.DownloadDataTaskAsync(pathToConfigFileRemote);

                                // Clearing after the download and before writing ensures that Temp
                                // exists and is empty. Here it runs synchronously on the calling
                                // thread.
                                ClearUpdateDirectory();

                                // если программа загружена, то распаковываем и обновляем
                                string updateFilename = Path.Combine(executeLocation, "Temp", "Update.zip");

                                File.WriteAllBytes(updateFilename, file);

                                BusyHeader = "Распаковка обновлений";

                                // A failed extraction is logged and yields false, so no installer
                                // starts and no error message appears.
                                bool completeDownload = await Task<bool>.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        ExtractArchive(updateFilename, Path.Combine(executeLocation, "Temp"));
                                        return true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Logger.Log.Error("При распаковке архива произошла ошибка", ex);
                                        return false;
                                    }
                                });

                                // если программа обновилась, то запускаем установку обновлений и закрываем текущую программу
                                if (completeDownload)
                                {
                                    if (MessageBox.Show("Загружена новая версия программы, обновить сейчас?", "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                    {
                                        MainViewModel mainViewModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

                                        mainViewModel.CheckWorkPackage();

                                        Process.Start(Path.Combine(executeLocation, "Temp", "Setup.exe"));

                                        // The process terminates here, so the busy reset below
                                        // only runs on paths that do not install.
                                        Environment.Exit(0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new ApplicationException("Не удалось прочитать файл конфигурации с сервера обновлений");
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Не удалось прочитать файл конфигурации обновлений.");
                    }

                    // Normal completion clears busy state. The finally block repeats this for
                    // every path, including exceptions.
                    IsBusy = false;
                    BusyHeader = "";
                }
                else
                {
                    IsBusy = false;
                    BusyHeader = "";
                    // This exception is caught just below and shown to the user, like every other
                    // failure in this method.
                    throw new FileNotFoundException("Не найден файл конфигурации обновлений.");
                }
            }
            catch (Exception exc)
            {
                IsBusy = false;
                Log.Logger.Log.Error("При попытке обновления произошла ошибка", exc);
                MessageBox.Show("При попытке обновления произошла ошибка:\n" + exc.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every exit from the try, so the indicator never stays on after an error
                // or a declined prompt.
                IsBusy = false;
                BusyHeader = "";
            }
        }

        /// <summary>
        /// Restores the URL from the "updateAppUrl" app setting. A missing key assigns null, which
        /// turns off CanUrlUpdate.
        /// </summary>
        private void SetDeafultUrlCommandCommandExecute()
        {
            try
            {
                Settings.UpdateUrl = System.Configuration.ConfigurationManager.AppSettings["updateAppUrl"];
            }
            catch (Exception ex)
            {
                // A null Settings or a configuration read failure lands here, and is both logged
                // and shown.
                Log.Logger.Log.Error("При чтении конфигурации обновления произошла ошибка получения ссылки на ресурс для обновления.", ex);
                MessageBox.Show("При чтении конфигурации обновления произошла ошибка получения ссылки на ресурс для обновления.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #endregion
    }
}
