/*
 * Loads update settings from an XML file beside the running assembly, exposes them with flags that
 * tell whether saving, an update from a URL or an update from a local file is possible, and writes
 * them back on save. The constructor reads the settings, hooks their PropertyChanged event to
 * refresh those flags, and starts a background load of the taxonomy list from
 * Config\SaveHistoryTaxonom.xml; if that file is absent, it creates an empty one. The save and
 * cancel commands do their work and then run the SaveAction or CancelAction that the owner
 * assigned. A separate routine walks an unpacked taxonomy folder, gathers every Entry_point.xml
 * into one set with paths relative to that folder, and writes the set as entry_point.xml at its
 * root. Long operations set IsBusy around work run with Task.Factory.StartNew, and collection
 * assignments go through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using XBRLConverter.Log;
using XBRLConverter.Model;

namespace XBRLConverter.ViewModel
{
    /// <summary>
    /// Модель представления управления обновлениями.
    /// </summary>
    public class UpdateTaxonomiesControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Индикатор работы.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Текст индикатора работы.
        /// </summary>
        private string _busyHeader;
        /// <summary>
        /// Настройки обновления.
        /// </summary>
        private UpdateTaxonomiesSettings _settings;
        /// <summary>
        /// После сохранения изменений.
        /// </summary>
        private Action _saveAction;
        /// <summary>
        /// После отмены изменений.
        /// </summary>
        private Action _cancelAction;
        /// <summary>
        /// Таксономии.
        /// </summary>
        private ObservableCollection<ItemListTaxomInfo> _taxonomies;

        /// <summary>
        /// Файл сохранения настроек.
        /// </summary>
        private readonly string _filePath;

        /// <summary>
        /// Произвести инициализацию.
        /// </summary>
        public UpdateTaxonomiesControlViewModel()
        {
            // Anything the inner handlers do not catch lands here and is only logged, so
            // construction never throws; the steps after the failing one are skipped.
            try
            {
                try
                {
                    // If the assembly directory comes back null, the empty string makes
                    // Path.Combine return the bare file name, which is relative to the current
                    // directory.
                    _filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "ConfigUpdateTax.xml");
                    if (File.Exists(_filePath))
                    {
                        // Defaults are assigned first so that Settings still holds an object when
                        // the reading or parsing below fails.
                        Settings = new UpdateTaxonomiesSettings();
                        try
                        {
                            // Чтение файла конфигурации
                            using (var sr = new FileStream(_filePath, FileMode.Open, FileAccess.Read))
                            {
                                var ser = new XmlSerializer(typeof(UpdateTaxonomiesSettings));
                                // XmlSerializer reports malformed XML as
                                // InvalidOperationException, which the second catch logs; a null
                                // result falls back to defaults.
                                Settings = (UpdateTaxonomiesSettings)ser.Deserialize(sr) ?? new UpdateTaxonomiesSettings();
                            }
                        }
                        catch (IOException ioe)
                        {
                            Logger.Log.Error("При чтении конфигурации загрузки произошла ошибка файловой системы.", ioe);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            Logger.Log.Error("При чтении конфигурации загрузки произошла ошибка формата файла.", ioe);
                        }
                    }
                    else
                    {
                        Settings = new UpdateTaxonomiesSettings();
                        try
                        {
                            // The file was just found missing, so FileMode.Open throws
                            // FileNotFoundException, an IOException; the catch logs it and the
                            // defaults assigned above stay in place.
                            using (var sr = new FileStream(_filePath, FileMode.Open, FileAccess.Read))
                            {
                                var ser = new XmlSerializer(typeof(UpdateTaxonomiesSettings));
                                Settings = (UpdateTaxonomiesSettings)ser.Deserialize(sr);
                            }

                        }
                        catch (IOException ioe)
                        {
                            Logger.Log.Error("При чтении конфигурации загрузки произошла ошибка файловой системы.", ioe);
                        }
                    }
                }
                catch (IOException ioe)
                {
                    Logger.Log.Error("При чтении файла конфигурации произошла ошибка файловой системы", ioe);
                }

                // Each change in the settings object re-raises the three Can* notifications; the
                // direct call with null arguments does the same once for the values just loaded,
                // which works because the handler ignores its arguments.
                Settings.PropertyChanged += Settings_PropertyChanged;
                Settings_PropertyChanged(null, null);

                // Загрузка списка таксономий.
                LoadTaxonomiesAsync();

                // LoadTaxonomiesAsync is async void and is not awaited, so this line runs while
                // the list may still be loading and Taxonomies may still be null.
                Logger.Log.Info("Инициализация модели обновления таксономии");
            }
            catch (Exception exception)
            {
                IsBusy = false;
                Logger.Log.Error("При инициализации модели, произошла ошибка", exception);
            }
        }



        /// <summary>
        /// Получить или установить индикатор работы.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Bindings are notified on every assignment, even when the value is unchanged,
                // because no equality check is made.
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Получить или установить текст индикатора работы.
        /// </summary>
        public string BusyHeader
        {
            get { return _busyHeader; }
            set
            {
                _busyHeader = value;
                RaisePropertyChanged(() => BusyHeader);
            }
        }

        /// <summary>
        /// Получить или установить таксономии.
        /// </summary>
        public ObservableCollection<ItemListTaxomInfo> Taxonomies
        {
            get { return _taxonomies; }
            set
            {
                _taxonomies = value;
                // Replacing the whole collection raises a notification for the property; changes
                // inside the collection are reported by ObservableCollection itself.
                RaisePropertyChanged(() => Taxonomies);
            }
        }

        /// <summary>
        /// Получить или установить настройки обновлений.
        /// </summary>
        public UpdateTaxonomiesSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                // Assigning a new settings object does not move the PropertyChanged subscription
                // made in the constructor, so only the object present then drives the Can*
                // refresh.
                RaisePropertyChanged(() => Settings);
            }
        }


        /// <summary>
        /// Возвращает признак возможности выполнения сохранения настроек обновления.
        /// </summary>
        public bool CanSave => 
            Settings != null &&
            (!string.IsNullOrWhiteSpace(Settings.UpdateDirectory) ||
            (!string.IsNullOrWhiteSpace(Settings.UpdateUrl) && Uri.IsWellFormedUriString(Settings?.UpdateUrl, UriKind.Absolute)));

        /// <summary>
        /// Возвращает признак возможности выполнения обновления из интернета.
        /// </summary>
        public bool CanUrlUpdate => 
            !string.IsNullOrWhiteSpace(Settings?.UpdateUrl) &&
            Uri.IsWellFormedUriString(Settings?.UpdateUrl, UriKind.Absolute);
        
        /// <summary>
        /// Возвращает признак возможности выполнения обновления из файла.
        /// </summary>
        public bool CanDirectoryUpdate => 
            !string.IsNullOrWhiteSpace(Settings?.UpdateDirectory) &&
            File.Exists(Settings?.UpdateDirectory);


        /// <summary>
        /// Получить или установить действие после сохранения изменений.
        /// </summary>
        public Action SaveAction
        {
            get { return _saveAction; }
            set
            {
                // The owner supplies these callbacks, and null is allowed because the command
                // handlers invoke them with the null-conditional operator.
                _saveAction = value;
                RaisePropertyChanged(() => SaveAction);
            }
        }

        /// <summary>
        /// Получить или установить действие после отмены изменений.
        /// </summary>
        public Action CancelAction
        {
            get { return _cancelAction; }
            set
            {
                _cancelAction = value;
                RaisePropertyChanged(() => CancelAction);
            }
        }

        /// <summary>
        /// Команда сохранения.
        /// </summary>
        private RelayCommand _saveEditableCommand;
        /// <summary>
        /// Команда отмены.
        /// </summary>
        private RelayCommand _cancelEditableCommand;
        /// <summary>
        /// Команда выбора файла для обновления.
        /// </summary>
        private RelayCommand _chooseUpdateFileCommand;


        /// <summary>
        /// Получить команду сохранения.
        /// </summary>
        public ICommand SaveEditableCommand => _saveEditableCommand ?? (_saveEditableCommand = new RelayCommand(SaveEditableCommandExecute));

        /// <summary>
        ///  Получить команду отмены.
        /// </summary>
        public ICommand СancelEditableCommand => _cancelEditableCommand ?? (_cancelEditableCommand = new RelayCommand(СancelEditableCommandExecute));

        /// <summary>
        ///  Получить команду выбора файла для обновления.
        /// </summary>
        public ICommand ChooseUpdateFileCommand => _chooseUpdateFileCommand ?? (_chooseUpdateFileCommand = new RelayCommand(ChooseUpdateFileCommandExecute, () => Settings != null));


        /// <summary>
        /// Произвести загрузку списка таксономий.
        /// </summary>
        private async void LoadTaxonomiesAsync()
        {
            // Being async void, the caller cannot await this method, so every exception, including
            // those from the awaited background task, must be caught here.
            try
            {
                // The file work runs on a pool thread; Taxonomies is assigned through the
                // dispatcher so that the collection WPF bindings observe is created and set on the
                // UI thread.
                await Task.Factory.StartNew(() =>
                {
                    // Загрузка доступных таксономий
                    string pathConfig = Assembly.GetExecutingAssembly().Location ?? "";
                    string fileConfig = Path.Combine(Path.GetDirectoryName(pathConfig), @"Config\SaveHistoryTaxonom.xml");
                    if (File.Exists(fileConfig))
                    {
                        var ser = new XmlSerializer(typeof(ObservableCollection<ItemListTaxomInfo>));
                        using (var sr = new FileStream(fileConfig, FileMode.Open, FileAccess.Read))
                        {
                            var reader = XmlReader.Create(sr);
                            // Dispatcher.Invoke is synchronous, so deserialisation runs on the UI
                            // thread while the stream is still open and finishes before the using
                            // block disposes it.
                            Application.Current.Dispatcher.Invoke(
                                new Action(() => { Taxonomies = (ObservableCollection<ItemListTaxomInfo>) ser.Deserialize(reader); }));
                        }

                        Logger.Log.Info("Загрузка списка таксономий.");
                    }
                    else
                    {
                        // Invoke blocks until the empty collection is assigned, so the Serialize
                        // call below writes that collection rather than null.
                        Application.Current.Dispatcher.Invoke(
                            new Action(() => { Taxonomies = new ObservableCollection<ItemListTaxomInfo>(); }));
                        var ser = new XmlSerializer(typeof(ObservableCollection<ItemListTaxomInfo>));
                        // FileMode.Create needs the Config folder to exist; if it does not, the
                        // exception is caught and logged below, and Taxonomies stays empty.
                        using (var sr = new FileStream(fileConfig, FileMode.Create, FileAccess.Write))
                        {
                            ser.Serialize(sr,Taxonomies);
                        }
                        Logger.Log.Info("Не найден файл списка таксономий, и создан новый.");
                    }
                });
            }
            catch (Exception exception)
            {
                Logger.Log.Error("При загрузке списка таксономий, произошла ошибка", exception);
            }
        }

        /// <summary>
        /// Произвести выбор файла для обновления
        /// </summary>
        private void ChooseUpdateFileCommandExecute()
        {
            try
            {
                string dirInitialOpenDialoge = string.Empty;

                try
                {
                    dirInitialOpenDialoge = Path.GetDirectoryName(Settings.UpdateDirectory);
                }
                catch (Exception)
                {
                    // This is reached when the stored path cannot be parsed, for example when it
                    // holds invalid characters, so the dialog starts in the assembly folder.
                    dirInitialOpenDialoge = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Файл таксономии|*.zip",
                    InitialDirectory = dirInitialOpenDialoge
                };
                bool? result = dialog.ShowDialog();

                // Only an explicit true stores the chosen zip, so UpdateDirectory ends up holding
                // a full file path, which is what CanDirectoryUpdate tests with File.Exists.
                if (result == true)
                {
                    Settings.UpdateDirectory = dialog.FileName;
                }

                Logger.Log.Info("Выбор файла для загрузки");
            }
            catch (Exception exception)
            {
                Logger.Log.Error("При выборе файла для загрузки произошла ошибка", exception);
            }
        }

        /// <summary>
        /// Произвести сохранение настроек в файл.
        /// </summary>
        /// <returns></returns>
        private async Task SaveSettings()
        {
            try
            {
                // Without a target path or settings there is nothing to write; the user is told,
                // and IsBusy is never set.
                if (string.IsNullOrWhiteSpace(_filePath) || Settings == null)
                {
                    Logger.Log.Error("Не задан путь к конфигурации или не заданы настройки");
                    MessageBox.Show("Не задан путь к конфигурации или не заданы настройки", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                IsBusy = true;
                await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // File.CreateText replaces the previous contents of the settings file
                        // entirely.
                        using (var sw = File.CreateText(_filePath))
                        {
                            var ser = new XmlSerializer(typeof(UpdateTaxonomiesSettings));
                            ser.Serialize(sw, Settings);
                        }
                    }
                    catch (IOException ioe)
                    {
                        // Only IOException is absorbed inside the task and logged, so the user
                        // gets no message for it; other errors, such as InvalidOperationException
                        // from the serializer, pass through the await to the outer catch, which
                        // shows a message box.
                        Logger.Log.Error("При сохранении конфигурации загрузки произошла ошибка файловой системы.", ioe);
                    }
                });
                IsBusy = false;
            }
            catch (Exception exception)
            {
                IsBusy = false;
                Logger.Log.Error("При сохранении конфигурации загрузки произошла ошибка", exception);
                MessageBox.Show("При сохранении конфигурации загрузки произошла ошибка:\n" + exception.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Произвести сохранения изменений.
        /// </summary>
        private async void SaveEditableCommandExecute()
        {
            // SaveSettings handles its own errors and returns early on missing input, so
            // SaveAction runs after every attempt, whether or not the file was written.
            await SaveSettings();
            SaveAction?.Invoke();
            Logger.Log.Info("Сохранение настроек обновления.");
        }

        /// <summary>
        /// Произвести отмену изменения в модели.
        /// </summary>
        private void СancelEditableCommandExecute()
        {
            // Only the owner's callback runs; Settings is not reloaded, so edits already made to
            // it stay in memory.
            CancelAction?.Invoke();
            Logger.Log.Info("Отмена изменений настроек обновления.");
        }


        /// <summary>
        /// Обработчик изменения настроек.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CanSave is true when UpdateDirectory is set or the URL is a well-formed absolute
            // URI; CanUrlUpdate needs only the URL test; CanDirectoryUpdate needs an existing
            // file, so a folder path gives false. These flags are computed on read, so the view
            // sees new values only through these notifications.
            RaisePropertyChanged(() => CanSave);
            RaisePropertyChanged(() => CanUrlUpdate);
            RaisePropertyChanged(() => CanDirectoryUpdate);
        }

        /// <summary>
        /// Точки входа.
        /// </summary>
        private HashSet<EntryPoint> _entryPoints;


        /// <summary>
        /// Walks d and all its subfolders depth first, reading each Entry_point.xml as a set of
        /// EntryPoint and adding its items to _entryPoints with paths made relative to
        /// serializedDirPath; d must lie inside that root, because the root's prefix is cut off by
        /// length.
        /// </summary>
        private void LoadEntryPoints(DirectoryInfo d, string serializedDirPath)
        {
            // GetFiles matches by name pattern, which on a case-insensitive file system also picks
            // up entry_point.xml.
            foreach (var document in d.GetFiles("Entry_point.xml"))
            {
                var ser = new XmlSerializer(typeof(HashSet<EntryPoint>));
                using (var sr = new FileStream(document.FullName, FileMode.Open, FileAccess.Read))
                {
                    var reader = XmlReader.Create(sr);
                    var entries = (HashSet<EntryPoint>)ser.Deserialize(reader);

                    foreach (var item in entries)
                    {
                        // The folder part is d's full path minus the root prefix: with root C:\t
                        // and d equal to C:\t\a\b it is \a\b, giving \a\b\catalog.xml; at the root
                        // itself it is empty, giving catalog.xml.
                        item.PathCatalogXml = Path.Combine(d.FullName.Substring(serializedDirPath.Length), "catalog.xml");

                        // PathToXsd is read relative to the folder of its Entry_point.xml and is
                        // prefixed the same way; a rooted PathToXsd is returned unchanged by
                        // Path.Combine.
                        item.PathToXsd = Path.Combine(d.FullName.Substring(serializedDirPath.Length), item.PathToXsd);

                        // Forward slashes become backslashes so that the collapsing loop below,
                        // which searches for backslash separators, sees every segment.
                        item.PathToXsd = item.PathToXsd.Replace(@"/", @"\");

                        // Each ".." is collapsed in turn, together with the one folder before
                        // it, while one stands after a folder. For example,
                        // "\a\b\..\c.xsd" gives i = 5 and j = 2, so the result is "\a\c.xsd".
                        int i;
                        // The test i > 1 keeps i - 2 from going negative, so a .. at index 0 or 1
                        // stops the loop and stays, leaving ..\x.xsd unchanged.
                        while ((i = item.PathToXsd.IndexOf("..", StringComparison.Ordinal)) > 1)
                        {
                            // When no backslash precedes the folder, j is -1 and everything before
                            // the .. is dropped: x\..\y.xsd gives i = 2, j = -1 and the result
                            // y.xsd.
                            int j = item.PathToXsd.LastIndexOf("\\", i - 2, StringComparison.Ordinal);
                            item.PathToXsd = item.PathToXsd.Substring(0, j + 1) + item.PathToXsd.Substring(i + 3);
                        }

                        // The HashSet drops an item that EntryPoint's own equality treats as equal
                        // to one already present, so a point listed in several files is kept once.
                        _entryPoints.Add(item);
                    }
                }
            }

            // Recursion passes the root unchanged, so every path stays relative to the same
            // folder.
            foreach (var directoryInfo in d.GetDirectories())
                LoadEntryPoints(directoryInfo, serializedDirPath);
        }

        /// <summary>
        /// Создаёт файл с единым перечнем точек входа в таксономию.
        /// </summary>
        /// <param name="path">Директория, где распаковали таксономию.</param>
        private async void CreateUnionEntryPoints(string path)
        {
            try
            {
                // The busy flag and header are set on the calling thread before the background
                // walk and cleared after the await resumes.
                IsBusy = true;
                BusyHeader = "Создание точки входа в таксономию";
                await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // A fresh set is made for each run, and it must exist before
                        // LoadEntryPoints, which adds to this field.
                        _entryPoints = new HashSet<EntryPoint>();

                        var dirInfo = new DirectoryInfo(path);

                        var fileLocate = Path.Combine(path, "entry_point.xml");

                        // The old union file at the root is removed before the walk so that, on a
                        // case-insensitive file system, the walk does not read it back as an
                        // input; a failed delete is ignored and the walk goes on.
                        if (File.Exists(fileLocate))
                        {
                            try
                            {
                                File.Delete(fileLocate);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        LoadEntryPoints(dirInfo, path);

                        var ser = new XmlSerializer(typeof(HashSet<EntryPoint>));
                        // FileMode.Create replaces any file still present, so it holds only the
                        // union found by this walk.
                        using (var sr = new FileStream(fileLocate, FileMode.Create, FileAccess.Write))
                        {
                            ser.Serialize(sr, _entryPoints);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors inside the task are logged here and do not reach the outer catch,
                        // so IsBusy and BusyHeader are still cleared below.
                        Logger.Log.Error("При создании точки входа таксономии, произошла ошибка", exception);
                    }
                });
                IsBusy = false;
                BusyHeader = "";
            }
            catch (Exception exception)
            {
                IsBusy = false;
                BusyHeader = "";
                Logger.Log.Error("При создании точки входа таксономии, произошла ошибка", exception);
            }
        }
    }
}
