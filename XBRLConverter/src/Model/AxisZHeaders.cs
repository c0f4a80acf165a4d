/*
 * Builds and tracks the Z-axis selector strip for a table, with one AxisZHeader per Z dimension.
 * Each dimension is shown as a filterable combo box whose selection is bound to that header's
 * SelectedZHeader. When a combo fires its command, the current picks are gathered into an
 * AxisZHeaderCombination; if that differs from the last one, it is stored and announced through
 * the mediator. The same header lists also yield every possible combination through a Cartesian
 * product, so callers can walk all table slices. SetSelectedHeaders pushes a stored combination
 * back into the individual headers by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy.Table;
using Telerik.Windows.Controls;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model
{
    public class AxisZHeaders : TableCellHeader, IEquatable<AxisZHeaders>
    {
        private ObservableCollection<AxisZHeader> _zHeaders = null;
        private AxisZHeaderCombination _selectedZHeaders = null;
        private GalaSoft.MvvmLight.CommandWpf.RelayCommand _selectedZHeadersChangedCommand = null;

        public AxisZHeaders(IXBRLConverterContext context, IDataService data, IDialogService dialog, IMediatorService mediator, IDispatcherService dispatcher) :
            base(context, data, dialog, mediator, dispatcher, TableCellItemTypeEnum.HeaderLeftCorner)
        {
        }

        public ObservableCollection<AxisZHeader> ZHeaders { get => _zHeaders ?? (_zHeaders = new ObservableCollection<AxisZHeader>()); }

        public AxisZHeaderCombination SelectedZHeaders
        {
            get => _selectedZHeaders ?? (_selectedZHeaders = GetSelectedHeaders());
            private set => _selectedZHeaders = value;
        }

        /// <summary>
        /// Returns null when any dimension still has no pick, so callers never get a partial
        /// combination; otherwise entries follow ZHeaders order, which SetSelectedHeaders relies
        /// on.
        /// </summary>
        private AxisZHeaderCombination GetSelectedHeaders()
        {
            AxisZHeaderCombination selectedHeaders;
            // some constraints are missing
            if (ZHeaders.Where(p => p.SelectedZHeader == null).Any())
                selectedHeaders = null;
            else
            {
                selectedHeaders = new AxisZHeaderCombination();
                foreach (AxisZHeader h in ZHeaders)
                    selectedHeaders.AxisZHeaders.Add(h.SelectedZHeader);
            }
            return selectedHeaders;
        }

        /// <summary>
        /// Applies a combination position by position: entry i goes to header i only when header i
        /// offers that value. A combination of different length is ignored entirely, and values
        /// that are not offered leave that header's pick unchanged. The cached SelectedZHeaders is
        /// not updated here.
        /// </summary>
        public void SetSelectedHeaders(AxisZHeaderCombination hc)
        {
            if (ZHeaders.Count != hc.AxisZHeaders.Count)
                return;
            AxisZHeaderCombination selectedHeaders = new AxisZHeaderCombination();
            for (int i = 0; i < hc.AxisZHeaders.Count; i++)
            {
                if (ZHeaders[i].ZHeaders.Contains(hc.AxisZHeaders[i]))
                    ZHeaders[i].SelectedZHeader = hc.AxisZHeaders[i];
            }
        }

        /// <summary>
        /// With no Z dimensions this returns an empty list rather than one empty combination.
        /// Example: dimensions [a, b] and [c] give (a, c) and (b, c); any dimension with no values
        /// gives no combinations.
        /// </summary>
        public List<AxisZHeaderCombination> GetAllHeaderCombinatons()
        {
            List<AxisZHeaderCombination> headerCombinations = new List<AxisZHeaderCombination>();
            if (ZHeaders.Count > 0)
            {
                List<List<AxisZ>> lists = new List<List<AxisZ>>();
                foreach (AxisZHeader zHeader in ZHeaders)
                    lists.Add(new List<AxisZ>(zHeader.ZHeaders));
                headerCombinations = CartesianProduct(lists).Select(p => new AxisZHeaderCombination(p)).ToList();
            }
            return headerCombinations;
        }

        /// <summary>
        /// Folds the sequences, starting from a product that holds one empty sequence, and appends
        /// each item of the next sequence to every partial result. Trace for [[1, 2], [3, 4]]:
        /// start {()}, after the first {(1), (2)}, after the second {(1, 3), (1, 4), (2, 3), (2,
        /// 4)}. The query is evaluated lazily.
        /// </summary>
        public IEnumerable<IEnumerable<T>>
            CartesianProduct<T>(IEnumerable<IEnumerable<T>> sequences)
        {
            IEnumerable<IEnumerable<T>> emptyProduct =
              new[] { Enumerable.Empty<T>() };
            return sequences.Aggregate(
              emptyProduct,
              (accumulator, sequence) =>
                 from acc in accumulator
                 from item in sequence
                 select acc.Concat(new[] { item }));
        }

        public GalaSoft.MvvmLight.CommandWpf.RelayCommand SelectedZHeadersChangedCommand
        {
            get => _selectedZHeadersChangedCommand ?? (_selectedZHeadersChangedCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() =>
                    {
                        // Reads the live picks directly, because SelectedZHeaders would return the
                        // cached value.
                        AxisZHeaderCombination headerCmb = GetSelectedHeaders();
                        // Stores and notifies only on a real change: from nothing to a complete
                        // pick, or from a previous combination to a different one, or to null once
                        // a pick is cleared. When old and new are both null nothing happens.
                        if ((headerCmb != null && _selectedZHeaders == null) ||
                            (_selectedZHeaders != null && !_selectedZHeaders.Equals(headerCmb)))
                        {
                            SelectedZHeaders = headerCmb;
                            _mediator.Notify(MessageType.AzisZSelected, SelectedZHeaders);
                        }
                    }, false));
        }

        /// <summary>
        /// Binding the header's SelectedZHeader to Selector.SelectedValueProperty, which binds
        /// two-way by default, keeps the header in step with the user's choice, and the shared
        /// command then re-evaluates the whole combination.
        /// </summary>
        private RadComboBox GetCB(AxisZHeader h)
        {
            RadComboBox cb = new RadComboBox
            {
                ItemsSource = h.ZHeaders,
                DisplayMemberPath = "Label",
                MinWidth = 100,
                Margin = new System.Windows.Thickness(5, 5, 5, 5),
                IsEditable = true,
                IsFilteringEnabled = true,
                TextSearchMode = TextSearchMode.Contains,
                StaysOpenOnEdit = true,
                OpenDropDownOnFocus = true,
                CanAutocompleteSelectItems = false,
                Command = SelectedZHeadersChangedCommand
            };

            Binding binding = new Binding("SelectedZHeader");
            binding.Source = h;
            BindingOperations.SetBinding(cb, Selector.SelectedValueProperty, binding);
            return cb;
        }

        /// <summary>
        /// Creates the controls inside the dispatcher's Invoke, so they are built on the thread
        /// that service targets; with no Z dimensions the returned WrapPanel is empty.
        /// </summary>
        public Panel GetZHeaderPanel()
        {
            WrapPanel res = null;
            _dispatcher.Invoke(() =>
            {
                res = new WrapPanel();
                if (ZHeaders.Count > 0)
                {
                    Grid mainGrid = new Grid { VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Stretch, DataContext = this };
                    // Index of the first column that holds a Z selector; it moves right past the
                    // label and, when present, the add button.
                    int firstZColumn = 0;
                    ColumnDefinition colDef1 = new ColumnDefinition();
                    colDef1.Width = new GridLength(0, GridUnitType.Auto);
                    mainGrid.ColumnDefinitions.Add(colDef1);
                    TextBlock text = new TextBlock
                    {
                        Text = "Ось Z:",
                        Margin = new Thickness(5, 5, 0, 5),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    mainGrid.Children.Add(text);
                    Grid.SetColumn(text, 0);
                    Grid.SetRow(text, 0);
                    firstZColumn = 1;
                    // A corner-wide add button appears only when an open aspect name is set; it
                    // takes column 1 and pushes the selectors to start at column 2.
                    if (!string.IsNullOrEmpty(ChildNodeOpenAspectName))
                    {
                        ColumnDefinition colDef2 = new ColumnDefinition();
                        colDef2.Width = new GridLength(0, GridUnitType.Auto);
                        mainGrid.ColumnDefinitions.Add(colDef2);
                        Button butMem = base.CreateAddButton(this.AddAspectValueCommand, Taxonomy.Table.Axis.Z, new Thickness(0, 5, 5, 5));
                        butMem.Margin = new Thickness(5, 2, 5, 2);
                        mainGrid.Children.Add(butMem);
                        Grid.SetColumn(butMem, firstZColumn);
                        Grid.SetRow(butMem, 0);
                        firstZColumn++;
                    }
                    // Each selector column gets an equal star share: with 4 dimensions each weight
                    // is 25, so they split the remaining width evenly.
                    double width = 100.0 / ZHeaders.Count;
                    for (int i = 0; i < ZHeaders.Count; i++)
                    {
                        AxisZHeader h = ZHeaders[i];
                        ColumnDefinition colDef = new ColumnDefinition();
                        colDef.Width = new GridLength(width, GridUnitType.Star);
                        mainGrid.ColumnDefinitions.Add(colDef);
                        // Headers with an open aspect get a nested grid that pairs the combo with
                        // their own add button in the same column.
                        if (!string.IsNullOrEmpty(h.ChildNodeOpenAspectName))
                        {
                            Grid grid = new Grid { VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Stretch, DataContext = this };
                            ColumnDefinition innerColDef1 = new ColumnDefinition();
                            innerColDef1.Width = new GridLength(90, GridUnitType.Star);
                            ColumnDefinition innerColDef2 = new ColumnDefinition();
                            innerColDef2.Width = new GridLength(0, GridUnitType.Auto);
                            grid.ColumnDefinitions.Add(innerColDef1);
                            grid.ColumnDefinitions.Add(innerColDef2);
                            RowDefinition rowDef = new RowDefinition();
                            grid.RowDefinitions.Add(rowDef);
                            RadComboBox cb = GetCB(h);
                            grid.Children.Add(cb);
                            Grid.SetColumn(cb, 0);
                            Grid.SetRow(cb, 0);
                            Button butMem = base.CreateAddButton(h.AddAspectValueCommand, Taxonomy.Table.Axis.Z, new Thickness(0, 5, 5, 5));
                            grid.Children.Add(butMem);
                            Grid.SetColumn(butMem, 1);
                            Grid.SetRow(butMem, 0);
                            mainGrid.Children.Add(grid);
                            Grid.SetColumn(grid, i + firstZColumn);
                            Grid.SetRow(grid, 0);
                        }
                        else
                        {
                            RadComboBox cb = GetCB(h);
                            // The last combo loses its right margin so the strip ends flush with
                            // the grid edge.
                            if (i == ZHeaders.Count - 1)
                                cb.Margin = new System.Windows.Thickness(cb.Margin.Left, cb.Margin.Top, 0, cb.Margin.Bottom);
                            Grid.SetColumn(cb, i + firstZColumn);
                            Grid.SetRow(cb, 0);
                            mainGrid.Children.Add(cb);
                        }
                    }
                    res.Children.Add(mainGrid);
                }
            });
            return res;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AxisZHeaders);
        }

        /// <summary>
        /// Equal when both hold the same number of dimensions, each dimension at the same position
        /// has the same number of values, and every value on this side is contained in the matching
        /// dimension of the other. Selected values are not compared.
        /// </summary>
        public bool Equals(AxisZHeaders other)
        {
            if (other != null)
            {
                if (this.ZHeaders.Count != other.ZHeaders.Count)
                    return false;
                // dame broj headera po zHeaders
                for (int i = 0; i < this.ZHeaders.Count; i++)
                {
                    if (this.ZHeaders[i].ZHeaders.Count != other.ZHeaders[i].ZHeaders.Count)
                        return false;
                }
                // da li svi zheaderi postoje u other
                for (int i = 0; i < this.ZHeaders.Count; i++)
                {
                    for (int j = 0; j < this.ZHeaders[i].ZHeaders.Count; j++)
                        if (!other.ZHeaders[i].ZHeaders.Contains(this.ZHeaders[i].ZHeaders[j]))
                            return false;
                }
            }
            else
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return -401928386 + EqualityComparer<ObservableCollection<AxisZHeader>>.Default.GetHashCode(_zHeaders);
        }
    }
}
