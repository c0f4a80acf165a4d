/*
 * Holds the validation log: three lists of assertion log lines plus a calculation table, and
 * derives role-specific copies of the lists whose MessageText shows the message for the selected
 * display role. The constructor reads the starting role from configuration and assigns it through
 * DisplayRole, whose setter runs the filtering and raises change notifications. Callers fill the
 * full lists and then call FilterLogByMessageRole to refresh the ByRole collections the view
 * shows. ClearAll empties everything, rebuilds the calculation table's columns and refilters. The
 * move commands all pass a tree item to OnTableHeaderClick subscribers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.ServiceLocation;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Common;
using XBRLConverter.DocumentModel;
using XBRLConverter.Model;
using XBRLConverter.Services;
using XBRLConverter.UIDialogs;

namespace XBRLConverter.ViewModel
{
    using TaxonomyReaderApp;

    public class ValidationLogControlViewModel : ViewModelBase
    {
        private RelayCommand _exportRequiredToExcelCommand;
        private RelayCommand _exportErrorsToExcelCommand;
        private RelayCommand _exportWarningToExcelCommand;
        private RelayCommand<TreeViewItem> _moveFromRequiredCommand;
        private RelayCommand<TreeViewItem> _moveFromErrorsCommand;
        private RelayCommand<TreeViewItem> _moveFromWarningCommand;
        private RelayCommand<TreeViewItem> _moveFromСalculationCommand;
        private MessageRole displayRole;

        /// <summary>
        /// Raised by each Move command with the command's tree item; nothing happens when no
        /// handler is attached.
        /// </summary>
        public event Action<TreeViewItem> OnTableHeaderClick;
        public ExistenceAssertionEvaluationLogLine CurrentRequiredItem { get; set; }
        public EvaluationAssertionEvaluationLogLine CurrentErrorItem { get; set; }
        public EvaluationAssertionEvaluationLogLine WarningItem { get; set; }
        public DataRowView CurrentСalculationRow { get; set; }

        /// <summary>
        /// Full, unfiltered lists; after changing them, call FilterLogByMessageRole so the ByRole
        /// collections below follow.
        /// </summary>
        public ObservableCollection<ExistenceAssertionEvaluationLogLineExt> RequiredList { get; set; }
        public ObservableCollection<EvaluationAssertionEvaluationLogLineExt> ErrorList { get; set; }
        public ObservableCollection<EvaluationAssertionEvaluationLogLineExt> WarningList { get; set; }

        /// <summary>
        /// Replaced by new collections on every filter pass, holding the same item objects as the
        /// full lists.
        /// </summary>
        public ObservableCollection<ExistenceAssertionEvaluationLogLineExt> RequiredListByRole { get; set; }
        public ObservableCollection<EvaluationAssertionEvaluationLogLineExt> ErrorListByRole { get; set; }
        public ObservableCollection<EvaluationAssertionEvaluationLogLineExt> WarningListByRole { get; set; }

        public List<MessageRole> AvailableRoles { get; set; }

        public MessageRole DisplayRole
        {
            get { return displayRole; }
            set
            {
                // A null assignment falls back to MessageRole.DEFAULT_DISPLAY_ROLE; setting the
                // current role again neither refilters nor notifies.
                var newValue = value ?? MessageRole.DEFAULT_DISPLAY_ROLE;
                if (!newValue.Equals(displayRole))
                {
                    // The field is updated before filtering because the filter helpers read
                    // displayRole, not the setter's value.
                    displayRole = newValue;
                    FilterLogByMessageRole();
                    RaisePropertyChanged(() => DisplayRole);
                }
            }
        }

        public void FilterLogByMessageRole()
        {
            RequiredListByRole = null;
            ErrorListByRole = null;
            WarningListByRole = null;
            // Each collection is rebuilt and announced on its own; a null full list gives a null
            // ByRole collection.
            RequiredListByRole = FilterExistenceAssertionLogItems(RequiredList);
            RaisePropertyChanged(() => RequiredListByRole);
            ErrorListByRole = FilterEvaluationAssertionLogItems(ErrorList);
            RaisePropertyChanged(() => ErrorListByRole);
            WarningListByRole = FilterEvaluationAssertionLogItems(WarningList);
            RaisePropertyChanged(() => WarningListByRole);
        }

        ObservableCollection<ExistenceAssertionEvaluationLogLineExt> FilterExistenceAssertionLogItems(ObservableCollection<ExistenceAssertionEvaluationLogLineExt> fullList)
        {
            if (fullList == null)
                return null;
            // The copy holds the same item objects, so setting MessageText here also changes the
            // entries in the full list.
            var list = fullList.ToList();
            // Example: if an item has messages for two roles and the display role is one of them,
            // MessageText gets that message's text; with no matching message it gets an empty
            // string.
            list.ForEach(item => item.MessageText = GetMessageByRole(item.Messages, displayRole));
            return new ObservableCollection<ExistenceAssertionEvaluationLogLineExt>(list);
        }

        ObservableCollection<EvaluationAssertionEvaluationLogLineExt> FilterEvaluationAssertionLogItems(ObservableCollection<EvaluationAssertionEvaluationLogLineExt> fullList)
        {
            if (fullList == null)
                return null;
            var list = fullList.ToList();
            // Same approach as the existence-assertion filter: shared items get their MessageText
            // overwritten for the current role.
            list.ForEach(item => item.MessageText = GetMessageByRole(item.Messages, displayRole));
            return new ObservableCollection<EvaluationAssertionEvaluationLogLineExt>(list);
        }

        string GetMessageByRole(IEnumerable<TaxonomyMessage> msgList, MessageRole displayRole)
        {
            if (msgList == null)
                return "";
            // Messages without a role are skipped, and when several messages share the role the
            // first one wins.
            var message = msgList.FirstOrDefault(msg => msg.MessageRole != null && msg.MessageRole.Equals(displayRole));
            return message == null ? "" : message.TaxonomyMessageString;
        }

        DataTable _сalculationTable;
        public DataTable СalculationTable
        {
            get { return _сalculationTable; }
            set
            {
                // Reference comparison: assigning the same table instance raises nothing, so edits
                // made inside the table don't notify through this property.
                if (_сalculationTable != value)
                {
                    _сalculationTable = value;
                    // The string must match the property name exactly, including its first
                    // character as written in the declaration, or bindings won't see the change.
                    RaisePropertyChanged("СalculationTable");
                }
            }
        }

        #region commands

        #region Save
        /// <summary>
        /// Each command is created on first access and cached in its backing field.
        /// </summary>
        public ICommand ExportRequiredToExcelCommand => _exportRequiredToExcelCommand ?? (_exportRequiredToExcelCommand = new RelayCommand(ExportRequiredToExcel));
        #endregion
        public ICommand ExportErrorsToExcelCommand => _exportErrorsToExcelCommand ?? (_exportErrorsToExcelCommand = new RelayCommand(ExportErrorsToExcel));
        public ICommand ExportWarningToExcelCommand => _exportWarningToExcelCommand ?? (_exportWarningToExcelCommand = new RelayCommand(ExportWarningToExcel));
        /// <summary>
        /// All four move commands behave alike: they forward their tree item parameter to
        /// OnTableHeaderClick.
        /// </summary>
        public ICommand MoveFromRequiredCommand => _moveFromRequiredCommand ?? (_moveFromRequiredCommand = new RelayCommand<TreeViewItem>(MoveFromRequired));
        public ICommand MoveFromErrorsCommand => _moveFromErrorsCommand ?? (_moveFromErrorsCommand = new RelayCommand<TreeViewItem>(MoveFromErrors));
        public ICommand MoveFromWarningCommand => _moveFromWarningCommand ?? (_moveFromWarningCommand = new RelayCommand<TreeViewItem>(MoveFromWarning));
        public ICommand MoveFromСalculationCommand => _moveFromСalculationCommand ?? (_moveFromСalculationCommand = new RelayCommand<TreeViewItem>(MoveFromСalculation));
        #endregion

        public ValidationLogControlViewModel()
        {
            RequiredList = new ObservableCollection<ExistenceAssertionEvaluationLogLineExt>();
            ErrorList = new ObservableCollection<EvaluationAssertionEvaluationLogLineExt>();
            WarningList = new ObservableCollection<EvaluationAssertionEvaluationLogLineExt>();
            СalculationTable = new DataTable();
            AvailableRoles = MessageRole.GetValues().ToList();
            // The service locator must be configured before this view model is built; the parsed
            // MessageRole setting goes through the setter, which runs the first filter pass over
            // the still-empty lists.
            var conf = ServiceLocator.Current.GetInstance<IConfigurationService>();
            DisplayRole = MessageRole.Parse(conf.GetConfigurationValue<string>("MessageRole"));
        }

        public void ClearAll()
        {
            // The full lists are cleared in place, so bindings to these collection objects stay
            // attached.
            RequiredList.Clear();
            ErrorList.Clear();
            WarningList.Clear();
            // A new table is built instead of clearing the old one, so the setter sees a new
            // reference and raises change notification.
            var dataTable = new DataTable();
            dataTable.Columns.Add(LogTableHeaderManager.FormulaHeader, typeof(string));
            dataTable.Columns.Add(new DataColumn(LogTableHeaderManager.VariableLabelHeader, typeof(string)));
            dataTable.Columns.Add(new DataColumn(LogTableHeaderManager.DateHeader, typeof(string)));
            dataTable.Columns.Add(new DataColumn(LogTableHeaderManager.ContextDescriptionHeader, typeof(string)));
            dataTable.Columns.Add(new DataColumn(LogTableHeaderManager.ValueHeader, typeof(string)));
            dataTable.Columns.Add(new DataColumn(LogTableHeaderManager.CalculatedValueHeader, typeof(string)));
            // Unlike the text columns, this column stores a List<TreeViewItem> per row.
            dataTable.Columns.Add(new DataColumn(LogTableHeaderManager.TableHeader, typeof(List<TreeViewItem>)));
            СalculationTable = dataTable;
            // Refiltering republishes the ByRole collections as new, empty collections.
            FilterLogByMessageRole();
        }

        private void ExportRequiredToExcel()
        {
        }
        private void ExportErrorsToExcel()
        {
        }
        private void ExportWarningToExcel()
        {
        }

        private void MoveFromRequired(TreeViewItem item)
        {
            OnTableHeaderClick?.Invoke(item);
        }
        private void MoveFromErrors(TreeViewItem item)
        {
            OnTableHeaderClick?.Invoke(item);
        }
        private void MoveFromWarning(TreeViewItem item)
        {
            OnTableHeaderClick?.Invoke(item);
        }
        private void MoveFromСalculation(TreeViewItem item)
        {
            OnTableHeaderClick?.Invoke(item);
        }
    }
}
