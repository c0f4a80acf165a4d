/*
 * Builds the grid table for a taxonomy role and keeps the selection-driven unit and decimals
 * editors in step with it. BuildTableAsync runs BuildTableInt on a worker thread under `locker`,
 * then publishes the table, rows, columns and Z-axis headers to the view model. The ZHeaders
 * setter may send an AxisZSelectedMessage and set `calledAzisZSelected`, which stops
 * BuildTableAsync from publishing a table built for an outdated Z selection. FillTableHeaders and
 * FillTableSource turn the published Columns and View into the header panel and the TreeDataGrid
 * source. Cell selection fills SelectedTableValues, and the unit and decimals properties derived
 * from it write back to the selected cells or, after confirmation, to the whole table.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Layout;
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using HanumanInstitute.MvvmDialogs;
using log4net;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using TaxonomyReader;

using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.App.Grid;
using XbrlConverter.App.Views;
using XbrlConverter.App.Messages;
using XbrlConverter.Instance;
using XbrlConverter.App.Converters;

namespace XbrlConverter.App.ViewModels
{
    public sealed partial class MainViewModel : XbrlConverterBaseViewModel,
            HanumanInstitute.MvvmDialogs.ICloseable,
            IViewClosing,
            IRecipient<PackageLoadedMessage>,
            IRecipient<PackageModifiedMessage>,
            IRecipient<InstanceCreatedMessage>,
            IRecipient<InstanceSavedMessage>,
            IRecipient<InstanceLoadedMessage>,
            IRecipient<PackageSetNullMessage>,
            IRecipient<TaxonomyInfoLoadedMessage>,
            IRecipient<BusyStatusChangedMessage>,
            IRecipient<TreePeriodCreatedMessage>,
            IRecipient<TreePeriodDeletedMessage>,
            IRecipient<TreePeriodChangedMessage>,
            IRecipient<OpenDimensionMemberCreatedMessage>,
            IRecipient<OpenDimensionMemberDeletedMessage>,
            IRecipient<DataFileLoadedMessage>,
            IRecipient<TableFilterRejectedMessage>,
            IRecipient<TableFilterAppliedMessage>,
            IRecipient<TableReportSelectedMessage>,
            IRecipient<AxisZSelectedMessage>,
            IRecipient<PeriodParametersChangedMessage>,
            IRecipient<TableTupleDeletedMessage>,
            IRecipient<TableTupleCreatedMessage>,
            IRecipient<TableCellValueChangedMessage>,
            IRecipient<UserEnterModeChangedMessage>,
            IRecipient<TreeFilterAppliedMessage>,
            IRecipient<CustomFilterChangedMessage>,
            IRecipient<DefaultFilterChangedMessage>,
            IRecipient<TreePeriodVisibleChangedMessage>,
            IRecipient<TreeItemExpandChangedMessage>,
            IRecipient<OpenDimensionMemberChangedMessage>
    {
        // Rebuilds the table for `role` and restores the vertical scroll position, moved by
        // `shift` pixels. The horizontal offset is left as the rebuild set it.
        private async Task BuildTableAsyncKeepPosition(string role, int shift = 0)
        {
            // Null when no scrollable is attached, so nothing is restored in that case.
            Vector? offset = TableDataGridScroll?.Offset;

            await BuildTableAsync(role);

            // Restores only if the table was scrolled down before. At offset 0 the rebuilt table
            // keeps its own position.
            if(offset?.Y > 0)
            {
                Vector pos = TableDataGridScroll.Offset;

                if (offset?.Y > 0)
                {
                    // Example: an old Y of 300 with shift 40 gives a new Y of 340, while X comes
                    // from the offset after the rebuild.
                    pos = pos.WithY(offset.Value.Y + shift);
                }

                TableDataGridScroll.Offset = pos;
            }
        }
        // Attached from outside this code. BuildTableAsyncKeepPosition reads it and restores it.
        public IScrollable TableDataGridScroll
        {
            get
            {
                return tableDataGridScroll;
            }

            set
            {
                tableDataGridScroll = value;
            }
        }


        // Does nothing for a null or empty role. It stays awaitable so callers can act on the
        // published table afterwards.
        private async Task BuildTableAsync(string role)
        {
            if(string.IsNullOrEmpty(role))
            {
                return;
            }

            // The busy counter lets overlapping builds share one indicator. Only the last one to
            // finish clears IsBusy.
            IsBusy = true;
            IsBusyCount++;
            BusyContent = "Загрузка таблицы";


            try
            {
                // Hides the column headers while Columns and View are replaced, and shows them
                // again only after a successful build.
                ShowColumnHeaders = false;
                ObservableCollection<GridViewColumn> columns = null;
                ObservableCollection<GridViewColumnGroup> columnGroups = null;
                ObservableCollection<TableRow> tableRows = null;
                AxisZHeaders zHeaders = null;
                TableLinkbase table = null;
                // The build runs on the thread pool under `locker`, so two builds never touch
                // `_data` or Package at the same time. Results come back through locals and are
                // assigned only after the await.
                await Task.Factory.StartNew(() =>
                {
                    lock (locker)
                    {
                        BuildTableInt(role, out columns, out columnGroups, out tableRows, out zHeaders, out table);
                    }
                });

                // With a Z axis, the ZHeaders setter runs first. If it has just sent an
                // AxisZSelectedMessage, the table built here belongs to an older Z selection, so
                // it is not published.
                if (zHeaders?.ZHeaders.Count > 0)
                {
                    ZHeaders = zHeaders;

                    if (!calledAzisZSelected)
                    {
                        _data.Table = table;
                        View = tableRows;
                        Columns = columns;
                    }
                }
                else
                {
                    _data.Table = table;
                    View = tableRows;
                    Columns = columns;
                } 
                
                // Not reached when the build throws, so the headers stay hidden after a failure.
                ShowColumnHeaders = true;
            }
            finally
            {
                // Runs even when the build throws, which keeps the busy counter balanced.
                IsBusyCount--;

                if (IsBusyCount == 0)
                {
                    IsBusy = false;
                }
            }

            // Runs after the new View is published, so the formula error marks refer to the
            // rebuilt cells. It is skipped if the build threw.
            AssertionLogControlVM.SetFormulaErrorCells();
            AssertionLogControlVM.SetSelectedFormulaErrorCell();
        }

        

        // Replacing the Z headers tries to keep the user's current Z selection.
        public AxisZHeaders ZHeaders
        {
            get
            {
                return _zHeaders;
            }

            set
            {
                // The flag is cleared on every set. It ends up true only when this call sends an
                // AxisZSelectedMessage.
                calledAzisZSelected = false;

                // A null or empty header set falls through to the branch that removes the Z panel.
                if (value != null && value.ZHeaders.Count > 0)
                {
                    // First assignment: the default selection, if any, is announced so listeners
                    // can rebuild for it.
                    if (_zHeaders == null)
                    {
                        _zHeaders = value;

                        ZPanel = _zHeaders.GetZHeaderPanel();

                        if (_zHeaders.SelectedZHeaders != null)
                        {
                            IMessengerExtensions.Send<AxisZSelectedMessage>(WeakReferenceMessenger.Default, new AxisZSelectedMessage());
                            calledAzisZSelected = true;
                        }
                    }
                    else if (_zHeaders != null && (!value.Equals(_zHeaders) || isSelectedZHeaderChanged))
                    {
                        // A new or re-selected header set arrives while a selection exists. The
                        // old combination is carried over to the new headers.
                        if (_zHeaders.SelectedZHeaders != null)
                        {
                            AxisZHeaderCombination azh = _zHeaders.SelectedZHeaders;
                            _zHeaders = value;
                            ZPanel = _zHeaders.GetZHeaderPanel();

                            // SetSelectedHeaders may not find the old combination. The message is
                            // sent only if the selection actually changed to another non-null
                            // combination.
                            _zHeaders.SetSelectedHeaders(azh);
                            if (!azh.Equals(_zHeaders.SelectedZHeaders) && _zHeaders.SelectedZHeaders != null)
                            {
                                IMessengerExtensions.Send<AxisZSelectedMessage>(WeakReferenceMessenger.Default, new AxisZSelectedMessage());
                                calledAzisZSelected = true;
                            }
                        }
                        else
                        {
                            // No previous selection: the new headers are adopted as they are, and
                            // their own selection is announced if they have one.
                            _zHeaders = value;
                            ZPanel = _zHeaders.GetZHeaderPanel();

                            if (_zHeaders.SelectedZHeaders != null)
                            {
                                IMessengerExtensions.Send<AxisZSelectedMessage>(WeakReferenceMessenger.Default, new AxisZSelectedMessage());
                                calledAzisZSelected = true;
                            }
                        }
                    }
                }
                else
                {
                    // A null or empty Z axis removes the Z panel. If the value equals the current
                    // headers and `isSelectedZHeaderChanged` is false, nothing is replaced.
                    _zHeaders = value;
                    ZPanel = null;
                }

                // The change flag applies to one assignment only.
                isSelectedZHeaderChanged = false;
            }
        }

        public Panel TableHeaders
        {
            get
            {
                return tableHeaders;
            }

            set
            {
                tableHeaders = value;

                OnPropertyChanged("TableHeaders");
            }
        }

        // Builds the multi-row column header panel from `table.Tab`. Each header cell spans the
        // columns over which the same cell object repeats. Widths are bound to the live
        // `Columns[n].ActualWidth`, so the headers follow column resizing. With no table or no
        // columns, an empty panel is published.
        private void FillTableHeaders()
        {

            Panel panel = new Panel();

            TableLinkbase table = _data.Table;

            // Columns must hold at least TableLengthX entries with a Width value, since they are
            // indexed up to that length.
            if (table != null && Columns.Count > 0)
            {
                int headerXDepth = table.HeaderXDepth;
                int headerYDepth = table.HeaderYDepth;

                int tableLengthX = table.TableLengthX;

                Avalonia.Controls.Grid grid = new Avalonia.Controls.Grid
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                };

                // One grid column for each table column. The header row count is HeaderXDepth.
                for (int i = 0; i < tableLengthX; i++)
                {
                    ColumnDefinition coldef = new ColumnDefinition();
                    coldef.Width = new GridLength(Columns[i].Width.Value, GridUnitType.Auto);
                    grid.ColumnDefinitions.Add(coldef);
                }
                for (int j = 0; j < headerXDepth; j++)
                {
                    RowDefinition rowdef = new RowDefinition();
                    rowdef.Height = new GridLength(0, GridUnitType.Auto);
                    grid.RowDefinitions.Add(rowdef);
                }

                // Each header row is scanned separately. Runs of the same cell object, compared by
                // reference, become one control.
                for (int j = 0; j < headerXDepth; j++)
                {
                    int startIndex = 0;
                    int span = 0;
                    object cell1 = null;
                    object cell2 = null;
                    // The extra pass at i == tableLengthX uses a null sentinel, which closes the
                    // last run of the row.
                    for (int i = 0; i < tableLengthX + 1; i++)
                    {
                        if (i < tableLengthX)
                        {
                            cell2 = table.Tab[i, j];
                        }
                        else
                        {
                            cell2 = null;
                        }
                        // Nothing is emitted on the first column or while the current run holds a
                        // null cell.
                        if (i > 0 && cell1 != null)
                        {
                            // Example: the cells A, A, B give A at column 0 with span 2 at i=2.
                            // Then B at column 2 with span 1 is emitted on the sentinel pass.
                            if (cell2 != cell1 || i == tableLengthX)
                            {
                                Control c;
                                // The lowest header row gets empty placeholders sized to the last
                                // column of the run, and the header cell's border is removed.
                                if (j == headerXDepth - 1)
                                {
                                    c = new ContentControl { Content = null };
                                    c.Bind(Control.WidthProperty, new Avalonia.Data.Binding { Path = $"Columns[{i - 1}].ActualWidth" });

                                    if (cell1 is TableCellHeader headerCell)
                                    {
                                        headerCell.BorderThickness = new Thickness(0);
                                    }
                                }
                                else
                                {
                                    c = new ContentControl { Content = cell1 };

                                    // A run over several columns takes the sum of their
                                    // ActualWidths through SumDoubleMultiValueConverter. A single
                                    // column binds directly.
                                    if (startIndex < i - 1)
                                    {
                                        // multi binding
                                        List<Avalonia.Data.IBinding> bindings = new();

                                        for(int l = startIndex; l < i; l++)
                                        {
                                            bindings.Add(new Avalonia.Data.Binding { Path = $"Columns[{l}].ActualWidth" });
                                        }

                                        c.Bind(Control.WidthProperty, 
                                            new Avalonia.Data.MultiBinding
                                            {
                                                Bindings = bindings,
                                                Converter = new SumDoubleMultiValueConverter(),
                                            }
                                        );
                                    }
                                    else
                                    {
                                        c.Bind(Control.WidthProperty, new Avalonia.Data.Binding { Path = $"Columns[{i - 1}].ActualWidth" });
                                    }
                                }

                                // Placement uses startIndex and span as collected for the finished
                                // run, before they are reset.
                                grid.Children.Add(c);
                                Avalonia.Controls.Grid.SetColumn(c, startIndex);
                                Avalonia.Controls.Grid.SetRow(c, j);
                                Avalonia.Controls.Grid.SetColumnSpan(c, span);

                                if (cell1 is TableCellHeader headerCell2)
                                {
                                    // Cells past the Y-header columns in the second-lowest header
                                    // row get top, right and bottom borders but no left border.
                                    if (i > headerYDepth && j == headerXDepth - 2)
                                    {
                                        headerCell2.BorderThickness = new Thickness(0, 1, 1, 1);
                                    }

                                    // The top header row always keeps a top border, whatever its
                                    // other sides are.
                                    if (j == 0)
                                    {
                                        headerCell2.BorderThickness = new Thickness(headerCell2.BorderThickness.Left, 1, headerCell2.BorderThickness.Right, headerCell2.BorderThickness.Bottom);
                                    }
                                }

                                // The next run starts at the current column. Span restarts at 0
                                // because the following increment counts this column.
                                startIndex = i;
                                span = 0;
                            }
                        }
                        cell1 = cell2;
                        span++;
                    }
                }

                panel.Children.Add(grid);
            }

            // Always replaces TableHeaders, even with an empty panel, so stale headers from a
            // previous table disappear.
            TableHeaders = panel;
        }

        // Detaching the handler from the outgoing source stops an old grid from overwriting
        // SelectedTableValues. FillTableSource attaches it to the new one.
        public FlatTreeDataGridSource<TableRow> TableSource
        {
            get
            {
                return tableSource;
            }

            set
            {
                if (tableSource?.CellSelection != null)
                {
                    tableSource.CellSelection.SelectionChanged -= TableCellSelection_SelectionChanged;
                }

                tableSource = value;

                OnPropertyChanged("TableSource");
            }
        }

        // Creates a TreeDataGrid source with one template column per entry in Columns, using their
        // header and pixel width. View becomes the items, and cell selection is wired to
        // SelectedTableValues.
        private void FillTableSource()
        {
            List<IColumn<TableRow>> cols = new();

            if (Columns != null)
            {
                for(int i = 0; i < Columns.Count; i++)
                {
                    GridViewColumn column = Columns[i];

                    // The two strings name the display and edit templates. Sorting and text search
                    // are turned off for the table.
                    TemplateColumnTable<TableRow> newColumn = new TemplateColumnTable<TableRow>(
                        column.Header,
                        "CellValue",
                        "EditCellValue",
                        new GridLength(column.Width.Value, GridUnitType.Pixel),
                        new TemplateColumnOptions<TableRow> { CanUserSortColumn = false, IsTextSearchEnabled = false, });

                    // Stores the column's position, which matches its index in Columns and in each
                    // row's Values.
                    newColumn.СolumnIndex = i;
                        
                    cols.Add(newColumn);
                }
            }

            // The source starts empty. The custom selection model is installed before the real
            // rows are attached.
            FlatTreeDataGridSource<TableRow> tableSrc = new FlatTreeDataGridSource<TableRow>(Array.Empty<TableRow>());

            tableSrc.Columns.AddRange(cols);
            // Multi-select lets a unit or decimals change apply to several cells at once.
            tableSrc.Selection = new ConverterTreeDataGridCellSelectionModel<TableRow>(tableSrc) { SingleSelect = false };
            tableSrc.Items = View;

            tableSrc.CellSelection.SingleSelect = false;
            tableSrc.CellSelection.SelectionChanged += TableCellSelection_SelectionChanged;

            TableSource = tableSrc;
        }

        // Mirrors the grid selection into SelectedTableValues, keeping only non-null editable
        // cells. Senders of other selection model types are ignored.
        private void TableCellSelection_SelectionChanged(object sender, TreeDataGridCellSelectionChangedEventArgs<TableRow> e)
        {
            ConverterTreeDataGridCellSelectionModel<TableRow> source = sender as ConverterTreeDataGridCellSelectionModel<TableRow>;

            if (source != null)
            {
                List<ITableCell> items = new();

                foreach (CellIndex cellIndex in source.SelectedIndexes)
                {
                    // Selection indexes are model indexes. They are mapped to row indexes before
                    // the row is read from TableSource.Rows.
                    int rowIndex = TableSource.Rows.ModelIndexToRowIndex(cellIndex.RowIndex);
                    TableRow row = TableSource.Rows[rowIndex].Model as TableRow;

                    if (row != null)
                    {
                        // The cell column index doubles as the index into the row's Values.
                        ITableCell cell = row.Values[cellIndex.ColumnIndex];

                        if (cell != null && cell.Editable)
                        {
                            items.Add(cell);
                        }
                    }
                }

                // The collection is replaced, not merged, so it always matches the current
                // selection exactly.
                SelectedTableValues.Clear();
                SelectedTableValues.AddRange(items);
            }
        }

        public string SearchId
        {
            get
            {
                return _searchId;
            }

            set
            {
                _searchId = value;

                OnPropertyChanged("SearchId");
            }
        }

        public TreeSearchResult TreeSearchId
        {
            get
            {
                return _treeSearchId;
            }

            set
            {
                _treeSearchId = value;

                OnPropertyChanged("TreeSearchId");
            }
        }

        // AxisZExists is raised too, so bindings that depend on a Z panel being present update
        // with it.
        public Panel ZPanel
        {
            get
            {
                return _zPanel;
            }

            set
            {
                _zPanel = value;
    
                OnPropertyChanged("ZPanel");
                OnPropertyChanged("AxisZExists");
            }
        }

        public bool ShowColumnHeaders
        {
            get
            {
                return _showColumnHeaders;
            }

            set
            {
                _showColumnHeaders = value;

                OnPropertyChanged("ShowColumnHeaders");
            }
        }

        // Builds the table model for `role` and the current Z selection, then runs slice
        // elimination once for each role and Z combination. During elimination the user's filter
        // is set aside. Afterwards it is restored, or replaced with a default filter when it
        // belonged to another table. The loop rebuilds until elimination reports false and no
        // filter-driven rebuild is pending.
        private void BuildTableInt(string role, 
            out ObservableCollection<GridViewColumn> columns, 
            out ObservableCollection<GridViewColumnGroup> columnGroups,
            out ObservableCollection<TableRow> tableRows,
            out AxisZHeaders zHeaders,
            out TableLinkbase table)
        {
            RoleHeadersCombination searchKey;

            // The key includes the selected Z combination, so each Z slice of a role is eliminated
            // separately.
            if (ZHeaders != null && ZHeaders.SelectedZHeaders != null)
            {
                searchKey = new RoleHeadersCombination(role, ZHeaders.SelectedZHeaders);
            }
            else
            {
                searchKey = new RoleHeadersCombination(role);
            }

            // Elimination runs only if Package has no entry for this key yet. The entry is added
            // once it finishes.
            bool sliceElimination = !Package.SliceEliminationCompleted.ContainsKey(searchKey);

            bool cleared = false, result = false;

            TableLinkbase toRemove = null;

            TableFilter oldFilter = null;
            // The filter is cleared during elimination so the whole table is considered. It is
            // restored at the end.
            if (sliceElimination)
            {
                oldFilter = _data.Filter;

                _data.Filter = null;
            }

            int iter = 1;

            do
            {
                cleared = false;

                _logger?.Debug($"Построение таблицы {iter++}");

                // A fresh structural model on every pass, because elimination and filters change
                // what the model yields.
                SModel sm = new SModel(_data.TaxonomyInfo, role);
                _data.StructuralTableModel = sm;

                if (!sliceElimination)
                {
                    // Outside elimination, a filter belonging to another table or no filter at all
                    // is replaced with a new default filter for this role.
                    if(_data.Filter == null || (_data.Filter != null && _data.Filter.TableUri != role))
                    {
                        _data.Filter = new TableFilter(role, true);

                        // If the new filter already deselects members, the model is rebuilt so it
                        // reflects them.
                        if (_data.Filter.Dimensions.Any(p => p.Members.Any(m => !m.IsSelected)))
                        {
                            sm = new SModel(_data.TaxonomyInfo, role);
                            _data.StructuralTableModel = sm;
                        }

                        // WeakReferenceMessenger delivers synchronously, so these recipients run
                        // on the worker thread while `locker` is held.
                        IMessengerExtensions.Send<TableSMCreatedMessage>(WeakReferenceMessenger.Default, new TableSMCreatedMessage());
                    }
                }

                tableModel tm = sm.GetTM();

                // The previous pass's table releases its cells before a new one is created. The
                // final table is kept.
                toRemove?.DisposeCells();

                table = new TableLinkbase(tm, _data.CellFactory);
                toRemove = table;
                // The Z headers of the fresh table are returned even if the view model already has
                // a selection.
                zHeaders = table.GetZHeaders();

                if (ZHeaders != null && ZHeaders.SelectedZHeaders != null)
                {
                    table.FillTable(ZHeaders.SelectedZHeaders);
                }
                else
                {
                    // Without a current Z selection, the table is filled for the default selection
                    // of its own Z headers.
                    table.FillTable(zHeaders.SelectedZHeaders);
                }

                // Elimination runs only once a Z slice is fixed, or when the table has no Z axis.
                if ((ZHeaders != null && ZHeaders.SelectedZHeaders != null) || zHeaders.ZHeaders.Count == 0)
                {
                    if (sliceElimination)
                    {
                        // While EliminateEmptySlices returns true, the loop builds the table
                        // again.
                        result = table.EliminateEmptySlices();

                        // Elimination is finished: the key is recorded, and the filter is put back
                        // before the final pass.
                        if (!result)
                        {
                            sliceElimination = false;

                            if (!Package.SliceEliminationCompleted.ContainsKey(searchKey))
                            {
                                Package.SliceEliminationCompleted.Add(searchKey, true);
                            }

                            // The saved filter is reused only if it was for this role. Otherwise a
                            // default filter is created.
                            if (oldFilter == null || (oldFilter != null && oldFilter.TableUri != role))
                            {
                                _data.Filter = new TableFilter(role, true);
                            }
                            else
                            {
                                _data.Filter = oldFilter;
                            }

                            // A restored filter that deselects members sets `cleared`, which
                            // forces one more pass to build the table with it.
                            if (_data.Filter.Dimensions.Any(p => p.Members.Any(m => !m.IsSelected)))
                            {
                                sm = new SModel(_data.TaxonomyInfo, role);
                                _data.StructuralTableModel = sm;
                                cleared = true;
                            }

                            IMessengerExtensions.Send<TableSMCreatedMessage>(WeakReferenceMessenger.Default, new TableSMCreatedMessage());
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (_data.Filter == null || (_data.Filter != null && _data.Filter.TableUri != role))
                {
                    // A Z axis exists but nothing is selected in the view model: only the filter
                    // is set up, and the loop ends after this pass.
                    _data.Filter = new TableFilter(role, true);

                    IMessengerExtensions.Send<TableSMCreatedMessage>(WeakReferenceMessenger.Default, new TableSMCreatedMessage());
                }

            } while (result || cleared);

            // Columns, column groups and rows come from the table of the last pass.
            table.GetXHeaders(out columns, out columnGroups);
            var items = table.GetTableRows();
            tableRows = null;
            tableRows = items;
        }

        // Setting a unit pushes it straight to the selected cells.
        public Unit TableSelectedUnit
        {
            get
            {
                return _tableSelectedUnit;
            }

            set
            {
                _tableSelectedUnit = value;

                OnPropertyChanged("TableSelectedUnit");
                // ChangeUnit has no awaits, so it runs to completion synchronously inside this
                // setter.
                ChangeUnit(); // async
            }
        }

        // Works out the unit and decimals shared by the selected value cells. Each becomes null
        // when the selection disagrees. Setting them back through the properties changes no cell,
        // because every cell already matches a non-null result.
        private void SelectedTableValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool foundDifUnits = false, foundDifDecimals = false, first = true;
            Unit unitRef = null;

            int? tableDecimals = null;

            foreach (ITableCell tableCell in SelectedTableValues)
            {
                // Only ITableCellValue cells count. Other cells do not clear `first`.
                ITableCellValue tableCellValue = tableCell as ITableCellValue;

                if (tableCellValue != null)
                {
                    // The first value cell's unit is the reference. Any later unit that differs
                    // under != clears it for good.
                    if (first)
                    {
                        unitRef = tableCellValue.UnitRef;
                    }
                    else if (tableCellValue.UnitRef != unitRef)
                    {
                        unitRef = null;
                        foundDifUnits = true;
                    }
                    
                    // Example: FormatValue 2, 2 keeps 2. The sequence 2, 3 gives null and sets
                    // `foundDifDecimals`, so no later cell can set a value again.
                    if(tableCellValue.FormatValue != tableDecimals && tableDecimals == null && !foundDifDecimals)
                    {
                        tableDecimals = tableCellValue.FormatValue;
                    }
                    else if(tableCellValue.FormatValue != tableDecimals)
                    {
                        tableDecimals = null;
                        foundDifDecimals = true;
                    }
                    first = false;
                }
            }

            // Decimals are set before the unit, and each setter immediately applies its value to
            // the selection.
            TableDecimals = tableDecimals;
            TableSelectedUnit = unitRef;

            // Both Can… properties depend on the selection, so they are raised here.
            OnPropertyChanged("CanChangeDecimals");
            OnPropertyChanged("CanChangeUnit");
        }

        // Setting a value writes it to the selected cells that allow decimals to change. Null
        // leaves the cells alone.
        public int? TableDecimals
        {
            get
            {
                return _tableDecimals;
            }

            set
            {
                _tableDecimals = value;

                OnPropertyChanged("TableDecimals");
                ChangeDecimal();
            }
        }

        // Applies TableSelectedUnit to every selected editable monetary cell whose unit differs. A
        // null unit changes nothing.
        private async Task ChangeUnit()
        {
            if (TableSelectedUnit != null)
            {
                foreach (ITableCell tableCell in SelectedTableValues)
                {
                    ITableCellValue tableCellValue = tableCell as ITableCellValue;

                    if (tableCellValue != null && tableCellValue.Editable && tableCellValue.ElType == XsdType.Monetary && tableCellValue.UnitRef != TableSelectedUnit)
                    {
                        tableCellValue.UnitRef = TableSelectedUnit;
                    }
                }
            }
        }

        // Applies TableDecimals to every selected editable cell that allows decimal changes. A
        // null value changes nothing.
        private async Task ChangeDecimal()
        {
            if (TableDecimals.HasValue)
            {
                int val = TableDecimals.Value;

                foreach (ITableCell tableCell in SelectedTableValues)
                {
                    ITableCellValue tableCellValue = tableCell as ITableCellValue;

                    if (tableCellValue != null && tableCellValue.Editable && tableCellValue.CanChangeDecimals && tableCellValue.FormatValue != val)
                    {
                        tableCellValue.FormatValue = val;
                    }
                }
            }
        }

        // After the user confirms, applies TableSelectedUnit to every editable monetary cell in
        // the whole table, not just the selection.
        private async Task SaveUnit()
        {
            // The prompt reads TableSelectedUnit.Id, so a unit must be selected before this runs.
            if (await SingletonDialogService.AskUser("Установить выбранную единицу измерения " + TableSelectedUnit.Id + " для всех монетарных значений текущей таблицы?"))
            {
                foreach (TableRow row in View)
                {
                    foreach (ITableCell tableCell in row.Values)
                    {
                        ITableCellValue tableCellValue = tableCell as ITableCellValue;

                        if (tableCellValue != null && tableCellValue.Editable && tableCellValue.ElType == XsdType.Monetary && tableCellValue.UnitRef != TableSelectedUnit)
                        {
                            tableCellValue.UnitRef = TableSelectedUnit;
                        }
                    }
                }
            }
        }

        // After the user confirms, applies TableDecimals to every editable cell in the table that
        // allows decimal changes. It does nothing when no decimals value is set.
        private async Task SaveDecimal()
        {
            if (TableDecimals != null)
            {
                if (await SingletonDialogService.AskUser($"Установить значение разрядности равное {TableDecimals} для всех числовых значений текущей таблицы?"))
                {
                    foreach (TableRow row in View)
                    {
                        foreach (ITableCell tableCell in row.Values)
                        {
                            ITableCellValue tableCellValue = tableCell as ITableCellValue;

                            // Cells already at the target value are skipped, so they are not
                            // written again.
                            if (tableCellValue != null && tableCellValue.Editable && tableCellValue.CanChangeDecimals && tableCellValue.FormatValue != TableDecimals)
                            {
                                tableCellValue.FormatValue = TableDecimals.Value;
                            }
                        }
                    }
                }
            }
        }
    }
}
