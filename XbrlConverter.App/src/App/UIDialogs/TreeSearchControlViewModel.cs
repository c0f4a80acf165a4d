/*
 * Backs a search panel over the selected tree hypercube. It mirrors the table search: cell type
 * and selection mode pickers, a search string, Find, and stepping through matches. A hypercube
 * selection message builds a TreeHypercubeSearch over the current Hc. Find queries that object,
 * and the current match is handed, as the whole result object, to the main view model's
 * TreeSearchId. The main view model is fetched from the Ioc container when Result is first set,
 * not passed in. Clearing or a package reset empties the string, the message and the results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.Messages;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;

namespace XbrlConverter.App.UIDialogs
{
    public class TreeSearchControlViewModel : XbrlConverterBaseViewModel, IRecipient<TreeHypecubeSelectedMessage>, IRecipient<PackageSetNullMessage>
    {
        #region Fields
        /// <summary>
        /// Stays null until the Result setter first runs, then holds the container's MainViewModel.
        /// </summary>
        private MainViewModel _mainVM;
        /// <summary>
        /// Built from Hc whenever a hypercube is selected and set to null when the package is
        /// cleared. Find searches through it.
        /// </summary>
        private TreeHypercubeSearch? _treeHypercube;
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

        private CellTypeSearchModeType? _cellTypeSearchMode;
        private SelectionSearchModeType? _selectionSearchMode;
        private string? _searchString = string.Empty;
        private bool _isResultsEmpty;
        private ObservableCollection<TreeSearchResult>? _results;
        private TreeSearchResult? _result;
        private string? _searchMessage;

        private AsyncRelayCommand? _findCommand;
        private RelayCommand? _showNextDownCommand;
        private RelayCommand? _showNextUpCommand;
        private RelayCommand? _clearSearchCommand;
        private AsyncRelayCommand<KeyEventArgs>? _previewKeyDownCommand;
        #endregion

        #region Constructors
        public TreeSearchControlViewModel()
        {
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

            // Find reads the Value of both modes with no null check, so they start as the first
            // list entries.
            CellTypeSearchMode = CellTypeSearchModes.First();
            SelectionSearchMode = SelectionSearchModes.First();
        }

        #endregion

        #region Message handler implementations
        /// <summary>
        /// The old search is reset before the search object is rebuilt for the newly selected
        /// hypercube.
        /// </summary>
        public void Receive(TreeHypecubeSelectedMessage message)
        {
            ClearSearch();
            TreeHypercube = new TreeHypercubeSearch(Hc);
        }
        public void Receive(PackageSetNullMessage message)
        {
            // The search object is dropped first, so nothing can search a package that no longer
            // exists.
            TreeHypercube = null;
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
        public TreeItemHypercube? Hc => _data.TreeHypercube;

        public TreeHypercubeSearch? TreeHypercube
        {
            get { return _treeHypercube; }
            set
            {
                // Assigning here raises no change notification; only the code in this class reads
                // the value.
                _treeHypercube = value;
            }
        }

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

        public ObservableCollection<TreeSearchResult>? Results
        {
            get { return _results; }
            set
            {
                _results = value;
                OnPropertyChanged();
            }
        }

        public TreeSearchResult? Result
        {
            get { return _result; }
            set
            {
                // Resolved lazily because the constructor takes no arguments. The container must
                // have a MainViewModel registered before the first assignment, including the null
                // assignment made by ClearSearch.
                if (_mainVM is null)
                    _mainVM = Ioc.Default.GetRequiredService<MainViewModel>();

                // The outgoing result is unmarked first, so the old match does not stay
                // highlighted next to the new one.
                if (_result is not null)
                    _result.SetCurrent(false);

                _result = value;

                if (_result is not null)
                {
                    // The main view model gets the result object itself, not just an Id, or null
                    // when nothing is current.
                    _mainVM.TreeSearchId = _result;
                    _result.SetCurrent(true);
                }
                else
                    _mainVM.TreeSearchId = null;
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
        /// Runs Find through _uex. It is enabled when Hc is set and the text is non-empty, but Find
        /// then dereferences TreeHypercube.
        /// </summary>
        public AsyncRelayCommand FindCommand => _findCommand ??= new AsyncRelayCommand(
            () => _uex.Invoke(Find),
            () => Hc is not null && !string.IsNullOrEmpty(SearchString));

        /// <summary>
        /// With no current result, IndexOf returns -1, so the first step down selects index 0. With
        /// four results and the current one at index 3, Count - 1 = 3 and the command is disabled.
        /// </summary>
        public RelayCommand ShowNextDownCommand => _showNextDownCommand ??= new RelayCommand(
            () => { Result = Results![Results!.IndexOf(Result!) + 1]; },
            () => Hc is not null && Results is not null && Results.Any() && Results.IndexOf(Result!) != Results.Count - 1);

        /// <summary>
        /// Needs a current result that is not at index 0. For example, from index 2 it goes to 1,
        /// then to 0, and then disables.
        /// </summary>
        public RelayCommand ShowNextUpCommand => _showNextUpCommand ??= new RelayCommand(
            () => { Result = Results![Results!.IndexOf(Result!) - 1]; },
            () => Hc is not null && Results is not null && Result is not null && Results.Any() && Results.IndexOf(Result!) != 0);

        /// <summary>
        /// Sends the same cancellation message type as the table search, after resetting local
        /// state.
        /// </summary>
        public RelayCommand ClearSearchCommand => _clearSearchCommand ??= new RelayCommand(
            () => { ClearSearch(); WeakReferenceMessenger.Default.Send(new TableSearchCanceledMessage()); },
            () => Hc is not null && Results is not null);

        public AsyncRelayCommand<KeyEventArgs> PreviewKeyDownCommand => _previewKeyDownCommand ??= new AsyncRelayCommand<KeyEventArgs>(
            e => _uex.Invoke(KeyDown, e));

        public async Task KeyDown(KeyEventArgs e)
        {
            // Enter starts a search when one is allowed; Execute is not awaited here. Any other
            // key, or Enter when Find is disabled, clears a visible message.
            if (e.Key == Key.Enter && FindCommand.CanExecute(null))
                FindCommand.Execute(null);
            else if (SearchMessage != string.Empty)
                SearchMessage = string.Empty;
        }

        /// <summary>
        /// The assignments run before the first await point, so callers that ignore the
        /// returned task still see the search cleared when the call returns. Result is reset too.
        /// </summary>
        private async Task ClearSearch()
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
            // The old current match is unmarked and TreeSearchId is cleared first.
            WeakReferenceMessenger.Default.Send(new TableSearchCanceledMessage());
            Result = null;
            // The null-forgiving operators rely on a prior hypercube selection having built
            // TreeHypercube, and on the constructor for both modes.
            Results = new ObservableCollection<TreeSearchResult>(TreeHypercube!.FindCells(SearchString, CellTypeSearchMode!.Value, SelectionSearchMode!.Value));
            // An empty result list leaves Results set but empty, and shows the no-results notice
            // instead.
            if (Results.Count == 0)
                SearchMessage = "Поиск не дал результатов";
        }
        #endregion

    }

}
