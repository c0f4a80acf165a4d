/*
 * Shows the package's context periods and lets the user add, edit and delete them. Mediator
 * messages bind ContextPeriods to the package's own collection on load and clear it when the
 * package is dropped. Add and edit open PackagePeriodControl modally after initialising its view
 * model with null or the chosen ContextPeriod. Deleting a period can first ask for confirmation,
 * then on a worker task finds the XBRL contexts belonging to the period and the facts that use
 * them, asks again before removing those facts, and only then removes the period, marks the
 * package changed and broadcasts TreePeriodDeleted. The main view model's busy indicator is shown
 * throughout the deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using XBRLConverter.Services;
using XBRLConverter.Model;
using XBRLConverter.Instance;
using System.Windows;
using CommonServiceLocator;
using XBRLConverter.ViewModel;
using XBRLConverter.Infrastructure;

namespace XBRLConverter.UIDialogs
{
    public class PackagePeriodsContolViewModel : XBRLConverterBaseViewModel
    {
        public PackagePeriodsContolViewModel() { }

        override public void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            switch (messageType)
            {
                case MessageType.PackageSetNull:
                    ContextPeriods = null;
                    break;
                case MessageType.PackageLoaded:
                    // Same collection instance as the package holds, so a period removed from the
                    // package disappears from the view.
                    ContextPeriods = _data.Package.ContextPeriods;
                    break;
            }
        }
        
        private RelayCommand<object> _deletePeriodToPackageCommand;
        public ICommand DeletePeriodToPackageCommand => _deletePeriodToPackageCommand ?? (_deletePeriodToPackageCommand = new RelayCommand<object>(DeletePeriodToPackageCommandExecute));

        private RelayCommand<object> _editPeriodToPackageCommand;
        public ICommand EditPeriodToPackageCommand => _editPeriodToPackageCommand ?? (_editPeriodToPackageCommand = new RelayCommand<object>(EditPeriodToPackageCommandExecute));

        private RelayCommand<object> _addPeriodToPackageCommand;
        /// <summary>
        /// The predicate ignores its argument; adding is enabled only while a package is loaded.
        /// </summary>
        public ICommand AddPeriodToPackageCommand => _addPeriodToPackageCommand ?? (_addPeriodToPackageCommand = new RelayCommand<object>(AddPeriodToPackageCommandExecute, (object f) => Package != null));
        public PackageModel Package
        {
            get { return _data.Package; }
        }
        ObservableCollection<ContextPeriod> _contextPeriods;
        public ObservableCollection<ContextPeriod> ContextPeriods
        {
            get { return _contextPeriods; }
            set
            {
                _contextPeriods = value;
                RaisePropertyChanged("ContextPeriods");
            }
        }
       
        /// <summary>
        /// A parameter that is not a ContextPeriod reaches Init as null, matching the add path.
        /// </summary>
        void EditPeriodToPackageCommandExecute(object param)
        {
            IUIWindow dlg = this._dialog.CreateDialogWindow<PackagePeriodControl>();
            UIWindowWithHelp windowWithHelp = dlg as UIWindowWithHelp;
            // Any window that is not a UIWindowWithHelp is neither initialised nor shown.
            if(windowWithHelp!=null)
            {
                PackagePeriodControl  packagePeriodControl  = windowWithHelp.Window.Content as PackagePeriodControl;
                PackagePeriodControlViewModel packagePeriodViewModel = (windowWithHelp.Window.Content as PackagePeriodControl).DataContext as PackagePeriodControlViewModel;
                packagePeriodViewModel.Init(param as ContextPeriod);
                windowWithHelp.Window.Title = "Редактирование периода"; 
                this._dialog.ShowDialogWindow(dlg);
            }           
        }        

        /// <summary>
        /// The command parameter is ignored; the dialog's view model is always initialised with
        /// null.
        /// </summary>
        void AddPeriodToPackageCommandExecute(object param)
        {
            IUIWindow dlg = this._dialog.CreateDialogWindow<PackagePeriodControl>();
            UIWindowWithHelp windowWithHelp = dlg as UIWindowWithHelp;
            if (windowWithHelp != null)
            {
                PackagePeriodControl packagePeriodControl = windowWithHelp.Window.Content as PackagePeriodControl;
                PackagePeriodControlViewModel packagePeriodViewModel = (windowWithHelp.Window.Content as PackagePeriodControl).DataContext as PackagePeriodControlViewModel;
                packagePeriodViewModel.Init(null);
                windowWithHelp.Window.Title = "Создание периода";
                this._dialog.ShowDialogWindow(dlg);
            }
        }

        protected MainViewModel _mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
        /// <summary>
        /// Thin async void wrapper so the command can await the real work; passing false means the
        /// confirmation box is shown.
        /// </summary>
        public async void DeletePeriodToPackageCommandExecute(object param)
        {
            await DeletePeriodToPackageWithMessageCommandExecute(param, false);
        }
        /// <summary>
        /// With isNotMessage true the first confirmation is skipped, but the question about filled
        /// facts is still asked whenever such facts exist.
        /// </summary>
        public async Task DeletePeriodToPackageWithMessageCommandExecute(object param, bool isNotMessage)
        {
            ContextPeriod periodDel = param as ContextPeriod;
            if (periodDel != null)
            {
                if (Package?.ContextPeriods != null)
                {
                    // Starting from OK means the deletion proceeds as if confirmed when no message
                    // is shown.
                    MessageBoxResult result = MessageBoxResult.OK;
                    // The message box is owned by the currently active window, or has no owner
                    // when none is active.
                    if (!isNotMessage)
                        result = MessageBox.Show(Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive), "Вы уверены что хотите удалить период?", "Удаление периода", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.OK)
                    {
                        try
                        {
                            // Busy state is set before any work; the finally block resets it
                            // however the work ends.
                            _mvm.IsBusy = true;
                            _mvm.BusyContent = "Идет удаление периода";
                            if (periodDel != null)
                            {                       
                                // Cleared inside the task when the user declines to lose facts,
                                // and read after the await to decide whether the period itself is
                                // removed.
                                bool deletePeriod = true;                              
                                await Task.Factory.StartNew(() => {
                                    // Periods sharing this end date decide whether instant
                                    // contexts on that date may go.
                                    HashSet<ContextPeriod> contextPeriodsWithSameDateEnd = _data.Package.ContextPeriodsManager.GetContextPeriodsByEndDateDict(periodDel.EndDate);
                                    // A duration context matches when its Instant is
                                    // DateTime.MinValue and its start and end equal the period's;
                                    // an instant context matches only if this is the sole period
                                    // ending on that date and its instant equals EndDate. With two
                                    // periods ending on the same day the count is 2, so instant
                                    // contexts on that day stay, because the other period still
                                    // uses them.
                                    Dictionary<Context, Context> contexts = Package.XBRLInstance.Contexts
                                                    .Where(f => f.Period.Instant == DateTime.MinValue && f.Period.StartDate == periodDel.StartDate && f.Period.EndDate == periodDel.EndDate
                                                                || (contextPeriodsWithSameDateEnd.Count == 1 && (f.Period.Instant != DateTime.MinValue) && (f.Period.Instant == periodDel.EndDate)))
                                                    .ToDictionary(p => p, p => p);

                                    // Facts whose context is one of the matched contexts; the
                                    // dictionary gives a quick lookup per fact.
                                    List<Fact> factsDel = Package.XBRLInstance.Facts.Where(f => contexts.ContainsKey(f.Context)).ToList();
                                    // With no such facts nothing is asked and the period is
                                    // removed straight away.
                                    if (factsDel.Count > 0)
                                    {
                                        // Declining keeps both the facts and the period.
                                        if (_dialog.AskUser("За удаляемый период присутствуют заполненные показатели. Данные будут удалены. Продолжить удаление?"))
                                        {
                                            foreach (Fact factDel in factsDel)
                                            {
                                                // Each fact is found by its current index and
                                                // removed one at a time.
                                                int index = Package.XBRLInstance.Facts.IndexOf(factDel);
                                                Package.XBRLInstance.Facts.RemoveAt(index);
                                            }
                                        }
                                        else
                                            deletePeriod = false;
                                    }
                                });

                                // The period is removed only after the facts step has finished,
                                // and only if the user did not decline.
                                if (deletePeriod)
                                {
                                    Package.ContextPeriods.Remove(periodDel);
                                    Package.IsChanged = true;
                                    // Other view models learn of the deletion through the
                                    // mediator, receiving the removed period as data.
                                    _mediator.Notify(MessageType.TreePeriodDeleted, periodDel);
                                }
                                   
                            }
                            _mvm.IsBusy = false;
                        }
                        catch (Exception er)
                        {
                            _mvm.IsBusy = false;
                            // Any failure is logged and shown to the user; if it happens before
                            // the Remove call, the period stays in the package.
                            _log.Write("DeletePeriodToPackageWithMessageCommandExecute", LogLevelEnum.Error, er);
                            _dialog.ShowError("Ошибка при удалении периода: " + er.Message);
                        }
                        finally
                        {
                            // Also reached on success, so the busy indicator is cleared on every
                            // path.
                            _mvm.IsBusy = false;
                        }
                    }
                }
            }
      
        }
    }
}
