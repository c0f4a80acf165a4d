/*
 * Edits taxonomy parameters (period dates and "local…address" paths) in a dialog and writes them
 * back into the loaded package. OnLoaded copies the live parameter values into a separate
 * calculation context and builds View, a list of editable date and string items. When a date item
 * changes, it calls RecalcValues through IRecalcValues. RecalcValues walks a dependency graph
 * built from the parameters' select expressions and, once the user agrees, clears or recomputes
 * the dependent values in that context. OK runs ApplyChanges. It validates the dates, can move
 * data to the new period on a background task, and stores the values in the taxonomy and the
 * package. It then updates the current context period and broadcasts a period-change message.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using System.Data;
using XPath2ExpressionNet;

namespace XbrlConverter.App.UIDialogs.EditPeriodsDlg
{
    public class EditPeriodsControlDlgViewModel : XbrlConverterBaseViewModel, IRecalcValues
    {
        /// <summary>
        /// Dialog entry modes; fromOpenDialog changes the OK button label and hides Cancel (see
        /// Init and IsCancelButtonVisible).
        /// </summary>
        public enum EditPeriodDlgModeEnum
        {
            fromMenu,
            fromOpenDialog
        }

        /// <summary>
        /// The getter always returns the fixed key, so a value passed to the setter reaches the
        /// base class but is not returned here.
        /// </summary>
        public override string HelpKey
        {
            get { return "#_Toc8653369"; }
            set { base.HelpKey = value; }
        }

        private bool forceRecalcParameters;
        private readonly MainViewModel _mvm =
            Ioc.Default.GetService<MainViewModel>();

        /// <summary>
        /// Built once on first access and kept across later OnLoaded calls; vertices are parameter
        /// local names.
        /// </summary>
        private Graph _dependencyGraph;
        private Graph DependencyGraph
        {
            get
            {
                // The field is assigned before FillDependencyGraph runs because that method reads
                // DependencyGraph again; with the field still null, the getter would recurse
                // without end.
                if (_dependencyGraph == null)
                {
                    _dependencyGraph = new Graph();
                    FillDependencyGraph();
                }
                return _dependencyGraph;
            }
        }

        /// <summary>
        /// Separate calculation context over the same taxonomy, so recomputed values can be tried
        /// out without touching _data.TaxonomyInfo until ApplyChanges. Created lazily and reused
        /// across dialog loads.
        /// </summary>
        private XBRLConvetrerInformationProviderCtx _calcParamsInformationProvider;
        private XBRLConvetrerInformationProviderCtx CalcParamsInformationProvider
        {
            get
            {
                if (_calcParamsInformationProvider == null)
                {
                    _calcParamsInformationProvider = new XBRLConvetrerInformationProviderCtx(_data.TaxonomyInfo.Taxonomy, new XBRLConverterContext());
                }
                return _calcParamsInformationProvider;
            }
        }

        /// <summary>
        /// Copies each live parameter value into the calculation context, matching by full name.
        /// Parameters missing from the context are skipped. Clearing _view leaves the old list
        /// unbound until RefreshParametersView assigns a new one.
        /// </summary>
        public void InitParameters() {
            _view = null;
            foreach (var pm in _data.TaxonomyInfo.Taxonomy.Parameters)
            {
                var cpm = CalcParamsInformationProvider.Taxonomy.Parameters.Where(p => p.Name.Equals(pm.Name)).FirstOrDefault();
                if (cpm != null) {
                    cpm.SetValue(pm.GetValue(_data.TaxonomyInfo), CalcParamsInformationProvider);
                }
            }
        }

        /// <summary>
        /// Two passes: every vertex must exist before edges are added, since an edge may point at a
        /// parameter declared later in the list.
        /// </summary>
        private void FillDependencyGraph()
        {            
            foreach (var pm in _data.TaxonomyInfo.Taxonomy.Parameters) {
                Vertex paramVertex = new Vertex(pm.Name.Name);
                DependencyGraph.addVertex(paramVertex);
            }
            //добавление зависимостей
            foreach (var pm in _data.TaxonomyInfo.Taxonomy.Parameters)
            {                
                var paramName = pm.Name.Name;
                Vertex paramVertex = DependencyGraph.VertexCollect.Where(v => v.name.Equals(paramName)).FirstOrDefault();
                if (paramVertex != null)
                {
                    // Each variable referenced in the parameter's select expression becomes an
                    // edge from this parameter to that variable's local name.
                    var vars = Utility.GetVaribles(pm.Select);
                    foreach (var v in vars)
                    {
                        string opName = v.GetLocalName();
                        DependencyGraph.addEdge(paramVertex.name, opName);
                    }
                }
            }
        }

        /// <summary>
        /// Called by a date item when its value changes. Stores the new date, or clears it when
        /// null, in the calculation context. The graph's BFS then gives the related parameters, and
        /// the user is asked whether to clear or recompute them. Being async void, the caller does
        /// not wait for the question or the update.
        /// </summary>
        public async void RecalcValues(ParameterDateValue param)
        {
            // Set while this method writes into view items, so any RecalcValues call arriving
            // during that work returns at once instead of starting a nested pass.
            if (_isRecalcValuesInProgress)
            {
                return;
            }
            var paramName = param.Name;
            var calcParam = CalcParamsInformationProvider.Taxonomy.Parameters.Where(p => p.Name.Name.Equals(paramName)).FirstOrDefault();
            if (calcParam != null)
            {
                if (param.Value != null)
                {
                    calcParam.SetValue(new XPath2Value((DateTime)param.Value), CalcParamsInformationProvider);
                }
                else
                {
                    calcParam.ClearValue(CalcParamsInformationProvider);
                }
                Vertex paramVertex = DependencyGraph.VertexCollect.Where(v => v.name.Equals(paramName)).FirstOrDefault();
                // The first vertex of the BFS order is dropped; the remaining vertices are the
                // parameters this method clears and, for a non-null date, recomputes.
                LinkedList<Vertex> resolved = DependencyGraph.BFS(paramVertex);
                resolved.RemoveFirst();
                if (resolved.Count > 0)
                {
                    // Builds the list for the question. With vertices A and B, rp is ", A, B", and
                    // TrimStart(',') yields " A, B".
                    string rp = "";
                    foreach (var v in resolved)
                    {
                        rp += (", " + v.name);
                    }
                    string msgCaption = "Очистить";
                    if (param.Value != null)
                    {
                        msgCaption = "Пересчитать";
                    }
                    if (await SingletonDialogService.AskUser($"{msgCaption} значения зависимых параметров:{rp.TrimStart(',')}?"))
                    {
                        _isRecalcValuesInProgress = true;
                        // First pass: every parameter in the BFS result is cleared in the
                        // calculation context and its view item is blanked, so stale values are
                        // not shown if recomputation fails.
                        foreach (var cpm in CalcParamsInformationProvider.Taxonomy.Parameters)
                        {
                            if (resolved.Any(p => p.name.Equals(cpm.Name.Name)))
                            {
                                cpm.ClearValue(CalcParamsInformationProvider);
                                var vpm = this.View.Where(p => p.Name.Equals(cpm.Name.Name)).FirstOrDefault();
                                if (vpm != null)
                                {
                                    if (vpm is ParameterDateValue)
                                    {
                                        (vpm as ParameterDateValue).Value = null;
                                    }
                                    if (vpm is ParameterStringValue)
                                    {
                                        (vpm as ParameterStringValue).Value = null;
                                    }

                                }
                            }
                        }
                        _isRecalcValuesInProgress = false;

                        //заполнение зависимых параметров
                        if (param.Value != null)
                        {
                            try
                            {
                                _isRecalcValuesInProgress = true;
                                foreach (
                                    var vpm in this.View
                                )
                                {
                                    if (!param.Name.Equals(vpm.Name) && resolved.Any(p => p.name.Equals(vpm.Name)))
                                    {
                                        var cpm = CalcParamsInformationProvider.Taxonomy.Parameters.Where(p => p.Name.Name.Equals(vpm.Name)).FirstOrDefault();
                                        if (cpm != null)
                                        {
                                            string resStr = string.Empty;
                                            try
                                            {
                                                // An evaluation error is swallowed and leaves resStr
                                                // empty, which the date branch below turns into a
                                                // null date.
                                                resStr = cpm.GetValue(CalcParamsInformationProvider).GetResult<string>();
                                            }
                                            catch
                                            {
                                            }
                                            if (vpm is ParameterDateValue)
                                            {
                                                DateTime dt;
                                                if (DateTime.TryParse(resStr, out dt))
                                                {
                                                    (vpm as ParameterDateValue).Value = dt;
                                                }
                                                else
                                                {
                                                    (vpm as ParameterDateValue).Value = null;
                                                }
                                            }
                                            if (vpm is ParameterStringValue)
                                            {
                                                (vpm as ParameterStringValue).Value = resStr;
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                _isRecalcValuesInProgress = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-entry guard shared by both passes of RecalcValues.
        /// </summary>
        private bool _isRecalcValuesInProgress;

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private string _busyContent = string.Empty;
        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                _busyContent = value;
                OnPropertyChanged("BusyContent");
            }
        }
        /// <summary>
        /// Bound to the option that makes ApplyChanges move existing data to the new period.
        /// </summary>
        private bool _moveData;
        public bool MoveData
        {
            get
            {
                return _moveData;
            }
            set
            {
                _moveData = value;
                OnPropertyChanged("MoveData");
            }
        }

        /// <summary>
        /// Rebuilds View from the parameter list, reading current values from _data.TaxonomyInfo
        /// rather than the calculation context.
        /// </summary>
        private void RefreshParametersView()
        {
            var view = new ObservableCollection<IParameterValue>();
            // The sort key puts "local…address" parameters last (100 against 0). OrderBy is
            // stable, so the rest keep their declared order.
            foreach (var pm in CalcParamsInformationProvider.Taxonomy.Parameters.OrderBy(p => (p.Name.Name.StartsWith("local") && p.Name.Name.EndsWith("address")) ? 100 : 0))
            {
                string resStr = string.Empty;
                try
                {
                    resStr = pm.GetValue(_data.TaxonomyInfo).GetResult<string>();
                }
                catch
                {
                }
                DateTime dt;
                // Any value that parses as a date becomes a date item. Of the rest, only
                // "local…address" parameters are shown. Others, including those whose evaluation
                // failed, are left out of the view.
                if (DateTime.TryParse(resStr, out dt))
                {
                    ParameterDateValue pmVal = new ParameterDateValue
                    {
                        Name = pm.Name.Name,
                        Value = dt,
                        Required = pm.Required,
                        Recalc = this
                    };
                    view.Add(pmVal);
                }
                else
                {
                    if (pm.Name.Name.StartsWith("local") && pm.Name.Name.EndsWith("address"))
                    {
                        // The stored path is URL-encoded; it is decoded here for editing and
                        // encoded again in ApplyChanges.
                        var disking = HttpUtility.UrlDecode(resStr);
                        ParameterStringValue pmVal = new ParameterStringValue
                        {
                            Name = pm.Name.Name,
                            Value = disking,
                            Required = pm.Required,
                            Recalc = this
                        };
                        view.Add(pmVal);
                    }
                }
            }
            View = view;
        }
        private ObservableCollection<IParameterValue> _view;
        public ObservableCollection<IParameterValue> View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
                OnPropertyChanged("View");
            }
        }

        /// <summary>
        /// Reset at the start of ApplyChanges and set only on its last line, so any early return
        /// keeps the dialog open in OKPressed.
        /// </summary>
        private bool changesApplied = false;
        /// <summary>
        /// Reads refPeriodStart and refPeriodEnd from the view and validates them. It may move
        /// data, then writes every view item back into the taxonomy. After that it updates the
        /// package context period and package parameter values, and finally signals a period
        /// change.
        /// </summary>
        private async Task ApplyChanges() {
            changesApplied = false;
            bool periodChanged = false;
            DateTime? newStartDate = null;
            DateTime? newEndDate = null;
            // Only the two reporting-period parameters feed the new context period; other date
            // parameters are written back later without affecting it.
            foreach (var p in from p in View where p is ParameterDateValue && (p.Name == "refPeriodEnd" || p.Name == "refPeriodStart") select p as ParameterDateValue)
            {
                if (p.Name == "refPeriodEnd") {
                    newEndDate = p.Value;
                    // A null end date is still taken, leaving newEndDate null, which means the
                    // current end date is kept.
                    periodChanged = periodChanged || p.IsChanged;
                }
                if (p.Name == "refPeriodStart")
                {
                    if (p.Value != null) {
                        // For report period type "r" the start parameter is used as the start
                        // date. For other types the context period starts one day later, so
                        // 31.12.2022 becomes 01.01.2023.
                        if (_data.Package.EntryPoint.ReportPeriodType == "r")
                        {
                            newStartDate = ((DateTime)p.Value);
                        }
                        else
                        {
                            newStartDate = ((DateTime)p.Value).AddDays(1);
                        }
                        periodChanged = periodChanged || p.IsChanged;
                    }
                }
            }
            // Date order is checked only when one of the two period parameters was actually
            // edited.
            if (periodChanged && !await CheckStartEndDates(newStartDate, newEndDate)) return;
            bool anyPeriodChanged = View.Where(p => p is ParameterDateValue && (p as ParameterDateValue).IsChanged).Any();
            // Despite its name, this holds every view item; all of them are written back below,
            // edited or not.
            var changedParams = View;
            List<ParameterDateValue> changedDateParams = changedParams.Where(p => p is ParameterDateValue).Select(p => p as ParameterDateValue).ToList();
            if (MoveData && anyPeriodChanged)
            {
                // Checks the reporting date before moving data. The user may decline and stop the
                // save there.
                if (!await CheckDateWhenMovePeriodes(newEndDate)) return;
                //перенести данные
                var pdm = new PeriodDataMover(_data, _log, SingletonDialogService, _dispatcher, _mvm.Tables);
                bool moved = false;
                string oldBusyContent = BusyContent;
                try
                {
                    BusyContent = "Выполняется перенос данных";
                    
                    // The move runs on a pool thread while BusyContent shows progress. The inner
                    // catch logs and rethrows, so the outer catch logs again and shows the error.
                    await Task.Factory.StartNew(()=>{
                        try
                        {
                            pdm.MoveData(_data.TaxonomyInfo.Taxonomy.Parameters, changedDateParams);
                        }
                        catch (Exception ex)
                        {
                            _log.Write("Ошибка при переносе данных", LogLevelEnum.Error, ex);
                            throw;
                        }
                    }
                    );
                    moved = true;
                    await SingletonDialogService.ShowNotification($"Перенос данных завершен. Перенесено {pdm.MovedVals} значений, не перенесено {pdm.SkippedVals} значений");
                    _log.Write($"Перенос данных завершен. Перенесено {pdm.MovedVals} значений, не перенесено {pdm.SkippedVals} значений", LogLevelEnum.Info);
                }
                catch (Exception ex)
                {
					_log.Write("Ошибка при переносе данных", LogLevelEnum.Error, ex);
					await SingletonDialogService.ShowError("Ошибка при переносе данных: " + ex.Message);
                }
                finally
                {
                    BusyContent = oldBusyContent;
                }
                // A failed move stops the save so parameters are not changed without their data.
                if (!moved) return;
            }
            _data.TaxonomyInfo.RefreshParameters();
            foreach (var cp in changedParams)
            {
                // Names match by local name; the view was built from the calculation context,
                // which uses the same taxonomy.
                var pm = _data.TaxonomyInfo.Taxonomy.Parameters.FirstOrDefault(pp => pp.Name.Name == cp.Name);
                if (cp is ParameterDateValue)
                {
                    var cpd = cp as ParameterDateValue;
                    if (cpd.Value==null)
                    {
                        pm.SetValue(null, _data.TaxonomyInfo);
                    }
                    else
                    {
                        pm.SetValue(new XPath2Value((DateTime)cpd.Value), _data.TaxonomyInfo);
                    }
                }
                else
                {
                    if (cp is ParameterStringValue)
                    {
                        var cps = cp as ParameterStringValue;
                        string val = cps.Value ?? "";
                        if (pm.Name.Name.StartsWith("local") && pm.Name.Name.EndsWith("address"))
                        {
                            // Backslashes become slashes before encoding, so "C:\Data\a b" is
                            // stored as "C:/Data/a%20b".
                            val = HttpUtility.UrlPathEncode(val.Replace("\\", "/"));
                        }
                        pm.SetValue(new XPath2Value(val), _data.TaxonomyInfo);
                    }
                }
            }
            if (newStartDate!=null || newEndDate!=null)
            {
                // Starts from the current period so a side not entered keeps its old value.
                ContextPeriod cp = new ContextPeriod(_data.Package.CurrentContextPeriod.StartDate, _data.Package.CurrentContextPeriod.EndDate);
                if (newStartDate!=null)
                {
                    cp.StartDate = (DateTime)newStartDate;
                }
                if (newEndDate != null)
                {
                    cp.EndDate = (DateTime)newEndDate;
                    // Package EndPeriod follows the new end date only for NFOType "SD" or report
                    // period type "r".
                    if (_data.Package.EntryPoint.NFOType == "SD" || _data.Package.EntryPoint.ReportPeriodType == "r")
                    {
                        _data.Package.EndPeriod = cp.EndDate;
                    }
                }
                _data.Package.CurrentContextPeriod = cp;
                // The old current period is listed again when values stay (or were moved) there.
                _data.Package.ContextPeriodsManager.AddAllPeriodsFromInstance(_data.Package.XBRLInstance);
            }
			// Raised on every save, not only when the period changed.
			_data.Package.RaisePeriodHeadersChanged();
			foreach (var pm in _data.TaxonomyInfo.Taxonomy.Parameters)
            {
                // Date-typed parameters are stored by their string result; "local…address" ones
                // are stored URL-decoded. Other parameters are not copied into the package
                // parameter values.
                if (pm.As?.Name == "date")
                {
                    _data.Package.SetPackageParameterValue(new PackageParameterValue(pm.Name, pm.GetValue(_data.TaxonomyInfo).GetResult<string>()));
                }
                else
                {
                    if (pm.Name.Name.StartsWith("local") && pm.Name.Name.EndsWith("address")) {
                        var disk = HttpUtility.UrlDecode(pm.GetValue(_data.TaxonomyInfo).GetResult<string>());
                        _data.Package.SetPackageParameterValue(new PackageParameterValue(pm.Name, disk));
                    }
                }
            }
            _data.Package.IsChanged = true;
            // Tree nodes are collapsed and PeriodParametersChangedMessage is sent only when some
            // date item reports IsChanged.
            if (anyPeriodChanged )
            {
                _mvm.CollapseAllNodes();
                //пересчитать факты пакета
                WeakReferenceMessenger.Default.Send(new PeriodParametersChangedMessage());
            }
            changesApplied = true;
        }

        /// <summary>
        /// Returns true when nothing was entered or both dates equal the current period. A missing
        /// side is filled from the current period before comparing. For example, with the current
        /// start 01.04.2023 and a new end of 31.03.2023, start is after end, so an error is shown
        /// and false returned. Equal dates pass.
        /// </summary>
        private async Task<bool> CheckStartEndDates(DateTime? startDate = null, DateTime? endDate = null)
        {
            var pkg=_data.Package;
            if ((startDate ==null && endDate==null) || 
                (startDate==pkg.CurrentContextPeriod.StartDate && endDate==pkg.CurrentContextPeriod.EndDate)) return true;
            DateTime newStartDate = startDate!=null?startDate.Value: pkg.CurrentContextPeriod.StartDate;
            DateTime newEndDate= endDate != null ? endDate.Value : pkg.CurrentContextPeriod.EndDate;
            if (newStartDate > newEndDate)
            {
                await SingletonDialogService.ShowError("Дата начала периода не должна быть больше даты окончания.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Gregorian rule: 2024 and 2000 are leap years, 1900 is not. The argument always comes
        /// from a "yyyy" format.
        /// </summary>
        private bool isLeapYear(string yearStr)
        {
            int year=int.Parse(yearStr);
            if (year % 4 == 0)
            {
                if (year % 100 != 0) return true;
                return year % 400 == 0;
            }
            return false;
        }
        /// <summary>
        /// Month ends in "dd.MM" form, leaving out March, June, September and December. The
        /// February end depends on the year: 29.02 or 28.02.
        /// </summary>
        private HashSet<string> getAppropriateDatesForM(string year) 
        { 
            if(isLeapYear(year)) {
                return new HashSet<string>(new[] {"31.01", "29.02", "30.04", "31.05", "31.07", "31.08", "31.10", "30.11"});
            }
            return new HashSet<string>(new[] { "31.01", "28.02", "30.04", "31.05", "31.07", "31.08", "31.10", "30.11" });
        }
        /// <summary>
        /// Quarter ends except 31.12.
        /// </summary>
        private HashSet<string> getAppropriateDatesForQ() 
		{
            return new HashSet<string>(new [] { "31.03", "30.06", "30.09" });
        }
		private HashSet<string> getAppropriateDatesForY()
		{
			return new HashSet<string>(new [] { "31.12" });
		}
        private HashSet<string> getAppropriateDatesForHY()
		{
			return new HashSet<string>(new[] { "30.06" });
		}
		/// <summary>
		/// Warns when the reporting date does not fit the entry point's period type and lets the
		/// user continue or stop. It uses the new end date, or the current one when none was
		/// entered. The "." in "dd.MM" is a literal separator, so 30.01 in a monthly entry point is
		/// not in the set and triggers the question. Period types not listed here pass without a
		/// check.
		/// </summary>
		private async Task<bool> CheckDateWhenMovePeriodes(DateTime? endDate)
        {
           var enteredDate=endDate != null ? endDate.Value : _data.Package.CurrentContextPeriod.EndDate;
           string dm = enteredDate.ToString("dd.MM");
           string y = enteredDate.ToString("yyyy");
            if (_data.Package.EntryPoint.ReportPeriodType == "m" && !getAppropriateDatesForM(y).Contains(dm)) {
                if (!await SingletonDialogService.AskUser("Для месячной точки входа отчетная дата может быть только на 31.01, 28/29.02, 30.04, 31.05, 31.07,31.08, 31.10, 30.11, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?"))
                {
                    return false;
                }
            }
            if (_data.Package.EntryPoint.ReportPeriodType == "q" && !getAppropriateDatesForQ().Contains(dm))
            {
                if (!await SingletonDialogService.AskUser("Для квартальной точки входа отчетная дата может быть только на 31.03, 30.06, 30.09, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?"))
                {
                    return false;
                }
            }
            if (_data.Package.EntryPoint.ReportPeriodType == "y" && !getAppropriateDatesForY().Contains(dm))
            {
                if (!await SingletonDialogService.AskUser("Для годовой точки входа отчетная дата может быть только на 31.12, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?"))
                {
                    return false;
                }
            }
            if (_data.Package.EntryPoint.ReportPeriodType == "half_year" && !getAppropriateDatesForHY().Contains(dm))
            {
                if (!await SingletonDialogService.AskUser("Для полугодовой точки входа отчетная дата может быть только на 30.06, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?"))
                {
                    return false;
                }
            }
            return true;
        }
        private AsyncRelayCommand _okCommand;
        public AsyncRelayCommand OKCommand
        {
            get
            {
                // Created once; OKPressed runs through _uex.Invoke.
                return _okCommand ?? (_okCommand = new AsyncRelayCommand(() =>
                {
                    return _uex.Invoke(OKPressed);
                }));
            }
        }

        private AsyncRelayCommand _cancelCommand;
        public AsyncRelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelPressed));
            }
        }

        /// <summary>
        /// Discards the edited list without raising a change notification and closes with a false
        /// result; nothing is written back.
        /// </summary>
        private async Task CancelPressed()
        {
            _view = null;
            CloseDialog(false);
        }

        /// <summary>
        /// Set by Init; lets a caller choose fromOpenDialog before the view loads, which OnLoaded
        /// would otherwise replace with fromMenu.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Closes the dialog only when ApplyChanges reached its end. A failed check, a declined
        /// warning or a failed data move leaves the dialog open.
        /// </summary>
        private async Task OKPressed()
        {
            await ApplyChanges();
            if (changesApplied) { 
                _view = null;
                CloseDialog(true);
            }
        }
        /// <summary>
        /// The data-move option is offered only for a package opened in package mode.
        /// </summary>
        public bool IsMoveDataVisible
        {
            get
            {
                return _data.Package != null && _data.Package.OpenMode == OpenModeEnum.package;
            }
        }
        public EditPeriodDlgModeEnum EditPeriodDlgMode
        {
            get;
            private set;
        }
        public bool IsCancelButtonVisible
        {
            get
            {
                return !(EditPeriodDlgMode == EditPeriodDlgModeEnum.fromOpenDialog);
            }
        }

        string okButtonContent = "Сохранить";
        public string OkButtonContent
        {
            get { return okButtonContent; }
            set
            {
                okButtonContent = value;
                OnPropertyChanged("OkButtonContent");
            }
        }

        /// <summary>
        /// Every load re-copies the live parameter values into the reused calculation context and
        /// rebuilds View, so edits from a cancelled session are not carried over.
        /// </summary>
        public override void OnLoaded()
        {
            if (!initialized)
            {
                Init(EditPeriodDlgModeEnum.fromMenu);
            }
            InitParameters();
            RefreshParametersView();
        }

        /// <summary>
        /// Must be called before the dialog loads to take effect for fromOpenDialog. It sets the
        /// mode that controls the OK label and Cancel visibility.
        /// </summary>
        public void Init(EditPeriodDlgModeEnum editPeriodDlgMode = EditPeriodDlgModeEnum.fromMenu)
        {
            initialized = true;
            _view = null;
            this.EditPeriodDlgMode = editPeriodDlgMode;
            if (this.EditPeriodDlgMode == EditPeriodDlgModeEnum.fromOpenDialog)
            {
                this.OkButtonContent = "Продолжить";
            }
            else
            {
                this.OkButtonContent = "Сохранить";
            }
        }
    }
}
