/*
 * Compares the facts of the loaded XBRL instance with the facts of earlier reports read from the
 * files attached to context periods, and holds the edit-mode, dock, table-selection and grid-view
 * state of the main view model. ValidatePrevPeriodInstanceCommandExecute runs table indexing and
 * PerformPeriodsComparison side by side on background tasks. PerformPeriodsComparison loads each
 * period's file and calls ValidatePrevPeriodInstanceContextPeriod once per loaded file, filling a
 * LogFactsComparisonLog with one column per file. While this runs, each current fact caches its
 * log rows in Fact.ExternalObject, and the command clears that cache afterwards. The property
 * setters form chains: ActiveDockable drives TreeIsActive and TableIsActive, which set
 * UserEditMode and broadcast UserEnterModeChangedMessage, and SelectedTable clears the current
 * view and sends TableReportSelectedMessage.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using HanumanInstitute.MvvmDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dock.Model.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Grid;
using XbrlConverter.App.Helpers;
using XbrlConverter.App.Messages;
using XbrlConverter.App.Model;
using XbrlConverter.Model;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using Newtonsoft.Json.Linq;
using XbrlConverter.Services;
using XbrlConverter.Instance;
using XbrlConverter.App.Model.PeriodCompare;

namespace XbrlConverter.App.ViewModels
{
    public sealed partial class MainViewModel : XbrlConverterBaseViewModel, HanumanInstitute.MvvmDialogs.ICloseable,
        IViewClosing,
        IRecipient<PackageLoadedMessage>,
        IRecipient<PackageModifiedMessage>, IRecipient<InstanceCreatedMessage>, IRecipient<InstanceSavedMessage>,
        IRecipient<InstanceLoadedMessage>, IRecipient<PackageSetNullMessage>, IRecipient<TaxonomyInfoLoadedMessage>,
        IRecipient<BusyStatusChangedMessage>, IRecipient<TreePeriodCreatedMessage>, IRecipient<TreePeriodDeletedMessage>, IRecipient<TreePeriodChangedMessage>,
        IRecipient<OpenDimensionMemberCreatedMessage>, IRecipient<OpenDimensionMemberDeletedMessage>,
        IRecipient<DataFileLoadedMessage>, IRecipient<TableFilterRejectedMessage>, IRecipient<TableFilterAppliedMessage>,
        IRecipient<TableReportSelectedMessage>, IRecipient<AxisZSelectedMessage>, IRecipient<PeriodParametersChangedMessage>,
        IRecipient<TableTupleDeletedMessage>, IRecipient<TableTupleCreatedMessage>, IRecipient<TableCellValueChangedMessage>,
        IRecipient<UserEnterModeChangedMessage>, IRecipient<TreeFilterAppliedMessage>, IRecipient<CustomFilterChangedMessage>, IRecipient<DefaultFilterChangedMessage>, IRecipient<TreePeriodVisibleChangedMessage>, IRecipient<TreeItemExpandChangedMessage>, IRecipient<OpenDimensionMemberChangedMessage>
    {
        #region ValidatePrevPeriodInstanceCommand

        /// <summary>
        /// Процедура сравнения имеющегося отчёта с указанным.
        /// </summary>
        private void ValidatePrevPeriodInstanceContextPeriod(ContextPeriod period, Instance.Instance oldInstance, LogFactsComparisonLog log, int periodIndex, CancellationToken token)
        {
            // periodIndex is the log column for this earlier file, starting at 1; column 0 is the
            // current report, labelled in PerformPeriodsComparison.
            log.Periods[periodIndex].Label = period.Name;

            int progressCount = 0;
            try
            {
                // Keeps the caller's status text, such as the outer "compare with previous report
                // (i of n)" line, so the per-step messages below appear as a second line instead
                // of replacing it.
                string curBusyContent = BusyContent + "\r\n";
                // Instant facts dated the day before the period start count as opening balances.
                // For example, a period from 2023-01-01 to 2023-12-31 gives prevDay 2022-12-31.
                var prevDay = period.StartDate.AddDays(-1);

                if (token.IsCancellationRequested) return;
                BusyContent = curBusyContent + $"Получение фактов из текущего отчёта";
                // Takes three kinds of fact: durations that exactly match the period, instants on
                // prevDay (opening), and instants on EndDate (closing). The MinValue check keeps
                // duration contexts, whose Instant is left at the default, out of the instant
                // branches. ToList is used because the list is both counted and enumerated.
                var curFacts = Package.XBRLInstance.Facts.Where(f => (f.Context.Period.StartDate == period.StartDate && f.Context.Period.EndDate == period.EndDate)
                                                             || (f.Context.Period.Instant != DateTime.MinValue && f.Context.Period.Instant == prevDay)
                                                             || (f.Context.Period.Instant != DateTime.MinValue && f.Context.Period.Instant == period.EndDate)).ToList();
                if (token.IsCancellationRequested) return;
                BusyContent = curBusyContent + $"Получение фактов из предыдущего отчёта";
                // Not materialised, so this filter runs again inside every FirstOrDefault below,
                // scanning oldInstance.Facts once per current fact.
                var prevFacts = oldInstance.Facts.Where(f => (f.Context.Period.StartDate == period.StartDate && f.Context.Period.EndDate == period.EndDate)
                                                       || (f.Context.Period.Instant != DateTime.MinValue && f.Context.Period.Instant == prevDay)
                                                       || (f.Context.Period.Instant != DateTime.MinValue && f.Context.Period.Instant == period.EndDate));
                int count = 0;
                // Computed once so that the progress message does not recount the list on every
                // iteration.
                string strCount = curFacts.Count().ToString();
                //по каждому факту из концептов из обоих отчётов
                foreach (var currentFact in curFacts)
                {
                    if (token.IsCancellationRequested) return;
                    progressCount++;
                    BusyContent = curBusyContent + $"Cравнение найденных фактов ({progressCount}/{strCount})..";

                    //найти в "другом" графе 
                    var oldFact = prevFacts.FirstOrDefault(f1 => f1.Metric.Name == currentFact.Metric.Name && f1.Context.Equals(currentFact.Context));
                    // если не нашли, то это разница
                    // если имеются различные решения, то это разница
                    if ((oldFact != null && oldFact.Value != currentFact.Value) || (oldFact == null && !String.IsNullOrEmpty(currentFact.Value)))
                    {
                        // A difference is either changed values, or a fact missing from the
                        // earlier file while the current value is non-empty; an empty current fact
                        // with no counterpart is not reported. periodInnerIndex picks one of three
                        // slots (0 duration, 1 opening instant, 2 closing instant), each with its
                        // own label role, so one fact can yield separate log rows.
                        string labelRole; 
                        int periodInnerIndex;
                        if (currentFact.Context.Period.Instant == prevDay)
                        {
                            periodInnerIndex = 1; 
                            labelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                        }
                        else if (currentFact.Context.Period.Instant == period.EndDate)
                        {
                            periodInnerIndex = 2; 
                            labelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                        }
                        else
                        {
                            periodInnerIndex = 0;
                            labelRole = "http://www.xbrl.org/2003/role/label";
                        }

                        // ExternalObject caches up to three log rows per current fact. When the
                        // same fact differs in several earlier files, it reuses one row and fills
                        // a different value column per file; for example, files in columns 1 and 2
                        // both write into the same logRec.
                        LogFactsComparisonResult logRec = null;
                        if (currentFact.ExternalObject == null)
                        {
                            currentFact.ExternalObject = new LogFactsComparisonResult[3];
                        }
                        if (((LogFactsComparisonResult[])currentFact.ExternalObject)[periodInnerIndex] == null)
                        {
                            // The row gets log.PeriodsCount value slots; slot 0 holds the current
                            // value, and the row is added to the log only when it is first
                            // created.
                            logRec = new LogFactsComparisonResult(log.PeriodsCount, currentFact, Package.XBRLInstance.Namespaces, currentFact) { LabelRole = labelRole };
                            logRec.Value[0].LoadData(currentFact);
                            log.Add(logRec);
                            ((LogFactsComparisonResult[])currentFact.ExternalObject)[periodInnerIndex] = logRec;
                        }
                        else
                        {
                            logRec = ((LogFactsComparisonResult[])currentFact.ExternalObject)[periodInnerIndex];
                        }
                        // oldFact may be null here, when the fact is absent from the earlier file;
                        // it is passed to LoadData unchanged for this file's column.
                        logRec.Value[periodIndex].LoadData(oldFact);
                        if (oldFact != null)
                        {
                            // Marks the earlier fact as matched to a current fact, whether or not
                            // the values differ.
                            oldFact.flagProcessed = true;
                            count++;
                        }
                    }
                    else
                    {
                        if (oldFact != null)
                            oldFact.flagProcessed = true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Wraps the error with the file name. PerformPeriodsComparison catches it and
                // stores it as raisedException, so the user sees which file failed.
                throw new Exception($"Ошибка сравнения показателей текущего отчёта с отчётом из файла \"{period.XbrlFileName}\"", ex);
            }
        }

        /// <summary>
        /// Loads the earlier report of every period that has a file, then compares each loaded one
        /// in turn. A file that fails to load is written to absentFiles and the log and is skipped;
        /// it does not stop the loop. oldInstances and validatedPeriods stay index-aligned. Log
        /// columns follow the order of loaded files, not the period index: with periods A (no file)
        /// and B (file), B is compared into column 1.
        /// </summary>
        private void PerformPeriodsComparison(LogFactsComparisonLog log, out Exception raisedException, out string absentFiles, CancellationToken token)
        {
            raisedException = null;
            absentFiles = "";

            // читаем документы имеющегося отчета
            var oldInstances = new List<Instance.Instance>();
            var validatedPeriods = new List<ContextPeriod>();
            for (int i = 0; i < Package.ContextPeriods.Count; i++)
            {
                try
                {
                    // On cancellation, the remaining periods are not loaded.
                    if (token.IsCancellationRequested) break;
                    BusyContent = $"Загрузка предыдущего отчёта ({i + 1} из {Package.ContextPeriods.Count})";
                    // Periods without a file name are skipped and not reported in absentFiles.
                    if ((!String.IsNullOrEmpty(Package.ContextPeriods[i].XbrlFileName)))
                    {
                        oldInstances.Add(Instance.Instance.FromFile(Package.ContextPeriods[i].XbrlFileName, false));
                        validatedPeriods.Add(Package.ContextPeriods[i]);
                    }
                }
                catch(Exception ex)
                {
                    string curError = $"{Package.ContextPeriods[i].Name}: невозможно открыть файл \"{Package.ContextPeriods[i].XbrlFileName}\" (файл не существует или некорректный формат)\r\n";
                    absentFiles += curError;
                    _log.Write(curError, LogLevelEnum.Error, ex);
                }
            }
            if(validatedPeriods.Count >0)
            {
                try
                {
                    // Column 0 of the log is the current report.
                    log.Periods[0].Label = Package.HeaderForCurrentPeriod;

                    for (int i = 0; i < validatedPeriods.Count; i++)
                    {
                        if (token.IsCancellationRequested) break;
                        BusyContent = $"Сравнение с предыдущим отчётом ({i + 1} из {Package.ContextPeriods.Count})";
                        ValidatePrevPeriodInstanceContextPeriod(validatedPeriods[i], oldInstances[i], log, i + 1, token);
                    }
                }
                catch (Exception ex)
                {
                    // The first exception ends the comparison of the remaining periods; the caller
                    // shows its message.
                    raisedException = ex;
                }
                oldInstances = null;
                // Returning here keeps raisedException from being overwritten by the line below.
                return;
            }
            // Reached when no earlier report was loaded, for example because every file failed or
            // cancellation came first. The collected file errors become the message shown to the
            // user.
            raisedException = new(absentFiles);
        }

        /// <summary>
        /// Command handler that runs the period comparison without blocking the UI and then
        /// publishes the discrepancy table to the compare-log tool.
        /// </summary>
        private async Task ValidatePrevPeriodInstanceCommandExecute()
        {
            // At least one period must have a file attached, otherwise there is nothing to
            // compare.
            if(Package.ContextPeriods.FirstOrDefault(f => !String.IsNullOrEmpty(f.XbrlFileName)) == null)
            {
                await SingletonDialogService.ShowError("Нет файла для сравнения с предыдущим периодом");
                return;
            }

            // One column for the current report plus one per context period.
            var log = new LogFactsComparisonLog(Package.ContextPeriods.Count+1);
            Exception internalException = null;
            string absentFiles = "";
            List<List<object>> userLog = null;
            List<DataGridColumn> userLogColumns = null;

            AsyncOperationInit("Сравнение периодов", "Вы действительно хотите прервать выполнение сравнения периодов?", true, true, false);
            // The concept-to-table index is built only once, guarded by TablesIndexed, and is
            // built in parallel with the comparison.
            var indexTask = new Task(() =>
                {
                    if (!_data.ConceptContextToTableIndex.TablesIndexed)
                        _data.ConceptContextToTableIndex.IndexTables();
                });
            // internalException and absentFiles are captured locals assigned through the out
            // parameters; they are read only after WaitAll, once the task has finished.
            var comparationTask = new Task(() =>
            {
                PerformPeriodsComparison(log, out internalException, out absentFiles, CurentAsyncOperationCancellationTokenSource.Token);
                BusyContent = $"Формирование журнала";
            });

            // Both tasks start and are waited on inside a pool task, so the awaiting UI thread
            // stays free.
            await Task.Factory.StartNew(() =>
            {
                indexTask.Start();
                comparationTask.Start();
                Task.WaitAll(indexTask, comparationTask);
                if (!CurentAsyncOperationCancellationTokenSource.Token.IsCancellationRequested)
                {
                    BusyContent = $"Формирование журнала";
                    // Building the log table creates DataGridColumn controls, so it is marshalled
                    // to the UI thread; it is skipped on cancellation, leaving userLog and
                    // userLogColumns null.
                    _dispatcher.Invoke(new Action(() => { userLog = log.ConvertToDataTable(_data, this, out userLogColumns); }));
                }
                BusyContent = $"Удаление временных структур";
                // The per-fact cache is cleared even after cancellation. Otherwise the next
                // comparison would find old rows in ExternalObject, reuse them and never add them
                // to its new log.
                foreach (Fact fact in Package.XBRLInstance.Facts)
                {
                    fact.ExternalObject = null; 
                }
            });

            // AsyncOperationFinish reports whether the user cancelled.
            var isCanceled = AsyncOperationFinish();
            PeriodCompareLogControlVM.PeriodCompareTable = userLog;
            // After a cancellation userLogColumns is null, so an empty column list is used.
            PeriodCompareLogControlVM.PeriodCompareTableColumns = new(userLogColumns ?? new List<DataGridColumn>());
            // An error takes precedence over cancellation; only the error is shown.
            if (internalException != null)
                await SingletonDialogService.ShowError(internalException.Message);
            else if (isCanceled)
                await SingletonDialogService.ShowInformation("Операция прервана пользователем");
            else
            {
                absentFiles = String.IsNullOrEmpty(absentFiles) ? "" : $" Не проверялись следующие периоды {absentFiles}";
                if (log.Count > 0)
                {
                    // Clearing FocusedTab first makes the next assignment a real change, so the
                    // compare-log tool is focused even if it was already the focused tab.
                    FocusedTab = "";
                    FocusedTab = "PeriodsCompareLogTool";
                    await SingletonDialogService.ShowInformation($"Сравнение закончено. Расхождений найдено: {log.Count} (см. \"Журнал сравнения предыдущих периодов\")"+ absentFiles);
                }
                else
                    await SingletonDialogService.ShowInformation("Сравнение закончено. Ошибок не выявлено." + absentFiles);
            }
        }
        #endregion

        #region UserEditMode

        /// <summary>
        /// UserEnterModeChangedMessage is sent only on an actual change, after the property
        /// notification.
        /// </summary>
        public XbrlConverter.Model.UserEditModeEnum UserEditMode
        {
            get
            {
                return _userEditMode;
            }
            set
            {
                if (_userEditMode != value)
                {
                    _userEditMode = value;
                    OnPropertyChanged("UserEditMode");
                    WeakReferenceMessenger.Default.Send(new UserEnterModeChangedMessage());
                }
            }
        }
        #endregion

        #region ActiveDockable

        /// <summary>
        /// Any dockable other than the one with Id "TreeDocument", including null, counts as the
        /// table view.
        /// </summary>
        public IDockable ActiveDockable
        {
            get
            {
                return _activeDockable;
            }
            set
            {
                SetProperty(ref _activeDockable, value);
                if (_activeDockable?.Id == "TreeDocument")
                {
                    // Only the flag that becomes true changes UserEditMode. The setter that goes
                    // to false leaves the mode as it is.
                    TreeIsActive = true; TableIsActive = false;
                }
                else 
                {
                    TreeIsActive = false; TableIsActive = true;
                }
            }
        }

        /// <summary>
        /// Becoming active switches UserEditMode to Table before TableIsActive itself is notified;
        /// becoming inactive does not touch the mode.
        /// </summary>
        public bool TableIsActive
        {
            get { return _tableIsActive; }
            set
            {
                if (_tableIsActive != value)
                {
                    _tableIsActive = value;
                    if (_tableIsActive)
                    {
                        UserEditMode = XbrlConverter.Model.UserEditModeEnum.Table;
                    }
                    OnPropertyChanged("TableIsActive");
                }
            }
        }

        /// <summary>
        /// Same pattern as TableIsActive: becoming active sets UserEditMode to Tree.
        /// </summary>
        public bool TreeIsActive
        {
            get { return _treeIsActive; }
            set
            {
                if (_treeIsActive != value)
                {
                    _treeIsActive = value;
                    if (_treeIsActive)
                    {
                        UserEditMode = XbrlConverter.Model.UserEditModeEnum.Tree;
                    }
                    OnPropertyChanged("TreeIsActive");
                }
            }
        }

#endregion

        #region IsTableFilterVisible

        public bool IsTableFilterVisible
        {
            get { return _isTableFilterVisible; }
            set
            {
                if (_isTableFilterVisible != value)
                {
                    _isTableFilterVisible = value;
                    OnPropertyChanged("IsTableFilterVisible");
                }
            }
        }

        #endregion

        #region Методы работы с деревом

        /// <summary>
        /// Изменение EDIT-измерения в SelectRow
        /// </summary>
        /// <param name="openDimensionMemberChangedInfo"></param>
        private void ChangeSelectedZHeader(OpenDimensionMemberChangedInfo openDimensionMemberChangedInfo)
        {
            // Applies a rename of an open-dimension member to the selected Z headers whose open
            // aspect matches. It updates both the visible label and the constraint values, and
            // sets isSelectedZHeaderChanged when either changes. For example, with old value
            // "North" and new value "South", the label "Region - North" becomes "Region - South".
            // Replace rewrites every "- North" in the label, not only the trailing one.
            if (ZHeaders?.SelectedZHeaders != null)
            {
                foreach (var axisZ in ZHeaders?.SelectedZHeaders.AxisZHeaders)
                {
                    //замена в label
                    if (axisZ.Headercell?.nodeOpenAspectName == openDimensionMemberChangedInfo.Aspect)
                    {
                        string oldLabel = "- " + openDimensionMemberChangedInfo.OldValue;
                        if (axisZ.Label.EndsWith(oldLabel))
                        {
                            axisZ.Label = axisZ.Label.Replace(oldLabel, "- " + openDimensionMemberChangedInfo.NewValue);
                            isSelectedZHeaderChanged = true;
                        }
                        //замена в константах
                        var psc = axisZ.Headercell.constraint?.Where(p => p.aspect == openDimensionMemberChangedInfo.Aspect);
                        if (psc != null && psc.Any())
                        {
                            foreach (var constraint in psc)
                            {
                                // Only the first node of the constraint's first value element is
                                // compared and replaced.
                                if (constraint.value?.Any[0]?.ChildNodes[0] != null && constraint.value.Any[0].ChildNodes[0].Value == openDimensionMemberChangedInfo.OldValue)
                                {
                                    constraint.value.Any[0].ChildNodes[0].Value = openDimensionMemberChangedInfo.NewValue;
                                    isSelectedZHeaderChanged = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Провека периода фактов, режим "Дерево"
        /// </summary>
        private void CheckPeriodInTree(ITableCellValue cellValue)
        {
            // Runs only in Tree mode and for non-empty values. It derives the value's period and
            // adds it as a new ContextPeriod when it is neither the current period, nor the
            // additional period (when that is needed), nor an existing period.
            DateTime startDate, endDate;
            if (UserEditMode == UserEditModeEnum.Tree)
            {
                if (!String.IsNullOrEmpty(cellValue.Value))
                {
                    if (cellValue.ContextRef.Period.Instant != DateTime.MinValue)
                    {
                        // An instant is treated as the end of a year-to-date period: 2023-06-30
                        // gives 2023-01-01 to 2023-06-30.
                        endDate = cellValue.ContextRef.Period.Instant;
                        startDate = new DateTime(endDate.Year, 1, 1);
                    }
                    else
                    {
                        endDate = cellValue.ContextRef.Period.EndDate;
                        startDate = cellValue.ContextRef.Period.StartDate;
                    }
                    if(!(_data.Package.CurrentContextPeriod.StartDate == startDate && _data.Package.CurrentContextPeriod.EndDate == endDate))
                    {
                        if (!(_data.Package.IsAdditionalPeriodNeeded && _data.Package.CurrentAdditionalContextPeriod.StartDate == startDate && _data.Package.CurrentAdditionalContextPeriod.EndDate == endDate))
                        {
                            if (!_data.Package.ContextPeriods.Any(p => p.StartDate == startDate && p.EndDate == endDate))
                            {
                                _data.Package.ContextPeriods.Add(new ContextPeriod(startDate, endDate));
                                // The tree is collapsed after a period is added.
                                CollapseAllNodes();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Удаление всех таблиц.
        /// </summary>
        private void ClearTables()
        {
            // Full reset: drops the table list, the selection and the Z-axis state as well as the
            // current view; the selected cells are cleared but the collection is kept.
            View?.Clear();
            View = null;
            SelectedTable = null;
            SelectedTableText = "";
            Tables?.Clear();
            Tables = null;
            Columns = null;
            ColumnGroups = null;
            SelectedAxisZ = null;
            ZPanel = null;
            ZHeaders = null;
            ShowColumnHeaders = false;
            SelectedTableValues.Clear();
        }

        /// <summary>
        /// Удаление представления текущей таблицы.
        /// </summary>
        private void ClearTable()
        {
            // Clears only the view of the current table, keeping the table list and the selection;
            // SelectedTable calls it before switching tables.
            View?.Clear();
            View = null;
            Columns = null;
            ColumnGroups = null;
            ZPanel = null;
            ZHeaders = null;
        }

        #endregion

        #region SelectedTable

        /// <summary>
        /// IsBusy is notified as well, so bindings that depend on table busyness re-read it.
        /// </summary>
        public bool TableIsBusy
        {
            get
            {
                return _tableIsBusy;
            }
            set
            {
                if (_tableIsBusy != value)
                {
                    _tableIsBusy = value;
                    OnPropertyChanged("TableIsBusy");
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// When the table picker closes, the UI choice and the committed selection are reconciled:
        /// a non-null UI choice becomes SelectedTable, which rebuilds the view; otherwise the UI is
        /// reset to the current SelectedTable. Tables are therefore loaded only on close, not on
        /// every highlight.
        /// </summary>
        public bool SelectedTableIsOpen
        {
            get
            {
                return _selectedTableIsOpen;
            }
            set
            {
                _selectedTableIsOpen = value;
                if (!_selectedTableIsOpen && SelectedTableUi != SelectedTable)
                {
                    if (SelectedTableUi != null)
                    {
                        SelectedTable = SelectedTableUi;
                    }
                    else
                    {
                        if(SelectedTable!=null)
                        {
                            SelectedTableUi = SelectedTable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A chosen table sets the tooltip delay to 0; with no table, a large delay is used
        /// instead.
        /// </summary>
        public TableModel SelectedTableUi
        {
            get
            {
                return _selectedTableUi;
            }
            set
            {
                _selectedTableUi = value;
                if (_selectedTableUi != null)
                {
                    ToolTipDelay = 0;
                }
                else
                {
                    ToolTipDelay = 50_000_000;
                }
                OnPropertyChanged("SelectedTableUi");
            }
        }

        public string SelectedTableText
        {
            get
            {
                return _selectedTableText;
            }
            set
            {
                _selectedTableText = value;
                OnPropertyChanged("SelectedTableText");
            }
        }

        /// <summary>
        /// Assigning the same table returns early and avoids a rebuild. A new table clears the old
        /// view first, keeps SelectedTableUi in sync, and announces itself with
        /// TableReportSelectedMessage. AxisZExists is re-notified because ClearTable set ZPanel to
        /// null.
        /// </summary>
        public TableModel SelectedTable
        {
            get
            {
                return _selectedTable;
            }
            set
            {
                if (_selectedTable == value)
                    return;

                ClearTable();

                _selectedTable = value;
                if (_selectedTableUi != _selectedTable)
                    SelectedTableUi = _selectedTable;

                WeakReferenceMessenger.Default.Send(new TableReportSelectedMessage(SelectedTable));

                OnPropertyChanged("SelectedTable");
                OnPropertyChanged("AxisZExists");
            }
        }

        public int ToolTipDelay
        {
            get
            {
                return toolTipDelay;
            }
            set
            {
                toolTipDelay = value;
                OnPropertyChanged("ToolTipDelay");
            }
        }
        #endregion

        #region Горячие клавиши
        /// <summary>
        /// Handles keys only when a package is open. Delete on an open-aspect header cell removes
        /// that slice member; elsewhere it clears the selected cells. Insert on a header that has a
        /// child open aspect adds a member.
        /// </summary>
        public async Task TableKeyDown(KeyEventArgs e)
        {
            if (Package?.OpenMode == OpenModeEnum.package)
            {
                if (e.Key == Key.Delete)
                {
                    // если элемент D-среза
                    if ((e.Source is TreeDataGridTemplateCell treeCell) &&
                        (treeCell.Model?.Value as ITableCellHeader is { } treeValue) &&
                         treeValue.IsOpenAspectNode)
                    {
                        //удаление D-среза
                        treeValue.DelAspectValueCommand.Execute(Axis.OPENAXIS);
                    }
                    else
                    {
                        await ClearSelectedCells();
                    }
                }

                if (e.Key == Key.Insert)
                {
                    if ((e.Source is TreeDataGridTemplateCell treeCell) &&
                        (treeCell.Model?.Value as ITableCellHeader is { } treeValue) &&
                        (treeValue.HasChildNodeOpenAspectName))
                    {
                        //добавление D-срез
                        treeValue.AddAspectValueCommand.Execute(Axis.OPENAXIS);
                    }
                }
            }

        }

        /// <summary>
        /// Empties both the displayed UiValue and the stored Value of every selected cell.
        /// </summary>
        private async Task ClearSelectedCells()
        {
            if(SelectedTableValues.Any())
            {
                foreach(var selCell in SelectedTableValues)
                {
                    selCell.UiValue = "";
                    selCell.Value = "";
                }
            }
        }

        #endregion

        /// <summary>
        /// Created on first read, so callers such as ClearTables never get null from the getter.
        /// When the collection is replaced, the change handler moves from the old one to the new
        /// one, so the old collection no longer raises it.
        /// </summary>
        public ObservableCollection<ITableCell> SelectedTableValues
        {
            get
            {
                if (_selectedTableValues == null)
                {
                    _selectedTableValues = new ObservableCollection<ITableCell>();
                    _selectedTableValues.CollectionChanged += SelectedTableValues_CollectionChanged;
                }
                return _selectedTableValues;
            }
            set
            {
                if (value != _selectedTableValues)
                {
                    if (_selectedTableValues != null)
                    {
                        _selectedTableValues.CollectionChanged -= SelectedTableValues_CollectionChanged;
                    }
                    _selectedTableValues = value;
                    if (_selectedTableValues != null)
                    {
                        _selectedTableValues.CollectionChanged += SelectedTableValues_CollectionChanged;
                    }
                    OnPropertyChanged("SelectedTableValues");
                }
            }
        }

        /// <summary>
        /// Re-sends the selection message for the current table without changing the selection, so
        /// receivers can reload it.
        /// </summary>
        public RelayCommand TableChangedCommand
        {
            get
            {
                return _tableChangedCommand ??= new RelayCommand(
                    () =>
                    {
                        WeakReferenceMessenger.Default.Send(new TableReportSelectedMessage(SelectedTable));
                    },
                    () => true);
            }
        }


        #region Tables

        /// <summary>
        /// Builds TableModel items from the taxonomy table list, replacing non-breaking spaces in
        /// names with ordinary spaces. BeginInvoke only queues the assignment on the UI thread, so
        /// Tables may not be set yet when this method's await completes.
        /// </summary>
        private async Task LoadTables()
        {
            await Task.Factory.StartNew(() =>
            {
                _dispatcher.BeginInvoke(() =>
                {
                    Tables = new ObservableCollection<TableModel>(_data.TaxonomyInfo.ListTables.Select(t =>
                        {
                            return new TableModel(t.Item2.Replace('\u00A0', ' '), t.Item1);
                        }));
                });
            });
        }
        #region TablesLoaded

        /// <summary>
        /// Флаг - загружены ли имена таблиц (опирается на Tables)
        /// </summary>
        public bool TablesLoaded
        {
            get
            {
                return _tablesLoaded;
            }
            set
            {
                _tablesLoaded = value;
                OnPropertyChanged("TablesLoaded");
            }
        }
        #endregion
        /// <summary>
        /// TablesLoaded is recomputed on every assignment; a null or empty list makes it false.
        /// </summary>
        public ObservableCollection<TableModel> Tables
        {
            get
            {
                return _tables;
            }
            set
            {
                _tables = value;
                OnPropertyChanged("Tables");
                TablesLoaded = Tables?.Any() == true;
            }
        }

        /// <summary>
        /// Derived from ZPanel and has no field of its own; the SelectedTable setter raises its
        /// change notification.
        /// </summary>
        public bool AxisZExists
        {
            get
            {
                return ZPanel != null;
            }
        }

        public AxisZ SelectedAxisZ
        {
            get
            {
                return _selectedAzisZ;
            }
            set
            {
                _selectedAzisZ = value;
                OnPropertyChanged("SelectedAxisZ");
            }
        }
        #endregion

        #region View

        public ObservableCollection<TableRow> View
        {
            get
            {
                return view;
            }
            private set
            {
                view = value;
                OnPropertyChanged("View");
            }
        }

        /// <summary>
        /// Assigning Columns, including the null written by ClearTable, refills the table source
        /// and headers synchronously on the UI thread. A null value is replaced by an empty
        /// collection on the next read.
        /// </summary>
        public ObservableCollection<GridViewColumn> Columns
        {
            get
            {
                if (columns == null)
                    columns = new ObservableCollection<GridViewColumn>();
                return columns;
            }
            private set
            {
                columns = value;
                OnPropertyChanged("Columns");
                _dispatcher.Invoke(() =>
                {
                    FillTableSource();
                    FillTableHeaders();
                });
            }
        }

        /// <summary>
        /// A null value is replaced by an empty collection on the next read.
        /// </summary>
        public ObservableCollection<GridViewColumnGroup> ColumnGroups
        {
            get
            {
                if (columnGroups == null)
                    columnGroups = new ObservableCollection<GridViewColumnGroup>();
                return columnGroups;
            }
            private set
            {
                columnGroups = value;
                OnPropertyChanged("ColumnGroups");
            }
        }

        #endregion

        #region IsBusyCount

        private int IsBusyCount { get; set; }


        #endregion

    }
}
