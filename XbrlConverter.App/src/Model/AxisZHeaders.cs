/*
 * Manages all Z-axis headers of a table, each offering a list of AxisZ values. It builds the
 * selector panel with one combo box per header and enumerates every combination of header values.
 * It also tracks the combination currently chosen. When a combo box changes,
 * SelectedZHeadersChangedCommand recomputes the selection, stores it in SelectedZHeaders and sends
 * AxisZSelectedMessage only if the combination actually changed. Header order is positional:
 * SetSelectedHeaders, GetSelectedHeaders and Equals all pair headers by index.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.App.Messages;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
    public class AxisZHeaders : TableCellHeader, IEquatable<AxisZHeaders>
    {
        private System.Collections.ObjectModel.ObservableCollection<AxisZHeader> _zHeaders;

        public AxisZHeaders(IXBRLConverterContext context, IDataService data, IDialogService dialog, IDispatcherService dispatcher, bool processMessages)
            : base(context, data, dialog, dispatcher, TableCellItemTypeEnum.HeaderLeftCorner, processMessages) 
        {
            
        }
        /// <summary>
        /// Created on first read, so it is never null for callers.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AxisZHeader> ZHeaders
        {
            get
            {               
                if (_zHeaders == null)
                {
                    _zHeaders = new System.Collections.ObjectModel.ObservableCollection<AxisZHeader>();                    
                }
                return _zHeaders;
            }
        }
       
        private AxisZHeaderCombination _selectedZHeaders; 
        /// <summary>
        /// Computed lazily on first read. A null result is not kept, because the null check
        /// recomputes it on the next read. Once a full combination is stored, only the change
        /// command replaces it.
        /// </summary>
        public AxisZHeaderCombination SelectedZHeaders
        {
            get
            {
                if (_selectedZHeaders == null)
                {                    
                    _selectedZHeaders = GetSelectedHeaders();                   
                }
                return _selectedZHeaders;
            }
            private set
            {
                _selectedZHeaders = value; 
            }
        }

        /// <summary>
        /// Null as soon as any header lacks a selection; otherwise one AxisZ per header in header
        /// order. With no headers at all it returns an empty combination, not null.
        /// </summary>
        private AxisZHeaderCombination GetSelectedHeaders()
        {
            var notSelectedHeaders = ZHeaders.Where(p => p.SelectedZHeader == null);
            if (notSelectedHeaders.Any())
            {
                return null;
            }
            var selectedHeaders = new AxisZHeaderCombination();
            foreach (var item in ZHeaders)
            {
                selectedHeaders.AxisZHeaders.Add(item.SelectedZHeader);
            }
            return selectedHeaders;
        }
        /// <summary>
        /// Ignored when the header counts differ. Each value is applied to the header at the same
        /// index only if that header offers it; otherwise that header keeps its current selection.
        /// </summary>
        public void SetSelectedHeaders(AxisZHeaderCombination hc)
        {
            if (ZHeaders.Count != hc.AxisZHeaders.Count) return;
            for (int i = 0; i < hc.AxisZHeaders.Count; i++)
            {                
                if(ZHeaders[i].ZHeaders.Contains(hc.AxisZHeaders[i]))
                {
                    ZHeaders[i].SelectedZHeader = hc.AxisZHeaders[i];
                }
            }
        }
        public List<AxisZHeaderCombination> GetAllHeaderCombinatons()
        {
            var res = new List<AxisZHeaderCombination>();
            // This early return matters because folding zero sequences in CartesianProduct yields
            // one empty product, which would otherwise become a single empty combination.
            if (ZHeaders.Count == 0) { return res; }
            var q = new List<List<AxisZ>>();
            foreach (AxisZHeader h in ZHeaders)
            {
                q.Add(new List<AxisZ>(h.ZHeaders));
            }

            // Headers with 2 and 3 choices give 2 × 3 = 6 combinations, each listing values in
            // header order.
            return CartesianProduct<AxisZ>(q).Select(p => new AxisZHeaderCombination(p)).ToList();
        }
        /// <summary>
        /// Folds the sequences starting from one empty tuple. Each step extends every partial tuple
        /// with each item of the next sequence. For [[a, b], [c]] this gives [a, c] and [b, c]. Any
        /// empty sequence makes the whole result empty, and evaluation is deferred until
        /// enumerated.
        /// </summary>
        public IEnumerable<IEnumerable<T>> CartesianProduct<T>(IEnumerable<IEnumerable<T>> sequences)
        {
            IEnumerable<IEnumerable<T>> emptyProduct = new[] { Enumerable.Empty<T>() };

            return sequences.Aggregate(
              emptyProduct,
              (accumulator, sequence) =>
                  from acc in accumulator
                  from item in sequence
                  select acc.Concat(new[] { item }));
        }

        private RelayCommand _selectedZHeadersChangedCommand;
        public RelayCommand SelectedZHeadersChangedCommand
        {
            get
            {
                if (_selectedZHeadersChangedCommand == null)
                {
                    _selectedZHeadersChangedCommand = new RelayCommand(() =>
                    {
                        var h = GetSelectedHeaders();
                        // && binds tighter than ||. The message is sent when a full selection
                        // first appears, or when a stored one is replaced by a different one or by
                        // null. Nothing is sent while both are null or the combination is equal.
                        if (h != null && _selectedZHeaders == null ||
                            _selectedZHeaders != null && !_selectedZHeaders.Equals(h))
                        {
                            SelectedZHeaders = h;
                            WeakReferenceMessenger.Default.Send(new AxisZSelectedMessage());
                        }
                    });                    
                }
                return _selectedZHeadersChangedCommand;
            }
        }

        /// <summary>
        /// Shows the header's AxisZ values by their Label and binds SelectedValue to the header's
        /// SelectedZHeader. Any change of selection routes through the shared command so that the
        /// combined selection stays in step.
        /// </summary>
        private ComboBox GetCB(AxisZHeader h)
        {
            ComboBox cb = new ComboBox();
            cb.ItemsSource = h.ZHeaders;
            cb.DisplayMemberBinding = new Binding("Label");
            cb.MinWidth = 100;
            cb.Margin = new Thickness(5, 5, 5, 5);
            cb.IsTextSearchEnabled = true;
            cb.HorizontalAlignment = HorizontalAlignment.Stretch;
            
            Binding bind = new Binding("SelectedZHeader");            
            bind.Source = h;

            cb.Bind(ComboBox.SelectedValueProperty, bind);

            cb.SelectionChanged += (s, v) =>
            {
                SelectedZHeadersChangedCommand.Execute(null);                
            };
            return cb;
        }
        
        /// <summary>
        /// Controls are created inside the dispatcher call, and the result is returned after that
        /// call. With no headers the returned WrapPanel is empty.
        /// </summary>
        public Panel GetZHeaderPanel()
        {
            WrapPanel res = null;
            _dispatcher.Invoke(() =>
            {
                res =  new WrapPanel();

                if (ZHeaders.Count > 0)
                {
                    var m = new Grid();                    
                    m.VerticalAlignment = VerticalAlignment.Top;
                    m.HorizontalAlignment = HorizontalAlignment.Stretch;
                    m.DataContext = this;
                    
                    // Column 0 holds the text label and sizes to content.
                    m.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                    Control cm = new TextBlock() { Text = "Ось Z:", Margin = new Thickness(5, 5, 0, 5), VerticalAlignment = VerticalAlignment.Center };
                    m.Children.Add(cm);
                    Grid.SetColumn(cm, 0);
                    Grid.SetRow(cm, 0);

                    // Index of the first header column; it becomes 2 when the add-aspect button
                    // takes column 1.
                    int nsCount = 1;

                    // The table-level add button appears only when the package is opened in
                    // package mode and this node has an open aspect name.
                    if (_data.Package.OpenMode == OpenModeEnum.package && !string.IsNullOrEmpty(ChildNodeOpenAspectName))
                    {
                        m.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                        Control bm = CreateAddButton(AddAspectValueCommand, Axis.z, new Thickness(0, 5, 5, 5));
                        bm.Margin = new Thickness(5, 2, 5, 2);
                        m.Children.Add(bm);
                        Grid.SetColumn(bm, nsCount);
                        Grid.SetRow(bm, 0);
                        
                        nsCount++;
                    }

                    // Star widths are relative, so every header column gets an equal share; with 4
                    // headers each weighs 25.
                    double w = 100.0 / ZHeaders.Count;

                    for (int i = 0; i < ZHeaders.Count; i++)
                    {
                        AxisZHeader h = ZHeaders[i];

                        m.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(w, GridUnitType.Star) });

                       
                        // In package mode a header with its own open aspect name gets a nested
                        // grid holding its combo box and its own add button.
                        if (_data.Package.OpenMode == OpenModeEnum.package && !string.IsNullOrEmpty(h.ChildNodeOpenAspectName))
                        {
                            Grid g = new Grid();                            
                            g.VerticalAlignment = VerticalAlignment.Top;
                            g.HorizontalAlignment = HorizontalAlignment.Stretch;
                            g.DataContext = this;


                            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Star) });
                            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                            g.RowDefinitions.Add(new RowDefinition());
                            
                            var cb = GetCB(h);
                            g.Children.Add(cb);
                            Grid.SetColumn(cb, 0);
                            Grid.SetRow(cb, 0);

                            Control bm = CreateAddButton(h.AddAspectValueCommand, Axis.z, new Thickness(0, 5, 5, 5));
                            g.Children.Add(bm);
                            Grid.SetColumn(bm, 1);
                            Grid.SetRow(bm, 0);
                           
                            m.Children.Add(g);
                            Grid.SetColumn(g, i + nsCount);
                            Grid.SetRow(g, 0);
                             
                        }
                        else
                        {                           
                            var cb = GetCB(h);
                            // The last combo box loses its right margin so that it lines up with
                            // the panel edge.
                            if (i == ZHeaders.Count - 1)
                            {
                                cb.Margin = new Thickness(cb.Margin.Left, cb.Margin.Top, 0, cb.Margin.Bottom);
                            }
                            Grid.SetColumn(cb, i + nsCount);
                            Grid.SetRow(cb, 0);
                            m.Children.Add(cb);
                        }
                    }
                    res.Children.Add(m);
                }
            });
            return res;
        }
        public override bool Equals(object obj)
        {                        
            return Equals(obj as AxisZHeaders);
        }
        
        /// <summary>
        /// Headers are compared by position and must have the same count and the same number of
        /// values. Each value of a header must also occur in the header at the same index of the
        /// other object; order inside a header does not matter.
        /// </summary>
        public bool Equals(AxisZHeaders other)
        {
            if (other is not null)
            {
                if (ZHeaders.Count != other.ZHeaders.Count)
                {
                    return false;
                }
                for (int i = 0; i < ZHeaders.Count; i++)
                {
                    if (ZHeaders[i].ZHeaders.Count != other.ZHeaders[i].ZHeaders.Count)
                        return false;
                }

                for (int i = 0; i < ZHeaders.Count; i++)
                {
                    for (int j = 0; j < ZHeaders[i].ZHeaders.Count; j++)
                    {
                        if (!other.ZHeaders[i].ZHeaders.Contains(ZHeaders[i].ZHeaders[j]))
                        {
                            return false;
                        }
                    }
                }
            }
            else
                return false;

            return true;
        }

        public override int GetHashCode()
        {            
            return -401928386 + EqualityComparer<System.Collections.ObjectModel.ObservableCollection<AxisZHeader>>.Default.GetHashCode(_zHeaders);
        }
    }
}
