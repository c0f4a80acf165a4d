/*
 * Handles three jobs for the main view model: exporting the XBRL-CSV log to an Excel file and
 * opening the log folder, managing footnotes (comments) on facts, and reacting to messages from
 * other parts of the app. The footnote commands share SelectedFootNoteItem, Package, UserEditMode
 * and the selected table or tree cells. A small entry form is driven by AddFootNoteVisibility,
 * FootNoteText and flEdit_FootNote: New or Edit opens it and sets the flag, and Save reads the
 * flag to decide between overwriting and creating. The message handlers rebuild the tables, trees
 * and footnote list, clear selections or mark the package changed, depending on the event.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HanumanInstitute.MvvmDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using XbrlConverter.App.Helpers;
using XbrlConverter.App.Messages;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.XbrlCsv;
using XPath2ExpressionNet;

namespace XbrlConverter.App.ViewModels
{
    public sealed partial class MainViewModel
    {

        /// <summary>
        /// Warns when the log has more than 1,000,000 rows, asks for a target path, then writes at
        /// most the first 1,000,000 rows on a background task. For example, with 1,200,000 rows the
        /// user is notified, and GetRange(0, 1000000) exports rows 0 through 999,999. If the save
        /// dialog returns an empty result, nothing is exported.
        /// </summary>
        public async Task ExportXbrlCsvLogToExcel()
        {
            //выполнить сохранение журнала
            if (XbrlCsvLog.Count > 1000000)
            {
                await SingletonDialogService.ShowNotification("Количество строк журнала более 1 млн, будут выгружены только первые 1 млн строк");
            }

            // Used only inside the error texts shown to the user and written to the log below.
            string limitFolderName = "xbrlcsvlog";
            var result = await SingletonDialogService.FileSave("xbrlcsvlog", "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
            if (!string.IsNullOrEmpty(result))
            {
                // The inner catches handle path, access and directory errors. Any other exception
                // passes through the inner finally, which clears the busy state, and reaches this
                // outer catch with a generic message.
                try
                {
                    try
                    {
                        // The busy state is set before the task starts and is reset in the
                        // finally, so the indicator is cleared even when the export throws.
                        IsBusy = true;
                        BusyContent = "Выгрузка в Excel...";
                        // The lambda is synchronous and the task is awaited, so an exception
                        // thrown during the export surfaces at this await and reaches the catch
                        // blocks below.
                        await Task.Factory.StartNew(() =>
                        {
                            // Starts from the full log and swaps in a 1,000,000-entry range only
                            // when the log is larger, so the caps here and in the warning above
                            // match.
                            var log = XbrlCsvLog;
                            if (log.Count > 1000000)
                            {
                                log = XbrlCsvLog.GetRange(0, 1000000);
                            }

                            if (log != null)
                            {
                                SingletonExcelService.ExportToXlsx(result, log);
                            }
                        });
                    }
                    catch (ArgumentException ex)
                    {
                        _logger.Error(string.Format("Некорректный формат пути к каталогу выгрузки: {0}", ex.Message));
                        await SingletonDialogService.ShowError("Некорректный формат пути к каталогу выгрузки.");
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _logger.Error(string.Format("Попытка выполнить несакционированную операцию. {0}", ex.Message));
                        await SingletonDialogService.ShowError(string.Format("Доступ к {0} запрещен.", limitFolderName));
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        _logger.Error(string.Format("Ошибка при попытке найти/создать директорию. {0} {1}", limitFolderName, ex.Message));
                        await SingletonDialogService.ShowError(string.Format("Не удалось создать директорию {0}. Нет доступа.", limitFolderName));
                    }
                    finally
                    {
                        BusyContent = "";
                        IsBusy = false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Ошибка при выполнении выгрузки: {0}", ex.Message));
                    await SingletonDialogService.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
                }
            }
        }

        /// <summary>
        /// Opens the log folder in the desktop file manager. On Windows, explorer.exe receives the
        /// path through ArgumentList, which handles quoting. On Linux, the folder path itself is
        /// started with shell execute. On any other platform the method does nothing.
        /// </summary>
        public void OpenAppLogXbrlCsvLog()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process proc = new Process();
                ProcessStartInfo ps = new ProcessStartInfo();
                ps.FileName = "explorer.exe";
                ps.ArgumentList.Add(_path.LogFolderPath);
                proc.StartInfo = ps;
                proc.Start();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process proc = new Process()
                {
                    // Linux запуск каталога в Desktop (nautilus)
                    StartInfo = { FileName = _path.LogFolderPath, UseShellExecute = true }
                };
                proc.Start();
            }
        }

        /// <summary>
        /// Shows or hides the footnote entry form. New and Edit set it to true, while Close and
        /// Save set it to false. The setter notifies on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool AddFootNoteVisibility
        {
            get => _addFootNoteVisibility;
            set
            {
                _addFootNoteVisibility = value;
                OnPropertyChanged(nameof(AddFootNoteVisibility));
            }
        }

        /// <summary>
        /// Text buffer of the entry form. Edit fills it from the selected footnote, Save either
        /// writes it back or creates a new footnote from it, and Save then clears it.
        /// </summary>
        public string FootNoteText
        {
            get => _footNoteText;
            set
            {
                _footNoteText = value;
                OnPropertyChanged(nameof(FootNoteText));
            }
        }
        /// <summary>
        /// The footnote that the link, unlink, edit and delete commands act on. The setter does not
        /// re-query the commands' CanExecute itself.
        /// </summary>
        public FootNoteVM SelectedFootNoteItem
        {
            get => _selectedFootNoteItem;
            set
            {
                _selectedFootNoteItem = value;
                OnPropertyChanged(nameof(SelectedFootNoteItem));
            }
        }

        /// <summary>
        /// Returns null when no package is open. Otherwise it wraps the package's footnote list in
        /// a new SyncCollection whose two lambdas map a FootNote to a FootNoteVM and back through
        /// Model. Each call builds a fresh wrapper, which is why the handlers below reassign
        /// ListFootNotes to refresh the grid.
        /// </summary>
        private ObservableCollection<FootNoteVM> GetListFootNotes()
        {
            if (Package == null)
            {
                return null;
            }
            return new SyncCollection<FootNoteVM, FootNote>(Package?.FootNoteLink?.FootNotes, m => new FootNoteVM(m), vm => vm.Model);
        }

        /// <summary>gets or sets Комментарии </summary>
        public ObservableCollection<FootNoteVM> ListFootNotes
        {
            // Built lazily on the first read once the footnote list exists. After that, the cached
            // wrapper is returned until something assigns a new one.
            get
            {
                if (_listFootNotes == null && Package?.FootNoteLink?.FootNotes != null)
                {
                    _listFootNotes = GetListFootNotes();
                }
                return _listFootNotes;
            }
            set
            {
                _listFootNotes = value;
                OnPropertyChanged(nameof(ListFootNotes));
            }
        }

        /// <summary>
        /// Enabled only in package open mode with a footnote link and a selected footnote. It also
        /// needs at least one selected cell that is a non-empty, editable TableCellValue whose fact
        /// either has no locator or has no arc from its locator label to the selected footnote's
        /// label. In other words, there must still be something left to link. Example: if two cells
        /// are selected and one is already linked to the footnote, the other one keeps the command
        /// enabled.
        /// </summary>
        public AsyncRelayCommand LinkFootNoteCommand => _linkFootNoteCommand ?? (_linkFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(LinkFootNoteCommandExecute), 
            () => 
            {
                if (Package?.FootNoteLink != null)
                {
                    if (Package?.OpenMode == OpenModeEnum.package)
                    {
                        // Because && binds tighter than ||, the expression is two alternatives.
                        // One applies to Table mode with SelectedTableValues and the other to Tree
                        // mode with SelectedTreeValues. Only the branch matching UserEditMode can
                        // be true.
                        return UserEditMode == UserEditModeEnum.Table
                            && SelectedTableValues.Any()
                            && SelectedFootNoteItem != null
                            && SelectedTableValues.FirstOrDefault(p => !string.IsNullOrEmpty(p.Value) && p.Editable == true && p is TableCellValue pcv  // Только для TableCellValue
                                && (pcv.InstanceFact.Locator == null
                                || (pcv.InstanceFact.Locator != null && !Package.FootNoteLink.FootNoteArcs.Any(f => f.FromLabel == pcv.InstanceFact.Locator.Label && f.ToLabel == SelectedFootNoteItem.Label)))) != null
                            || UserEditMode == UserEditModeEnum.Tree
                            && SelectedTreeValues.Any()
                            && this?.SelectedFootNoteItem != null
                            && SelectedTreeValues.FirstOrDefault(p => !string.IsNullOrEmpty(p.Value) && p.Editable == true && p is TableCellValue pcv  // Только для TableCellValue
                                && (pcv.InstanceFact.Locator == null
                                || (pcv.InstanceFact.Locator != null && !Package.FootNoteLink.FootNoteArcs.Any(f => f.FromLabel == pcv.InstanceFact.Locator.Label && f.ToLabel == SelectedFootNoteItem.Label)))) != null;
                    }
                }
                return false;
            }));

        /// <summary>
        /// The mirror of the link condition. A selected non-empty, editable TableCellValue must
        /// have HasComments set, a locator, and an arc from that locator's label to the selected
        /// footnote's label.
        /// </summary>
        public AsyncRelayCommand UnLinkFootNoteCommand => _unLinkFootNoteCommand ?? (_unLinkFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(UnLinkFootNoteCommandExecute),
            () => {
                if (Package?.OpenMode == OpenModeEnum.package)
                {
                    return (UserEditMode == UserEditModeEnum.Table && SelectedTableValues.Any() && SelectedFootNoteItem != null && SelectedTableValues.FirstOrDefault(p => !string.IsNullOrEmpty(p.Value) && p.HasComments && p.Editable && p is TableCellValue pcv // только для TableCellValue
                        && pcv.InstanceFact.Locator != null && Package.FootNoteLink.FootNoteArcs.Any(f => f.FromLabel == pcv.InstanceFact.Locator.Label && f.ToLabel == SelectedFootNoteItem.Label)) != null 
                        || UserEditMode == UserEditModeEnum.Tree && SelectedTreeValues.Any() && this?.SelectedFootNoteItem != null && SelectedTreeValues.FirstOrDefault(p => !string.IsNullOrEmpty(p.Value) && p.HasComments && p.Editable && p is TableCellValue pcv // только для TableCellValue
                        && pcv.InstanceFact.Locator != null && Package.FootNoteLink.FootNoteArcs.Any(f => f.FromLabel == pcv.InstanceFact.Locator.Label && f.ToLabel == SelectedFootNoteItem.Label)) != null);
                }
                return false;
            }));

        /// <summary>
        /// New needs only a package in package open mode. Edit and Delete also need a selected
        /// footnote, Close is always enabled, and Save repeats the package-mode check.
        /// </summary>
        public AsyncRelayCommand NewFootNoteCommand => _newFootNoteCommand ?? (_newFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(NewFootNoteCommandExecute), () => Package != null && Package?.OpenMode == OpenModeEnum.package));
        public AsyncRelayCommand EditFootNoteCommand => _editFootNoteCommand ?? (_editFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(EditFootNoteCommandExecute), () => Package != null && Package?.OpenMode == OpenModeEnum.package && SelectedFootNoteItem != null));
        public AsyncRelayCommand DeleteFootNoteCommand => _deleteFootNoteCommand ?? (_deleteFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(DeleteFootNoteCommandExecute), () => Package != null && Package?.OpenMode == OpenModeEnum.package && SelectedFootNoteItem != null));
        public AsyncRelayCommand CloseFootNoteCommand => _closeFootNoteCommand ?? (_closeFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(AddFootNote_CloseCommandExecute)));
        public AsyncRelayCommand SaveFootNoteCommand => _saveFootNoteCommand ?? (_saveFootNoteCommand = new AsyncRelayCommand(() => _uex.Invoke(AddFootNote_SaveCommandExecute), () => Package != null && Package.OpenMode == OpenModeEnum.package));

        /// <summary>
        /// Gathers the selected cells for the current edit mode. For each TableCellValue with a
        /// fact, a non-empty value and HasComments set, it removes the arc to the selected
        /// footnote's label. It then resyncs the cell and marks the package changed.
        /// </summary>
        private async Task UnLinkFootNoteCommandExecute()
        {
            var cells = new List<ITableCell>();
            if (UserEditMode == UserEditModeEnum.Table)
            {
                cells.AddRange(SelectedTableValues);
            }
            else if (UserEditMode == UserEditModeEnum.Tree)
            {
                cells.AddRange(SelectedTreeValues);
            }
            if (cells.Any() && SelectedFootNoteItem != null && Package != null && Package.FootNoteLink != null)
            {
                var footNoteLabel = SelectedFootNoteItem.Label;
                foreach (var cell in cells)
                {
                    if (cell is TableCellValue cellValue && cellValue.InstanceFact != null && cell.Value != string.Empty)
                    {
                        if (cell.HasComments)
                        {
                            // HasComments is read from the arcs left, so it stays set while the fact
                            // still has arcs to other comments; the setter only notifies.
                            FootnoteUtility.UnlinkFootNote(_data.Package.XBRLInstance, cellValue.InstanceFact, footNoteLabel);
                            cell.HasComments = false;
                            _cellSync.SyncValue(cellValue);
                            Package.IsChanged = true;
                        }
                    }
                }
                // The arcs have changed while the selection has not, so both commands are
                // re-queried here to update their enabled state.
                LinkFootNoteCommand.NotifyCanExecuteChanged();
                UnLinkFootNoteCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Same flow as unlinking, but it also requires the cell to be editable. For each
        /// qualifying cell it adds an arc from the fact to the selected footnote's label, sets
        /// HasComments, resyncs the cell and marks the package changed.
        /// </summary>
        private async Task LinkFootNoteCommandExecute()
        {
            var cells = new List<ITableCell>();
            if (UserEditMode == UserEditModeEnum.Table)
            {
                cells.AddRange(SelectedTableValues);
            }
            else if (UserEditMode == UserEditModeEnum.Tree)
            {
                cells.AddRange(SelectedTreeValues);
            }
            if (cells.Any() && SelectedFootNoteItem != null)
            {
                var footNoteLabel = SelectedFootNoteItem.Label;
                foreach (var cell in cells)
                {
                    if (cell is TableCellValue cellValue && cellValue.InstanceFact != null && cell.Value != string.Empty && cell.Editable == true)
                    {
                        FootnoteUtility.LinkFootNote(_data.Package.XBRLInstance, cellValue.InstanceFact, footNoteLabel, false);
                        
                        cell.HasComments = true;
                        _cellSync.SyncValue(cellValue);
                        Package.IsChanged = true;
                    }
                }
                LinkFootNoteCommand.NotifyCanExecuteChanged();
                UnLinkFootNoteCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Opens an empty form with the edit flag cleared, so Save will create a new footnote.
        /// </summary>
        private async Task NewFootNoteCommandExecute()
        {
            AddFootNoteVisibility = true;
            FootNoteText = "";
            flEdit_FootNote = false;
        }

        /// <summary>
        /// Prefills the form with the selected footnote's text and sets the edit flag, so Save will
        /// overwrite that footnote's Value.
        /// </summary>
        private async Task EditFootNoteCommandExecute()
        {
            AddFootNoteVisibility = true;
            FootNoteText = SelectedFootNoteItem.Value;
            flEdit_FootNote = true;
        }

        /// <summary>
        /// Asks for confirmation, then deletes the footnote identified by the selected label from
        /// the instance. It then rebuilds the footnote list and broadcasts FootnoteDeletedMessage.
        /// The package is marked changed whenever the user confirms, even if no footnote is
        /// selected.
        /// </summary>
        private async Task DeleteFootNoteCommandExecute()
        {
            if (await SingletonDialogService.AskUser("Удалить комментарий и все связи c данными?"))
            {
                if (SelectedFootNoteItem != null)
                {
                    FootnoteUtility.DeleteFootNote(_data.Package.XBRLInstance, SelectedFootNoteItem.Label);
                    // Обновляем датагрид комментариев
                    ListFootNotes = GetListFootNotes();
                    WeakReferenceMessenger.Default.Send(new FootnoteDeletedMessage());
                }
                Package.IsChanged = true;
            }
        }

        //зкарытие экранной формы ввода сообщений
        private async Task AddFootNote_CloseCommandExecute()
        {
            AddFootNoteVisibility = false;
            flEdit_FootNote = false;
        }

        //сохраннение комментария
        private async Task AddFootNote_SaveCommandExecute()
        {
            if (Package == null)
            {
                AddFootNoteVisibility = false;// закрыть окно введдения FootNote
                return;
            }
            // Если вариант Редактирования FootNote
            
            if (SelectedFootNoteItem != null && flEdit_FootNote == true)
            {
                SelectedFootNoteItem.Value = FootNoteText;
            }
            else
            {
                // Создаем объект комментариев
                var newFN = FootnoteUtility.CreateFootNote(FootNoteText);

                // Добавляем в коллекцию комментариев
                ListFootNotes.Add(new FootNoteVM(newFN));
            }

            // Очищаем и сбрасываем параметры ввода FootNote
            FootNoteText = ""; 
            flEdit_FootNote = false;

            AddFootNoteVisibility = false;// закрыть окно введдения FootNote
            Package.IsChanged = true;
            WeakReferenceMessenger.Default.Send(new FootnoteEditedMessage()); // Мы создаём FootNote, а они получают
        }

        /// <summary>
        /// Copies the package units, rebuilds the footnote list, and raises change notifications
        /// for WindowTitle and Package so bindings reread them.
        /// </summary>
        public void Receive(PackageLoadedMessage message)
        {
            AllUnits = Package.AllUnits;
            ListFootNotes = GetListFootNotes();

            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(Package));
        }

        /// <summary>
        /// Only refreshes the title and Package bindings; nothing is rebuilt.
        /// </summary>
        public void Receive(PackageModifiedMessage message)
        {
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(Package));
        }

        /// <summary>
        /// Rebuilds the footnote wrapper around the current package's footnote list.
        /// </summary>
        public void Receive(InstanceCreatedMessage message)
        {
            ListFootNotes = GetListFootNotes();
        }

        /// <summary>
        /// Rebuilds the footnote list and collapses all tree nodes.
        /// </summary>
        public void Receive(InstanceLoadedMessage message)
        {
            ListFootNotes = GetListFootNotes();
            CollapseAllNodes();
        }

        /// <summary>
        /// Rebuilds the footnote list after a save.
        /// </summary>
        public void Receive(InstanceSavedMessage message)
        {
            ListFootNotes = GetListFootNotes();
        }
        /// <summary>
        /// Clears units, tables, trees, logs and footnotes.
        /// </summary>
        public void Receive (PackageSetNullMessage message)
        {
            AllUnits = null;
            ClearTables();
            ClearTrees();
            ClearLogsAndFootNotes();
        }

        /// <summary>
        /// Runs in a fixed order: parameter values first, then tables, then tree headers, trees and
        /// open dimensions. When seeding a new package, refPeriodEnd takes the context end date,
        /// and refPeriodStart takes the start date minus one day unless ReportPeriodType is "r". So
        /// a period that starts on the first of a month yields the last day of the previous month.
        /// </summary>
        public void Receive(TaxonomyInfoLoadedMessage message)
        {
            // The parameters saved with the package replace the taxonomy's defaults before its
            // tables are built, in the form the parameter dialogs give them to the taxonomy. A package
            // that has stored none (a new one) stores its own dates first, as Изменить does.
            if (Package.PackageParameterValues.Count == 0)
                foreach (XbrlTaxonomyNet.Parameter tp in _data.TaxonomyInfo.Taxonomy.Parameters.Where(tp => tp.Name.Name == "refPeriodEnd" || tp.Name.Name == "refPeriodStart"))
                    Package.SetPackageParameterValue(new PackageParameterValue(tp.Name, (tp.Name.Name == "refPeriodEnd"
                        ? Package.CurrentContextPeriod.EndDate
                        : Package.CurrentContextPeriod.StartDate.AddDays(Package.EntryPoint.ReportPeriodType == "r" ? 0 : -1))
                        .ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)));
            // Stored values with no matching taxonomy parameter are skipped through the
            // null-conditional call.
            foreach (PackageParameterValue pv in Package.PackageParameterValues.Values)
            {
                XbrlTaxonomyNet.Parameter p = _data.TaxonomyInfo.Taxonomy.Parameters.FirstOrDefault(tp => tp.Name == pv.QName);
                // Date-typed parameters get a date value. Any other value has backslashes turned
                // into slashes and is then URL-path-encoded; for example, a value containing "a\b
                // c" becomes "a/b%20c".
                p?.SetValue(p.As?.Name == "date" ? new XPath2Value(pv.Value, "date") : new XPath2Value(HttpUtility.UrlPathEncode(pv.Value.Replace("\\", "/"))), _data.TaxonomyInfo);
            }
            // The flag is reset in the finally, so it clears even if LoadTables throws; the
            // exception still propagates.
            TableIsBusy = true;
            try
            {
                LoadTables();
            }
            finally
            { 
                TableIsBusy = false;
            }
            TreeIsBusy = true;
            try
            {
                // Only the header assignment goes through _dispatcher; loading the trees and open
                // dimensions runs on the thread that delivered the message.
                _dispatcher.Invoke(() =>
                {
                    TreeColumns = _data.DefinitionTree.GetXHeaders();
                });
                LoadTrees();
                // Open dimensions are created in the package before their members are filled from
                // the instance. The second call depends on the first.
                _pkg.CreateOpenDimensionsInPackage();
                _pkg.SetOpenDimensionMembersByInstance();   // добавляет открытые элементы из размерностей в структуру дерева.
            }
            finally
            {
                TreeIsBusy = false;
            }
        }
        /// <summary>
        /// Mirrors the shared busy flag and text into this view model's table busy state.
        /// </summary>
        public void Receive(BusyStatusChangedMessage message)
        {
            TableIsBusy = _data.IsBusy;
            BusyContent = _data.BusyContent;
        }
        /// <summary>
        /// Shared by the three tree period handlers below: drops the tree selection, then collapses
        /// all nodes.
        /// </summary>
        private void ClearSelectedTreeValuesAndCollapse()
        {
            SelectedTreeValues.Clear();
            CollapseAllNodes();
        }
        public void Receive(TreePeriodCreatedMessage message)
        {
            ClearSelectedTreeValuesAndCollapse();
        }
        public void Receive(TreePeriodDeletedMessage message)
        {
            ClearSelectedTreeValuesAndCollapse();
        }
        

        public void Receive(TreePeriodChangedMessage message)
        {
            ClearSelectedTreeValuesAndCollapse();
        }
        /// <summary>
        /// Only collapses the tree; the selections are kept.
        /// </summary>
        public void Receive(OpenDimensionMemberCreatedMessage message) 
        { 
            CollapseAllNodes();
        }

        /// <summary>
        /// Clears both selections before rebuilding the current table, keeping its position.
        /// </summary>
        public void Receive(OpenDimensionMemberDeletedMessage message)
        {
            SelectedTreeValues.Clear();
            SelectedTableValues.Clear();
            
            string tableRole = SelectedTable?.Role;
            BuildTableAsyncKeepPosition(tableRole, 0);

            CollapseAllNodes();
        }

        /// <summary>
        /// Recreates the tuple creator for the current taxonomy and instance, clears the completed
        /// slice eliminations, and reapplies the open dimension members from the instance.
        /// </summary>
        public void Receive(DataFileLoadedCallRefreshDataMessage message)
        {
            Package.AspectTupleInstanceCreator = new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, Package.XBRLInstance);
            Package.SliceEliminationCompleted.Clear();
            _pkg.SetOpenDimensionMembersByInstance();
        }

        /// <summary>
        /// Clears both selections, rebuilds the footnote list, rebuilds the current table keeping
        /// its position, and collapses the tree.
        /// </summary>
        public void Receive(DataFileLoadedMessage message)
        {
            SelectedTableValues.Clear();
            SelectedTreeValues.Clear();

            ListFootNotes = GetListFootNotes();

            var tableRole = SelectedTable?.Role;
            BuildTableAsyncKeepPosition(tableRole, 0);
            CollapseAllNodes();
        }
        /// <summary>
        /// Used by the filter, report, Z-axis and period parameter handlers. It drops the table
        /// selection and rebuilds the selected table through BuildTableAsync, unlike the handlers
        /// that call BuildTableAsyncKeepPosition.
        /// </summary>
        private void BuildTableAndClearSelectedTableValues()
        {
            SelectedTableValues.Clear();

            var tableRole = SelectedTable?.Role;
            BuildTableAsync(tableRole);
        }
        public void Receive(TableFilterRejectedMessage message)
        {
            BuildTableAndClearSelectedTableValues();
        }

        public void Receive(TableFilterAppliedMessage message)
        {
            BuildTableAndClearSelectedTableValues();
        }

		public void Receive(TableReportSelectedMessage message)
		{
            BuildTableAndClearSelectedTableValues();
		}

        public void Receive(AxisZSelectedMessage message)
        {
            BuildTableAndClearSelectedTableValues();
        }

        public void Receive(PeriodParametersChangedMessage message)
        {
            BuildTableAndClearSelectedTableValues();
        }

		/// <summary>
		/// Marks the package changed, clears the table selection and rebuilds the current table
		/// keeping its position.
		/// </summary>
		public void Receive(TableTupleDeletedMessage message)
        {
            Package.IsChanged = true;
            SelectedTableValues.Clear();
            var tableRole = SelectedTable?.Role;
            BuildTableAsyncKeepPosition(tableRole, 0);
        }

        /// <summary>
        /// Same as tuple deletion, except the rebuild passes 25 instead of 0 as its second
        /// argument.
        /// </summary>
        public void Receive(TableTupleCreatedMessage message)
        { 
            Package.IsChanged = true;
            SelectedTableValues.Clear();
            var tableRole = SelectedTable?.Role;
            BuildTableAsyncKeepPosition(tableRole, 25);
        }

        public void Receive(TableCellValueChangedMessage message)
        {
            // A typed value, unit or decimals is saved with the package, as a row added or
            // removed on an open axis is; Save is enabled by the change (the table is not rebuilt).
            _flagTableCellValueChanged = true;
            Package.IsChanged = true;
            NotifyCanExecuteChanged();

            // Only an ITableCellValue payload triggers the period check against the tree.
            if (message.Value is ITableCellValue valueModel)
            {
                CheckPeriodInTree(valueModel);
            }
        }

        /// <summary>
        /// The table filter is visible only in Table mode.
        /// </summary>
        public void Receive(UserEnterModeChangedMessage message)
        {
            IsTableFilterVisible = UserEditMode == UserEditModeEnum.Table;
        }

        public void Receive(TreeFilterAppliedMessage message)
        {
            // Both the reload and the read of Children are skipped when no tree hypercube is current.
            CurrentTreeHypercube?.ReloadChildren();

            // TreeItems is replaced with a new collection copied from the hypercube's reloaded
            // children.
            if (CurrentTreeHypercube != null)
                TreeItems = new ObservableCollection<XbrlConverter.Model.Tree.TreeItem>(CurrentTreeHypercube.Children); 
        }

        /// <summary>
        /// Only marks the package changed; nothing is rebuilt.
        /// </summary>
        public void Receive(CustomFilterChangedMessage message)
        {
            Package.IsChanged = true;
        }

        /// <summary>
        /// Only marks the package changed, the same as a custom filter change.
        /// </summary>
        public void Receive(DefaultFilterChangedMessage message)
        {
            Package.IsChanged = true;
        }

        /// <summary>
        /// The column is looked up by a text id built from both dates in yyyy-MM-dd form, joined by
        /// " - ". Payloads that are not ContextPeriod are ignored.
        /// </summary>
        public void Receive(TreePeriodVisibleChangedMessage message)
        {
            if (message.Value is ContextPeriod period) {
                string id = $"{period.StartDate:yyyy-MM-dd} - {period.EndDate:yyyy-MM-dd}";
                ChangeColumnVisibility(id, period.IsVisible);
            }
        }

        /// <summary>
        /// Expanding or collapsing a tree item drops the tree selection.
        /// </summary>
        public void Receive(TreeItemExpandChangedMessage message)
        {
            SelectedTreeValues.Clear();
        }

        /// <summary>
        /// Forwards the changed member to ChangeSelectedZHeader.
        /// </summary>
        public void Receive(OpenDimensionMemberChangedMessage message)
        {
            ChangeSelectedZHeader(message.Value);
        }
    }
}
