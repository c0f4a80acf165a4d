/*
 * A view model for a dialog with OK and Cancel buttons: it shows a report-period label, holds a
 * check flag, and runs caller-supplied actions from its commands. The label is fixed once in a
 * constructor from a period code. Callers must assign SuccessAction and RejectAction before either
 * command runs, since the command handlers invoke them directly.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace XBRLConverter.ViewModel
{
    /// <summary>
    /// Модель отображения представления выбора типа потерь
    /// </summary>
    public class SelectLossDataViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _cancelCommand;

        /// <summary>
        /// Both constructors overwrite this initial empty value.
        /// </summary>
        private string _currentReportPeriodName = string.Empty;

        private bool _isCheckCurrentReportPeriod;
        private ICommand _okCommand;

        private Action _rejectAction;

        private Action _successAction;

        /// <summary>
        /// Code substituted for a blank period type; no case matches it, so it ends up with the
        /// default label.
        /// </summary>
        private const string CURRENT_REPORT_PERIOD_TYPE = "current";

        #endregion Fields

        #region Public Properties

        public Action RejectAction
        {
            get { return _rejectAction; }
            set
            {
                _rejectAction = value;
                RaisePropertyChanged("RejectAction");
            }
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set
            {
                _successAction = value;
                RaisePropertyChanged("SuccessAction");
            }
        }

        /// <summary>
        /// Read-only with no change notification, so the label set at construction is the only
        /// value bindings ever see.
        /// </summary>
        public string CurrentReportPeriodName
        {
            get
            {
                return _currentReportPeriodName;
            }
        }

        public bool IsCheckCurrentReportPeriod
        {
            get { return _isCheckCurrentReportPeriod; }
            set
            {
                _isCheckCurrentReportPeriod = value;
                RaisePropertyChanged("IsCheckCurrentReportPeriod");
            }
        }

        public ICommand OkCommand
        {
            // The command is created on first access and cached, so every binding gets the same
            // instance.
            get { return _okCommand ?? (_okCommand = new RelayCommand(OkCommandExecute)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecute)); }
        }

        #endregion Public Properties

        #region Private Methods

        private void OkCommandExecute()
        {
            // SuccessAction must be set first; if it is null, Invoke throws
            // NullReferenceException.
            SuccessAction.Invoke();
        }

        private void CancelCommandExecute()
        {
            RejectAction.Invoke();
        }

        #endregion Private Methods

        private const string DEFAULT_CURRENT_REPORT_PERIOD_NAME = "За текущий период";
        #region Constructors

        public SelectLossDataViewModel()
        {
            _currentReportPeriodName = DEFAULT_CURRENT_REPORT_PERIOD_NAME;
        }

        /// <param name="reportPeriodType">Тип отчетного периода</param>
        public SelectLossDataViewModel(string reportPeriodType)
        {
            // Example: null or whitespace becomes "current", which falls to the default branch and
            // gives the default label.
            if (string.IsNullOrWhiteSpace(reportPeriodType))
                reportPeriodType = CURRENT_REPORT_PERIOD_TYPE;

            // Only "m" (month) and "q" (quarter) get their own labels; any other code, including
            // unknown ones, gets the default.
            switch (reportPeriodType)
            {
                case "m":
                    _currentReportPeriodName = "За месяц";
                    return;
                case "q":
                    _currentReportPeriodName = "За квартал";
                    return;
                default:
                    _currentReportPeriodName = DEFAULT_CURRENT_REPORT_PERIOD_NAME;
                    return;
            }
        }

        #endregion Constructors
    }
}
