using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Ionic.Zip;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs.UpdateProgramDlg
{
    /// <summary>
    /// Обновление программы: the update server's ConfigUpdateProgRem.xml (UpdateSettings) names the newest
    /// version and its installers; a newer one is downloaded into the Temp folder and its installer started.
    /// The address and the auto update flag are the settings UpdateProgramUrl and IsAutoUpdateProgram.
    /// </summary>
    public partial class UpdateProgramControlViewModel : XbrlConverterBaseViewModel
    {
        [ObservableProperty]
        private string url;

        [ObservableProperty]
        private bool isAutoUpdate;

        [ObservableProperty]
        private bool isBusy;

        [ObservableProperty]
        private string busyContent;

        private AsyncRelayCommand _updateFromUrlCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;

        public UpdateProgramControlViewModel()
        {
            Url = _config.GetConfigurationValue<string>("UpdateProgramUrl");
            IsAutoUpdate = _config.GetConfigurationValue("IsAutoUpdateProgram", false);
        }

        public AsyncRelayCommand UpdateFromUrlCommand => _updateFromUrlCommand ??= new AsyncRelayCommand(() => _uex.Invoke(UpdateFromUrlCommandExecute), () => Uri.IsWellFormedUriString(Url, UriKind.Absolute));

        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(() =>
        {
            _config.SetConfigurationValue("UpdateProgramUrl", Url);
            _config.SetConfigurationValue("IsAutoUpdateProgram", IsAutoUpdate);
            _config.Save();
            CloseDialog(true);
        });

        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(() => CloseDialog(false));

        private async Task UpdateFromUrlCommandExecute()
        {
            IsBusy = true;
            BusyContent = "Проверка версии";
            try
            {
                await UpdateSoftware(Url, _dIalog, _path.TempFolderPath, true);
            }
            catch (Exception exc)
            {
                _logger.Error("При попытке обновления произошла ошибка", exc);
                await _dIalog.ShowError("При попытке обновления произошла ошибка:\n" + exc.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Очищает каталог обновлений
        /// </summary>
        public static void ClearUpdateDirectory(string tempPath)
        {
            try
            {
                if (Directory.Exists(tempPath))
                {
                    DirectoryInfo directory = new DirectoryInfo(tempPath);
                    foreach (FileInfo file in directory.GetFiles()) { file.Delete(); }
                    foreach (DirectoryInfo subDirectory in directory.GetDirectories()) { subDirectory.Delete(true); }
                }
                else
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("При очистке каталога обновлений произошла ошибка", ex);
            }
        }

        /// <summary>
        /// Runs at start, when the setting IsAutoUpdateProgram is on.
        /// </summary>
        public static async void AutoUpdateSoftware(IConfigurationService config, IDialogService dialogService, string tempPath)
        {
            try
            {
                if (config.GetConfigurationValue("IsAutoUpdateProgram", false))
                    await UpdateSoftware(config.GetConfigurationValue<string>("UpdateProgramUrl"), dialogService, tempPath, false);
            }
            catch (Exception exc)
            {
                _logger.Error("При попытке автообновления произошла ошибка", exc);
                await Dispatcher.UIThread.InvokeAsync(() => dialogService.ShowError("При попытке автообновления произошла ошибка:\n" + exc.Message));
            }
        }

        /// <summary>
        /// The questions go to the UI thread, since the automatic update runs on a worker thread.
        /// </summary>
        private static async Task UpdateSoftware(string url, IDialogService dialogService, string tempPath, bool reportNoUpdate)
        {
            Uri updateUrl = new Uri(url.TrimEnd('/') + "/"); // нужно для разрешения относительного пути
            Uri pathToConfigFileRemote = new Uri(updateUrl, "ConfigUpdateProgRem.xml"); // ссылка на конфиг файл обновлений
            string message = "";
            if (!InternetAccessChecker.IsInternetAccesibleForDownloadFiles(out IWebProxy proxy, ref message, pathToConfigFileRemote.AbsoluteUri))
                throw new ApplicationException("Сервер обновлений не доступен. " + message);

            HttpClientDownloader client = new HttpClientDownloader { Proxy = proxy };
            byte[] file = await client.DownloadDataAsync(pathToConfigFileRemote);
            UpdateSettings remoteSettings;
            using (MemoryStream ms = new MemoryStream(file))
            using (XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                remoteSettings = (UpdateSettings)new XmlSerializer(typeof(UpdateSettings)).Deserialize(reader);
            }

            if (!Version.TryParse(remoteSettings.Version, out Version pkgVersion) || pkgVersion.Revision < 0)
                throw new ApplicationException($"Номер версии в файле конфигурации на сервере указан с ошибкой. Получена строка: {remoteSettings.Version}");

            if (typeof(UpdateProgramControlViewModel).Assembly.GetName().Version >= pkgVersion)
            {
                _logger.Info("Программа не требует обновлений");
                if (reportNoUpdate)
                    await dialogService.ShowInformation("Программа не требует обновлений");
                return;
            }
            if (!await Dispatcher.UIThread.InvokeAsync(() => dialogService.AskUser("Обнаружена новая версия программы, загрузить сейчас?")))
                return;

            Uri downloadUri = UpdateProgramUtil.GetDownloadUri(updateUrl, remoteSettings); // ссылка на дистрибутив
            ClearUpdateDirectory(tempPath);
            string updateFilename = Path.Combine(tempPath, Path.GetFileName(downloadUri.LocalPath));
            await client.DownloadAsync(downloadUri.AbsoluteUri, updateFilename);
            if (updateFilename.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                ExtractArchive(updateFilename, tempPath); // распаковка архива обновлений

            // если программа загружена, то запускаем установку обновлений и закрываем текущую программу
            if (await Dispatcher.UIThread.InvokeAsync(() => dialogService.AskUser("Загружена новая версия программы, обновить сейчас?")))
                UpdateProgramUtil.RunUpdateProgram(tempPath);
        }

        /// <summary>
        /// Распаковывает архив обновлений, проверяя, что все элементы остаются внутри каталога назначения
        /// </summary>
        private static void ExtractArchive(string archivePath, string targetDirectory)
        {
            string baseDirectory = Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipFile zip = new ZipFile(archivePath))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!Path.GetFullPath(Path.Combine(baseDirectory, entry.FileName)).StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                        throw new IOException($"Архив обновлений содержит недопустимый путь: {entry.FileName}");
                }
                zip.ExtractAll(targetDirectory);
            }
        }
    }
}
