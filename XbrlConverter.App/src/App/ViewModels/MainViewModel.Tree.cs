/*
 * Drives the hypercube tree grid of the main view model. Roles from the definition tree fill
 * TreeRoles, and a hierarchical TreeDataGrid source is rebuilt from TreeItems and TreeColumns each
 * time either is assigned. Cell selection in that grid fills SelectedTreeValues; its change
 * handler finds the unit and decimals shared by the selection and writes them into
 * TreeSelectedUnit and TreeDecimals, whose setters push the value back onto the selected editable
 * cells. The save methods first ask the user, then apply the unit or decimals to the monetary
 * facts of the current hypercube in the XBRL instance and rebuild the grid. The TreeCan properties
 * and the commands gate these actions on package open mode, a selected role and the current
 * selection.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using TaxonomyReader;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.App.Grid;
using XbrlTaxonomyNet;

namespace XbrlConverter.App.ViewModels
{
    public sealed partial class MainViewModel
    {

        #region Деревья
        #region Свойства

        /// <summary>
        /// Busy flag for tree loading. IsBusy is notified together with it so bindings on IsBusy
        /// re-read; nothing is raised when the value does not change.
        /// </summary>
        public Boolean TreeIsBusy
        {
            get { return _treeIsBusy; }
            set
            {
                if (_treeIsBusy != value)
                {
                    _treeIsBusy = value;
                    OnPropertyChanged(nameof(TreeIsBusy));
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// The setter mirrors the cube into _data.TreeHypercube and broadcasts
        /// TreeHypecubeSelectedMessage through the weak messenger instead of raising
        /// PropertyChanged. Setting null from a non-null cube also broadcasts, with a null payload,
        /// which is what ClearTrees and ClearTree rely on.
        /// </summary>
        public TreeItemHypercube CurrentTreeHypercube
        {
            get { return _currentTreeHypercube; }
            set
            {
                if (_currentTreeHypercube != value)
                {
                    _currentTreeHypercube = value;
                    _data.TreeHypercube = _currentTreeHypercube;
                    WeakReferenceMessenger.Default.Send(new Messages.TreeHypecubeSelectedMessage(_currentTreeHypercube));
                }
            }
        }

        #endregion

        #region Инициализация
        /// <summary>
        /// Replaces TreeRoles with one TreeItemRole per role of the definition tree. Each item gets
        /// the tree's InformationProvider, and the collection is built inside the dispatcher call
        /// because it is bound to the UI.
        /// </summary>
        private async Task LoadTrees()
        {
            await Task.Factory.StartNew(() =>
            {
                _dispatcher.BeginInvoke(() =>
                {
                    TreeRoles = new ObservableCollection<TreeItem>(
                        _data.DefinitionTree.Roles.Select(p => new TreeItemRole(_data.DefinitionTree.InformationProvider, p)));
                });
            });
        }

        /// <summary>
        /// Resets every tree-related piece of state. Selections are nulled before their collections
        /// are cleared, and bound collections are cleared on the dispatcher. Assigning null to
        /// TreeItems and TreeColumns rebuilds the grid source each time. Clearing
        /// SelectedTreeValues last fires its change handler, which sets TreeDecimals and
        /// TreeSelectedUnit back to null.
        /// </summary>
        private void ClearTrees()
        {
            SelectedTreeCube = null;
            _dispatcher.Invoke(() => TreeCubes?.Clear());
            TreeCubes = null;
            SelectedTreeRole = null;
            _dispatcher.Invoke(() => TreeRoles?.Clear());
            TreeRoles = null;
            TreeItems?.Clear();
            TreeItems = null;
            TreeColumns = null;
            CurrentTreeHypercube = null;
            SelectedTreeValues.Clear();
        }
        /// <summary>
        /// Resets only the grid of the current cube. Roles, cubes and the cell selection are kept.
        /// </summary>
        private void ClearTree()
        {
            CurrentTreeHypercube = null;
            TreeItems?.Clear();
            TreeItems = null;
            TreeColumns = null;
        }
        #endregion

        #region Данные

        /// <summary>
        /// Builds a new grid source. Column 0 is an expander column showing HeaderValue, with
        /// children taken from Children, CanExpand and IsExpanded. Every later column is copied
        /// from TreeColumns with a fixed pixel width and its index in СolumnIndex. The selection
        /// handler is attached to each new source, so the handler follows whichever source was
        /// built last.
        /// </summary>
        private void FillTreeCubesH()
        {

            List<IColumn<TreeItem>> Columns = new();
            Columns.Add(new HierarchicalExpanderColumn<TreeItem>(
                        new TemplateColumnTree<TreeItem>("Наименование", "HeaderValue", null, new GridLength(200, GridUnitType.Star), options: new TemplateColumnOptions<TreeItem>()
                        {
                            CanUserSortColumn = false,
                            IsTextSearchEnabled = false,
                            MinWidth = new GridLength(100)
                        }),
                            x => x.Children,
                            x => x.CanExpand,
                            x => x.IsExpanded));
            // TreeColumns[0] is skipped because the expander column above takes its place. Copied
            // columns therefore keep the same index they have in TreeColumns.
            if (TreeColumns != null)
                for (int i = 1; i < TreeColumns.Count; i++)
                {
                    var col = TreeColumns[i];
                    Columns.Add(new TemplateColumnTree<TreeItem>(
                        col.Header,
                        "CellValue",
                        "EditCellValue",
                        new GridLength(col.Width.Value, GridUnitType.Pixel),
                        options: new TemplateColumnOptions<TreeItem>() { CanUserSortColumn = false, IsTextSearchEnabled = false }) { СolumnIndex = i });
                }

            // The source starts empty and then receives TreeItems through Items, after the columns
            // and the multi-select selection model are set.
            HierarchicalTreeDataGridSource<TreeItem> source = new(Array.Empty<TreeItem>());

            source.Columns.AddRange(Columns);
            source.Selection = new ConverterTreeDataGridCellSelectionModel<TreeItem>(source) { SingleSelect = false };
            source.Items = TreeItems;
            source.CellSelection.SingleSelect = false;
            source.CellSelection.SelectionChanged += TreeCellSelection_SelectionChanged;

            this.TreeCubesH = source;

        }
        /// <summary>
        /// Rebuilds SelectedTreeValues from the selected cells. Only non-null editable cells are
        /// kept. Grid column 0 is the name column, so the value index is one less than the column
        /// index; for example, a cell in grid column 3 maps to Values[2].
        /// </summary>
        private void TreeCellSelection_SelectionChanged(object sender, TreeDataGridCellSelectionChangedEventArgs<TreeItem> e)
        {
            var selection = sender as ConverterTreeDataGridCellSelectionModel<TreeItem>;
            if (selection != null)
            {
                List<ITableCell> list = new List<ITableCell>();
                foreach (var index in selection.SelectedIndexes)
                {
                    // The selected index is a model index. It is converted to the displayed row
                    // index before the row is read from TreeCubesH.Rows.
                    int UIIndex = TreeCubesH.Rows.ModelIndexToRowIndex(index.RowIndex);
                    var selItem = TreeCubesH.Rows[UIIndex].Model as TreeItem;
                    if (selItem != null && index.ColumnIndex > 0)
                    {
                        var cell = selItem.Values[index.ColumnIndex - 1];
                        if (cell != null && cell.Editable)
                            list.Add(cell);
                    }
                }
                // Clear then AddRange replaces the contents without replacing the collection, so
                // the CollectionChanged handler stays attached and recomputes the shared unit and
                // decimals.
                SelectedTreeValues.Clear();
                SelectedTreeValues.AddRange(list);
            }
        }

        /// <summary>
        /// No equality check: every assignment, including null or the same collection, rebuilds the
        /// grid source through the dispatcher before PropertyChanged is raised.
        /// </summary>
        public ObservableCollection<TreeItem> TreeItems
        {
            get { return _treeItems; }
            set
            {
                _treeItems = value;
                _dispatcher.Invoke(() =>
                {
                    FillTreeCubesH();
                });
                OnPropertyChanged(nameof(TreeItems));
            }
        }

        /// <summary>
        /// The getter creates an empty collection on first read, so readers never get null, even
        /// right after ClearTree sets it to null. Each assignment rebuilds the grid source.
        /// </summary>
        public ObservableCollection<GridViewColumn> TreeColumns
        {
            get => treeColumns ??= new();
            private set
            {
                treeColumns = value;
                OnPropertyChanged(nameof(TreeColumns));
                _dispatcher.Invoke(() =>
                {
                    FillTreeCubesH();
                });
            }
        }

        /// <summary>
        /// Shows or hides the columns whose TextBlock header text equals the label exactly. The
        /// first two columns are never touched, or the first three when the package has an
        /// additional context period. Each match marks the package changed, even if the column was
        /// already in the requested state. Headers that are not a TextBlock are skipped.
        /// </summary>
        public void ChangeColumnVisibility(String label, Boolean visible)
        {
            int start = 2;
            if (_data.Package.CurrentAdditionalContextPeriod != null)
                start = 3;

            for (int i = start; i < TreeColumns.Count; i++)
            {
                var col = TreeColumns[i];
                TextBlock header = col.Header as TextBlock;
                if (header != null)
                {
                    if (header.Text.Equals(label))
                    {
                        col.IsVisible = visible;
                        _data.Package.IsChanged = true;
                    }
                }
            }
        }
        #endregion

        #region Работа с ячейками

        /// <summary>
        /// Delete clears the selected cells only when the package is open in package mode. Other
        /// keys and other modes do nothing.
        /// </summary>
        public async Task TreeKeyDown(KeyEventArgs e)
        {
            if ((Package?.OpenMode == OpenModeEnum.package) &&
                (e.Key == Key.Delete))
            {
                await ClearSelectedTreeCells();
            }
        }

        /// <summary>
        /// Empties every selected cell. The IDataErrorInfo indexer is read for UiValue and the
        /// result is discarded, so any validation done in that indexer runs against the new empty
        /// value.
        /// </summary>
        private async Task ClearSelectedTreeCells()
        {
            if (SelectedTreeValues.Any())
            {
                foreach (var cell in SelectedTreeValues)
                {
                    cell.UiValue = "";
                    if (cell is IDataErrorInfo erCell)
                    {
                        _ = erCell[nameof(cell.UiValue)];
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily, with the change handler attached. The setter moves the handler from the
        /// old collection to the new one, so only the current collection drives the unit and
        /// decimals recomputation.
        /// </summary>
        public ObservableCollection<ITableCell> SelectedTreeValues
        {
            get
            {
                if (_selectedTreeValues == null)
                {
                    _selectedTreeValues = new ObservableCollection<ITableCell>();
                    _selectedTreeValues.CollectionChanged += SelectedTreeValues_CollectionChanged;
                }
                return _selectedTreeValues;
            }
            set
            {
                if (value != _selectedTreeValues)
                {
                    if (_selectedTreeValues != null)
                    {
                        _selectedTreeValues.CollectionChanged -= SelectedTreeValues_CollectionChanged;
                    }
                    _selectedTreeValues = value;
                    _selectedTreeValues.CollectionChanged += SelectedTreeValues_CollectionChanged;
                    OnPropertyChanged(nameof(SelectedTreeValues));
                }
            }
        }

        /// <summary>
        /// Every assignment, including one made by the selection handler, immediately runs
        /// TreeChangeUnit on the current selection. The returned task is not awaited.
        /// </summary>
        public Unit TreeSelectedUnit
        {
            get { return _treeSelectedUnit; }
            set
            {
                _treeSelectedUnit = value;
                OnPropertyChanged(nameof(TreeSelectedUnit));
                TreeChangeUnit();
            }
        }
        /// <summary>
        /// Finds the unit and format shared by the selected value cells; cells that are not
        /// ITableCellValue are ignored. For units A, A the result is A; for A, B it is null. For
        /// formats 2, 2, 0 the format becomes 2 on the first cell, stays 2 on the second and drops
        /// to null on the third, and differentFormat then keeps it null. An empty selection yields
        /// null for both. The two properties are then set, which writes the values back into the
        /// selection, and both TreeCan properties are re-raised.
        /// </summary>
        private void SelectedTreeValues_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            bool differentUnit = false;
            bool differentFormat = false;
            bool first = true;

            Unit unit = null;
            int? format = null;
            foreach (var cell in SelectedTreeValues)
            {
                if (cell is ITableCellValue cv)
                {
                    if (first)
                    {
                        unit = cv.UnitRef;
                    }
                    else if (cv.UnitRef != unit)
                    {
                        unit = null;
                        differentUnit = true;
                    }
                    if (cv.FormatValue != format && format == null && !differentFormat)
                    {
                        format = cv.FormatValue;
                    }
                    else if (cv.FormatValue != format)
                    {
                        format = null;
                        differentFormat = true;
                    }
                    first = false;
                }
            }
            TreeDecimals = format;
            TreeSelectedUnit = unit;
            OnPropertyChanged(nameof(TreeCanChangeDecimals));
            OnPropertyChanged(nameof(TreeCanChangeUnit));
        }

        /// <summary>
        /// Every assignment immediately runs TreeChangeDecimal on the current selection. The
        /// returned task is not awaited.
        /// </summary>
        public int? TreeDecimals
        {
            get { return _treeDecimals; }
            set
            {
                _treeDecimals = value;
                OnPropertyChanged(nameof(TreeDecimals));
                TreeChangeDecimal();
            }
        }
        #endregion

        #region Изменение параметров

        /// <summary>
        /// A null unit, meaning a mixed or empty selection, leaves the cells as they are. Only
        /// editable monetary cells get the unit.
        /// </summary>
        private async Task TreeChangeUnit()
        {
            if (TreeSelectedUnit != null)
            {
                foreach (var cell in SelectedTreeValues)
                {
                    if (cell is ITableCellValue tableCellValue && tableCellValue.Editable && tableCellValue.ElType == XsdType.Monetary)
                    {
                        if (tableCellValue.UnitRef != TreeSelectedUnit)
                        {
                            tableCellValue.UnitRef = TreeSelectedUnit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null TreeDecimals leaves the cells unchanged. Otherwise the value goes to each
        /// editable cell that allows decimal changes, whatever its element type, unlike units,
        /// which go only to monetary cells.
        /// </summary>
        private async Task TreeChangeDecimal()
        {
            if (TreeDecimals != null)
            {
                var value = TreeDecimals.Value;
                foreach (var cell in SelectedTreeValues)
                {
                    if (cell is ITableCellValue tableCellValue && tableCellValue.Editable && tableCellValue.CanChangeDecimals)
                    {
                        if (tableCellValue.FormatValue != value)
                        {
                            tableCellValue.FormatValue = value;
                        }
                    }
                }
            }
        }
        #endregion

        #region Сохранение параметров

        /// <summary>
        /// Applies the selected unit to the whole current hypercube. The user is asked only when a
        /// cube is current; declining, or having no cube, changes nothing. Facts are selected by
        /// their concept's type name being exactly monetaryItemType. When any fact changed, the
        /// unit is also added to the package.
        /// </summary>
        private async Task TreeSaveUnit()
        {
            bool isSet = false;
            bool isSave = CurrentTreeHypercube != null;
            if (isSave)
                isSave = await SingletonDialogService.AskUser("Установить выбранную единицу измерения " + TreeSelectedUnit.Id
                    + " для всех монетарных значений текущей роли?");
            if (isSave)
            {
                var allFacts = Utility.GetFactsOfHypercube(_data.TaxonomyInfo.Taxonomy,
                    _data.Package.XBRLInstance, CurrentTreeHypercube.Hypercube.Hypercube);
                foreach (var fact in allFacts)
                {
                    XmlQualifiedName qname = Utility.GetQnameWoPrefixFromMetric(fact.Metric);
                    var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qname);
                    if ("monetaryItemType".Equals(concept.Type.Name))
                    {
                        fact.Unit = TreeSelectedUnit;
                        isSet = true;
                    }
                }
            }
            // The cube's children are reloaded only when at least one fact changed, so the grid
            // shows the new fact values; the change is saved with the package.
            if (isSet)
            {
                _data.Package.AddUnit(TreeSelectedUnit);
                _data.Package.IsChanged = true;
                NotifyCanExecuteChanged();
                CurrentTreeHypercube?.ReloadChildren();
                TreeItems = new ObservableCollection<TreeItem>(CurrentTreeHypercube.Children);
            }
        }

        /// <summary>
        /// Same flow as TreeSaveUnit for decimals. Each monetary fact gets the decimals as text, so
        /// a TreeDecimals of 2 is stored as "2". A null TreeDecimals skips both the question and
        /// the update.
        /// </summary>
        private async Task TreeSaveDecimal()
        {
            bool isSet = false;
            if (TreeDecimals != null)
            {
                var isSave = CurrentTreeHypercube != null;
                if (isSave)
                    isSave = await SingletonDialogService.AskUser($"Установить значение разрядности равное {TreeDecimals} для всех числовых значений текущей роли?");
                if (isSave)
                {
                    var allFacts = Utility.GetFactsOfHypercube(_data.TaxonomyInfo.Taxonomy,
                        _data.Package.XBRLInstance, CurrentTreeHypercube.Hypercube.Hypercube);
                    foreach (var fact in allFacts)
                    {
                        XmlQualifiedName qname = Utility.GetQnameWoPrefixFromMetric(fact.Metric);
                        var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qname);
                        if ("monetaryItemType".Equals(concept.Type.Name))
                        {
                            fact.Decimals = TreeDecimals.Value.ToString();
                            isSet = true;
                        }
                    }
                }
            }
            // As in TreeSaveUnit, reassigning TreeItems after ReloadChildren rebuilds the grid
            // source from the reloaded children.
            if (isSet)
            {
                _data.Package.IsChanged = true;
                NotifyCanExecuteChanged();
                CurrentTreeHypercube?.ReloadChildren();
                TreeItems = new ObservableCollection<TreeItem>(CurrentTreeHypercube.Children);
            }
        }
        #endregion

        #region Команды

		/// <summary>
		/// False outside package mode or when no role is selected. With exactly one selected cell
		/// it follows that cell's CanChangeDecimals. With zero or several cells it returns true.
		/// </summary>
		public bool TreeCanChangeDecimals
		{
			get
			{
                if (_data?.Package?.OpenMode == OpenModeEnum.package && SelectedTreeRole != null)
				{
					if (SelectedTreeValues.Count() == 1)
					{
						if (SelectedTreeValues.Count() == 1)
						{
							return (SelectedTreeValues.FirstOrDefault() as ITableCellValue)?.CanChangeDecimals ?? false;
						}
						return false;
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// False outside package mode or without a role. With zero or several cells it is true.
		/// With one cell it is false when the selected unit's measure is xbrli:pure or xbrli:share;
		/// otherwise it is true unless the cell has a UnitConstraint with the same measure as the
		/// selected unit. A null selected unit passes the pure and share test.
		/// </summary>
		public bool TreeCanChangeUnit
		{
			get
			{
                if (_data?.Package?.OpenMode == OpenModeEnum.package && SelectedTreeRole != null)
				{
					if (SelectedTreeValues.Count() == 1)
					{
						if (SelectedTreeValues.Count() == 1)
						{
							if (TreeSelectedUnit?.Measure != "xbrli:pure" &&
								TreeSelectedUnit?.Measure != "xbrli:share")
							{
								if ((SelectedTreeValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint != null)
								{
									return (SelectedTreeValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint?.Measure != TreeSelectedUnit?.Measure;
								}
								return true;
							}
						}
						return false;
					}
					return true;
				}
				return false;
			}
		}
		
        /// <summary>
        /// Created once and reused. Execution runs TreeChangeUnit through _uex. Unlike
        /// TreeCanChangeUnit, pure and share units are refused for any selection size. With
        /// &amp;&amp; binding tighter than ||, the expression is true for zero or several cells,
        /// and for one cell when it has no UnitConstraint or the constraint's measure differs from
        /// the selected unit's.
        /// </summary>
        public AsyncRelayCommand TreeUnitChangedCommand
        {
            get
            {
                return _treeUnitChangedCommand ??= new(
                    () => _uex.Invoke(TreeChangeUnit),
                    () =>
                    {
                        if (_data?.Package?.OpenMode == OpenModeEnum.package && SelectedTreeRole != null)
                        {
                            if (TreeSelectedUnit?.Measure != "xbrli:pure" &&
                                TreeSelectedUnit?.Measure != "xbrli:share")
                            {
                                return SelectedTreeValues.Count() != 1
                                || (SelectedTreeValues.Count() == 1
                                && (SelectedTreeValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint == null
                                || (SelectedTreeValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint.Measure != TreeSelectedUnit?.Measure);
                            }
                        }
                        return false;
                    });
            }
        }

        /// <summary>
        /// Needs package mode, a selected role and a non-null TreeDecimals. Zero or several cells
        /// allow it; a single cell must report CanChangeDecimals as true.
        /// </summary>
        public AsyncRelayCommand TreeChangeDecimalCommand
        {
            get
            {
                return _treeChangeDecimalCommand ??= new(
                    () => _uex.Invoke(TreeChangeDecimal),
                    () =>
                    {
                        if (_data?.Package?.OpenMode == OpenModeEnum.package && SelectedTreeRole != null)
                        {
                            if (TreeDecimals != null)
                            {
                                return SelectedTreeValues.Count() != 1
                                || (SelectedTreeValues.Count() == 1 && (SelectedTreeValues.FirstOrDefault() as ITableCellValue)?.CanChangeDecimals == true);
                            }
                        }
                        return false;
                    });
            }
        }

        /// <summary>
        /// Enabled only in package mode with a selected role and a non-null selected unit whose
        /// measure is neither xbrli:pure nor xbrli:share, so TreeSaveUnit can read the unit's Id
        /// for its prompt.
        /// </summary>
        public AsyncRelayCommand TreeSaveUnitCommand
        {
            get
            {
                return _treeSaveUnitCommand ??= new(
                    () => _uex.Invoke(TreeSaveUnit),
                    () => _data?.Package?.OpenMode == OpenModeEnum.package && SelectedTreeRole != null && TreeSelectedUnit != null 
                        && TreeSelectedUnit?.Measure != "xbrli:pure"
                        && TreeSelectedUnit?.Measure != "xbrli:share");
            }
        }

        /// <summary>
        /// Enabled only in package mode with a selected role and a non-null TreeDecimals, which
        /// TreeSaveDecimal also checks before asking the user.
        /// </summary>
        public AsyncRelayCommand TreeSaveDecimalCommand
        {
            get
            {
                return _treeSaveDecimalCommand ??= new(
                    () => _uex.Invoke(TreeSaveDecimal),
                    () => _data?.Package?.OpenMode == OpenModeEnum.package && SelectedTreeRole != null && TreeDecimals != null);
            }
        }
        #endregion
        #endregion
    }
}
