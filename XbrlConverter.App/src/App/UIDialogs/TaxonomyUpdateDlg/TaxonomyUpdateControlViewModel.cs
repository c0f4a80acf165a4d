using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Config;
using XbrlConverter.Model;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs.TaxonomyUpdateDlg
{
    /// <summary>
    /// Версии таксономий: the registry (TaxonomiesConfig) merged with the update server's list (update.xml).
    /// A version is installed from the server or from a local archive (*.zip with META-INF/description.xml
    /// and META-INF/entry_point.xml); the archive is kept in the taxonomy folder as &lt;version&gt;.zip.
    /// </summary>
    public partial class TaxonomyUpdateControlViewModel : XbrlConverterBaseViewModel
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsUrlCorrected))]
        private string url;

        [ObservableProperty]
        private bool autoUpdate;

        [ObservableProperty]
        private string localZip = "";

        [ObservableProperty]
        private bool isBusy;

        [ObservableProperty]
        private string busyContent;

        [ObservableProperty]
        private double progressValue;

        [ObservableProperty]
        private ObservableCollection<TaxonomyUpdateItem> taxonomies;

        private AsyncRelayCommand _taxonomyListLoadCommand;
        private AsyncRelayCommand<int> _loadVersionCommand;
        private AsyncRelayCommand<int> _deleteVersionCommand;
        private AsyncRelayCommand _updateLocalCommand;
        private AsyncRelayCommand _choiceArchiveCommand;
        private RelayCommand _setDeafultUrlCommand;
        private AsyncRelayCommand _closeCommand;
        private AsyncRelayCommand _cancelCommand;

        public TaxonomyUpdateControlViewModel()
        {
            Taxonomies registry = TaxonomiesConfig.Instance.Taxonomies;
            Url = string.IsNullOrEmpty(registry.Url) ? _config.GetConfigurationValue<string>("UpdateTaxonomiesUrlDefault") : registry.Url;
            AutoUpdate = registry.AutoUpdate;
            UpdateSection();
        }

        public bool IsUrlCorrected => Url != null && (Url.StartsWith("http://") || Url.StartsWith("https://")) && Url.Length > 12;

        public bool IsOperationProgressEnabled => true;

        /// <summary>
        /// Получить доступные для загрузки версии таксономии
        /// </summary>
        public AsyncRelayCommand TaxonomyListLoadCommand => _taxonomyListLoadCommand ??= new AsyncRelayCommand(() => _uex.Invoke(TaxonomyListLoadCommandExecute), () => IsUrlCorrected);

        /// <summary>
        /// Загрузить версию таксономии
        /// </summary>
        public AsyncRelayCommand<int> LoadVersionCommand => _loadVersionCommand ??= new AsyncRelayCommand<int>(v => _uex.Invoke(LoadVersionCommandExecute, v), v => IsUrlCorrected);

        /// <summary>
        /// Удалить установленную версию таксономии
        /// </summary>
        public AsyncRelayCommand<int> DeleteVersionCommand => _deleteVersionCommand ??= new AsyncRelayCommand<int>(v => _uex.Invoke(DeleteVersionCommandExecute, v));

        /// <summary>
        /// Установить версию таксономии из локального архива
        /// </summary>
        public AsyncRelayCommand UpdateLocalCommand => _updateLocalCommand ??= new AsyncRelayCommand(() => _uex.Invoke(UpdateLocalCommandExecute), () => !string.IsNullOrEmpty(LocalZip));

        /// <summary>
        /// Выбрать локальный архив таксономии
        /// </summary>
        public AsyncRelayCommand ChoiceArchiveCommand => _choiceArchiveCommand ??= new AsyncRelayCommand(() => _uex.Invoke(ChoiceArchiveCommandExecute));

        /// <summary>
        /// Установить адрес ресурса обновлений по умолчанию
        /// </summary>
        public RelayCommand SetDeafultUrlCommand => _setDeafultUrlCommand ??= new RelayCommand(() => Url = _config.GetConfigurationValue<string>("UpdateTaxonomiesUrlDefault"));

        public AsyncRelayCommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(() => _uex.Invoke(CloseCommandExecute));

        public AsyncRelayCommand CancelCommand => _cancelCommand ??= new AsyncRelayCommand(() => _uex.Invoke(CancelCommandExecute));

        /// <summary>
        /// Merges the server's update.xml into the registry and saves it. An empty u means the URL
        /// stored in the registry. Versions whose files are gone, removed by hand included, leave the list.
        /// </summary>
        public static void UpdateTaxonomies(string u)
        {
            TaxonomiesConfig config = TaxonomiesConfig.Instance;
            string url = string.IsNullOrEmpty(u) ? config.Taxonomies.Url : u;
            List<TaxonomiesTaxonomyDescription> localTaxonomies = (config.Taxonomies.TaxonomyDescriptions ?? new TaxonomiesTaxonomyDescription[0])
                .Where(config.TaxonomyIsLoaded).ToList();

            XDocument doc;
            try
            {
                string str_resp = Encoding.UTF8.GetString(ReadFileFromHttp(url, "update.xml"));
                // Characters before the first '<' are dropped, for example a byte-order mark.
                int start = str_resp.IndexOf('<');
                doc = XDocument.Parse(start < 0 ? "" : str_resp.Substring(start));
            }
            catch (ApplicationException)
            {
                throw new Exception("Сервер обновлений недоступен");
            }
            catch (XmlException)
            {
                throw new Exception("Не удалось прочитать список версий");
            }

            var serverTaxonomies = doc.Root.Elements("TaxonomyDesription").ToList();
            if (!serverTaxonomies.Any())
                serverTaxonomies = doc.Root.Elements("TaxonomyDescription").ToList();

            localTaxonomies.ForEach(t => t.Actual = false);
            foreach (XElement element in serverTaxonomies)
            {
                int version = int.Parse(element.Element("Version").Value);
                TaxonomiesTaxonomyDescription tax = localTaxonomies.SingleOrDefault(t => t.Version == version);
                if (tax == null)
                {
                    tax = new TaxonomiesTaxonomyDescription { Version = version, UserComments = "" };
                    localTaxonomies.Add(tax);
                }
                tax.DateBegin = DateTime.Parse(element.Element("DateBegin").Value, System.Globalization.CultureInfo.InvariantCulture);
                tax.DateEnd = DateTime.Parse(element.Element("DateEnd").Value, System.Globalization.CultureInfo.InvariantCulture);
                tax.Comments = element.Element("Comments").Value;
                tax.Archive = element.Element("Archive").Value;
                tax.Actual = bool.Parse(element.Element("Actual").Value);
                if (tax.Actual)
                    config.Taxonomies.ActualVersion = (uint)tax.Version;
            }
            config.Taxonomies.TaxonomyDescriptions = localTaxonomies.ToArray();
            config.Save();
        }

        /// <summary>
        /// An unreachable server raises ApplicationException, which UpdateTaxonomies turns into its own message.
        /// </summary>
        public static byte[] ReadFileFromHttp(string url, string file)
        {
            string message = "";
            Uri myUri = new Uri(new Uri(url.TrimEnd('/') + "/"), file);
            if (!InternetAccessChecker.IsInternetAccesibleForDownloadFiles(out IWebProxy proxy, ref message, myUri.AbsoluteUri))
                throw new ApplicationException("Сервер обновлений не доступен. " + message);
            return new HttpClientDownloader { Proxy = proxy }.DownloadDataAsync(myUri).GetAwaiter().GetResult();
        }

        private void UpdateSection()
        {
            Taxonomies = new ObservableCollection<TaxonomyUpdateItem>((TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions ?? new TaxonomiesTaxonomyDescription[0])
                .Select(d => new TaxonomyUpdateItem(d, d.Complete && TaxonomiesConfig.Instance.TaxonomyIsLoaded(d))));
        }

        /// <summary>
        /// Any failure is reported as an unreachable server, whatever its cause.
        /// </summary>
        private async Task TaxonomyListLoadCommandExecute()
        {
            IsBusy = true;
            BusyContent = "Загружается список версий ...";
            try
            {
                await Task.Run(() => UpdateTaxonomies(Url));
                UpdateSection();
                await _dIalog.ShowInformation("Список таксономий обновлен");
            }
            catch (Exception ex)
            {
                _logger.Error("TaxonomyListLoadCommandExecute", ex);
                await _dIalog.ShowError("Сервер обновлений недоступен");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Downloads the version's archive into the Temp folder and installs it from there.
        /// </summary>
        private async Task LoadVersionCommandExecute(int ver)
        {
            TaxonomiesTaxonomyDescription taxonomy = TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions?.FirstOrDefault(t => t.Version == ver);
            if (taxonomy == null)
                return;
            string zipName = Path.Combine(_path.TempFolderPath, Path.GetFileName(taxonomy.Archive));
            IsBusy = true;
            BusyContent = "Загружается архив версии " + ver + " ...";
            Directory.CreateDirectory(_path.TempFolderPath);
            try
            {
                Uri myUri = new Uri(new Uri(Url.TrimEnd('/') + "/"), taxonomy.Archive);
                string message = "";
                if (!InternetAccessChecker.IsInternetAccesibleForDownloadFiles(out IWebProxy proxy, ref message, myUri.AbsoluteUri))
                    throw new Exception("Сервер обновлений не доступен. " + message);
                HttpClientDownloader client = new HttpClientDownloader { Proxy = proxy };
                client.ProgressChanged += (total, downloaded, percentage) => ProgressValue = percentage ?? 0;
                await client.DownloadAsync(myUri.AbsoluteUri, zipName);
                BusyContent = "Версия таксономии устанавливается ...";
                InstallArchive(taxonomy, zipName, false);
                await _dIalog.ShowInformation("Версия таксономии загружена успешно");
            }
            catch (Exception ex)
            {
                _logger.Error("LoadVersionCommandExecute", ex);
                await _dIalog.ShowError("Ошибка установки версии таксономии XBRL.\r\n" + ex.Message);
            }
            finally
            {
                File.Delete(zipName);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Installs a version from the archive in LocalZip, taking the version from the archive's
        /// description.xml. The chosen archive is never deleted.
        /// </summary>
        private async Task UpdateLocalCommandExecute()
        {
            IsBusy = true;
            BusyContent = "Версия таксономии устанавливается ...";
            try
            {
                TaxonomiesTaxonomyDescription description = ReadDescription(LocalZip);
                TaxonomiesTaxonomyDescription taxonomy = TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions?.FirstOrDefault(t => t.Version == description.Version);
                if (taxonomy != null && taxonomy.Complete && TaxonomiesConfig.Instance.TaxonomyIsLoaded(taxonomy))
                    throw new Exception("Эта версия таксономии уже загружена");
                if (taxonomy != null)
                {
                    // если версия не была загружена, либо была удалена, обновляем поля из архива
                    taxonomy.DateBegin = description.DateBegin;
                    taxonomy.DateEnd = description.DateEnd;
                    taxonomy.Comments = description.Comments;
                }
                InstallArchive(taxonomy ?? description, LocalZip, taxonomy == null);
                await _dIalog.ShowInformation("Версия таксономии загружена успешно");
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateLocalCommandExecute", ex);
                await _dIalog.ShowError("Ошибка установки версии таксономии XBRL.\r\n" + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The archive must hold META-INF/entry_point.xml (at its root or in its one top folder). Old
        /// files of the version are removed first; the version is marked complete and saved last.
        /// </summary>
        private void InstallArchive(TaxonomiesTaxonomyDescription taxonomy, string zipName, bool isNew)
        {
            using (ZipStreamExt zse = new ZipStreamExt())
            {
                try
                {
                    zse.Open(zipName, "META-INF/entry_point.xml");
                }
                catch (FileNotFoundException)
                {
                    throw new Exception("Архив таксономии неправильной структуры.");
                }
            }
            DeleteVersionFiles(taxonomy.Version);
            File.Copy(zipName, Path.Combine(_path.TaxonomyFolderPath, taxonomy.Version + ".zip"), true);
            taxonomy.Complete = true;
            Taxonomies registry = TaxonomiesConfig.Instance.Taxonomies;
            if (taxonomy.Actual)
                registry.ActualVersion = (uint)taxonomy.Version;
            if (isNew)
                registry.TaxonomyDescriptions = (registry.TaxonomyDescriptions ?? new TaxonomiesTaxonomyDescription[0]).Append(taxonomy).ToArray();
            TaxonomiesConfig.Instance.Save();
            UpdateSection();
        }

        private void DeleteVersionFiles(int ver)
        {
            string folder = Path.Combine(_path.TaxonomyFolderPath, ver.ToString());
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            File.Delete(folder + ".zip");
        }

        /// <summary>
        /// description.xml: Version, DateBegin, DateEnd, Comments; Actual and Complete start as false.
        /// </summary>
        private TaxonomiesTaxonomyDescription ReadDescription(string zipName)
        {
            XElement root;
            using (ZipStreamExt zse = new ZipStreamExt())
            {
                try
                {
                    root = XDocument.Load(zse.Open(zipName, "META-INF/description.xml")).Root;
                }
                catch (FileNotFoundException)
                {
                    throw new Exception("Отсутствует файл description.xml в каталоге META-INF");
                }
            }
            return new TaxonomiesTaxonomyDescription
            {
                Version = int.Parse(root.Element("Version").Value),
                DateBegin = DateTime.Parse(root.Element("DateBegin").Value),
                DateEnd = DateTime.Parse(root.Element("DateEnd").Value),
                Comments = root.Element("Comments").Value,
                Archive = Path.GetFileName(zipName),
                UserComments = ""
            };
        }

        private async Task DeleteVersionCommandExecute(int ver)
        {
            TaxonomiesTaxonomyDescription taxonomy = TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions?.FirstOrDefault(t => t.Version == ver);
            if (taxonomy == null || !await _dIalog.AskUser($"Удалить версию таксономии {ver}?"))
                return;
            DeleteVersionFiles(ver);
            taxonomy.Complete = false;
            TaxonomiesConfig.Instance.Save();
            UpdateSection();
        }

        private async Task ChoiceArchiveCommandExecute()
        {
            string path = await _dIalog.FileOpen(null, "Файлы архива (*.zip)|.zip|Все файлы (*.*)|.*");
            if (path != null)
                LocalZip = path;
        }

        /// <summary>
        /// Saves the user's notes, the address and the auto update flag into the registry.
        /// </summary>
        private async Task CloseCommandExecute()
        {
            if (IsBusy)
            {
                await _dIalog.ShowError("Дождитесь завершения или прервите процесс установки таксономии!");
                return;
            }
            foreach (TaxonomyUpdateItem item in Taxonomies)
                item.Description.UserComments = item.UserCommentsEdit;
            TaxonomiesConfig.Instance.Taxonomies.AutoUpdate = AutoUpdate;
            TaxonomiesConfig.Instance.Taxonomies.Url = Url;
            TaxonomiesConfig.Instance.Save();
            CloseDialog(true);
        }

        private async Task CancelCommandExecute()
        {
            if (IsBusy)
            {
                await _dIalog.ShowError("Дождитесь завершения или прервите процесс установки таксономии!");
                return;
            }
            CloseDialog(false);
        }
    }

    /// <summary>
    /// A row of the version list; the user's note is kept in the registry only when the dialog is saved.
    /// </summary>
    public class TaxonomyUpdateItem
    {
        public TaxonomyUpdateItem(TaxonomiesTaxonomyDescription description, bool complete)
        {
            Description = description;
            Complete = complete;
            UserCommentsEdit = description.UserComments;
        }

        public TaxonomiesTaxonomyDescription Description { get; }
        public int Version => Description.Version;
        public DateTime DateBegin => Description.DateBegin;
        public DateTime DateEnd => Description.DateEnd;
        public string Comments => Description.Comments;
        public bool Actual => Description.Actual;
        public bool Complete { get; }
        public string UserCommentsEdit { get; set; }
    }
}
