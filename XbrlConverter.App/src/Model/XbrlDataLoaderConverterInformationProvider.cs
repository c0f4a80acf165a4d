/*
 * Supplies an XBRL data loader with checks against the currently loaded package and with
 * bookkeeping for the values it processes. Services and the main view model are resolved from the
 * default Ioc container as the object is built. Context periods and units are checked against the
 * package held by the data service. Counters track values seen, loaded and rejected, and errors
 * and rejections also add rows to the main view model's CSV load log. A lazily created
 * cancellation source lets a running load stop when the user cancels.
 */
using System;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Services;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model
{
    public class XbrlDataLoaderConverterInformationProvider : IXbrlDataLoaderInformationProvider
    {
        /// <summary>
        /// These initializers run at construction, so the container must already be configured; the
        /// null-forgiving operator hides a missing registration until the field is first used.
        /// </summary>
        protected IConfigurationService _config =
            Ioc.Default.GetService<IConfigurationService>()!;
        protected IDialogService _dialog =
            Ioc.Default.GetService<IDialogService>()!;
        protected IDispatcherService _dispatcher =
            Ioc.Default.GetService<IDispatcherService>()!;
        protected ILogService _log =
            Ioc.Default.GetService<ILogService>()!;
        protected IDataService _data =
            Ioc.Default.GetService<IDataService>()!;
        protected IContextHelpService _help =
            Ioc.Default.GetService<IContextHelpService>()!;
        protected MainViewModel _mvm =
            Ioc.Default.GetService<MainViewModel>()!;

        /// <summary>
        /// Nothing here resets these counters; they only grow through the Register methods below.
        /// </summary>
        public int TotalVals { get; set; }
        public int LoadedVals { get; set; }
        public int RejectedVals { get; set; }
        public int WarningsCount { get; set; }

        /// <summary>
        /// Each access reads through _data, so these reflect whatever package is loaded at that
        /// moment, not one captured at construction.
        /// </summary>
        public ITaxonomyXBRL Taxonomy => _data.TaxonomyInfo.Taxonomy;
        public string TargetSchemaReferenceHref => _data.Package.SchemaReferenceHref;
        public string TargetEntityScheme => _data.Package.DefEntity.Identifier.Scheme;
        public string TargetEntityIdentifier => _data.Package.DefEntity.Identifier.Value;
        public IEnumItemsFactory EnumFactory => _data.EnumFactory;


        /// <summary>
        /// DateTime.MinValue marks an unset date. With autoCreatePeriods set, every period passes
        /// without any comparison.
        /// </summary>
        public bool CheckPeriod(Period p, bool autoCreatePeriods, out string error)
        {
            error = "";
            if (autoCreatePeriods)
            {
                error = "";
                return true;
            }

            // Instant is tested first, so a period with Instant set is judged as an instant even
            // if start and end are also filled.
            if (p.Instant != DateTime.MinValue)
            {
                // CurrentContextPeriod is dereferenced with ! and must be non-null, while a null
                // additional period just fails its comparison. Example: Instant 31.12 passes if
                // the current period, the additional period or any period in ContextPeriods ends
                // on 31.12.
                if (!(
                    _data.Package.CurrentContextPeriod!.EndDate == p.Instant ||
                    _data.Package.CurrentAdditionalContextPeriod?.EndDate == p.Instant ||
                    _data.Package.ContextPeriods.Any(it => it.EndDate == p.Instant)))
                {
                    error = "Период конекста Instant = " + p.Instant.ToShortDateString() + " не подходит ни к одному периоду пакета и флаг автоматического создания периодов не установлен";
                }
                else
                {
                    return true;
                }
            }
            else if (p.StartDate != DateTime.MinValue && p.EndDate != DateTime.MinValue)
            {
                // Start and end must both match the same period, so a matching end date alone is
                // not enough.
                if (!(
                    (
                        _data.Package.CurrentContextPeriod!.EndDate == p.EndDate &&
                        _data.Package.CurrentContextPeriod!.StartDate == p.StartDate
                    ) ||
                    (
                        _data.Package.CurrentAdditionalContextPeriod?.EndDate == p.EndDate &&
                        _data.Package.CurrentAdditionalContextPeriod?.StartDate == p.StartDate
                    ) ||
                    _data.Package.ContextPeriods.Any(it => it.EndDate == p.EndDate && it.StartDate == p.StartDate)))
                {
                    error = $"Период конекста StartDate = {p.StartDate.ToShortDateString()}, EndDate = {p.EndDate.ToShortDateString()} не подходит ни к одному периоду пакета и флаг автоматического создания периодов не установлен";
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Unset dates are shown as a placeholder word instead of the minimum date.
                error = $"Некорректный период отчетности instant={(p.Instant == DateTime.MinValue ? "Пусто" : p.Instant.ToShortDateString())}"
                        + $", StartDate = {(p.StartDate == DateTime.MinValue ? "Пусто" : p.StartDate.ToShortDateString())}"
                        + $", EndDate = {(p.EndDate == DateTime.MinValue ? "Пусто" : p.EndDate.ToShortDateString())}";
                return false;
            }

            // Reached only when an instant or duration found no matching period; error was already
            // filled in above.
            return false;
        }

        public bool CheckUnit(Unit u, out string error)
        {
            error = "";
            // A unit passes only if it compares equal to an entry in the package's AllUnits.
            if (!_data.Package.AllUnits.Contains(u))
            {
                error = $"Значение unit={u} не содержится в списке допустимых";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The exception goes to the log service only when one is given. Every call adds a warning
        /// and a CSV log row, whose line number and file description stay null without
        /// sourceFileRelations. Value counters are left untouched.
        /// </summary>
        public void RegisterError(string message, IXbrlDataLoaderSourceFileRelation? sourceFileRelations, Exception? exception = null)
        {
            if (exception != null)
            {
                _log.Write(message, LogLevelEnum.Error, exception);
            }

            WarningsCount++;
            _mvm.LogLoadCsv.Add(new LogLoadCsvRecord
            {
                NumberString = sourceFileRelations?.LineNumber?.ToString(),
                Values_Context_Unit = sourceFileRelations?.FileDescription,
                Comment = message ?? ""
            });
        }

        public void RegisterLoadingValue(string value, string context, string unit)
        {
            TotalVals++;
        }

        public void RegisterLoadedValue(string value, string context, string unit, string message)
        {
            LoadedVals++;
        }

        /// <summary>
        /// A skipped value counts as rejected, but unlike a rejection it adds no warning and no CSV
        /// log row.
        /// </summary>
        public void RegisterSkippedValue(string value, string context, string unit, string message, IXbrlDataLoaderSourceFileRelation? sourceFileRelations,
            Exception? exception = null)
        {
            if (exception != null)
            {
                _log.Write(message, LogLevelEnum.Error, exception);
            }
            RejectedVals++;
        }

        /// <summary>
        /// Records the rejection in three places: RejectedVals, WarningsCount and a CSV log row
        /// built the same way as in RegisterError.
        /// </summary>
        public void RegisterRejectedValue(string value, string context, string unit, string message, IXbrlDataLoaderSourceFileRelation? sourceFileRelations,
            Exception? exception = null)
        {
            if (exception != null)
            {
                _log.Write(message, LogLevelEnum.Error, exception);
            }
            RejectedVals++;
            WarningsCount++;
            _mvm.LogLoadCsv.Add(new LogLoadCsvRecord
            {
                NumberString = sourceFileRelations?.LineNumber?.ToString(),
                Values_Context_Unit = sourceFileRelations?.FileDescription,
                Comment = message ?? ""
            });
        }

        private CancellationTokenSource? _currentAsyncOperationCancellationTokenSource;

        /// <summary>
        /// The getter creates a source when none is held, so assigning null makes the next read
        /// start fresh. This lets a cancelled source be replaced before the next operation.
        /// </summary>
        public CancellationTokenSource CurrentAsyncOperationCancellationTokenSource
        {
            get => _currentAsyncOperationCancellationTokenSource ??= new CancellationTokenSource();
            set => _currentAsyncOperationCancellationTokenSource = value;
        }


        /// <summary>
        /// Throws OperationCanceledException once the current source is cancelled. If no source
        /// existed yet, this read creates one that is not cancelled.
        /// </summary>
        public void CheckIfUserCancelled()
        {
            CurrentAsyncOperationCancellationTokenSource.Token.ThrowIfCancellationRequested();
        }
    }
}
