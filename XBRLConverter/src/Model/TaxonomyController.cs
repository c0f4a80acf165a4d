/*
 * Manages the locally installed XBRL taxonomy versions and the settings that describe them, as a
 * WPF view model bound through INotifyPropertyChanged and relay commands. The list of versions
 * lives in the "taxonomiesGroup/Taxonomies" section of the executable's configuration file. It is
 * refreshed from an update.xml on the update server, or from the description inside a local zip
 * archive. Installing a version runs on a BackgroundWorker in a fixed order: delete the old
 * folder, download or take the archive, extract it, build entry_point.xml, then serialize every
 * entry point. Only after all of that is the version marked Complete and the configuration saved.
 * Progress and status text reach the UI through DispatchWorker, and cancellation is shared through
 * the worker's flag plus WaitBreak, which every long step polls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Configuration;
using System.Net;
using System.Windows;
using TaxonomyReader;
using System.ComponentModel;
using System.Windows.Input;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Security.Principal;
using Ionic.Zip;
using GalaSoft.MvvmLight.Command;
using XBRLConverter.Config;
using System.Reflection;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using XBRLConverter.Log;

namespace XBRLConverter.Model
{
    public class TaxonomyController : INotifyPropertyChanged
    {

        /// <summary>
        /// The list shown to the user. UpdateSection rebuilds it from the configuration section
        /// after each refresh or install, and CloseCommandExecute reads user comments back from it.
        /// </summary>
        ObservableCollection<XBRLConverter.Config.TaxonomyDescription> _taxonomies = new ObservableCollection<XBRLConverter.Config.TaxonomyDescription>();
        /// <summary>
        /// Root folder for installed versions, next to the entry executable. Each version is
        /// extracted into a subfolder named by its version number, for example Taxonomies\5.
        /// </summary>
        string _taxonomiesPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Taxonomies");
        string _url = "";
        int _actualVersion;
        bool _autoUpdate = false;

        /// <summary>
        /// Backing store for IsAdonerBusy. It is true while an install worker runs, and it blocks
        /// the Close and Cancel commands.
        /// </summary>
        bool _isBusy = false;
        double _progressValue = 0d;
        string _operText = " ... ";
        string _actionText = " ... ";

        /// <summary>
        /// Holds the most recently read configuration section object. The Section getter replaces
        /// it on every read, so saves through _section act on whichever object was read last.
        /// </summary>
        TaxonomyDescriptionSection _section;
        /// <summary>
        /// Full path of the archive picked by the user; UpdateLocalCommand is enabled only when it
        /// is non-empty.
        /// </summary>
        string _localZip = "";
        /// <summary>
        /// Shared stop flag. It is set by DispatchWorker on cancel, or when a download reports
        /// Cancel. It is checked between install steps, in the download progress handler and in the
        /// extraction loops, and it is cleared again by the completion handlers.
        /// </summary>
        public bool _waitBreak = false;

        #region Command
        private RelayCommand _taxonomyListLoadCommand;
        private RelayCommand<int> _loadVersionCommand;
        private RelayCommand _stopCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _cancelCommand;

        private RelayCommand _updateLocalCommand;
        
        private RelayCommand _choiceArchiveCommand;
        private RelayCommand _setDeafultUrlCommand;

        /// <summary>
        /// Callbacks supplied by the hosting window: SuccessAction runs after Close has tried to
        /// save, and RejectAction runs on Cancel.
        /// </summary>
        private Action _successAction;
        private Action _rejectAction;

        #endregion Command

        /// <summary>
        /// The worker of the install started last. A new one is created per install, and the
        /// progress handlers and entry-point loaders poll this field for cancellation, so it must
        /// be set before extraction or serialization starts.
        /// </summary>
        BackgroundWorker worker;

        /// <summary>
        /// Wraps DispatchWorker so that TaxonomyLoader can report status and progress through the
        /// same UI path as the rest of this class.
        /// </summary>
        private TaxonomyReader.UpdateActionTextDelegate callback;

        /// <summary>
        /// Loads the stored settings into the bindable properties and fills the taxonomy list.
        /// Setting ActualVersion and AutoUpdate here also writes them back into the section object.
        /// </summary>
        public TaxonomyController()
        {
            // Opens the configuration of the running executable; the taxonomy section is a custom
            // TaxonomyDescriptionSection read by its group path.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            _section = (TaxonomyDescriptionSection)config.GetSection("taxonomiesGroup/Taxonomies");
            ActualVersion = _section.ActualVersion;
            if (_section.Url == "http://")
            {
                _section.Url = config.AppSettings.Settings["updateUrl"].Value;
                _section.CurrentConfiguration.Save(ConfigurationSaveMode.Modified);
            }
            Url = _section.Url;
            AutoUpdate = Section.AutoUpdate;

            // Created before UpdateSection so that any later install can hand it to
            // TaxonomyLoader.
            callback = new TaxonomyReader.UpdateActionTextDelegate(DispatchWorker);
            UpdateSection();
        }
        /// <summary>
        /// Property wrapper over the shared stop flag that also raises change notification for
        /// bindings.
        /// </summary>
        public bool WaitBreak
        {
            get { return _waitBreak; }
            set { _waitBreak = value; OnPropertyChanged("WaitBreak"); }
        }

        public BackgroundWorker Worker
        {
            get { return worker; }
        }
        /// <summary>
        /// Busy flag for the progress overlay. The setter marshals to the UI thread with a blocking
        /// Invoke because the background worker sets it.
        /// </summary>
        public bool IsAdonerBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                // Dispatcher.Invoke blocks the calling worker thread until the UI thread has
                // stored the value and raised the event. Called from the UI thread itself, it runs
                // inline.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        _isBusy = value;
                        OnPropertyChanged("IsAdonerBusy");
                    }));
            }
        }

        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        _progressValue = value;
                        OnPropertyChanged("ProgressValue");
                    }));
            }
        }

        public string OperationText
        {
            get
            {
                return _operText;
            }
            set
            {
                  Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                    _operText = value;
                    OnPropertyChanged("OperationText");
                    }));
            }
        }
        public string ActionText
        {
            get
            {
                return _actionText;
            }
            set
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        _actionText = value;
                        OnPropertyChanged("ActionText");
                    }));
            }
        }

        /// <summary>
        /// Replacing the whole collection, rather than editing it, is what UpdateSection does, so
        /// bindings see one change notification per refresh.
        /// </summary>
        public ObservableCollection<Config.TaxonomyDescription> Taxonomies
        {
            get
            {
                return _taxonomies;
            }
            set
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    _taxonomies = value;
                    OnPropertyChanged("Taxonomies");
                }));
            }
        }

        /// <summary>
        /// The update server base address. The setter also raises IsUrlCorrected so that commands
        /// depending on it can be re-queried.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    _url = value;
                    OnPropertyChanged("Url");
                    OnPropertyChanged("IsUrlCorrected");
                }));
            }
        }

        public bool IsUrlCorrected
        {
            get { return ((Url.StartsWith("http://") || Url.StartsWith("https://")) && Url.Length > 12); }
        }

        /// <summary>
        /// Writes through to the current section object, but it does not save. Saving happens in
        /// UpdateTaxonomies, the install workers or Close.
        /// </summary>
        public int ActualVersion
        {
            get { return _actualVersion; }
            set { _actualVersion = value; _section.ActualVersion = value; 
            OnPropertyChanged("ActualVersion"); }
        }

        /// <summary>
        /// Like ActualVersion, it only updates the in-memory section; CloseCommandExecute saves it.
        /// </summary>
        public bool AutoUpdate
        {
            get
            {
                return _autoUpdate;

            }
            set
            {
                _autoUpdate = value;
                _section.AutoUpdate = value;
                OnPropertyChanged("AutoUpdare");
            }
        }
        public string LocalZip
        {
            get
            {
                return _localZip;
            }
            set
            {
                _localZip = value;
                OnPropertyChanged("LocalZip");
            }
        }
        /// <summary>
        /// Reopens the configuration file on every read, so callers see values saved by other code
        /// paths. It also replaces _section with the fresh object.
        /// </summary>
        internal TaxonomyDescriptionSection Section
        {
            get
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                _section = (TaxonomyDescriptionSection)config.GetSection("taxonomiesGroup/Taxonomies");
                return _section;
            }
        }
        #region Methods

        /// <summary>
        /// Fetches the server's version list without blocking the UI. Both the result and any
        /// failure are reported through message boxes invoked on the UI thread.
        /// </summary>
        private void TaxonomyListLoadCommandExecute()
        {
            try
            {
                // Every failure inside the task is caught here, so it is logged and shown as the
                // server being unavailable. The outer try only covers starting the task.
                Task.Factory.StartNew(() => {
   try { 
                    UpdateTaxonomies(Url);
                    UpdateSection();
                    Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Список таксономий обновлен",
                       "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk)));
                    } catch (Exception ex)
                {
                        Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Сервер обновлений недоступен",
                          "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Error)));
                        XBRLConverter.Log.Logger.Log.Error("TaxonomyListLoadCommandExecute", ex);
                    }
                });         
            }
            catch (Exception ex)
            {
                XBRLConverter.Log.Logger.Log.Error("TaxonomyListLoadCommandExecute", ex);
            }
            
        }
        /// <summary>
        /// Rebuilds the displayed list from a freshly read section. The Taxonomies setter already
        /// notifies, and the extra notification repeats it.
        /// </summary>
        private void UpdateSection()
        {
            Taxonomies = Section.TaxonomyDescriptions.ToCollection();
            OnPropertyChanged("Taxonomies");
        }
        /// <summary>
        /// Restores the update address from the updateUrl application setting. Going through the
        /// Url setter refreshes IsUrlCorrected as well.
        /// </summary>
        private void SetDeafultUrlCommandCommandExecute()
        {
            try
            {
                Url = ConfigurationManager.AppSettings["updateUrl"];
            }
            catch(Exception ex)
            {
                Logger.Log.Error("При чтении конфигурации обновления произошла ошибка получения ссылки на ресурс для обновления.", ex);
                MessageBox.Show("При чтении конфигурации обновления произошла ошибка получения ссылки на ресурс для обновления.",
                           "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Convenience overload; an empty URL makes the main overload use the address stored in the
        /// section.
        /// </summary>
        public static void UpdateTaxonomies()
        {
            UpdateTaxonomies("");
        }

        /// <summary>
        /// Merges the server's update.xml into the configured version list and saves the result. It
        /// first removes entries whose entry_point.xml is missing on disk. Then it drops incomplete
        /// entries that the server no longer lists, adds or updates the rest from the server, and
        /// sets ActualVersion. It is static and reads its own configuration, so it does not touch
        /// the instance's _section. Callers must re-read the section afterwards.
        /// </summary>
        public static void UpdateTaxonomies(string u)
        {
            Configuration config;
            Config.TaxonomyDescriptionSection section;
            List<Config.TaxonomyDescription> localTaxonomies = null;
            string url = u;

            try
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                section = (Config.TaxonomyDescriptionSection)config.GetSection("taxonomiesGroup/Taxonomies");

                // A separate list copy is taken so that entries can be removed from the section
                // while this list is being iterated.
                localTaxonomies = section.TaxonomyDescriptions.OfType<Config.TaxonomyDescription>().ToList();
                if (string.IsNullOrEmpty(url))
                {
                    url = section.Url;
                }

                //  Установлено требование удалять из списка таксономии, для которых все точки входа удалены, в том числе вручную.
                //  Поэтому таксономии, чьих точек входа не найдено, удалены из списка.
                string dllPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Checks for Taxonomies\{version}\entry_point.xml under the executing assembly's
                // folder. That file is the one CreateEntryPoints writes as the last file step of
                // an install.
                foreach (var tax in localTaxonomies)
                    if (!File.Exists(dllPath + string.Format(@"\Taxonomies\{0}\entry_point.xml", tax.Version)))
                        section.TaxonomyDescriptions.Remove(tax);
                // Re-read after the removals so that the merge below works only with entries that
                // still exist.
                localTaxonomies = section.TaxonomyDescriptions.OfType<Config.TaxonomyDescription>().ToList();

            }
            catch
            {
                // Any configuration read failure is replaced by this exception without the
                // original as inner exception; TaxonomyListLoadCommandExecute logs whatever
                // reaches it.
                throw new ConfigurationErrorsException("Не удалось прочитать конфигурацию загруженных таксономий.");
            }

            XDocument doc = null;
            try
            {
                // ReadFileFromHttp throws ApplicationException when the address is unreachable,
                // and the catch below maps that case to its own message.
                byte[] resp = ReadFileFromHttp(url, "update.xml");
                string str_resp = System.Text.Encoding.UTF8.GetString(resp);

                while (str_resp.Length > 0 && str_resp.Substring(0, 1) != "<")
                    str_resp = str_resp.Substring(1);
                doc = XDocument.Parse(str_resp);
            }
            catch (ApplicationException)
            {
                throw new Exception("Сервер обновлений недоступен");
            }
            catch (XmlException)
            {
                throw new Exception("Не удалось прочитать список версий");
            }

            if (doc != null)
            {
                 // Two element spellings are accepted. The first one is used when it yields any
                 // elements; otherwise the second is read.
                 var serverTaxonomies = doc.Root.Elements("TaxonomyDesription").ToList();
                if(serverTaxonomies == null || serverTaxonomies.Any() != true)
                 serverTaxonomies = doc.Root.Elements("TaxonomyDescription").ToList();

                // delete non-existing taxonomies from collection
                foreach (var ver in localTaxonomies)
                {
                         // Every local entry is first marked not actual, so after the loop below
                         // only versions the server flags as Actual stay actual. Incomplete
                         // versions the server no longer lists are removed; complete ones stay.
                         ver.Actual = false;
                         if (!ver.Complete
                       && serverTaxonomies.Find(e => Int32.Parse(e.Element("Version").Value) == ver.Version) == null)
                       section.TaxonomyDescriptions.Remove(ver);
                }

                // update local taxonomies list
                foreach (XElement element in serverTaxonomies)
                {
                     // Versions are matched by the integer Version element. SingleOrDefault throws
                     // if the local list holds the same version twice.
                     XBRLConverter.Config.TaxonomyDescription tax = localTaxonomies.Where(svc => svc.Version == int.Parse(element.Element("Version").Value)).SingleOrDefault();
                    if (tax == null)       // add new TaxonomyDescription
                    {
                        tax = new XBRLConverter.Config.TaxonomyDescription
                        {
                            Version = int.Parse(element.Element("Version").Value),
                            DateBegin = DateTime.Parse(element.Element("DateBegin").Value, System.Globalization.CultureInfo.InvariantCulture),
                            DateEnd = DateTime.Parse(element.Element("DateEnd").Value, System.Globalization.CultureInfo.InvariantCulture),
                            Comments = element.Element("Comments").Value,
                            Archive = element.Element("Archive").Value,
                            Actual = Boolean.Parse(element.Element("Actual").Value)
                        };
                        // Server dates are parsed with the invariant culture, and a missing
                        // element or malformed value throws out of this method.
                        section.TaxonomyDescriptions.Add(tax);
                    }
                    else                // update existing TaxonomyDescription
                    {
                        tax.DateBegin = DateTime.Parse(element.Element("DateBegin").Value, System.Globalization.CultureInfo.InvariantCulture);
                        tax.DateEnd = DateTime.Parse(element.Element("DateEnd").Value, System.Globalization.CultureInfo.InvariantCulture);
                        tax.Comments = element.Element("Comments").Value;
                        tax.Archive = element.Element("Archive").Value;
                        tax.Actual = Boolean.Parse(element.Element("Actual").Value);
                    }
                    // set Actual version
                    if(tax.Actual)
                        section.ActualVersion = tax.Version;
                }
                // Saved and then refreshed so that the next ConfigurationManager read, such as the
                // Section getter, sees the merged list instead of a cached copy.
                section.CurrentConfiguration.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(section.SectionInformation.Name);
            }
        }
        /// <summary>
        /// Downloads one file relative to a base URL and returns its bytes, blocking the caller
        /// until the download finishes.
        /// </summary>
        public static byte[] ReadFileFromHttp(string url, string file)
        {
            IWebProxy proxy;
            string message = "";
            var uriBase = new Uri(url.TrimEnd('/') + "/");
            var myUri = new Uri(uriBase, file);
            // The checker also yields the proxy to use. When it reports no access, an
            // ApplicationException carries the checker's message.
            if (!InternetAccessChecker.IsInternetAccesibleForDownloadFiles(out proxy, ref message, myUri.AbsoluteUri))
                throw new ApplicationException("Сервер обновлений не доступен. " + message);

            byte[] result = null;
            // The download runs on a pool task and both waits block. A failure inside surfaces
            // from Wait wrapped in an AggregateException.
            var task = Task.Factory.StartNew(() =>
            {
                 HttpClientDownloader client = new HttpClientDownloader()
                 {
                     Proxy = proxy
                 };
                 Task<byte[]> tt = client.DownloadDataAsync(myUri);
                 tt.Wait();
                 result = tt.Result;
             });
            task.Wait();
            return result;
        }
        /// <summary>
        /// Downloads a version's archive into the Temp folder beside the executable and reports the
        /// outcome as a result object rather than by throwing. zipName is set before any network
        /// check, so callers can always try to delete it.
        /// </summary>
        private DownloadFromHttpResult DownloadArchive(XBRLConverter.Config.TaxonomyDescription taxonomy, out string zipName)
        {
            DownloadFromHttpResult result = new DownloadFromHttpResult();

            // Uses only the last '/' segment of the Archive value as the local file name; see
            // GetArchiveFileName.
            zipName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Temp", System.IO.Path.GetFileName(GetArchiveFileName(taxonomy.Archive)));
            string message = "";
            var uriBase = new Uri(Url.TrimEnd('/') + "/");
            var myUri = new Uri(uriBase, taxonomy.Archive);
            IWebProxy proxy;
            if (!InternetAccessChecker.IsInternetAccesibleForDownloadFiles(out proxy, ref message, myUri.AbsoluteUri))
            {
                result.Result = DownloadFromHttpResultType.CommonError;
                result.Message = "Сервер обновлений не доступен. " + message;
                return result;
            }
            try
            {
                HttpClientDownloader client = new HttpClientDownloader()
                    {
                        Proxy = proxy
                    };
                // The handler runs for each progress report. Once WaitBreak is set, it clears the
                // downloader's ShouldGoOn flag and records Cancel with the text that the install
                // workers compare against.
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    // Progress is shown in megabytes with two decimals. For example, 5,242,880
                    // bytes downloaded shows as 5.00, and an unknown total shows as 0.
                    if (WaitBreak)
                    {
                        client.ShouldGoOn = false;
                        result.Result = DownloadFromHttpResultType.Cancel;
                        result.Message = "Загрузка была прервана";
                    }
                    else
                        DispatchWorker("*", string.Format("Загружено {0} из {1} МБ", (totalBytesDownloaded / 1024d / 1024d).ToString("0.00"), totalFileSize.HasValue ? (totalFileSize.Value / 1024d / 1024d).ToString("0.00") : "0"), false, progressPercentage);
                    
                };
                // Waiting here keeps the download synchronous on the worker thread, so the next
                // install step starts only after the file is complete.
                var lTask = client.DownloadAsync(myUri.ToString(), zipName);
                lTask.Wait();
            }
            catch (Exception ex)
            {
                // A partly written archive is removed on failure. Any error from the delete itself
                // is ignored so the original error is still reported.
                try
                { File.Delete(zipName); }
                catch
                {
 
                }
                result.Result = DownloadFromHttpResultType.CommonError;
                result.Message = ex.Message;
                XBRLConverter.Log.Logger.Log.Error("DownloadArchive : ", ex);
            }

            return result;
            
        }
        /// <summary>
        /// Installs a server version on a background worker. The steps run in this order: delete
        /// the existing folder, download, extract, ensure the Serialized folder, build entry
        /// points, serialize, then mark the version Complete and save. Each step after the deletion
        /// runs only if neither cancellation nor WaitBreak has been set. lOk and zipName are shared
        /// with the completion handler through the closures.
        /// </summary>
        private void LoadVersionCommandExecute(int ver)
        {
            try
            {
                bool lOk = false;
                string zipName = "";
                // Cleared before the run so that a stop from an earlier install does not skip this
                // one's steps.
                WaitBreak = false;
                 // Replaces the shared worker field, which the extraction and entry-point code
                 // poll for cancellation.
                 worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += (o, e1) =>
                {
                    IsAdonerBusy = true;
                    try
                    {
                        // Reading Section here also replaces _section, so the later save through
                        // _section persists the Complete flag set on this same taxonomy object.
                        Config.TaxonomyDescription taxonomy = Section.TaxonomyDescriptions.ByVersion(ver);

                        if (taxonomy != null)
                        {
                            // Any previous installation of the version is removed recursively
                            // before the new files arrive.
                            if (taxonomy.HasEntryPoints)
                            {
                                Directory.Delete(Path.Combine(_taxonomiesPath, ver.ToString()), true);
                            }

                            if (!worker.CancellationPending && !WaitBreak)
                            {                               
                                DispatchWorker("Загружается архив версии " + taxonomy.Version.ToString() +" ...", "*", false, 0d);
                                DownloadFromHttpResult rdownload = DownloadArchive(taxonomy, out zipName);
                                // A common error becomes an exception handled in the catch below.
                                // A cancelled download only sets WaitBreak, which skips the
                                // remaining steps.
                                if (rdownload.Result == DownloadFromHttpResultType.CommonError)
                                    throw new Exception("Не удалось загрузить " + zipName + ". " + rdownload.Message);
                                else
                                if (rdownload.Result == DownloadFromHttpResultType.Cancel)
                                   WaitBreak = true;
                            }

                            if (!worker.CancellationPending && !WaitBreak)
                            {
                                DispatchWorker("Версия таксономии извлекается из архива...", "*", false, 0d);
                                string errorMessage;
                                if (!InstallArchive(taxonomy, zipName, out errorMessage))
                                {
                                    if (String.IsNullOrWhiteSpace(errorMessage))
                                        throw new Exception("Не удалось извлечь файлы из " + zipName);
                                    else
                                        throw new Exception(errorMessage);
                                }

                                // Ensures the Serialized subfolder exists before FillSerialized
                                // writes into it.
                                ValidateFolder(Path.Combine(_taxonomiesPath, taxonomy.Version.ToString(), "Serialized"));

                            }

                            // entry_point.xml must exist before FillSerialized, which reads it.
                            if (!worker.CancellationPending && !WaitBreak)
                            {
                                DispatchWorker("Идет построение точек входа...", "*", false, null);
                                if (!CreateEntryPoints(taxonomy))
                                    throw new Exception("Не удалось построть список точек входа.");
                            }

                            if (!worker.CancellationPending && !WaitBreak)
                            {
                                DispatchWorker("Идет сериализация версии таксономии ...", "*", false, null);
                                if (!FillSerialized(taxonomy))
                                    throw new Exception("Не удалось провести сериализацию таксономии.");
                                // Complete is set only after serialization succeeds.
                                // UpdateTaxonomies keeps complete versions even when the server no
                                // longer lists them.
                                taxonomy.Complete = true;
                                _section.CurrentConfiguration.Save(ConfigurationSaveMode.Modified);
                                ConfigurationManager.RefreshSection(_section.SectionInformation.Name);
                                UpdateSection();
                                lOk = true;
                                WaitBreak = false;
                                File.Delete(zipName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Because the worker is still busy inside DoWork, this cancel request also
                        // sets WaitBreak. The completion handler therefore also reports an
                        // interruption and tries to delete the archive.
                        DispatchWorker("", "", true);
                        if (ex.Message == "Загрузка была прервана")
                        {
                            WaitBreak = true;
                        }
                        else
                            Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Ошибка установки версии таксономии XBRL.\r\n" + ex.Message,
                            "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Error)));
                    }
                };
                // Runs after DoWork ends. It resets the status text and busy flag, reports success
                // or interruption, and removes the downloaded archive when interrupted.
                worker.RunWorkerCompleted += (o, e1) =>
                {
                    DispatchWorker(" ... ", " ... ", false, null);
                    IsAdonerBusy = false;
                    if (lOk)
                        Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Версия таксономии загружена успешно",
                       "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk)));
                    // On interruption, the flag is cleared for the next run and the temporary
                    // archive is deleted if it exists.
                    if (WaitBreak)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Загрузка была прервана",
                       "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk)));
                        WaitBreak = false;
                        try
                        {
                            File.Delete(zipName);
                        }
                        catch
                        {
                            //Не требует обработки.
                        }
                    }
                };

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Reached only if setting up or starting the worker fails. A worker that is
                // running and not already cancelling is then asked to cancel.
                XBRLConverter.Log.Logger.Log.Error("LoadVersionCommandExecute", ex);
                if (worker != null && worker.IsBusy && !worker.CancellationPending)
                {
                    worker.CancelAsync();
                    IsAdonerBusy = false;
                }
            }
        }

        /// <summary>
        /// Installs a version from the user-chosen zip. It follows the same steps as
        /// LoadVersionCommandExecute without the download, and the version number and metadata come
        /// from the description file inside the archive.
        /// </summary>
        private void UpdateLocalCommandExecute()
        {
            bool lOk = false;
            XBRLConverter.Config.TaxonomyDescription taxonomy = null;
            try
            {
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += (o, e1) =>
                {
                    // Set when the archive holds a version unknown to the configuration. Such a
                    // new entry is added to the section only after a successful install, so a
                    // failed run leaves the configuration unchanged.
                    bool lVersRecipient = false;
                    IsAdonerBusy = true;
                    try
                    {
                        DispatchWorker("*", "*", false, 0d);
                        Config.TaxonomyDescription taxDescription;
                        string errMessage;
                        // Returns null when no description file is found or when it cannot be
                        // parsed. In the parse case the error message is empty and the generic
                        // text is used.
                        taxDescription = ReadDescription(LocalZip, out errMessage);
                        if (taxDescription == null)
                        {
                            if (String.IsNullOrEmpty(errMessage))
                                throw new Exception("Не удалось прочитать описание версии в архиве");
                            else
                                throw new Exception(errMessage);
                        }

                        // Versions are matched only by number, so the archive decides which
                        // existing entry is overwritten.
                        taxonomy = Section.TaxonomyDescriptions.ByVersion(taxDescription.Version);
                        if (taxonomy == null)
                        {
                            // The new entry starts neither complete nor actual; its metadata is
                            // filled in just below from the archive.
                            taxonomy = new XBRLConverter.Config.TaxonomyDescription { Version = taxDescription.Version, Complete = false, Actual = false };
                            lVersRecipient = true;
                        }

                        // если версия не была загружена, либо была удалена, обновляем поля из архива 
                        if (!taxonomy.Complete)
                        {
                            // Metadata is refreshed from the archive only for versions that are
                            // not complete. A complete version that reports IsLoaded is rejected
                            // instead.
                            taxonomy.DateBegin = taxDescription.DateBegin;
                            taxonomy.DateEnd = taxDescription.DateEnd;
                            taxonomy.Actual = taxDescription.Actual;
                            taxonomy.Comments = taxDescription.Comments;
                        }
                        else
                            if (taxonomy.IsLoaded)
                                throw new  Exception("Эта версия таксономии уже загружена");                        


                        // As with server installs, any existing folder for the version is removed
                        // before extraction.
                        if (taxonomy.HasEntryPoints)
                        {
                            Directory.Delete(Path.Combine(_taxonomiesPath, taxonomy.Version.ToString()), true);
                        }

                        if (!worker.CancellationPending && !WaitBreak)
                        {
                            DispatchWorker("Версия таксономии извлекается из архива...", "*", false, 0d);
                            // The local file is extracted in place, and unlike a downloaded
                            // archive it is never deleted.
                            if (!InstallArchive(taxonomy, LocalZip, out errMessage))
                            {
                                if (String.IsNullOrWhiteSpace(errMessage))
                                    throw new Exception("Не удалось извлечь файлы из " + LocalZip);
                                else
                                    throw new Exception(errMessage);
                            }

                            ValidateFolder(Path.Combine(_taxonomiesPath, taxonomy.Version.ToString(), "Serialized"));

                        }

                        if (!worker.CancellationPending && !WaitBreak)
                        {
                            DispatchWorker("Идет построение точек входа...", "*", false, 0d);
                            if (!CreateEntryPoints(taxonomy))
                                throw new Exception("Не удалось построить список точек входа.");
                        }

                        if (!worker.CancellationPending && !WaitBreak)
                        {
                            DispatchWorker("Идет сериализация версии таксономии ...", "*", false, 0d);
                            if (!FillSerialized(taxonomy))
                                throw new Exception("Не удалось провести сериализацию таксономии.");
                            // Marked Complete before the save so the stored entry reflects the
                            // finished install.
                            taxonomy.Complete = true;
                            if (taxonomy.Actual)
                                _section.ActualVersion = taxonomy.Version; //если загружаемая версия актуальная, то изменим значение актуальной версии по умолчанию
                            if (lVersRecipient)
                                _section.TaxonomyDescriptions.Add(taxonomy); //в коллекцию могут быть загружены только новые версии, так как для старых версий будет запрещена загрузка из архива
                            _section.CurrentConfiguration.Save(ConfigurationSaveMode.Modified);
                            ConfigurationManager.RefreshSection(_section.SectionInformation.Name);
                            UpdateSection();
                            lOk = true;
                        }
                        // Cleared so that a later install does not start with a stale stop flag.
                        WaitBreak = false;
                    }
                    catch (Exception ex)
                    {
                         // Same path as the server install: the cancel request also sets WaitBreak
                         // while the worker is busy, so the interruption message follows the error
                         // message.
                         DispatchWorker("", "", true);
                         if (ex.Message == "Загрузка была прервана")
                         {
                             WaitBreak = true;
                         }
                         else
                            Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Ошибка установки версии таксономии XBRL.\r\n" + ex.Message,
                                "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Error)));
                    }
                };
                // Resets status and the busy flag, then reports the outcome; no temporary file
                // exists to clean up here.
                worker.RunWorkerCompleted += (o, e1) =>
                {
                    DispatchWorker(" ... ", " ... ", false, null);
                    IsAdonerBusy = false;
                    if (lOk)
                        Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Версия таксономии загружена успешно",
                       "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk)));
                    if (WaitBreak)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Загрузка была прервана",
                       "Информация", MessageBoxButton.OK, MessageBoxImage.Asterisk)));
                        WaitBreak = false;
                    }
                };

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                XBRLConverter.Log.Logger.Log.Error("UpdateLocalCommandExecute", ex);
                if (worker != null && worker.IsBusy && !worker.CancellationPending)
                {
                    worker.CancelAsync();
                    IsAdonerBusy = false;
                }
            }
        }

        /// <summary>
        /// Finds directory entries exactly one level below an archive root folder. For example,
        /// with directoryName "META-INF/" the entry "pkg/META-INF/" matches: the first '/' is at 3,
        /// the name starts at 4 and the length is 13 = 4 + 9. The entry "a/b/META-INF/" fails
        /// because its name starts at 4, not 2.
        /// </summary>
        private List<ZipEntry> FindSecondLevelDirectory(ZipFile zip, string directoryName)
        {
            List<ZipEntry> resultList = new List<ZipEntry>();
            // The end-of-name filter only narrows the candidates; the position checks below
            // decide.
            var directoryEntries = zip.Where(z => z.IsDirectory && z.FileName.EndsWith(directoryName));
            if (directoryEntries != null)
            {
                int tmpInt1 = 0;
                int tmpInt2 = 0;
                char separator = '/';

                foreach (var curEntry in directoryEntries)
                {    
                   // IndexOf finds the first '/' and the first occurrence of directoryName, so the
                   // name must follow the first path segment directly and end the entry name.
                   tmpInt1 = curEntry.FileName.IndexOf(separator);
                   tmpInt2 = curEntry.FileName.IndexOf(directoryName);
                   if ( tmpInt2 == (tmpInt1 + 1) 
                       && curEntry.FileName.Length == (tmpInt2 + directoryName.Length))
                   {
                      resultList.Add(curEntry);
                   }
                }             
            }
            return resultList;
        }

        /// <summary>
        /// Locates description.xml in one of three layouts: META-INF/ at the root, META-INF/ inside
        /// a single top folder (or the file directly in that top folder), or the file at the root.
        /// Fails with a message if none matches, or if there is no META-INF folder at either level.
        /// </summary>
        private bool FindDescriptionZipEntry(ZipFile zip, out ZipEntry entry, out string errorMessage)
        {
            if (zip == null)
               throw new ArgumentNullException("zip");
            entry = null;
            errorMessage = String.Empty;

            string fileName = String.Empty;
            string dirName = String.Empty;

            //первый случай метаинфо в корне архива
            dirName = "META-INF" + "/";
            // The root META-INF folder must exist as its own directory entry; a file path
            // containing it alone does not count.
            ZipEntry dirEntry = zip.FirstOrDefault(z => z.IsDirectory && String.Equals(z.FileName, dirName));
            if (dirEntry != null)
            {
                fileName = "META-INF" +
                    "/" +
                    "description.xml";
                entry = zip.FirstOrDefault(z => !z.IsDirectory && String.Equals(z.FileName, fileName));
                if (entry != null)
                {
                    return true;
                }
            }
            //второй случай метаинфо во вложенной папке
            List<ZipEntry> folderFromAnotherRootFolders = FindSecondLevelDirectory(zip, dirName);
            // Each second-level META-INF is tried in archive order, and the first one holding or
            // sitting beside a description.xml wins.
            if (folderFromAnotherRootFolders.Count > 0)
            {
                foreach (var folder in folderFromAnotherRootFolders)
                {
                    fileName = folder.FileName + "description.xml";
                    entry = zip.FirstOrDefault(z => !z.IsDirectory && String.Equals(z.FileName, fileName));
                    if (entry != null)
                    {
                        return true;
                    }

                    // здесь предусмотрен вариант если вложенные папки есть, а %МЕТАИНФО% папка оказалась пустой 
                    string rootPath_1 = folder.FileName.Substring(0, folder.FileName.Length - dirName.Length);
                    // Strips "META-INF/" from the folder path. For example, "pkg/META-INF/" gives
                    // "pkg/", so the file is looked up as "pkg/description.xml".
                    fileName = rootPath_1 + "description.xml";
                    entry = zip.FirstOrDefault(z => !z.IsDirectory && String.Equals(z.FileName, fileName));
                    if (entry != null)
                    {
                        return true;// до этого момента закончили анализ описания таксономии
                    }
                }
            }
            // если не нашли вложенные папки и папка %МЕТАИНФО% пуста- то в любом случае анализ архива закончить
            if (dirEntry == null && folderFromAnotherRootFolders.Count == 0)
            {
                errorMessage = "Отсутствует каталог META-INF во вложенной папке архива";
                return false;
            }
            // третий случай файл описания в корне архива
            entry = zip.FirstOrDefault(z => !z.IsDirectory && String.Equals(z.FileName, "description.xml"));
            // Reached when some META-INF folder exists but none of the earlier lookups found the
            // file; only a root-level description.xml is accepted then.
            if (entry == null)
            {
                errorMessage = "Отсутствует файл description.xml в каталоге META-INF";
                return false;
            }
            return true;// до этого момента закончили анализ описания таксономии
        }

        /// <summary>
        /// Builds a TaxonomyDescription from the archive's description file. Version, dates and
        /// comments come from the XML, Archive is the zip's own file name, and Actual and Complete
        /// start false. Any parse or read failure after the file is found returns null.
        /// </summary>
        private Config.TaxonomyDescription ReadDescription(string zipName, out string errorMessage)
        {
            errorMessage = String.Empty;
            XDocument doc = null;
            XBRLConverter.Config.TaxonomyDescription result = null;
            // Entry names are decoded with code page 866, matching InstallArchive, so both open
            // the archive with the same entry names.
            var readOptions = new ReadOptions { Encoding = Encoding.GetEncoding("cp866") };

            using (ZipFile zip = ZipFile.Read(zipName, readOptions))
            {
                ZipEntry entry;
                if (FindDescriptionZipEntry(zip, out entry, out errorMessage))
                {
                    try
                    {
                        string xmlScript = String.Empty;
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            // The entry is extracted to memory and decoded as UTF-8. GetBuffer may
                            // be longer than the data, so only Length bytes are used.
                            entry.Extract(ms);
                            xmlScript = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                        }
                        try
                        {
                            // If the first parse fails, a second attempt drops a single leading
                            // character, such as a byte-order mark left by the decoding.
                            doc = XDocument.Parse(xmlScript);
                        }
                        catch
                        {
                            doc = XDocument.Parse(xmlScript.Substring(1));
                        }

                        // Dates here are parsed with the current culture, unlike the
                        // invariant-culture parsing of the server list. A missing element throws
                        // and leads to the null result.
                        result = new Config.TaxonomyDescription();
                        XElement xe = doc.Root.Element("DateBegin");
                        result.DateBegin = DateTime.Parse(xe.Value);
                        xe = doc.Root.Element("DateEnd");
                        result.DateEnd = DateTime.Parse(xe.Value);
                        xe = doc.Root.Element("DatePublic");
                        // Only the file name is kept, so the entry records the archive name
                        // without the folder it was picked from.
                        result.Archive = System.IO.Path.GetFileName(zipName);
                        xe = doc.Root.Element("Version");
                        result.Version = Int32.Parse(xe.Value);
                        xe = doc.Root.Element("Comments");
                        result.Comments = xe.Value;
                        result.Actual = false;
                        result.Complete = false;
                        result.UserComments = "";
                    }
                    catch
                    {
                        result = null;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Shows an open-file dialog filtered to zip files. Choosing a file sets LocalZip, which
        /// enables UpdateLocalCommand.
        /// </summary>
        private void ChoiceArchiveCommandExecute()
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Filter = "Файлы архива (*.zip)|*.zip|Все файлы (*.*)|*.*",
                    RestoreDirectory = true
                };

                if (ofd.ShowDialog() == true)
                {
                    LocalZip = ofd.FileName;
                }

            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }
        /// <summary>
        /// Takes the part after the last '/'. For example, "files/tax/v5.zip" gives "v5.zip", and a
        /// value with no '/' is returned unchanged.
        /// </summary>
        private string GetArchiveFileName(string archive)
        {
            string attachmentFileName = string.Empty;
            int lastIndexSlash = archive.LastIndexOf('/');
            attachmentFileName = (lastIndexSlash != -1 ? archive.Substring(lastIndexSlash + 1) : archive);
            return attachmentFileName;
        }

        /// <summary>
        /// Opens the archive and extracts it into the version's folder. It reports failure as false
        /// plus a logged message, and it always disposes the archive.
        /// </summary>
        private bool InstallArchive(XBRLConverter.Config.TaxonomyDescription taxonomy, string zipName, out string errorMessage)
        {
            errorMessage = String.Empty;
            bool resultBool = true;
            ZipFile zip = null;
            try
            {
                // Code page 866 is used for entry names here as in ReadDescription, so both see
                // the same paths.
                var readOptions = new ReadOptions { Encoding = Encoding.GetEncoding("cp866") };
                zip = ZipFile.Read(zipName, readOptions);
                if (!ExtractArchive(zip, Path.Combine(_taxonomiesPath, taxonomy.Version.ToString()), out errorMessage))
                {
                    resultBool = false;
                    Logger.Log.Error("InstallArchive : " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                resultBool = false;
                Logger.Log.Error("InstallArchive : ", ex);
            }
            finally
            {
                if (zip is ZipFile)
                {
                    zip.Dispose();
                }
            }
            return resultBool;
        }

        /// <summary>
        /// Exact, case-sensitive match on a directory entry's full name, such as "META-INF/".
        /// </summary>
        private ZipEntry FindDirectoryEntry(ZipFile zip, string directoryName)
        {
            if (zip == null)
                throw new ArgumentNullException("zip");
            if (String.IsNullOrWhiteSpace(directoryName))
                throw new ArgumentNullException("directoryName");

            return zip.FirstOrDefault(z => z.IsDirectory && String.Equals(z.FileName, directoryName));

        }

        /// <summary>
        /// Extracts an archive in one of two layouts. With META-INF/ at the root, everything is
        /// extracted as is after checking every path. With META-INF/ under exactly one top folder,
        /// that folder's prefix is stripped from each entry before extraction. Any other layout
        /// fails.
        /// </summary>
        private bool ExtractArchive(ZipFile zip, string extractDirectory, out string errorMessage)
        {
            if (zip == null)
                throw new ArgumentNullException("zip");
            if (String.IsNullOrWhiteSpace(extractDirectory))
                throw new ArgumentNullException("extractDirectory");

            errorMessage = String.Empty;
            bool resultBool = true;
            string metainformationDirectory = "META-INF" +
                "/";

            // The root layout extracts all entries at once, so every path is validated beforehand.
            if (FindDirectoryEntry(zip, metainformationDirectory) != null)
            {
                // Rejects the whole archive if any entry would resolve outside the target folder,
                // for example a name containing "../".
                if (zip.Entries.Any(z => !IsPathInsideFolder(extractDirectory, z.FileName)))
                {
                    errorMessage = "Архив таксономии содержит недопустимые пути файлов.";
                    return false;
                }
                try
                {
                    // The handler reports progress and can cancel ExtractAll. It is removed in
                    // finally so repeated installs do not attach it twice.
                    zip.ExtractProgress += InstallArchive_ExtractProgress;
                    zip.ExtractAll(extractDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
                finally
                {
                    zip.ExtractProgress -= InstallArchive_ExtractProgress;
                }
            }
            else
            {
                List<ZipEntry> folderFromAnotherRootFolders =
                    FindSecondLevelDirectory(zip, metainformationDirectory);

                // Zero or several second-level META-INF folders make the root ambiguous and end in
                // the structure error below.
                if (folderFromAnotherRootFolders.Count == 1)
                {

                    // Removes "META-INF/" to get the top folder prefix. For example,
                    // "pkg/META-INF/" gives "pkg/".
                    string rootPath = folderFromAnotherRootFolders[0].FileName.
                        Replace(metainformationDirectory, String.Empty);

                    List<ZipEntry> lstAllentries = zip.Entries.ToList();

                    ZipEntry zipEntry = null;

                    double counter = 0;

                    if (lstAllentries.Count > 0)
                    {
                        for (int i = 0; i < lstAllentries.Count; i++)
                        {
                            // Stopping only breaks the loop; resultBool stays true, and the
                            // caller's WaitBreak check then skips the later steps.
                            if (worker.CancellationPending || WaitBreak)
                            {
                                break;
                            }
                            zipEntry = lstAllentries[i];
                            // Skips the top folder's own entry, and any entry outside that folder,
                            // so only its contents are extracted.
                            if (zipEntry.FileName.Length.Equals(rootPath.Length)
                                && string.Equals(zipEntry.FileName, rootPath))
                            {
                                continue;
                            }
                            if (!zipEntry.FileName.StartsWith(rootPath))
                            {
                                continue;
                            }
                            // Renames the entry in the opened archive so Extract writes it
                            // relative to the version folder. For example, "pkg/xbrl/a.xsd"
                            // becomes "xbrl/a.xsd".
                            zipEntry.FileName = zipEntry.FileName.Substring(rootPath.Length);
                            if (!IsPathInsideFolder(extractDirectory, zipEntry.FileName))
                            {
                                resultBool = false;
                                errorMessage = "Архив таксономии содержит недопустимые пути файлов.";
                                break;
                            }
                            zipEntry.Extract(extractDirectory, ExtractExistingFileAction.OverwriteSilently);
                            // Progress is based on the entry index. For example, entry 50 of 200
                            // reports 25, and the call after the loop reports 100.
                            counter = (i * 100d) / lstAllentries.Count;
                            DispatchWorker("*", "*", false, counter);
                        }
                        DispatchWorker("*", "*", false, (100));
                    }
                }
                else
                {
                    // Reached when there is neither a root META-INF nor exactly one second-level
                    // one.
                    resultBool = false;
                    errorMessage = "Архив таксономии неправильной структуры.";
                }
            }
            return resultBool;

        }

        /// <summary>
        /// Decides whether an archive entry name resolves inside baseFolder after "." and ".." are
        /// applied. Any path error counts as outside.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string entryName)
        {
            try
            {
                // The root is normalized to end in exactly one separator. Without it, a base
                // "C:\T\5" would also accept "C:\T\50\x".
                string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Zip names use '/', which is converted first. GetFullPath then resolves "..". For
                // example, base "C:\T\5" with entry "../x" gives "C:\T\x".
                string target = Path.GetFullPath(Path.Combine(root, entryName.Replace('/', Path.DirectorySeparatorChar)));
                // Compared without regard to case, which matches Windows path behaviour.
                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns the extraction progress event into a percentage of entries extracted. It sets
        /// e.Cancel to stop ExtractAll once the worker is cancelling or WaitBreak is set.
        /// </summary>
        private void InstallArchive_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            if (!worker.CancellationPending && !WaitBreak)
            {
                // Events with a zero total are ignored, so the division never divides by zero.
                if (e.EntriesTotal != 0)
                {
                    double value = (e.EntriesExtracted * 100d) / e.EntriesTotal;
                    DispatchWorker("*", "*", false, value);
                }
            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Collects entry points from every Entry_point.xml below the version's subfolders into one
        /// set. It writes that set as entry_point.xml in the version folder, replacing any older
        /// file. Returns false and logs if anything throws.
        /// </summary>
        private bool CreateEntryPoints(XBRLConverter.Config.TaxonomyDescription taxonomy)
        {
            bool res = true;
            try
            {
                HashSet<EntryPoint> entryPoints = new HashSet<EntryPoint>();

                string path = Path.Combine(_taxonomiesPath, taxonomy.Version.ToString());
                DirectoryInfo myFolder = new DirectoryInfo(path);

                DirectoryInfo[] myFolders = myFolder.GetDirectories();
                double counter = 0;
                int counter2 = myFolders.Count();
                // Each top-level subfolder advances progress by an equal share. For example, with
                // 4 folders each adds 25. With none, the loop does not run and an empty list is
                // written.
                double mult = ((double)100 / counter2);
                foreach (DirectoryInfo dir in myFolder.GetDirectories())
                {
                    // Only subfolders are searched, so the entry_point.xml this method writes at
                    // the version root is never read back as input.
                    HashSet<EntryPoint> dirPoints = LoadEntryPoints(taxonomy, dir);
                    if(dirPoints.Count > 0)
                       entryPoints.UnionWith(dirPoints);
                    counter += mult;
                    DispatchWorker("*", "*", false, counter);
                }

                // This is the file that UpdateTaxonomies checks for and that FillSerialized reads.
                string resultPath = Path.Combine(path, "entry_point.xml");
                XmlSerializer serializer = new XmlSerializer(typeof(HashSet<EntryPoint>));
                using (FileStream fs = new FileStream(resultPath, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(fs, entryPoints);
                }

            }
            catch (Exception ex)
            {

                res = false;
                Logger.Log.Error("CreateEntryPoints : ", ex);
            }
            return res;
        }

        /// <summary>
        /// Recursively reads every Entry_point.xml under d. It rewrites each entry point's paths
        /// relative to the version folder, and stops early when the worker is cancelling.
        /// </summary>
        private HashSet<EntryPoint> LoadEntryPoints(XBRLConverter.Config.TaxonomyDescription taxonomy, DirectoryInfo d)
        {
            HashSet<EntryPoint> entryPoints = new HashSet<EntryPoint>();
            // Length of the version folder path, used to cut each folder's full path down to a
            // path relative to that folder.
            int subString = Path.Combine(_taxonomiesPath, taxonomy.Version.ToString()).Length;
            // Duplicate entry points collapse in the set only as far as the equality EntryPoint
            // defines.
            foreach (FileInfo file in d.GetFiles("Entry_point.xml"))
            {
                if (worker.CancellationPending)
                {
                    break;
                }
                XmlSerializer serializer = new XmlSerializer(typeof(HashSet<EntryPoint>));
                using (FileStream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                {
                    XmlReader xmlReader = XmlReader.Create(stream);
                    HashSet<EntryPoint> newEntryPoints = (HashSet<EntryPoint>)serializer.Deserialize(xmlReader);
                    foreach (EntryPoint ep in newEntryPoints)
                    {
                        if (worker.CancellationPending)
                        {
                            break;
                        }
                        DispatchWorker("*", ep.PathToXsd, false);
                        // Each entry point gets the catalog.xml of the folder where its list was
                        // found. The path is relative to the version folder, for example
                        // "\pkg\catalog.xml".
                        ep.PathCatalogXml = Path.Combine(d.FullName.Substring(subString), "catalog.xml");
                        ep.PathToXsd = Path.Combine(d.FullName.Substring(subString), ep.PathToXsd);
                        ep.PathToXsd = ep.PathToXsd.Replace("/", "\\");
                        // Collapses one "dir\.." pair. For example, "a\b\..\c.xsd" has ".." at 4;
                        // the search for '\' from 2 finds 1, giving "a" + "\c.xsd" = "a\c.xsd".
                        // Only the first ".." is handled, and one at index 0 is left as is.
                        int pos = ep.PathToXsd.IndexOf("..");
                        if (pos > 0)
                        {
                            int backSlash = ep.PathToXsd.LastIndexOf("\\", pos - 2);
                            ep.PathToXsd = ep.PathToXsd.Substring(0, backSlash) + ep.PathToXsd.Substring(pos + 2);
                        }
                        entryPoints.Add(ep);
                    }
                }
            }
            // Subfolders are searched depth-first, and their results are merged into this folder's
            // set.
            foreach (DirectoryInfo dir in d.GetDirectories())
            {
                if (worker.CancellationPending)
                {
                    break;
                }
                HashSet<EntryPoint> trivial = LoadEntryPoints(taxonomy, dir);
                if(trivial.Count > 0)
                   entryPoints.UnionWith(trivial);
            }
            return entryPoints;
        }

        /// <summary>
        /// Serializes every entry point listed in entry_point.xml with TaxonomyLoader into the
        /// version's Serialized folder. Returns false if any entry point fails; a cancelled run
        /// still returns true.
        /// </summary>
        private bool FillSerialized(XBRLConverter.Config.TaxonomyDescription taxonomy)
        {

            bool result = true;
            try
            {
                // Ends in a separator so that the relative paths from entry_point.xml can be
                // appended by plain concatenation.
                string rootFolder = Path.Combine(_taxonomiesPath, taxonomy.Version.ToString()) + "\\";
                XmlSerializer serializer = new XmlSerializer(typeof(HashSet<TaxonomyReader.EntryPoint>));

                using (System.IO.FileStream fileXml = new FileStream(Path.Combine(rootFolder, "entry_point.xml"), FileMode.Open, FileAccess.Read))
                {
                    XmlReader xmlReader = XmlReader.Create(fileXml);

                    HashSet<TaxonomyReader.EntryPoint> entryPoints = (HashSet<TaxonomyReader.EntryPoint>)serializer.Deserialize(xmlReader);
                    // Each entry point gets an equal share of 100. For example, with 8 entries
                    // each is given 12.5 for the loader to spread across its own work.
                    double mult = ((double)100 / entryPoints.Count);

                    double counter = 0;
                  
                    foreach (var entryPoint in entryPoints)
                    {
                        string schFilename = rootFolder + entryPoint.PathToXsd;

                        try
                        {
                            // The loader receives the running progress, and it is read back after
                            // loading, so the bar keeps advancing across entry points instead of
                            // restarting.
                            TaxonomyLoader taxonomyLoader = new TaxonomyLoader(rootFolder, Path.Combine(rootFolder, "Serialized") + "\\", null,
                                                                              taxonomy.Version.ToString(), "Taxonomies", entryPoint.PathCatalogXml,
                                                                              System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location))
                            {
                                ActionDelegate = callback,
                                CurrentLoadTaxonomiesProgress = counter
                            };
                            
                            DispatchWorker("*", entryPoint.PathToXsd, false);
                             taxonomyLoader.LoadEntireTaxonomy(schFilename, true, worker, mult);
                          
                            counter = taxonomyLoader.CurrentLoadTaxonomiesProgress;
                            if (worker.CancellationPending)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log.Error("FillSerialized cycle: " + schFilename, ex);
                            // Logged with the failing schema path and rethrown, so the outer catch
                            // stops the whole serialization and returns false.
                            throw ex;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                result = false;
                Logger.Log.Error("FillSerialized : ", ex);
            }

            return result;
        }

        //проверяет каждый элемент пути путем обращения к Directory.Exists. При необходимости создает папку.
        private bool ValidateFolder(string path)
        {
            bool lRes = true;
            try
            {
                // Walks the path one segment at a time and creates each missing folder. For
                // example, "C:\App\Taxonomies\5\Serialized" splits into "C:", "App" and so on, and
                // rebuilding starts from "C:\".
                string[] dirs = path.Split(Path.DirectorySeparatorChar);
                path = dirs[0] + Path.DirectorySeparatorChar;
                for (int i = 1; i < dirs.Length; i++)
                {
                    path = Path.Combine(path, dirs[i]);

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("UpdateLocalCommandExecute", ex);
                lRes = false;
            }
            return lRes;
        }
        /// <summary>
        /// Saves the user-editable settings and then runs SuccessAction. Refused while an install
        /// runs.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (IsAdonerBusy)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Дождитесь завершения или прервите процесс установки таксономии!",
                    "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Error)));
                return;
            }
            try
            {
                // A fresh section is read so the save applies only user comments, AutoUpdate and
                // Url on top of what the install paths already stored.
                Config.TaxonomyDescriptionSection section = Section;
                if (Taxonomies != null && section?.TaxonomyDescriptions != null)
                {
                    foreach (var tax in Taxonomies)
                    {
                        var td = section.TaxonomyDescriptions.ByVersion(tax.Version);
                        // коллекция Taxonomies формируется на основании загруженных таксономий в системе.
                        // при отпраке ее в конфигурационный файл, она не должна содержать версто таксономии, которой нет на диске.
                        // Данных мер не принимается для того, чтобы в списке таксономии ТФОУ было наличие версии "Без таксономии",
                        // которая не является скачиваемым объектом.
                        td.UserComments = tax.UserComments;
                    }
                }

                section.AutoUpdate = AutoUpdate;
                section.Url = Url;

                // forceSaveAll writes the whole section even if the configuration system sees no
                // change.
                section.CurrentConfiguration.Save(ConfigurationSaveMode.Modified, forceSaveAll: true);

            }
            catch (Exception ex)
            {
                Logger.Log.Error("При сохранении настроек таксономии, произошла ошибка", ex);
                MessageBox.Show("При сохранении настроек таксономии, произошла ошибка:\n"
                               + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs in finally, so the host's success action fires even when saving failed and
                // the error was shown.
                SuccessAction?.Invoke();
            }
        }

        /// <summary>
        /// Closes without saving by calling RejectAction, unless an install is still running.
        /// </summary>
        private void CancelCommandExecute()
        {
            if (IsAdonerBusy)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show("Дождитесь завершения или прервите процесс установки таксономии!",
                    "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Error)));
                return;
            }
            RejectAction?.Invoke();
        }

        /// <summary>
        /// Asks for confirmation, and on Yes sends a cancel request through DispatchWorker. Does
        /// nothing while a stop is already pending.
        /// </summary>
        public void StopCommandExecute()
        {
            if (!WaitBreak)
            {
                MessageBoxResult mbr = MessageBoxResult.None;
                // The dialog is shown through the dispatcher, so this can be called from any
                // thread; the answer is captured from the closure.
                Application.Current.Dispatcher.Invoke(
                    new Action(() => { mbr = MessageBox.Show("Вы действительно хотите остановить процесс загрузки таксономии? ", "Внимание!", MessageBoxButton.YesNo); })
                    );

                if (mbr == MessageBoxResult.Yes)
                {
                    DispatchWorker("", "", true);
                }
            }
        }

        /// <summary>
        /// Single UI-thread entry point for status updates. s1 sets OperationText, s2 sets
        /// ActionText, and d1 sets progress. "*" leaves a text unchanged and a null d1 leaves
        /// progress unchanged. lCancel ignores the other values, shows the stopping message, and,
        /// if the worker is busy, sets WaitBreak and requests cancellation.
        /// </summary>
        public void DispatchWorker(string s1, string s2, bool lCancel, double? d1 = null)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        if (lCancel)
                        {
                            OperationText = "Выполняется остановка процесса...";
                            ActionText = " ... ";
                            if (worker != null && Worker.IsBusy)
                            {
                                WaitBreak = true;
                                worker.CancelAsync();
                            }
                        }
                        else
                        {
                            // "*" is the "keep current text" marker used by most callers; an empty
                            // string clears the text.
                            if (s1 != "*")
                                OperationText = s1;
                            if (s2 != "*")
                                ActionText = s2;
                            if (d1.HasValue)
                            {
                                // Values above 100 are capped, and others are rounded to three
                                // decimals. For example, 100.4 shows as 100, and 33.33333 as
                                // 33.333.
                                if (d1.Value > 100d)
                                    ProgressValue = 100d;
                                else
                                    ProgressValue = Math.Round(d1.Value, 3);
                            }
                        }
                    }));
        }
        #endregion


        #region Command

        /// <summary>
        /// Set by the host window. Invoked by CancelCommandExecute when no install is running.
        /// </summary>
        public Action RejectAction
        {
            get { return _rejectAction; }
            set { _rejectAction = value; OnPropertyChanged("RejectAction"); }
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set { _successAction = value; OnPropertyChanged("SuccessAction"); }
        }
        
        /// <summary>
        /// Получить доступные для загрузки версии таксономии
        /// </summary>
        public ICommand TaxonomyListLoadCommand
        {
            get
            {
                // Commands are created once, on first access. Loading the list and loading a
                // version are allowed only while IsUrlCorrected holds.
                return _taxonomyListLoadCommand ?? (
                    _taxonomyListLoadCommand = new RelayCommand(TaxonomyListLoadCommandExecute, () => IsUrlCorrected));
            }
        }
        /// <summary>
        /// Загрузить версию таксономии
        /// </summary>
        public ICommand LoadVersionCommand
        {
            get
            {
                // The command parameter is the version number to install.
                return _loadVersionCommand ?? (
                    _loadVersionCommand = new RelayCommand<int>(LoadVersionCommandExecute, (v) => IsUrlCorrected));
            }
        }
        /// <summary>
        /// Прервать загрузку таксономии
        /// </summary>
        public System.Windows.Input.ICommand StopCommand
        {
            get
            {
                return _stopCommand ?? (
                    _stopCommand = new RelayCommand(StopCommandExecute));
            }
        }
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (
                    _cancelCommand = new RelayCommand(CancelCommandExecute));
            }
        }
        /// <summary>
        /// Установить версию таксономии из локального архива
        /// </summary>
        public ICommand UpdateLocalCommand
        {
            get
            {
                // Enabled only after an archive has been chosen through ChoiceArchiveCommand.
                return _updateLocalCommand ?? (
                    _updateLocalCommand = new RelayCommand(UpdateLocalCommandExecute, () => !String.IsNullOrEmpty(LocalZip)));
            }
        }
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (
                    _closeCommand = new RelayCommand(CloseCommandExecute));
            }
        }
        /// <summary>
        /// Выбрать локальный архив таксономии
        /// </summary>
        public ICommand ChoiceArchiveCommand
        {
            get
            {
                return _choiceArchiveCommand ?? (
                    _choiceArchiveCommand = new RelayCommand(ChoiceArchiveCommandExecute));
            }
        }
        /// <summary>
        /// Установить адрес ресурса обновлений по умолчанию
        /// </summary>
        public ICommand SetDeafultUrlCommand
        {
            get
            {
                return _setDeafultUrlCommand ?? (
                    _setDeafultUrlCommand = new RelayCommand(SetDeafultUrlCommandCommandExecute));
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised for the bound properties. Setters that marshal through the dispatcher raise it on
        /// the UI thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property. It is a no-op when nothing is subscribed.
        /// </summary>
        public void OnPropertyChanged(String prop)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(prop));
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
        #endregion
    }
}
