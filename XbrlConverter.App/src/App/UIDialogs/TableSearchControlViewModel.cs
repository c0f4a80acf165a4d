/*
 * Backs a search panel over the selected table. The user picks a cell type (header or cell) and a
 * selection mode (Entrance or Exact), types a string, and Find asks the table for matching cells.
 * Matches go into Results. Result marks one of them as current and copies its Id to the main view
 * model's SearchId. The down and up commands step through Results by position. Clearing, or any of
 * the three handled messages, resets the string, the message and the results; every command except
 * the key handler also depends on Table being set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.Messages;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs
{
    /// <summary>
    /// Pairs a display name with a selection mode value for the mode picker.
    /// </summary>
    public class SelectionSearchModeType
    {
        public string? Name { get; set; }
        public SelectionSearchModeEnum Value { get; set; }
    }
    public class TableSearchControlViewModel : XbrlConverterBaseViewModel, IRecipient<TableReportSelectedMessage>, IRecipient<AxisZSelectedMessage>, IRecipient<PackageSetNullMessage>
    {
        #region Fields
        /// <summary>
        /// Receives the current match's Id through SearchId; assigned once in the constructor.
        /// </summary>
        private MainViewModel _mainVM;
        private List<CellTypeSearchModeType>? _cellTypeSearchModes = new List<CellTypeSearchModeType>
        {
            new CellTypeSearchModeType { Name = "Заголовки", Value = CellTypeSearchModeEnum.Header },
            new CellTypeSearchModeType { Name = "Значения", Value = CellTypeSearchModeEnum.Cell }
        };
        private List<SelectionSearchModeType>? _selectionSearchModes = new List<SelectionSearchModeType>
        {
            new SelectionSearchModeType { Name = "По вхождению", Value = SelectionSearchModeEnum.Entrance },
            new SelectionSearchModeType { Name = "Точное соответствие", Value = SelectionSearchModeEnum.Exact }
        };

        /// <summary>
        /// Find reads the Value of both modes with no null check, so the constructor gives them the
        /// first list entries.
        /// </summary>
        private CellTypeSearchModeType? _cellTypeSearchMode;
        private SelectionSearchModeType? _selectionSearchMode;
        /// <summary>
        /// Starts empty, which keeps FindCommand disabled until text is typed.
        /// </summary>
        private string? _searchString = string.Empty;
        private bool _isResultsEmpty;
        private ObservableCollection<TableSearchResult>? _results;
        private TableSearchResult? _result;
        private string? _searchMessage;

        private AsyncRelayCommand? _findCommand;
        private RelayCommand? _showNextDownCommand;
        private RelayCommand? _showNextUpCommand;
        private RelayCommand? _clearSearchCommand;
        private AsyncRelayCommand<KeyEventArgs>? _previewKeyDownCommand;
        #endregion

        #region Constructors
        public TableSearchControlViewModel(MainViewModel mainVM)            
        {            
            _mainVM = mainVM;
            _cellTypeSearchModes = new()
            {
                new () {Name = "Заголовки",        Value = CellTypeSearchModeEnum.Header},
                new () {Name = "Значения",         Value = CellTypeSearchModeEnum.Cell}
            };
            _selectionSearchModes = new()
            {
                new () {Name = "Вхождение",         Value = SelectionSearchModeEnum.Entrance},
                new () {Name = "Равенство",         Value = SelectionSearchModeEnum.Exact}
            };

            CellTypeSearchMode = CellTypeSearchModes.First();
            SelectionSearchMode = SelectionSearchModes.First();
        }

        #endregion

        #region Message handler implementations
        /// <summary>
        /// A new table, a new z-axis choice or a cleared package each make the found cells stale,
        /// so all three handlers reset the search.
        /// </summary>
        public void Receive(TableReportSelectedMessage message)
        {
            ClearSearch();
        }
        public void Receive(AxisZSelectedMessage message)
        {
            ClearSearch();
        }
        public void Receive(PackageSetNullMessage message)
        {
            ClearSearch();
        }
        #endregion
        public List<CellTypeSearchModeType>? CellTypeSearchModes
        {
            get { return _cellTypeSearchModes; }
        }
        public List<SelectionSearchModeType>? SelectionSearchModes
        {
            get { return _selectionSearchModes; }
        }

        #region Properties
        /// <summary>
        /// Read from the shared base data; while it is null, Find, navigation and clear cannot
        /// execute.
        /// </summary>
        public TableLinkbase? Table => _data.Table;

        public CellTypeSearchModeType? CellTypeSearchMode
        {
            get { return _cellTypeSearchMode; }
            set
            {
                _cellTypeSearchMode = value;
                OnPropertyChanged();
            }
        }
        public SelectionSearchModeType? SelectionSearchMode
        {
            get { return _selectionSearchMode; }
            set
            {
                _selectionSearchMode = value;
                OnPropertyChanged();
            }
        }

        public string? SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                // Editing the text hides any earlier no-results notice straight away.
                SearchMessage = string.Empty;
                OnPropertyChanged();
            }
        }

        public bool IsResultsEmpty
        {
            get { return _isResultsEmpty; }
            set
            {
                _isResultsEmpty = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<TableSearchResult>? Results
        {
            get { return _results; }
            set
            {
                _results = value;
                OnPropertyChanged();
            }
        }

        public TableSearchResult? Result
        {
            get { return _result; }
            set
            {
                // The outgoing result is unmarked first, so the old match does not stay
                // highlighted next to the new one.
                if (_result is not null)
                    _result.SetCurrent(false);

                _result = value;

                if (_result is not null)
                {
                    // The main view model gets only the Id, or null when no result is current.
                    _mainVM.SearchId = _result.Id;
                    _result.SetCurrent(true);
                }
                else
                    _mainVM.SearchId = null;
                OnPropertyChanged();
            }
        }

        public string? SearchMessage
        {
            get { return _searchMessage; }
            set
            {
                _searchMessage = value;
                OnPropertyChanged();
                // IsSearchMessageVisible is derived from this value, so both names are raised.
                OnPropertyChanged(nameof(IsSearchMessageVisible));
            }
        }

        public bool IsSearchMessageVisible
        {
            get { return !string.IsNullOrEmpty(SearchMessage); }
        }
        #endregion

        #region Search commands
        /// <summary>
        /// Runs Find through _uex; enabled only when a table is loaded and the search text is
        /// non-empty.
        /// </summary>
        public AsyncRelayCommand FindCommand => _findCommand ??= new AsyncRelayCommand(
            () => _uex.Invoke(Find),
            () => Table is not null && !string.IsNullOrEmpty(SearchString));

        /// <summary>
        /// With no current result, IndexOf returns -1, so the first step down selects index 0. With
        /// three results and the current one at index 2, Count - 1 = 2 and the command is disabled.
        /// </summary>
        public RelayCommand ShowNextDownCommand => _showNextDownCommand ??= new RelayCommand(
            () => { Result = Results![Results!.IndexOf(Result!) + 1]; },
            () => Table is not null && Results is not null && Results.Any() && Results.IndexOf(Result!) != Results.Count - 1);

        /// <summary>
        /// Needs a current result that is not at index 0. For example, from index 1 it moves to
        /// index 0 and then disables.
        /// </summary>
        public RelayCommand ShowNextUpCommand => _showNextUpCommand ??= new RelayCommand(
            () => { Result = Results![Results!.IndexOf(Result!) - 1]; },
            () => Table is not null && Results is not null && Result is not null && Results.Any() && Results.IndexOf(Result!) != 0);

        /// <summary>
        /// Besides resetting local state, it broadcasts a cancellation so other recipients can drop
        /// the earlier search.
        /// </summary>
        public RelayCommand ClearSearchCommand => _clearSearchCommand ??= new RelayCommand(
            () => { ClearSearch(); WeakReferenceMessenger.Default.Send(new TableSearchCanceledMessage()); },
            () => Table is not null && Results is not null);

        public AsyncRelayCommand<KeyEventArgs> PreviewKeyDownCommand => _previewKeyDownCommand ??= new AsyncRelayCommand<KeyEventArgs>(
            e => _uex.Invoke(KeyDown, e));

        public async Task KeyDown(KeyEventArgs e)
        {
            // Enter starts a search when one is allowed; Execute is not awaited here. Any other
            // key, or Enter when Find is disabled, clears a visible message. A null message also
            // counts as different from empty.
            if (e.Key == Key.Enter && FindCommand.CanExecute(null))
                FindCommand.Execute(null);
            else if (SearchMessage != string.Empty)
                SearchMessage = string.Empty;
        }

        /// <summary>
        /// Results and Result both go to null, so the main view's SearchId is cleared as well.
        /// </summary>
        private void ClearSearch()
        {
            SearchString = string.Empty;
            SearchMessage = string.Empty;
            Result = null;
            Results = null;
        }

        private async Task Find()
        {
            SearchMessage = string.Empty;
            // The cancellation goes out, and Result is set to null, before the new list arrives.
            // The old current match is unmarked and SearchId is cleared before it is replaced.
            WeakReferenceMessenger.Default.Send(new TableSearchCanceledMessage());
            Result = null;
            // The null-forgiving operators rely on FindCommand's guard for Table and on the
            // constructor for both modes.
            Results = new ObservableCollection<TableSearchResult>(Table!.FindCells(SearchString, CellTypeSearchMode!.Value, SelectionSearchMode!.Value));
            // An empty result list leaves Results set but empty, and shows the no-results notice
            // instead.
            if (Results.Count == 0)
                SearchMessage = "Поиск не дал результатов";
        }
        #endregion

    }

}
