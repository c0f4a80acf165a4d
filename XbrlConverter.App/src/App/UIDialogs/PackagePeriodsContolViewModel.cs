/*
 * Shows and edits the context periods of the currently loaded package. Messages switch the bound
 * period list between the package's own collection and null, while three lazily built commands
 * open an edit or create dialog or delete a period. Deleting a period also removes the XBRL
 * contexts that match its dates, and the facts that use them once the user agrees. All three
 * commands are enabled only while the package is open in package mode.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HanumanInstitute.MvvmDialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using XbrlConverter.App.Messages;
using XbrlConverter.App.UIDialogs.PackagePeriodDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs
{
    /// <summary>
    /// Registers as recipient of two messages so the period list follows the package being cleared
    /// or loaded.
    /// </summary>
    public class PackagePeriodsContolViewModel : XbrlConverterBaseViewModel
      , IRecipient<PackageSetNullMessage>
      , IRecipient<PackageLoadedMessage>
    {
        /// <summary>
        /// Main window view model, used as owner of the dialogs and to drive its busy indicator
        /// during deletion.
        /// </summary>
        protected MainViewModel _mvm;




        public PackagePeriodsContolViewModel(MainViewModel mvm)
        {
            _mvm = mvm;
        }



        /// <summary>
        /// Clearing the list makes a bound view show no periods once the package is set to null.
        /// </summary>
        public void Receive(PackageSetNullMessage message)
        {
            ContextPeriods = null;
        }

        public void Receive(PackageLoadedMessage message)
        {
            // Assigns the package's collection itself, not a copy, so changes the package makes to
            // it show up in the bound list.
            ContextPeriods = _data.Package.ContextPeriods;
        }


        #region Commands


        private AsyncRelayCommand<object> _deletePeriodToPackageCommand;
        public AsyncRelayCommand<object> DeletePeriodToPackageCommand
        {
            get
            {
                // The command is created on the first get and the same instance is returned
                // afterwards; it can execute only when the package open mode is package.
                return _deletePeriodToPackageCommand
                    ?? (_deletePeriodToPackageCommand = new AsyncRelayCommand<object>(param => _uex.Invoke<object>(DeletePeriodToPackageCommandExecute, param), f => _data?.Package?.OpenMode == OpenModeEnum.package));
            }
        }


        private AsyncRelayCommand<object> _editPeriodToPackageCommand;
        public AsyncRelayCommand<object> EditPeriodToPackageCommand
        {
            get
            {
                return _editPeriodToPackageCommand
                    ?? (_editPeriodToPackageCommand = new AsyncRelayCommand<object>(param => _uex.Invoke<object>(EditPeriodToPackageCommandExecute, param), f => _data?.Package?.OpenMode == OpenModeEnum.package));
            }
        }


        private AsyncRelayCommand _addPeriodToPackageCommand;
        public AsyncRelayCommand AddPeriodToPackageCommand
        {
            get
            {
                // Besides the open mode, creating a period also requires a loaded package.
                return _addPeriodToPackageCommand
                    ?? (_addPeriodToPackageCommand = new AsyncRelayCommand(() => _uex.Invoke(AddPeriodToPackageCommandExecute), () => Package != null && _data?.Package?.OpenMode == OpenModeEnum.package));
            }
        }
        #endregion


        #region Properties
        


        public PackageModel Package
        {
            get { return _data.Package; }
        }

        private ObservableCollection<ContextPeriod> _contextPeriods;
        /// <summary>
        /// Raises a property change on every set, including null, so the view rebinds.
        /// </summary>
        public ObservableCollection<ContextPeriod> ContextPeriods { get { return _contextPeriods; } set { _contextPeriods = value; OnPropertyChanged(); } }
        #endregion


        #region Methods


        private async Task EditPeriodToPackageCommandExecute(object param)
        {
            PackagePeriodContolViewModel vm = new PackagePeriodContolViewModel();
            // A parameter that is not a ContextPeriod becomes null through the as cast.
            vm.Init(param as ContextPeriod);
            vm.WindowTitle = "Редактирование периода";
            await SingletonDialogService.ShowDialogWindow<PackagePeriodContolViewModel>(_mvm, vm);

        }


        private async Task AddPeriodToPackageCommandExecute()
        {
            PackagePeriodContolViewModel vm = new PackagePeriodContolViewModel();
            // Passing null sets the dialog up for a new period rather than an existing one.
            vm.Init(null);
            vm.WindowTitle = "Создание периода";
            await SingletonDialogService.ShowDialogWindow<PackagePeriodContolViewModel>(_mvm, vm);
        }


        /// <summary>
        /// Runs the confirmed deletion with the flag false.
        /// </summary>
        public async Task DeletePeriodToPackageCommandExecute(object param)
        {
            await this.DeletePeriodToPackageWithMessageCommandExecute(param, false);
        }

        public async Task DeletePeriodToPackageWithMessageCommandExecute(object param, bool isNotMessage)
        {

            var period = param as ContextPeriod;
            if (period != null)
            {

                if (this.Package?.ContextPeriods != null)
                {

                    // Nothing happens unless the user confirms; without a ContextPeriod or a
                    // period list the method returns silently.
                    var res = await SingletonDialogService.AskUser("Вы уверены что хотите удалить период?");
                    if (res)
                    {
                        try
                        {
                            // Busy is set before any changes and cleared on success, in the catch
                            // and in finally, so the indicator cannot stay on.
                            _mvm.IsBusy = true;
                            _mvm.BusyContent = "Идет удаление периода";


                            var periodDel = param as ContextPeriod;
                            if (periodDel != null)
                            {
                                bool deletePeriod = true;
                                // Counts how many periods end on this period's end date, which
                                // decides whether instant contexts belong to it alone.
                                var contextPeriodsWithSameDateEnd = _data.Package.ContextPeriodsManager.GetContextPeriodsByEndDateDict(periodDel.EndDate);
                                // Picks duration contexts, marked by an Instant of
                                // DateTime.MinValue, with the same start S and end E, plus instant
                                // contexts at E when this is the only period ending at E; if two
                                // periods end at E their instant contexts are kept. Keying by the
                                // context gives quick lookups below.
                                var contexts = Package.XBRLInstance.Contexts
                                        .Where(f => (f.Period.Instant==DateTime.MinValue && f.Period.StartDate == periodDel.StartDate && f.Period.EndDate == periodDel.EndDate)
                                          || (contextPeriodsWithSameDateEnd.Count==1 && f.Period.Instant!=DateTime.MinValue && f.Period.Instant == periodDel.EndDate)
                                        ).ToDictionary(p => p, p => p);
                                // Materialised as a list so facts can be removed from the source
                                // collection while iterating this copy.
                                var factsToDel = Package.XBRLInstance.Facts.Where(f => contexts.ContainsKey(f.Context)).ToList();
                                if (factsToDel.Count > 0)
                                {
                                    // The second question is asked only when facts exist; with
                                    // none, deletion proceeds directly.
                                    var res2 = await SingletonDialogService.AskUser("За удаляемый период присутствуют заполненные показатели. Данные будут удалены. Продолжить удаление?");
                                    if (res2)
                                    {
                                        foreach(var fact in factsToDel)
                                        {
                                            // Each fact is located and removed from the instance
                                            // list one at a time.
                                            var index=Package.XBRLInstance.Facts.IndexOf(fact);
                                            Package.XBRLInstance.Facts.RemoveAt(index);
                                        }                                
                                    }
                                    else
                                    {
                                        // Declining keeps facts, contexts and the period
                                        // untouched.
                                        deletePeriod = false;
                                    }
                                }

                                if (deletePeriod)
                                {
                                    // The period and its contexts are deleted only after its facts
                                    // are gone or when it had none. The package is then marked as
                                    // changed and the tree is notified.
                                    _data.Package.ContextPeriodsManager.DeleteOtherContextPeriod(periodDel);
                                    // Contexts are removed after the facts that referenced them.
                                    foreach (var context in contexts.Keys)
                                        Package.XBRLInstance.Contexts.Remove(context);
                                    this.Package.IsChanged = true;
                                    WeakReferenceMessenger.Default.Send(new TreePeriodDeletedMessage() { });
                                }
                            }


                            _mvm.IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged under the method name and reported to the user
                            // with the exception message.
                            _mvm.IsBusy = false; _log.Write("DeletePeriodToPackageWithMessageCommandExecute", LogLevelEnum.Error, ex);

                            await SingletonDialogService.ShowError("Ошибка при удалении периода: " + ex.Message);
                        }
                        finally { _mvm.IsBusy = false; }
                    }

                }

            }
        }


        #endregion
    }
}
