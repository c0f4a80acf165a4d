/*
 * Represents one header cell of a data-entry table grid and builds the WPF column or column group
 * that shows it. Outside code fills in Name, Value, Parent and the open-aspect properties. The
 * first read of Column or ColumnGroup then builds the header content on the UI thread and caches
 * it. That content can hold add and delete buttons bound to AddAspectValueCommand and
 * DelAspectValueCommand. The add command opens a dialog to enter a new open-aspect value. The
 * delete command removes this header's tuples from the package and notifies other subscribers. The
 * constructor registers the cell with the mediator, and Dispose, also reached through a
 * PackageSetNull message, deregisters it and releases its cached controls.
 */
using GalaSoft.MvvmLight;
using System;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.XML.xbrl_org_2014_table_model;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using XBRLConverter.Infrastructure;
using CommonServiceLocator;
using XBRLConverter.ViewModel;
using XBRLConverter.Services;
using XBRLConverter.UIDialogs.AddOpenAspectDlg.ViewModel;
using XBRLConverter.UIDialogs.AddOpenAspectDlg.View;
using XBRLConverter.UIDialogs.AddOpenAspectPeriodDlg.ViewModel;
using XBRLConverter.UIDialogs.AddOpenAspectPeriodDlg.View;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using TaxonomyReader;
using XBRLConverter.Instance;
using XBRLConverter.Model.DataEntry;
using System.Windows.Media;

namespace XBRLConverter.Model

{
    public class TableCellHeader : ObservableObject, IDisposable, ITableCellHeader, ITableCell, INotifyMe
    {
        #region Members
        /// <summary>
        /// Services passed to the constructor and kept for the object's lifetime; they are
        /// protected so derived headers can use the same instances.
        /// </summary>
        protected IDialogService _dialog;
        protected IDataService _data;
        protected IMediatorService _mediator;
        protected IDispatcherService _dispatcher;
        protected IXBRLConverterContext _context;

        #endregion // Members

        #region INotifyMe interface implementation

        /// <summary>
        /// Handle returned by the mediator's Register call in the constructor; Dispose uses it to
        /// deregister and then drops it.
        /// </summary>
        private MediatorEventWrapper eventWrapper;

        /// <summary>
        /// Ignores every message once isDisposed is set. A canceled table search clears the search
        /// mark through the FoundCellId setter. A PackageSetNull message disposes this header.
        /// Other message types do nothing here, but derived classes may override this to handle
        /// more.
        /// </summary>
        public virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            if (isDisposed)
                return;

            // Process message
            switch (messageType)
            {
                case MessageType.TableSearchCanceled:
                    // Assigning through the property rather than the field raises change
                    // notifications for FoundCellId and HasFoundCellId, so bound search
                    // highlighting is cleared.
                    FoundCellId = string.Empty;
                    break;

                case MessageType.PackageSetNull:
                    Dispose();
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Set only at the end of Dispose and read only by ProcessMediatorNotifications, so
        /// messages arriving after disposal are dropped.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Stops mediator messages first, then empties both constraint lists in place and drops the
        /// cached column and group. Because Clear works on the list instances, any other code that
        /// holds the same list objects also sees them empty.
        /// </summary>
        public void Dispose()
        {
            eventWrapper?.Deregister();
            eventWrapper = null;

            // Disposing children to avoid memory leaks
            this.Constraints.Clear();
            this.OpenNodeConstraints.Clear();
            // Only the cached references are dropped; a later read of Column or ColumnGroup would
            // build new controls through the lazy getters.
            this._column = null;
            this._columnGroup = null;

            // Deregister Mediator subscriber
            eventWrapper?.Deregister();
            eventWrapper = null;

            isDisposed = true;
        }
        #endregion // IDisposable

        /// <summary>
        /// Centers header text for the two RcCode header types and left-aligns every other type.
        /// The plain-text headers built by CreateColumn, CreateColumnGroupXY and CreateColumnGroup
        /// bind to this property. The plain TextBlock in CreateColumnXY does not bind to it.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get => ItemType == TableCellItemTypeEnum.HeaderRcCodeX || ItemType == TableCellItemTypeEnum.HeaderRcCodeY ? TextAlignment.Center : TextAlignment.Left;
        }

        #region Constructors
        /// <summary>
        /// ItemType has no setter, so the header type passed here is fixed for the object's life.
        /// Registration comes last, after all fields are set, so a message delivered right away
        /// finds the services in place. The mediator argument must not be null.
        /// </summary>
        public TableCellHeader(IXBRLConverterContext context, IDataService data, IDialogService dialog, IMediatorService mediator, IDispatcherService dispatcher, TableCellItemTypeEnum headerType)
        {
            this._dialog = dialog;
            this._data = data;
            this._mediator = mediator;
            this._dispatcher = dispatcher;
            this._context = context;
            this._itemType = headerType;

            this.eventWrapper = this._mediator.Register(this);
        }

        #endregion


        #region Columns
        #region Properties


        /// <summary>
        /// Built on the first read of Column and reused afterwards; Dispose sets it back to null.
        /// </summary>
        private GridViewDataColumn _column = null;

        /// <summary>
        /// Builds the column synchronously on the application dispatcher, so the WPF controls
        /// belong to the UI thread even when this is read from another thread. Reading
        /// Parent?.ColumnGroup first builds the parent's group if it does not exist yet. Name,
        /// Value, ItemType and the open-aspect names are read only at that moment, so they must be
        /// set before the first read; later changes do not reach the cached column.
        /// </summary>
        public GridViewDataColumn Column
        {
            get
            {
                if (_column == null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                    _column = CreateColumn(Name, Value, Parent?.ColumnGroup);
                    }));
                }

                return _column;
            }
        }

        private GridViewColumnGroup _columnGroup = null;

        /// <summary>
        /// Uses the same lazy, dispatcher-invoked pattern as Column. Building a group with a parent
        /// adds it to that parent's ChildGroups, so reading the group of a deep header builds and
        /// links the whole chain of ancestor groups from the top down.
        /// </summary>
        public GridViewColumnGroup ColumnGroup
        {
            get
            {
                if (_columnGroup == null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                    _columnGroup = CreateColumnGroup(Name, Value, Parent?.ColumnGroup);
                    }));
                }

                return _columnGroup;
            }
        }
        #endregion // Properties

        #region Commands

        /// <summary>
        /// Created on first access of AddAspectValueCommand and then reused, so every button built
        /// by this header shares one command instance.
        /// </summary>
        private GalaSoft.MvvmLight.CommandWpf.RelayCommand<Axis> _addAspectValueCommand = null;

        /// <summary>
        /// The command parameter is the axis the new value belongs to. The method takes the main
        /// view model from the service locator and checks the Z selection. It then opens either the
        /// period dialog or the generic open-aspect dialog and fills that dialog's view model with
        /// the axis, the parent header, the table role and the selected Z combination. The view
        /// model is filled only when the created window is a UIWindowWithHelp; otherwise nothing is
        /// shown.
        /// </summary>
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand<Axis> AddAspectValueCommand => _addAspectValueCommand ?? (_addAspectValueCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<Axis>((Axis axis) =>
        {
            MainViewModel tableViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
            // Blocks entry on X or Y when Z headers exist but none is selected. For example, with
            // 3 Z headers, no selection and axis Y, the error is shown and no dialog opens. When
            // ZHeaders is null, the null-conditional gives a null count, the comparison is false,
            // and the check passes.
            if (tableViewModel.ZHeaders?.ZHeaders.Count > 0 && tableViewModel.ZHeaders.SelectedZHeaders == null && axis != Axis.Z)
            {
                _dialog.ShowError("Для ввода кортежей необходимо ввести значение Z оси.");
                return;
            }
            // The dialog is chosen by ChildNodeOpenAspectName alone, whatever the axis parameter
            // is.
            if (ChildNodeOpenAspectName == "period")
            {
                IUIWindow window = _dialog.CreateDialogWindow<AddOpenAspectPeriodDlgControl>();
                UIWindowWithHelp tst = window as UIWindowWithHelp;
                if (tst != null)
                {
                    AddOpenAspectPeriodDlgControlViewModel vm = (tst.Window.Content as AddOpenAspectPeriodDlgControl).DataContext as AddOpenAspectPeriodDlgControlViewModel;
                    vm.Axistype = axis;
                    // A left-corner header has no parent in the header hierarchy, so the new value
                    // is placed at the top level.
                    if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
                        vm.ParentHeader = null;
                    else
                        vm.ParentHeader = this;
                    vm.TableUri = tableViewModel.SelectedTable.Role;
                    // The dialog gets a null Z combination both when the table has no Z header
                    // list and when that list is empty. Otherwise it gets the current Z selection.
                    if (tableViewModel.ZHeaders == null)
                        vm.AxisZ = null;
                    else
                        vm.AxisZ = tableViewModel.ZHeaders?.ZHeaders.Count == 0 ? null : tableViewModel.ZHeaders.SelectedZHeaders;
                    _dialog.ShowDialogWindow(window);
                }
            }
            else
            {
                IUIWindow window = _dialog.CreateDialogWindow<AddOpenAspectDlgControl>();
                UIWindowWithHelp tst = window as UIWindowWithHelp;
                if (tst != null)
                {
                    AddOpenAspectDlgControlViewModel vm = (tst.Window.Content as AddOpenAspectDlgControl).DataContext as AddOpenAspectDlgControlViewModel;
                    // An X request takes its aspect name from ChildNodeOpenAspectNameX. Every
                    // other axis, Y included, takes it from ChildNodeOpenAspectName rather than
                    // ChildNodeOpenAspectNameY.
                    if (axis == Axis.X)
                        vm.AspectName = ChildNodeOpenAspectNameX;
                    else
                        vm.AspectName = ChildNodeOpenAspectName;
                    vm.Axistype = axis;
                    if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
                        vm.ParentHeader = null;
                    else
                        vm.ParentHeader = this;
                    vm.TableUri = tableViewModel.SelectedTable.Role;
                    if (tableViewModel.ZHeaders == null)
                        vm.AxisZ = null;
                    else
                        vm.AxisZ = tableViewModel.ZHeaders?.ZHeaders.Count == 0 ? null : tableViewModel.ZHeaders.SelectedZHeaders;
                    // Only the generic dialog receives the data service filter; the period dialog
                    // is not given one.
                    vm.Filter = _data.Filter;
                    _dialog.ShowDialogWindow(window);
                }
            }
        }));

        private GalaSoft.MvvmLight.CommandWpf.RelayCommand<Axis> _delAspectValueCommand = null;

        /// <summary>
        /// After the user confirms, deletes this header's tuples with table-data clearing and
        /// data-entry re-parenting both turned on, using the current table from the data service.
        /// It then broadcasts TableTupleDeleted so other subscribers can refresh. Answering no
        /// leaves everything unchanged.
        /// </summary>
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand<Axis> DelAspectValueCommand => _delAspectValueCommand ?? (_delAspectValueCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<Axis>((Axis axis) =>
        {
            if (_dialog.AskUser("Удалить кортеж и связанные с ним данные?"))
            {
                DelAspectValue(axis, true, _data.Table, true);
                this._mediator.Notify(MessageType.TableTupleDeleted, null);
            }
        }));
        #endregion

        #region Methods

        /// <summary>
        /// Returns at once when the passed axis is Z. Otherwise the axis actually used comes from
        /// ItemType when this is an X, Y or Z header, and falls back to the passed axis for other
        /// types. The method takes the first tuple set of the selected table whose axis matches and
        /// whose Z combination matches the current selection. It then removes the entries keyed by
        /// IdOpenAspectNode. If no tuple set matches, nothing changes.
        /// </summary>
        public void DelAspectValue(Axis axis, bool delTableData = false, TableLinkbase table = null, bool setParentTupleForDE = false)
        {
            if (axis == Axis.Z)
                return;
            Axis ax = axis;
            if (ItemType == TableCellItemTypeEnum.HeaderX)
                ax = Axis.X;
            else if (ItemType == TableCellItemTypeEnum.HeaderY)
                ax = Axis.Y;
            else if (ItemType == TableCellItemTypeEnum.HeaderZ)
                ax = Axis.Z;
            MainViewModel tableViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
            string table_uri = tableViewModel.SelectedTable.Role;
            AxisZHeaderCombination axisZ = null;
            if (tableViewModel.ZHeaders != null)
                axisZ = tableViewModel.ZHeaders.ZHeaders.Count == 0 ? null : tableViewModel.ZHeaders.SelectedZHeaders;
            List<TableTuples> tupleList = _data.Package.GetTuplesForTable(table_uri);
            // Z combinations match when they are the same reference (both null counts) or when
            // both are non-null and Equals holds. For example, with no Z headers the selection is
            // null, so only tuple sets with a null AxisZ on the same axis are found.
            var tactBy = tupleList.FirstOrDefault(p =>
                    (
                            (p.AxisZ == axisZ)
                                || (p.AxisZ != null
                                && axisZ != null
                                && p.Axistype == ax
                                && p.AxisZ.Equals(axisZ))
                    ) && p.Axistype == ax);

            if (tactBy != null)
            {
                // The id check runs before any change, so an empty id leaves the table data and
                // tuples untouched. Note that this throws only when a matching tuple set exists.
                if (string.IsNullOrEmpty(IdOpenAspectNode))
                    throw new Exception("Обнаружен пустой идентификатор у AspectNode");
                // Every step here is keyed by the same id. Table data is cleared and the
                // data-entry parent is set while the tuples still exist, and the tuples are
                // deleted last. table must not be null when delTableData is true.
                if (delTableData)
                    table.ClearDataByOpenAspectNodeId(IdOpenAspectNode);
                if (setParentTupleForDE)
                    tactBy.SetTupleParentForDataEntryById(IdOpenAspectNode);
                tactBy.DelTuplesById(IdOpenAspectNode);
            }
        }
        #endregion
        #region Creation Helper

        /// <summary>
        /// Builds the same plus-icon button as CreateAddButton but without the visibility binding,
        /// so the caller decides whether it is shown.
        /// </summary>
        protected virtual Button CreateAddButtonXY(ICommand command, object commandParameter, Thickness margin)
        {
                // The relative URI is resolved against the application, so the icon file must
                // exist under Image relative to it.
                BitmapImage b  = new BitmapImage(new Uri($"Image\\Plus.png", UriKind.Relative));
                Image i = new Image() { Stretch = System.Windows.Media.Stretch.None, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Source = b };
                Button resBtn = new Button()
                {
                    Margin = margin,
                    Content = i,
                    DataContext = this,
                    Style = Application.Current.FindResource("stlFlatButton") as Style,
                    Command = command,
                    CommandParameter = commandParameter
                };
                return resBtn;
         }

        /// <summary>
        /// Plus-icon flat button that runs the given command with the given parameter. Its
        /// Visibility is bound to HasChildNodeOpenAspectName on this header. Nothing in this class
        /// raises a change notification for that property, so the visibility follows its value at
        /// the time the binding is made.
        /// </summary>
        protected virtual Button CreateAddButton(ICommand command, object commandParameter, Thickness margin)
        {
            BitmapImage b = new BitmapImage(new Uri($"Image\\Plus.png", UriKind.Relative));
            Image i = new Image() { Stretch = System.Windows.Media.Stretch.None, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Source = b };
            Button resBtn = new Button()
            {
                Margin = margin,
                Content = i,
                DataContext = this,
                Style = Application.Current.FindResource("stlFlatButton") as Style,
                Command = command,
                CommandParameter = commandParameter
            };
            Binding visibilityBinding = new Binding("HasChildNodeOpenAspectName");
            visibilityBinding.Source = this;
            // FindResource throws if the application resources lack this key, so both the
            // converter and the stlFlatButton style must be defined.
            visibilityBinding.Converter = Application.Current.FindResource("BooleanToVisibilityConverter") as IValueConverter;
            resBtn.SetBinding(Grid.VisibilityProperty, visibilityBinding);
            return resBtn;
        }

        /// <summary>
        /// Minus-icon flat button. It is visible only while IsOpenAspectNode is true, that is, when
        /// this header is itself an open-aspect value and can be deleted.
        /// </summary>
        protected virtual Button CreateDelButton(ICommand command, object commandParameter, Thickness margin)
        {
            BitmapImage b = new BitmapImage(new Uri($"Image\\Minus.png", UriKind.Relative));
            Image i = new Image() { Stretch = System.Windows.Media.Stretch.None, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Source = b };
            Button resBtn = new Button()
            {
                Margin = margin,
                Content = i,
                DataContext = this,
                Style = Application.Current.FindResource("stlFlatButton") as Style,
                Command = command,
                CommandParameter = commandParameter
            };
            Binding visibilityBinding = new Binding("IsOpenAspectNode");
            visibilityBinding.Source = this;
            visibilityBinding.Converter = Application.Current.FindResource("BooleanToVisibilityConverter") as IValueConverter;
            resBtn.SetBinding(Grid.VisibilityProperty, visibilityBinding);
            return resBtn;
        }

        /// <summary>
        /// Layout used by the left-corner header. The cells bind to UiValue. If either the X or the
        /// Y child aspect name is set, the header becomes a one-row grid with three columns: a Y
        /// add button on the left, the read-only text in the middle and an X add button on the
        /// right. Otherwise the header is a plain wrapping TextBlock.
        /// </summary>
        private GridViewDataColumn CreateColumnXY(string name, string header, GridViewColumnGroup parentGroup)
        {
            CustomGridViewDataColumn col = new CustomGridViewDataColumn();
            col.ObjectMemberBinding = "UiValue";
            col.Name = name;
            if (!string.IsNullOrEmpty(ChildNodeOpenAspectNameX) || !string.IsNullOrEmpty(ChildNodeOpenAspectNameY))
            {
                Grid headerContent = new Grid()
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    DataContext = this
                };

                // With Auto sizing each column takes the width of its content, so the numbers
                // given here do not set the widths.
                ColumnDefinition gridCol1 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                ColumnDefinition gridCol2 = new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Auto) };
                ColumnDefinition gridCol3 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                headerContent.ColumnDefinitions.Add(gridCol1);
                headerContent.ColumnDefinitions.Add(gridCol2);
                headerContent.ColumnDefinitions.Add(gridCol3);

                RowDefinition gridRow1 = new RowDefinition();
                headerContent.RowDefinitions.Add(gridRow1);
                Button addYBtn = CreateAddButton(AddAspectValueCommand, Axis.Y, new Thickness(5, 0, 0, 0));
                // Assigning a local Visibility replaces the binding that CreateAddButton set. Here
                // each button depends only on its own axis name; for example, an empty
                // ChildNodeOpenAspectNameY collapses the Y button.
                addYBtn.Visibility = string.IsNullOrEmpty(ChildNodeOpenAspectNameY) ? Visibility.Collapsed : Visibility.Visible;
                ToolTip toolTip1 = new ToolTip();
                toolTip1.Content = "Добавить значение открытой оси Y (левый боковик таблицы)";
                addYBtn.ToolTip = toolTip1;
                headerContent.Children.Add(addYBtn);
                Grid.SetColumn(addYBtn, 0);
                Grid.SetRow(addYBtn, 0);
                // A read-only, borderless, transparent TextBox looks like a label but still lets
                // the user select and copy the header text.
                TextBox headText = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent
                };
                headerContent.Children.Add(headText);
                Grid.SetColumn(headText, 1);
                Grid.SetRow(headText, 0);
                Button addXBtn = CreateAddButton(AddAspectValueCommand, Axis.X, new Thickness(5, 0, 0, 0));
                addXBtn.Visibility = string.IsNullOrEmpty(ChildNodeOpenAspectNameX) ? Visibility.Collapsed : Visibility.Visible;
                ToolTip toolTip2 = new ToolTip();
                toolTip2.Content = "Добавить значение открытой оси X (шапка таблицы)";
                addXBtn.ToolTip = toolTip2;
                headerContent.Children.Add(addXBtn);
                Grid.SetColumn(addXBtn, 2);
                Grid.SetRow(addXBtn, 0);

                col.Header = headerContent;
            }
            else
            {
                col.Header = new TextBlock()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    DataContext = this
                };
            }
            // Links the column to its parent header's group by name. A header with no parent gets
            // a null group name.
            col.ColumnGroupName = parentGroup?.Name;
            return col;
        }

        /// <summary>
        /// Left-corner headers use the XY layout. Other headers get an open-aspect layout when they
        /// have a child open aspect or are themselves an open-aspect value. That layout is the text
        /// in a star-sized column that takes the remaining width, followed by one add button and
        /// one delete button. Each of those two buttons shows or hides itself through its own
        /// binding. Any other header gets a plain TextBlock whose alignment follows TextAlignment.
        /// </summary>
        private GridViewDataColumn CreateColumn(string name, string header, GridViewColumnGroup parentGroup)
        {
            if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
            {
                return CreateColumnXY(name, header, parentGroup);
            }
            else
            {
                CustomGridViewDataColumn col = new CustomGridViewDataColumn();
                col.ObjectMemberBinding = "UiValue";
                col.Name = name;
                if (!string.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode)
                {
                    Grid headerContent = new Grid()
                    {
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        DataContext = this
                    };

                    ColumnDefinition gridCol1 = new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Star) };
                    ColumnDefinition gridCol2 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                    ColumnDefinition gridCol3 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                    headerContent.ColumnDefinitions.Add(gridCol1);
                    headerContent.ColumnDefinitions.Add(gridCol2);
                    headerContent.ColumnDefinitions.Add(gridCol3);

                    RowDefinition gridRow1 = new RowDefinition();
                    headerContent.RowDefinitions.Add(gridRow1);
                    TextBox headText = new TextBox()
                    {
                        Text = header,
                        TextWrapping = TextWrapping.Wrap,
                        BorderThickness = new Thickness(0, 0, 0, 0),
                        IsReadOnly = true,
                        Background = Brushes.Transparent
                    };
                    headerContent.Children.Add(headText);
                    Grid.SetColumn(headText, 0);
                    Grid.SetRow(headText, 0);
                    // The single add button targets X whenever ChildNodeOpenAspectNameX is set and
                    // otherwise targets Y. For example, an empty X name gives Y even when
                    // ChildNodeOpenAspectNameY is also empty.
                    Axis ax = Axis.Y;
                    if (!string.IsNullOrEmpty(ChildNodeOpenAspectNameX))
                        ax = Axis.X;
                    Button addBtn = CreateAddButton(AddAspectValueCommand, ax, new Thickness(5, 0, 0, 0));
                    headerContent.Children.Add(addBtn);
                    Grid.SetColumn(addBtn, 1);
                    Grid.SetRow(addBtn, 0);

                    // No axis is passed here; DelAspectValue works out the axis from ItemType for
                    // X, Y and Z header types.
                    Button delBtn = CreateDelButton(DelAspectValueCommand, null, new Thickness(5, 0, 0, 0));
                    headerContent.Children.Add(delBtn);
                    Grid.SetColumn(delBtn, 2);
                    Grid.SetRow(delBtn, 0);

                    col.Header = headerContent;
                }
                else
                {
                    TextBlock headText = new TextBlock()
                    {
                        Text = header,
                        TextWrapping = TextWrapping.Wrap,
                        DataContext = this
                    };
                    Binding textAlignmentBinding = new Binding("TextAlignment");
                    textAlignmentBinding.Source = this;
                    BindingOperations.SetBinding(headText, TextBlock.TextAlignmentProperty, textAlignmentBinding);
                    col.Header = headText;
                }
                col.ColumnGroupName = parentGroup?.Name;
                return col;
            }
        }

        /// <summary>
        /// Group counterpart of CreateColumnXY for the left-corner header. The test for the button
        /// layout is different, though: it uses ChildNodeOpenAspectName or IsOpenAspectNode, while
        /// each button's visibility still depends on its own X or Y name. So if only the X or Y
        /// names are set, the plain TextBox header is shown.
        /// </summary>
        private GridViewColumnGroup CreateColumnGroupXY(string name, string header, GridViewColumnGroup parentGroup)
        {
            GridViewColumnGroup res = new GridViewColumnGroup();
            res.Name = name;
            if (!string.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode)
            {
                Grid headerContent = new Grid()
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    DataContext = this
                };

                // Only the first column is star-sized, so the Y button's column takes up the spare
                // width and the text and X button keep their content width.
                ColumnDefinition gridCol1 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) };
                ColumnDefinition gridCol2 = new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Auto) };
                ColumnDefinition gridCol3 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                headerContent.ColumnDefinitions.Add(gridCol1);
                headerContent.ColumnDefinitions.Add(gridCol2);
                headerContent.ColumnDefinitions.Add(gridCol3);

                RowDefinition gridRow1 = new RowDefinition();
                headerContent.RowDefinitions.Add(gridRow1);
                Button addYBtn = CreateAddButton(AddAspectValueCommand, Axis.Y, new Thickness(5, 0, 0, 0));
                addYBtn.Visibility = string.IsNullOrEmpty(ChildNodeOpenAspectNameY) ? Visibility.Collapsed : Visibility.Visible;
                ToolTip toolTip1 = new ToolTip();
                toolTip1.Content = "Добавить значение открытой оси Y (левый боковик таблицы)";
                addYBtn.ToolTip = toolTip1;
                headerContent.Children.Add(addYBtn);
                Grid.SetColumn(addYBtn, 0);
                Grid.SetRow(addYBtn, 0);
                TextBox headText = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent
                };
                headerContent.Children.Add(headText);
                Grid.SetColumn(headText, 1);
                Grid.SetRow(headText, 0);
                Button addXBtn = CreateAddButton(AddAspectValueCommand, Axis.X, new Thickness(5, 0, 0, 0));
                addXBtn.Visibility = string.IsNullOrEmpty(ChildNodeOpenAspectNameX) ? Visibility.Collapsed : Visibility.Visible;
                ToolTip toolTip2 = new ToolTip();
                toolTip2.Content = "Добавить значение открытой оси X (шапка таблицы)";
                addXBtn.ToolTip = toolTip2;
                headerContent.Children.Add(addXBtn);
                Grid.SetColumn(addXBtn, 2);
                Grid.SetRow(addXBtn, 0);

                res.Header = headerContent;
            }
            else
            {
                TextBox headText = new TextBox()
                {
                    Text = header,
                    TextWrapping = TextWrapping.Wrap,
                    DataContext = this,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    IsReadOnly = true,
                    Background = Brushes.Transparent
                };
                Binding textAlignmentBinding = new Binding("TextAlignment");
                textAlignmentBinding.Source = this;
                BindingOperations.SetBinding(headText, TextBox.TextAlignmentProperty, textAlignmentBinding);
                res.Header = headText;
            }
            // Adding to the parent's ChildGroups creates the nesting of header groups. Because
            // ColumnGroup caches its result, each group is added only once for as long as the
            // cache is kept.
            if (parentGroup != null)
                parentGroup.ChildGroups.Add(res);
            return res;
        }

        /// <summary>
        /// Mirrors CreateColumn for groups. The left-corner header goes to the XY variant. Other
        /// headers get either the text-plus-add-and-delete layout or a read-only TextBox bound to
        /// TextAlignment, and the result is attached under the parent group when there is one.
        /// </summary>
        private GridViewColumnGroup CreateColumnGroup(string name, string header, GridViewColumnGroup parentGroup)
        {
            if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
            {
                return CreateColumnGroupXY(name, header, parentGroup);
            }
            else
            {
                GridViewColumnGroup res = new GridViewColumnGroup();
                res.Name = name;
                if (!string.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode)
                {
                    Grid headerContent = new Grid()
                    {
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        DataContext = this
                    };

                    ColumnDefinition gridCol1 = new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Star) };
                    ColumnDefinition gridCol2 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                    ColumnDefinition gridCol3 = new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Auto) };
                    headerContent.ColumnDefinitions.Add(gridCol1);
                    headerContent.ColumnDefinitions.Add(gridCol2);
                    headerContent.ColumnDefinitions.Add(gridCol3);

                    RowDefinition gridRow1 = new RowDefinition();
                    headerContent.RowDefinitions.Add(gridRow1);
                    TextBox headText = new TextBox()
                    {
                        Text = header,
                        TextWrapping = TextWrapping.Wrap,
                        BorderThickness = new Thickness(0, 0, 0, 0),
                        IsReadOnly = true,
                        Background = Brushes.Transparent
                    };
                    headerContent.Children.Add(headText);
                    Grid.SetColumn(headText, 0);
                    Grid.SetRow(headText, 0);
                    // The axis is chosen in the same way as in CreateColumn: X when
                    // ChildNodeOpenAspectNameX is set, otherwise Y.
                    Axis ax = Axis.Y;
                    if (!string.IsNullOrEmpty(ChildNodeOpenAspectNameX))
                        ax = Axis.X;
                    Button addBtn = CreateAddButton(AddAspectValueCommand, ax, new Thickness(5, 0, 0, 0));
                    headerContent.Children.Add(addBtn);
                    Grid.SetColumn(addBtn, 1);
                    Grid.SetRow(addBtn, 0);

                    Button delBtn = CreateDelButton(DelAspectValueCommand, null, new Thickness(5, 0, 0, 0));
                    headerContent.Children.Add(delBtn);
                    Grid.SetColumn(delBtn, 2);
                    Grid.SetRow(delBtn, 0);

                    res.Header = headerContent;
                }
                else
                {
                    TextBox headText = new TextBox()
                    {
                        Text = header,
                        TextWrapping = TextWrapping.Wrap,
                        DataContext = this,
                        BorderThickness = new Thickness(0, 0, 0, 0),
                        IsReadOnly = true,
                        Background = Brushes.Transparent
                    };
                    Binding textAlignmentBinding = new Binding("TextAlignment");
                    textAlignmentBinding.Source = this;
                    BindingOperations.SetBinding(headText, TextBox.TextAlignmentProperty, textAlignmentBinding);
                    res.Header = headText;
                }
                if (parentGroup != null)
                    parentGroup.ChildGroups.Add(res);
                return res;
            }
        }
        #endregion // Creation Helper
        #endregion // Columns
        #region Additional code

        /// <summary>
        /// Plain settable value with no change notification; changing it after binding does not
        /// update bound views.
        /// </summary>
        public Thickness BorderThickness { get; set; }


        #region ITableCellHeader implementation

        /// <summary>
        /// Строка иерархии (от 0 и выше)
        /// </summary>
        private int _yLevel = 0;
        /// <summary>
        /// Depth of this header in the row hierarchy; YHeaderMargin turns it into an indent.
        /// </summary>
        public int YLevel
        {
            get => _yLevel;
            set => _yLevel = value;
        }

        public Thickness YHeaderMargin
        {
            // Indents 25 units per level; for example, YLevel 2 gives a left margin of 50.
            get => new Thickness(25 * YLevel, 0, 0, 0);
        }

        /// <summary>
        /// Является ли элемент итогом строки иерархической таблицы
        /// </summary>

        private bool _rollup = false;
        /// <summary>
        /// A rollup header never shows the add button, because HasChildNodeOpenAspectName requires
        /// Rollup to be false.
        /// </summary>
        public bool Rollup
        {
            get => _rollup;
            set => _rollup = value;
        }

        private bool _hasRollup = false;
        public bool HasRollup
        {
            get => _hasRollup;
            set => _hasRollup = value;
        }

        private bool _emptyNode = false;
        /// <summary>
        /// As with Rollup, an empty node never shows the add button even when it has a child aspect
        /// name.
        /// </summary>
        public bool EmptyNode
        {
            get => _emptyNode;
            set => _emptyNode = value;
        }

        /// <summary>
        /// Является ли данная заголовочная ячейка "листом" в иерархии заголовков 
        /// В иерархии заголовков, у которых IsLeaf == true, могут значение поля Id соответствовать id-шнику факта в данных xbrl,   
        /// </summary>
        private bool _isLeaf;
        public bool IsLeaf
        {
            get => _isLeaf;
            set => _isLeaf = value;
        }

        private ITableCellHeader _parent;
        public ITableCellHeader Parent
        {
            get => _parent;
            set => _parent = value;
        }

        private List<constrainttype> _constraints = new List<constrainttype>();
        /// <summary>
        /// Both constraint lists can be replaced through their setters, and Dispose clears
        /// whichever instances are assigned at that time.
        /// </summary>
        public List<constrainttype> Constraints
        {
            get => _constraints;
            set => _constraints = value;
        }

        private List<constrainttype> _openNodeConstraints = new List<constrainttype>();
        public List<constrainttype> OpenNodeConstraints
        {
            get => _openNodeConstraints;
            set => _openNodeConstraints = value;
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        private string _tagSelector;
        public string TagSelector // только у заголовков МЕРЫ
        {
            get => _tagSelector;
            set => _tagSelector = value;
        }

        private List<string> _tagSelectors;
        public List<string> TagSelectors // только у заголовков МЕРЫ, может быть более одного тега 
        {
            get => _tagSelectors;
            set => _tagSelectors = value;
        }

        /// <summary>
        /// Grid cells bind to this member by name. It returns Value, and its setter drops every
        /// write, so edits made through the grid never change the header label.
        /// </summary>
        public string UiValue
        {
            get => this.Value;
            set
            {
            }
        }

        private string _value;
        public string Value // Label
        {
            get
            {
                return _value;
            }
            set => _value = value;
        }

        private string _rcCode;
        public string RcCode // RcCode
        {
            get
            {
                return _rcCode;
            }
            set => _rcCode = value;
        }

        // ИДЕНТИФИКАЦИЯ ИЕРАРХИИ МОДЕЛЕЙ

        private string _childNodeOpenAspectName;
        /// <summary>
        /// Set to "period" to make the add command open the period dialog; any other non-empty
        /// value opens the generic dialog.
        /// </summary>
        public string ChildNodeOpenAspectName
        {
            get => _childNodeOpenAspectName;
            set => _childNodeOpenAspectName = value;
        }

        private string _childNodeOpenAspectNameY;
        public string ChildNodeOpenAspectNameY
        {
            get => _childNodeOpenAspectNameY;
            set => _childNodeOpenAspectNameY = value;
        }

        private string _childNodeOpenAspectNameX;
        public string ChildNodeOpenAspectNameX
        {
            get => _childNodeOpenAspectNameX;
            set => _childNodeOpenAspectNameX = value;
        }

        public bool HasChildNodeOpenAspectName
        {
            // Whitespace counts as empty. For example, a name of " " or a header with Rollup true
            // gives false, which hides the add button.
            get => !string.IsNullOrWhiteSpace(ChildNodeOpenAspectName) && !EmptyNode && !Rollup;
        }

        private string _nodeOpenAspectName;
        public string NodeOpenAspectName
        {
            get => _nodeOpenAspectName;
            set => _nodeOpenAspectName = value;
        }

        public bool IsOpenAspectNode
        {
            // True when NodeOpenAspectName has any non-whitespace text; it drives the delete
            // button's visibility and the open-aspect header layout.
            get => !string.IsNullOrWhiteSpace(NodeOpenAspectName);
        }

        private bool _forDataEntry = false;
        public bool ForDataEntry
        {
            get => _forDataEntry;
            set => _forDataEntry = value;
        }

        private string _idOpenAspectNode { get; set; }
        /// <summary>
        /// Key that DelAspectValue uses to clear data and delete tuples; it must be non-empty there
        /// or an exception is thrown.
        /// </summary>
        public virtual string IdOpenAspectNode
        {
            get => _idOpenAspectNode;
            set => _idOpenAspectNode = value;
        }

        /// <summary>
        /// Header cells are never editable: the getter always returns false and the setter ignores
        /// any value.
        /// </summary>
        public bool Editable
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        private FormatTypeEnum _formatType = FormatTypeEnum.Decimals;

        /// <summary>
        /// Declared without an access modifier, so it is private to this class.
        /// </summary>
        FormatTypeEnum FormatType
        {
            get => _formatType;
            set => _formatType = value;
        }

        /// <summary>
        /// Always false; assignments are ignored.
        /// </summary>
        public bool HasComments
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        private FootNoteLink _footNoteLink;
        public FootNoteLink FootNoteLink
        {
            get => _footNoteLink;
            set => _footNoteLink = value;
        }

        private ObservableCollection<DomainElement> _enumItems;
        public ObservableCollection<DomainElement> EnumItems
        {
            get => _enumItems;
            set => _enumItems = value;
        }

        /// <summary>
        /// Public field that nothing in this class sets, so ElType returns UNDEFINED unless other
        /// code writes the field directly.
        /// </summary>
        public XsdType _eltype = XsdType.UNDEFINED;

        public XsdType ElType
        {
            get
            {
                return _eltype;
            }
        }

        private TableCellItemTypeEnum _itemType;

        /// <summary>
        /// Fixed by the constructor. It selects the left-corner layouts, the centered alignment for
        /// RcCode types and the axis mapping in DelAspectValue.
        /// </summary>
        public TableCellItemTypeEnum ItemType
        {
            get
            {
                return _itemType;
            }
        }

        /// <summary>
        /// Header cells carry no enum selection: both members return null and ignore writes.
        /// </summary>
        public DomainElement EnumItem { get => null; set { } }

        public ObservableCollection<DomainElement> SelectedEnumItems { get => null;
                                                                       set { } }
        private string _foundCellId = string.Empty;
        public string FoundCellId
        {
            get => _foundCellId;
            // Raises notifications on every assignment, even when the value is unchanged, and
            // always raises HasFoundCellId together with FoundCellId.
            set
            {
                _foundCellId = value;
                RaisePropertyChanged("FoundCellId");
                RaisePropertyChanged("HasFoundCellId");
            }
        }
        public bool HasFoundCellId
        {
            get => !string.IsNullOrEmpty(FoundCellId);
        }
        /// <summary>
        /// Public field that can be written directly; doing so bypasses the notification raised by
        /// the property.
        /// </summary>
        public bool _isSelectedFoundCell = false;
        public bool IsSelectedFoundCell
        {
            get => _isSelectedFoundCell;
            set
            {
                _isSelectedFoundCell = value;
                RaisePropertyChanged("IsSelectedFoundCell");
            }
        }

        public bool IsEnum2EnumerationSetItemType
        {
            // Always false for header cells.
            get
            {
                return false;
            }
        }
        #endregion // ITableCellHeader implementation
        #endregion // Additional code
    }
}
