/*
 * Models one header cell of a table grid built with Avalonia. It keeps the header's metadata
 * (name, text, constraints, open-aspect names, tree level, flags) and builds its grid column or
 * column group on first access, on the UI thread. Parent groups are built before child groups, and
 * each child is linked under its parent. Commands open a dialog to add a value for an open aspect
 * on the X, Y or Z axis. They can also delete a tuple found by IdOpenAspectNode in the data
 * package. Both paths read the shared MainViewModel from the Ioc container and the package held by
 * IDataService.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using XbrlConverter.App.Grid;
using XbrlConverter.App.Messages;
using XbrlConverter.App.UIDialogs.AddOpenAspectDlg;
using XbrlConverter.App.UIDialogs.AddOpenAspectPeriodDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using TaxonomyReader;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Serves both as a tree header and as an ITableCell, so cell-only members such as Editable,
    /// HasComments and EnumItem answer with fixed values and ignore assignments.
    /// </summary>
    public class TableCellHeader: ObservableRecipient, IDisposable, ITableCellHeader, ITableCell
    {
        /// <summary>
        /// Services handed in by the constructor; they are never reassigned afterwards.
        /// </summary>
        protected IDialogService _dialog;
        protected IDataService _data;
        protected IDispatcherService _dispatcher;
        protected IXBRLConverterContext _context;

        /// <summary>
        /// Copied into IsActive by the constructor, which decides whether OnActivated registers the
        /// search-cancel handler.
        /// </summary>
        protected bool _processMessages;

        private bool isDisposed = false;
        /// <summary>
        /// Cached column, built once by the Column getter; Dispose resets it, so a later read
        /// builds a fresh column.
        /// </summary>
        private GridViewDataColumn _column;
        private GridViewColumnGroup _columnGroup;
        private string _tooltip;
        /// <summary>
        /// Null until ShowToolTip is first read; the result is then cached for the object's
        /// lifetime.
        /// </summary>
        private bool? _showTooltip;

        /// <summary>
        /// Each command is created on first read of its property and the same instance is returned
        /// afterwards.
        /// </summary>
        private RelayCommand _addXAspectValueCommand;
        private RelayCommand _addYAspectValueCommand;
        private RelayCommand _addZAspectValueCommand;
        private AsyncRelayCommand<Axis> _addAspectValueCommand;
        private AsyncRelayCommand _delAspectValueCommand;

        /// <summary>
        /// Stops all messenger deliveries to this object and empties the constraint lists in place.
        /// Any caller that holds the same list instances through the setters also sees them
        /// emptied. Column and group caches are reset rather than disposed.
        /// </summary>
        public void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);

            Constraints.Clear();
            OpenNodeConstraints.Clear();
            _column = default;
            _columnGroup = default;
            isDisposed = true;
        }

        /// <summary>
        /// Column group headers bind their TextBox alignment to this property. RC-code headers on X
        /// or Y are centred, and every other header type is left-aligned.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get
            {
                if (ItemType == TableCellItemTypeEnum.HeaderRcCodeX || ItemType == TableCellItemTypeEnum.HeaderRcCodeY)
                    return TextAlignment.Center;
                return TextAlignment.Left;
            }
        }

        /// <summary>
        /// The header type is fixed here because ItemType has no setter. It selects the alignment,
        /// which column-group layout is used and how DelAspectValue resolves its axis.
        /// </summary>
        public TableCellHeader(IXBRLConverterContext context, IDataService data, IDialogService dialog, IDispatcherService dispatcher, TableCellItemTypeEnum headerType, bool processMessages = false)
        {
            _dialog = dialog;
            _data = data;
            _dispatcher = dispatcher;
            _context = context;
            _itemType = headerType;

            _processMessages = processMessages;
            // Setting IsActive to true on an ObservableRecipient calls OnActivated. With
            // processMessages false, no handler is registered and FoundCellId only changes through
            // its setter.
            IsActive = processMessages;
        }

        protected override void OnActivated()
        {
            // The handler receives the recipient as r, so the lambda captures nothing. Clearing
            // FoundCellId raises change notifications for both FoundCellId and HasFoundCellId.
            WeakReferenceMessenger.Default.Register<TableCellHeader, TableSearchCanceledMessage>(this, (r, m) =>
            {
                r.FoundCellId = string.Empty;
            });
        }

        /// <summary>
        /// Both lists start empty rather than null, so Dispose can call Clear unless a setter has
        /// replaced them with null.
        /// </summary>
        private List<constrainttype> _constraints = new List<constrainttype>();
        private List<constrainttype> _openNodeConstraints = new List<constrainttype>();

        /// <summary>
        /// Reachable only through the private FormatType property.
        /// </summary>
        private FormatTypeEnum _formatType = FormatTypeEnum.Decimals;
        /// <summary>
        /// Default element type, exposed read-only through ElType.
        /// </summary>
        public TaxonomyReader.XsdType _eltype = TaxonomyReader.XsdType._string;

        
        /// <summary>
        /// Dispatcher.UIThread.Invoke runs the builder synchronously, so the column is created on
        /// the UI thread even when read from a worker thread. Reading Parent?.ColumnGroup first
        /// forces the parent's group to exist.
        /// </summary>
        public GridViewDataColumn Column
        {
            get
            {
                if (_column == null)
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        _column = CreateColumn(Name, Value, Parent?.ColumnGroup);
                    });
                }
                return _column;
            }
        }

        /// <summary>
        /// Same lazy pattern as Column. Building a group reads the parent's ColumnGroup, so a whole
        /// chain of ancestors is built top-down on first access. The new group is then added to the
        /// parent's ChildGroups, so sibling order follows the order in which siblings are first
        /// read.
        /// </summary>
        public GridViewColumnGroup ColumnGroup
        {
            get
            {
                if (_columnGroup == null)
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        _columnGroup = CreateColumnGroup(Name, Value, Parent?.ColumnGroup);
                    });
                }
                return _columnGroup;
            }
        }

        private string GetTooltip()
        {
            return "";
        }

        /// <summary>
        /// The ??= idiom caches the first non-null tooltip. With an empty tooltip, ShowToolTip
        /// evaluates IsNullOrWhiteSpace("") and caches false.
        /// </summary>
        public string ToolTip => _tooltip ?? (_tooltip = GetTooltip());
        public bool ShowToolTip => (_showTooltip ?? (_showTooltip = !string.IsNullOrWhiteSpace(ToolTip))).Value;

        /// <summary>
        /// Each axis-specific command forwards to AddAspectValueCommand with a fixed Axis. Execute
        /// starts the async work and returns without waiting for the dialog to close.
        /// </summary>
        public RelayCommand AddXAspectValueCommand => _addXAspectValueCommand ?? (_addXAspectValueCommand = new RelayCommand(() =>
            AddAspectValueCommand.Execute(Axis.X)));

        public RelayCommand AddYAspectValueCommand => _addYAspectValueCommand ?? (_addYAspectValueCommand = new RelayCommand(() =>
            AddAspectValueCommand.Execute(Axis.Y)));

        public RelayCommand AddZAspectValueCommand => _addZAspectValueCommand ?? (_addZAspectValueCommand = new RelayCommand(() =>
            AddAspectValueCommand.Execute(Axis.Z)));

        /// <summary>
        /// An empty string means no search hit is attached to this header, which is what
        /// HasFoundCellId tests.
        /// </summary>
        private string _foundCellId = string.Empty;

        /// <summary>
        /// Opens one of two dialogs to add an open-aspect value. Z headers may exist with none
        /// selected; then every axis except Z is refused with an error message. For example, with
        /// three Z combinations, SelectedZHeaders null and axis Y, the error is shown and no dialog
        /// opens. With ZHeaders null, the comparison sees null &gt; 0, which is false, so the check
        /// passes.
        /// </summary>
        public AsyncRelayCommand<Axis> AddAspectValueCommand => _addAspectValueCommand ?? (_addAspectValueCommand = new AsyncRelayCommand<Axis>(async axis =>
        {
            // Requires a registered MainViewModel whose SelectedTable is set, because both
            // branches read model.SelectedTable.Role without a null check.
            var model = Ioc.Default.GetService<MainViewModel>();

            if (model.ZHeaders?.ZHeaders.Count > 0 && model.ZHeaders.SelectedZHeaders == null && axis != Axis.Z)
            {
                await _dialog.ShowError("Для ввода кортежей необходимо ввести значение Z оси.");
                return;
            }
    
            // A "period" aspect uses the dedicated period dialog. That branch passes no aspect
            // name and no filter, whatever the axis.
            if (ChildNodeOpenAspectName == "period")
            {
                var dialog = _dialog.CreateDialogWindow<AddOpenAspectPeriodControlViewModel>();
                dialog.TableUri = model.SelectedTable.Role;
                dialog.Axistype = axis;
                // The top-left corner cell is not a header of either axis, so the dialog receives
                // no parent header.
                if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner) // пустое поле в верхнем левом углу
                {
                    dialog.ParentHeader = null;
                }
                else
                {
                    dialog.ParentHeader = this;
                }
                // AxisZ is null when there is no Z header list or the list is empty; otherwise it
                // is the selected combination. That selection can be null only for axis Z, because
                // the guard above returned for the other axes.
                dialog.AxisZ = model.ZHeaders == null ? null : model.ZHeaders?.ZHeaders.Count == 0 ? null : model.ZHeaders.SelectedZHeaders;

                // The main view model is passed as the dialog owner, and the command stays running
                // until the dialog closes.
                await _dialog.ShowDialogWindow((INotifyPropertyChanged)model, dialog);
            }
            else
            {
                var dialog = _dialog.CreateDialogWindow<AddOpenAspectControlViewModel>();
                dialog.TableUri = model.SelectedTable.Role;
                // Only X uses the X-specific aspect name; Y and Z both use
                // ChildNodeOpenAspectName, not ChildNodeOpenAspectNameY.
                if (axis == Axis.X)
                    dialog.AspectName = ChildNodeOpenAspectNameX;
                else
                    dialog.AspectName = ChildNodeOpenAspectName;
                dialog.Axistype = axis;
                if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner) // пустое поле в верхнем левом углу
                {
                    dialog.ParentHeader = null;
                }
                else
                {
                    dialog.ParentHeader = this;
                }
                dialog.AxisZ = model.ZHeaders == null ? null : model.ZHeaders?.ZHeaders.Count == 0 ? null : model.ZHeaders.SelectedZHeaders;
                // The general dialog also receives the current filter from the data service.
                dialog.Filter = _data.Filter;

                await _dialog.ShowDialogWindow((INotifyPropertyChanged)model, dialog);
            }
        }));

        /// <summary>
        /// Removes the tuple entry whose id is IdOpenAspectNode and can first clear its table data
        /// and re-parent its data-entry tuple. An axis argument of Z returns at once. The header's
        /// own ItemType then overrides the axis. For example, DelAspectValueCommand passes Y, but a
        /// HeaderX cell searches X tuples. Other header types keep the argument.
        /// </summary>
        public void DelAspectValue(Axis axis, bool delTableData = false, TableLinkbase table = null, bool setParentTupleForDE = false )
        {
            if (axis == Axis.Z)
            {
                return;
            }

            var axistype = axis;
            if (ItemType == TableCellItemTypeEnum.HeaderX)
                axistype = Axis.X;
            else if (ItemType == TableCellItemTypeEnum.HeaderY)
                axistype = Axis.Y;
            else if (ItemType == TableCellItemTypeEnum.HeaderZ)
                axistype = Axis.Z;

            // удаляем кортеж с данными
            var model = Ioc.Default.GetService<MainViewModel>();
            // Requires SelectedTable to be set; tuples are looked up by this table role.
            var tableUri = model.SelectedTable.Role;
            // Same rule as the dialog's AxisZ: null when there are no Z headers or the list is
            // empty, otherwise the current selection.
            AxisZHeaderCombination axisZ = null;
            if (model.ZHeaders != null)
                axisZ = model.ZHeaders.ZHeaders.Count == 0 ? null : model.ZHeaders.SelectedZHeaders;


            // Takes the first tuple on the resolved axis whose Z combination matches. Two null
            // combinations match. A non-null combination is compared with Equals against axisZ. A
            // tuple with a null AxisZ never matches a non-null axisZ.
            var tuple = _data.Package.GetTuplesForTable(tableUri).FirstOrDefault(p => ((p.AxisZ == null && axisZ == null && p.Axistype == axistype) || (p.Axistype == axistype && p.AxisZ != null && (p.AxisZ?.Equals(axisZ) ?? false))));
            // Without a matching tuple the method returns quietly, before the id check, so an
            // empty id raises nothing in this case.
            if (tuple == null)
                return;

            // Every following step addresses data by this id, so an empty id stops the deletion
            // with an exception before anything is changed.
            if (string.IsNullOrEmpty(IdOpenAspectNode))
                throw new Exception("Обнаружен пустой идентификатор у AspectNode");

            // When delTableData is true, table must be non-null because it is dereferenced
            // directly; its default is null.
            if (delTableData)  // removing data for this row
                table.ClearDataByOpenAspectNodeId(IdOpenAspectNode);
            
            // Re-parenting runs before DelTuplesById, and deletion is the last step.
            if (setParentTupleForDE)
                tuple.SetTupleParentForDataEntryById(IdOpenAspectNode);

            tuple.DelTuplesById(IdOpenAspectNode);
        }

        /// <summary>
        /// Asks for confirmation; on yes it deletes on the Y axis with data clearing and
        /// re-parenting, using the service's current table. The deleted message is sent even if no
        /// tuple matched. If DelAspectValue throws for an empty id, the exception ends the command
        /// and no message is sent.
        /// </summary>
        public AsyncRelayCommand DelAspectValueCommand => _delAspectValueCommand ?? (_delAspectValueCommand = new AsyncRelayCommand(async () =>
        {
            if (await _dialog.AskUser("Удалить кортеж и связанные с ним данные?"))
            {
                DelAspectValue(Axis.Y, true, _data.Table, true); // Keyed member row of a tuple can only be one dimensional
                WeakReferenceMessenger.Default.Send(new TableTupleDeletedMessage());
            }
        }));

        /// <summary>
        /// Builds a plus-image button with the grid-cell button style. It gets no visibility
        /// binding, so it stays visible unless a caller hides it. Each call opens the asset and
        /// creates a new Bitmap.
        /// </summary>
        protected virtual Button CreateAddButtonXY(ICommand command, object commandParameter, Thickness margin)
        {
            var image = new Bitmap(AssetLoader.Open(new Uri("avares://XbrlConverter.App/Assets/Images/Plus.png")));
            var addBtnImage = new Image()
            {
                Source = image,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Stretch = Stretch.None
            };
            var addButton = new Button()
            {
                Margin = margin,
                Content = addBtnImage,
                DataContext = this
            };
            addButton.Classes.Add("dataGridCellButton");
            addButton.Command = command;
            addButton.CommandParameter = commandParameter;
            return addButton;
        }

        /// <summary>
        /// Same plus button as CreateAddButtonXY, but IsVisible is bound to
        /// HasChildNodeOpenAspectName on this header. The binding only carries the starting value,
        /// because this class raises no change notification for that property.
        /// </summary>
        protected virtual Button CreateAddButton(ICommand command, object commandParameter, Thickness margin)
        {
            var image = new Bitmap(AssetLoader.Open(new Uri("avares://XbrlConverter.App/Assets/Images/Plus.png")));
            var addBtnImage = new Image()
            {
                Source = image,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Stretch = Stretch.None
            };
            var addButton = new Button()
            {
                Margin = margin,
                Content = addBtnImage,
                DataContext = this
            };
            addButton.Classes.Add("dataGridCellButton");
            addButton.Command = command;
            addButton.CommandParameter = commandParameter;
            // Callers in the XY layouts then assign IsVisible from the axis-specific aspect name.
            addButton.Bind(Button.IsVisibleProperty, new Binding("HasChildNodeOpenAspectName") { Source = this });
            return addButton;
        }

        /// <summary>
        /// Minus-image button whose visibility is bound to IsOpenAspectNode, so only headers
        /// created for an open-aspect value show it.
        /// </summary>
        protected virtual Button CreateDelButton(ICommand command, object commandParameter, Thickness margin)
        {
            var image = new Bitmap(AssetLoader.Open(new Uri("avares://XbrlConverter.App/Assets/Images/Minus.png")));
            var addBtnImage = new Image()
            {
                Source = image,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Stretch = Stretch.None
            };
            var addButton = new Button()
            {
                Margin = margin,
                Content = addBtnImage,
                DataContext = this
            };
            addButton.Classes.Add("dataGridCellButton");
            addButton.Command = command;
            addButton.CommandParameter = commandParameter;
            addButton.Bind(Button.IsVisibleProperty, new Binding("IsOpenAspectNode") { Source = this });
            return addButton;
        }

        /// <summary>
        /// Builds a data column bound to UiValue. In package mode with an open X or Y child aspect,
        /// the header is a three-cell grid: Y add button, read-only text, X add button. Otherwise
        /// the header is a plain wrapping TextBlock. The column is linked to its group by the
        /// parent group's name.
        /// </summary>
        private GridViewDataColumn CreateColumnXY(string name, string header, GridViewColumnGroup parentGroup)
        {
            var column = new CustomGridViewDataColumn
            {
                ObjectMemberBinding = "UiValue",
                Name = name
            };
            if (_data.Package.OpenMode == OpenModeEnum.package
                && (!string.IsNullOrEmpty(ChildNodeOpenAspectNameX) || !string.IsNullOrEmpty(ChildNodeOpenAspectNameY)))
            {
                var xyHeaderGrid = new Grid()
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    DataContext = this
                };
                var gridColumn1a = new ColumnDefinition();
                // With GridUnitType.Auto the numeric value has no effect; all three columns size
                // to their content.
                gridColumn1a.Width = new GridLength(10, GridUnitType.Auto);
                var gridColumn2a = new ColumnDefinition();
                gridColumn2a.Width = new GridLength(90, GridUnitType.Auto);
                var gridColumn3a = new ColumnDefinition();
                gridColumn3a.Width = new GridLength(10, GridUnitType.Auto);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn1a);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn2a);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn3a);
                var rowa1 = new RowDefinition();
                xyHeaderGrid.RowDefinitions.Add(rowa1);

                var addButton1a = CreateAddButton(AddAspectValueCommand, Axis.Y, new Thickness(5, 0, 0, 0));
                // Each add button is shown only when its own axis has an open child aspect, so a
                // header open on X alone shows just the right-hand button.
                addButton1a.IsVisible = !string.IsNullOrEmpty(ChildNodeOpenAspectNameY);
                Avalonia.Controls.ToolTip.SetTip(addButton1a, "Добавить значение открытой оси Y (левый боковик таблицы)");
                xyHeaderGrid.Children.Add(addButton1a);
                Grid.SetColumn(addButton1a, 0);
                Grid.SetRow(addButton1a, 0);

                // A read-only, borderless, transparent TextBox shows the header text so it can be
                // selected while remaining uneditable.
                var headerTextBlocka = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent,
                };
                xyHeaderGrid.Children.Add(headerTextBlocka);
                Grid.SetColumn(headerTextBlocka, 1);
                Grid.SetRow(headerTextBlocka, 0);

                var addButton2a = CreateAddButton(AddAspectValueCommand, Axis.X, new Thickness(5, 0, 0, 0));
                addButton2a.IsVisible = !string.IsNullOrEmpty(ChildNodeOpenAspectNameX);
                Avalonia.Controls.ToolTip.SetTip(addButton2a, "Добавить значение открытой оси X (шапка таблицы)");
                xyHeaderGrid.Children.Add(addButton2a);
                Grid.SetColumn(addButton2a, 2);
                Grid.SetRow(addButton2a, 0);

                column.Header = xyHeaderGrid;
            }
            else
            {
                var headerTextBlock = new TextBlock()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    DataContext = this
                };
                column.Header = headerTextBlock;
            }

            column.ColumnGroupName = parentGroup?.Name;
            return column;
        }

        /// <summary>
        /// The column header content is the header object itself; the name, header and parentGroup
        /// arguments do not change the result.
        /// </summary>
        private GridViewDataColumn CreateColumn(string name, string header, GridViewColumnGroup parentGroup)
        {
            var column = new CustomGridViewDataColumn
            {
                Header = this,
            };
            return column;
        }

        /// <summary>
        /// Group header for the top-left corner cell. Its layout mirrors CreateColumnGroup, but a Y
        /// add button sits on the left and an X add button on the right, with no delete button.
        /// </summary>
        private GridViewColumnGroup CreateColumnGroupXY(string name, string header, GridViewColumnGroup parentGroup)
        {
            var group = new GridViewColumnGroup
            {
                Name = name
            };

            // The button layout is used only in package mode, and only when this node has an open
            // child aspect or is itself an open-aspect value.
            if (_data.Package.OpenMode == OpenModeEnum.package
                && (!string.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode))
            {
                var xyHeaderGrid = new Grid()
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    DataContext = this
                };
                var gridColumn1 = new ColumnDefinition();
                // As the only Star column, the first column takes all remaining width, pushing the
                // text and X button to the right.
                gridColumn1.Width = new GridLength(10, GridUnitType.Star);
                var gridColumn2 = new ColumnDefinition();
                gridColumn2.Width = new GridLength(90, GridUnitType.Auto);
                var gridColumn3 = new ColumnDefinition();
                gridColumn3.Width = new GridLength(10, GridUnitType.Auto);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn1);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn2);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn3);
                var row1 = new RowDefinition();
                xyHeaderGrid.RowDefinitions.Add(row1);

                // Visibility follows the axis-specific names, as in CreateColumnXY.
                var addButton1 = CreateAddButton(AddAspectValueCommand, Axis.Y, new Thickness(5, 0, 0, 0));
                addButton1.IsVisible = !string.IsNullOrEmpty(ChildNodeOpenAspectNameY);
                Avalonia.Controls.ToolTip.SetTip(addButton1, "Добавить значение открытой оси Y (левый боковик таблицы)");
                xyHeaderGrid.Children.Add(addButton1);
                Grid.SetColumn(addButton1, 0);
                Grid.SetRow(addButton1, 0);

                var headerTextBlock = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent,
                };
                xyHeaderGrid.Children.Add(headerTextBlock);
                Grid.SetColumn(headerTextBlock, 1);
                Grid.SetRow(headerTextBlock, 0);

                var addButton2 = CreateAddButton(AddAspectValueCommand, Axis.X, new Thickness(5, 0, 0, 0));
                addButton2.IsVisible = !string.IsNullOrEmpty(ChildNodeOpenAspectNameX);
                Avalonia.Controls.ToolTip.SetTip(addButton2, "Добавить значение открытой оси X (шапка таблицы)");
                xyHeaderGrid.Children.Add(addButton2);
                Grid.SetColumn(addButton2, 2);
                Grid.SetRow(addButton2, 0);

                group.Header = xyHeaderGrid;
            }
            else
            {
                var headerTextBlocka = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent,
                    DataContext = this
                };
                // Bound with this header as the source, so the text follows the TextAlignment
                // property.
                headerTextBlocka.Bind(TextBox.TextAlignmentProperty, new Binding("TextAlignment") { Source = this });
                group.Header = headerTextBlocka;
            }

            // A group with no parent becomes a root group; it is still returned but attached to
            // nothing.
            parentGroup?.ChildGroups.Add(group);
            return group;
        }

        /// <summary>
        /// Corner cells use the XY layout. Every other header gets text on the left followed by one
        /// add button and one delete button when the package-mode condition holds.
        /// </summary>
        private GridViewColumnGroup CreateColumnGroup(string name, string header, GridViewColumnGroup parentGroup)
        {
            if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
                return CreateColumnGroupXY(name, header, parentGroup);
            var group = new GridViewColumnGroup
            {
                Name = name
            };
            if (_data.Package.OpenMode == OpenModeEnum.package
                && (!string.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode))
            {
                var xyHeaderGrid = new Grid()
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    DataContext = this
                };
                var gridColumn1 = new ColumnDefinition();
                // Weight 90 in the only Star column gives the text all width left after the two
                // auto-sized buttons.
                gridColumn1.Width = new GridLength(90, GridUnitType.Star);
                var gridColumn2 = new ColumnDefinition();
                gridColumn2.Width = new GridLength(10, GridUnitType.Auto);
                var gridColumn3 = new ColumnDefinition();
                gridColumn3.Width = new GridLength(10, GridUnitType.Auto);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn1);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn2);
                xyHeaderGrid.ColumnDefinitions.Add(gridColumn3);
                var row1 = new RowDefinition();
                xyHeaderGrid.RowDefinitions.Add(row1);

                var headerTextBlock = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent,
                };
                xyHeaderGrid.Children.Add(headerTextBlock);
                Grid.SetColumn(headerTextBlock, 0);
                Grid.SetRow(headerTextBlock, 0);

                // The single add button targets X when an X-specific child aspect exists and
                // otherwise Y. For example, ChildNodeOpenAspectNameX "dim" picks X, and an empty X
                // name picks Y.
                var axis = Axis.Y;
                if (!string.IsNullOrEmpty(ChildNodeOpenAspectNameX))
                    axis = Axis.X;

                // This button keeps the HasChildNodeOpenAspectName binding. A node that is only an
                // open-aspect value, with no child aspect, therefore shows the delete button but
                // not the add button.
                var addButton1 = CreateAddButton(AddAspectValueCommand, axis, new Thickness(5, 0, 0, 0));
                xyHeaderGrid.Children.Add(addButton1);
                Grid.SetColumn(addButton1, 1);
                Grid.SetRow(addButton1, 0);

                // The delete command takes no parameter; the button appears only when
                // IsOpenAspectNode is true.
                var delButton1 = CreateDelButton(DelAspectValueCommand, null, new Thickness(5, 0, 0, 0));
                xyHeaderGrid.Children.Add(delButton1);
                Grid.SetColumn(delButton1, 2);
                Grid.SetRow(delButton1, 0);

                group.Header = xyHeaderGrid;
            }
            else
            {
                var headerTextBlocka = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent,
                    DataContext = this
                };
                headerTextBlocka.Bind(TextBox.TextAlignmentProperty, new Binding("TextAlignment") { Source = this });
                group.Header = headerTextBlocka;
            }

            parentGroup?.ChildGroups.Add(group);
            return group;
        }

        public Thickness BorderThickness {get;set; }

        private int _yLevel = 0;
        /// <summary>
        /// Tree depth of a Y header, used for its indent.
        /// </summary>
        public int YLevel
        {
            get { return _yLevel; }
            set { _yLevel = value; }
        }

        /// <summary>
        /// Indents the header by 25 units per level, for example YLevel 2 gives a left margin of
        /// 50.
        /// </summary>
        public Thickness YHeaderMargin 
        { get { return new Thickness(25 * YLevel, 0, 0, 0);}}

        private bool _rollup = false;
        /// <summary>
        /// Rollup and EmptyNode both suppress every HasChildNodeOpenAspectName* flag and so hide
        /// the add buttons that depend on them.
        /// </summary>
        public bool Rollup
        {
            get { return _rollup; }
            set { _rollup = value; }
        }

        private bool _hasRollup = false;

        public bool HasRollup
        {
            get { return _hasRollup; }
            set { _hasRollup = value; }
        }

        private bool _emptyNode = false;
        public bool EmptyNode
        {

            get { return _emptyNode; }
            set { _emptyNode = value; }        
        }

        private bool _isLeaf;
        public bool IsLeaf
        {
            get { return _isLeaf; }
            set { _isLeaf = value; }
        }
        
        private ITableCellHeader _parent;
        public ITableCellHeader Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
     
        public List<constrainttype> Constraints
        {
            get { return _constraints; }
            set { _constraints = value; }
        }

        public List<constrainttype> OpenNodeConstraints
        {
            get { return _openNodeConstraints; }
            set { _openNodeConstraints = value; }
        }
        private string _name; 
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _tagSelector; 
        public string TagSelector
        {
            get { return _tagSelector; }
            set { _tagSelector = value; }
        }

        private List<string> _tagSelectors; 
        public List<string> TagSelectors
        {
            get { return _tagSelectors; }
            set { _tagSelectors = value; }
        }

        /// <summary>
        /// Grid columns bind to this property; assignments are discarded, so the displayed text
        /// always equals Value.
        /// </summary>
        public string UiValue
        {
            get { return _value; }
            set { ; }
        }
        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private string _rcCode;
        public string RcCode
        {
            get { return _rcCode; }
            set { _rcCode = value; }
        }

        private string _childNodeOpenAspectName;
        public string ChildNodeOpenAspectName
        {
            get { return _childNodeOpenAspectName; }
            set { _childNodeOpenAspectName = value; }
        }
        private string _childNodeOpenAspectNameY;
        public string ChildNodeOpenAspectNameY
        {
            get { return _childNodeOpenAspectNameY; }
            set { _childNodeOpenAspectNameY = value; }
        }
        /// <summary>
        /// True only for a non-blank name on a node that is neither empty nor rollup. For example,
        /// name "dim" with Rollup true yields false.
        /// </summary>
        public bool HasChildNodeOpenAspectNameY => !string.IsNullOrWhiteSpace(ChildNodeOpenAspectNameY) && !EmptyNode && !Rollup;
        
        private string _childNodeOpenAspectNameX;
        public string ChildNodeOpenAspectNameX
        {
            get { return _childNodeOpenAspectNameX; }
            set { _childNodeOpenAspectNameX = value; }
        }
        public bool HasChildNodeOpenAspectNameX => !string.IsNullOrWhiteSpace(ChildNodeOpenAspectNameX) && !EmptyNode && !Rollup;
        public bool HasChildNodeOpenAspectName => !string.IsNullOrWhiteSpace(ChildNodeOpenAspectName) && !EmptyNode && !Rollup;
        /// <summary>
        /// A missing package makes the ?. comparison null, not equal to package mode, so the
        /// property is false.
        /// </summary>
        public bool NeedAddOpenAspectButton => _data.Package?.OpenMode == OpenModeEnum.package && HasChildNodeOpenAspectName;

        public bool NeedAddOpenAspectYButton => _data.Package?.OpenMode == OpenModeEnum.package && HasChildNodeOpenAspectNameY;

        public bool NeedAddOpenAspectXButton => _data.Package?.OpenMode == OpenModeEnum.package && HasChildNodeOpenAspectNameX;

        private string _nodeOpenAspectName;
        public string NodeOpenAspectName
        {
            get { return _nodeOpenAspectName; }
            set { _nodeOpenAspectName = value; }
        }

        /// <summary>
        /// A header counts as an open-aspect value whenever it carries a non-blank aspect name;
        /// this drives the delete button.
        /// </summary>
        public bool IsOpenAspectNode => !string.IsNullOrWhiteSpace(NodeOpenAspectName);
        public bool NeedDelOpenAspectButton => _data.Package?.OpenMode == OpenModeEnum.package && IsOpenAspectNode;

        private bool _forDataEntry = false;
        public bool ForDataEntry
        {
            get { return _forDataEntry; }
            set { _forDataEntry = value; }
        }

        /// <summary>
        /// A private auto-property serves as storage for the virtual IdOpenAspectNode.
        /// </summary>
        private string _idOpenAspectNode { get; set; }
        /// <summary>
        /// This id is the key that DelAspectValue uses to find, clear and delete tuples, so it must
        /// be non-empty before deletion.
        /// </summary>
        public virtual string IdOpenAspectNode
        {
            get
            {
                return _idOpenAspectNode;
            }
            set
            {
                _idOpenAspectNode = value;
            }
        }

        /// <summary>
        /// Header cells are always read-only, and the setter ignores assignments.
        /// </summary>
        public bool Editable { get { return false; } set { } }

        private FormatTypeEnum FormatType { get { return _formatType; } set { _formatType = value; } }
        public bool HasComments { get { return false; } set { } }

        private FootNoteLink _footNoteLink;
        public FootNoteLink FootNoteLink { get => _footNoteLink; set => _footNoteLink = value; }

        private ObservableCollection<DomainElement> _enumItems;
        public ObservableCollection<DomainElement> EnumItems { get => _enumItems; set => _enumItems = value; }
        public XsdType ElType => _eltype;
        private TableCellItemTypeEnum _itemType;

        public TableCellItemTypeEnum ItemType => _itemType;

        /// <summary>
        /// Headers carry no enum selection; both getters return null and assignments are ignored.
        /// </summary>
        public DomainElement EnumItem { get => default; set { } }
        public ObservableCollection<DomainElement> SelectedEnumItems { get => default; set { } }

        /// <summary>
        /// Raises notifications for both properties, so bindings on HasFoundCellId update when the
        /// id changes.
        /// </summary>
        public string FoundCellId
        {
            get => _foundCellId;
            set
            {
                _foundCellId = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasFoundCellId));
            }
        }

        public bool HasFoundCellId => !string.IsNullOrEmpty(FoundCellId);

        public bool _isSelectedFoundCell = false;
        
        /// <summary>
        /// Raises a change notification on every assignment, even when the value is the same.
        /// </summary>
        public bool IsSelectedFoundCell
        {
            get => _isSelectedFoundCell;
            set 
            { 
                _isSelectedFoundCell = value;
                OnPropertyChanged(nameof(IsSelectedFoundCell));
            }
        }

        public bool IsEnum2EnumerationSetItemType => false;

        public bool IsInViewMode => false;

        /// <summary>
        /// Plain position values set from outside; nothing in this class reads them.
        /// </summary>
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }
}
