/*
 * Backs a dialog where the user picks which assertions to validate and then hands those picks to
 * the main view model. Assertions from the data service are wrapped in selectable items that all
 * share one SelectedFormulaItems collection. Changes to that collection recompute a tri-state
 * select-all flag, while setting the flag pushes a selection onto every shown item with change
 * handling paused. Find and ClearSearch rebuild the shown list from the data service's assertions,
 * filtered by the search text. OK closes the dialog and starts validation with either null or the
 * set of selected names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Avalonia.Media.TextFormatting.Unicode;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Collections.ObjectModel;
using XbrlConverter.Services;
using NP.Utilities;
using Microsoft.VisualBasic;
using HanumanInstitute.MvvmDialogs.Avalonia;
using HanumanInstitute.MvvmDialogs;
using XbrlConverter.App.ViewModels;
using XbrlConverter.App.Views;
using XbrlConverter.App.Helpers;

namespace XbrlConverter.App.UIDialogs.ValidateDlg
{
    public class ValidateControlViewModel : XbrlConverterBaseViewModel
    {

        #region commands
        /// <summary>
        /// The getter always yields this fixed help anchor, whatever was assigned through the
        /// setter.
        /// </summary>
        public override string? HelpKey
        {
            get => "#_Toc8653356";
            set => base.HelpKey = value;
        }

        private AsyncRelayCommand? _okCommand;
        /// <summary>
        /// OK can run only while SelectedFormulaItems holds at least one assertion name.
        /// </summary>
        public AsyncRelayCommand OKCommand => _okCommand ??= new AsyncRelayCommand(() => _uex.Invoke(OKPressed), () =>
        {
            return !CollectionUtils.IsNullOrEmpty(this.SelectedFormulaItems);
        });

        private AsyncRelayCommand? _cancelCommand;
        public AsyncRelayCommand CancelCommand => _cancelCommand ??= new AsyncRelayCommand(CancelCommandExecute);

        #endregion commands

        /// <summary>
        /// Resolved from the shared container when the view model is created; OKPressed hands
        /// validation off to it.
        /// </summary>
        MainViewModel _mvm = Ioc.Default.GetRequiredService<MainViewModel>();

        private ObservableCollection<SelectableWrapper<string>> assertions;
        public ObservableCollection<SelectableWrapper<string>> Assertions
        {
            get
            {
                return this.assertions;
            }

            set
            {
                this.assertions = value;
                this.OnPropertyChanged(nameof(Assertions));
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the constructor replaces this
        /// container-resolved instance with the injected one.
        /// </summary>
        private IDataService _dataService = Ioc.Default.GetRequiredService<IDataService>();

        /// <summary>
        /// Set while IsAllFormulaSelected pushes a selection onto every item, so the collection
        /// changes that follow don't each recompute the tri-state flag mid-loop.
        /// </summary>
        private bool pauseSelectedFormulaItemsCollectionChanged;

        private void SelectedFormulaItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(!pauseSelectedFormulaItemsCollectionChanged)
                SetAllFormulaSelected();
        }

        private ObservableCollection<string>? _selectedFormulaItems;
        /// <summary>
        /// Created lazily on first read, and its change handler is attached there, so the handler
        /// is hooked up once; the wrappers built in the constructor and in Find all receive this
        /// same instance.
        /// </summary>
        public ObservableCollection<string>? SelectedFormulaItems 
        {
            get
            {
                if (_selectedFormulaItems == null)
                {
                    _selectedFormulaItems = new ObservableCollection<string>();
                    _selectedFormulaItems.CollectionChanged += this.SelectedFormulaItems_CollectionChanged;
                }

                return _selectedFormulaItems;
            }
        }

        /// <summary>
        /// Backing value for the select-all state: true means all, false means none, null means
        /// some.
        /// </summary>
        public bool? isAllFormulaSelected = false;
        /// <summary>
        /// Derives the tri-state from counts, comparing against the full data-service list rather
        /// than the filtered view: 0 selected gives false, 10 of 10 gives true, and 3 of 10 gives
        /// null.
        /// </summary>
        void SetAllFormulaSelected()
        {
            if(_selectedFormulaItems?.Count == 0)
            {
                IsAllFormulaSelected = false;
                return;
            }
            
            if(_selectedFormulaItems?.Count == _dataService.Assertions?.Count)
            {
                IsAllFormulaSelected = true;
                return;
            }
            IsAllFormulaSelected = null;
        }

        public bool? IsAllFormulaSelected
        {
            get
            {
                return this.isAllFormulaSelected;
            }
            set
            {
                this.isAllFormulaSelected = value;

                // A null value changes no item and is only republished.
                if (isAllFormulaSelected.HasValue)
                { 
                    try
                    {
                        pauseSelectedFormulaItemsCollectionChanged = true;

                        // Only the currently shown items are set; the counts below then decide the
                        // stored state, so it can differ from the value just assigned.
                        foreach (SelectableWrapper<string> item in Assertions)
                        {
                            item.IsSelected = isAllFormulaSelected.Value;
                        }

                        if (_selectedFormulaItems?.Count == 0)
                        {
                            isAllFormulaSelected = false;
                        }
                        else if (_selectedFormulaItems?.Count == _dataService.Assertions?.Count)
                        {
                            isAllFormulaSelected = true;
                        }
                        else
                            isAllFormulaSelected = null;
                    }
                    finally
                    {
                        // Reset in finally so that an exception in the loop does not leave the
                        // change handler switched off.
                        pauseSelectedFormulaItemsCollectionChanged = false;
                    }
                }

                this.OnPropertyChanged(nameof(IsAllFormulaSelected));
            }
        }

        string searchString = string.Empty;
        public string SearchString
        {
            get
            {
                return searchString;
            }
            set
            {
                this.searchString = value;
                this.OnPropertyChanged(nameof(SearchString));
            }
        }

        private AsyncRelayCommand? _findCommand;
        public AsyncRelayCommand FindCommand => _findCommand ??= new AsyncRelayCommand(() => _uex.Invoke(Find), () =>
        {
            return !string.IsNullOrEmpty(SearchString);
        });

        private ObservableCollection<SelectableWrapper<string>>? _results;
        public ObservableCollection<SelectableWrapper<string>>? Results
        {
            get
            {
                return _results;
            }
            set
            {
                _results = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Matches by case-insensitive substring against the full data-service list, and an empty
        /// search string matches everything because Contains with an empty string is true. The new
        /// wrappers are built over the same SelectedFormulaItems collection.
        /// </summary>
        private async Task Find()
        {
            Assertions = new ObservableCollection<SelectableWrapper<string>>(this._dataService.Assertions!.Where(p => p.Contains(this.SearchString, StringComparison.InvariantCultureIgnoreCase)).Select(p => new SelectableWrapper<string>(p, this.SelectedFormulaItems!)));
        }

        private RelayCommand? _clearSearchCommand;
        public RelayCommand ClearSearchCommand => _clearSearchCommand ??= new RelayCommand(() => ClearSearch());

        /// <summary>
        /// Find is then run with the empty string, which matches every assertion, so the unfiltered
        /// list comes back.
        /// </summary>
        void ClearSearch()
        {
            SearchString = string.Empty;
            Results = null;
            FindCommand.Execute(null);
        }

        /// <summary>
        /// Starts by showing every assertion, so the data service's Assertions must not be null
        /// here.
        /// </summary>
        public ValidateControlViewModel(IDataService dataService)
        {
            _dataService = dataService;
            Assertions = new ObservableCollection<SelectableWrapper<string>>(this._dataService.Assertions!.Select( p => new SelectableWrapper<string>(p, this.SelectedFormulaItems!)));
        }

        /// <summary>
        /// The dialog is closed before validation starts. When every assertion is selected, null is
        /// passed instead of a set. Otherwise the distinct selected names go as a set, so a
        /// selection of 3 names yields a 3-item set.
        /// </summary>
        private async Task OKPressed()
        {
            this.CloseDialog();
            HashSet<string>? assertionsToInclude = null;
            if (IsAllFormulaSelected != true)
            {
                assertionsToInclude = SelectedFormulaItems!.Distinct().ToHashSet();
            }
            await _mvm.ValidateInstanceCommandExecute(assertionsToInclude);
        }

        private async Task CancelCommandExecute()
        {
            CloseDialog();
        }

    }
}
