/*
 * Represents one header cell of a table grid and builds the Telerik grid column or column group
 * that displays it. The kind of header, such as X, Y, Z, left corner or RC code, is fixed in the
 * constructor and decides both the header layout and the axis used for tuple lookups. Columns and
 * groups are created lazily on the UI thread and cached. A parent's group is built before its
 * child's, and each new group is registered in its parent's ChildGroups. When a header carries
 * open aspect names, its content gets plus and minus buttons bound to commands that open add
 * dialogs or delete the matching tuples from the package's tuple sets. The constructor subscribes
 * to mediator events and Dispose removes that subscription; the only event handled is a search
 * cancel, which clears the found-cell highlight.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Telerik.Windows.Controls;
using System.Windows.Data;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.ViewModel;
using XBRLConverter.Services;
using XBRLConverter.Xbrl_Handle;
using Microsoft.Practices.ServiceLocation;
using XBRLConverter.Infrastructure;
using GalaSoft.MvvmLight.Command;
using XBRLConverter.Taxonomy.Table.Common;
using System.Windows.Input;
using XBRLConverter.Instance;
using TaxonomyReader;
using XBRLConverter.XML.xbrl_org_2014_table_model;
using XBRLConverter.CommonEnums;

namespace XBRLConverter.Model
{
    public class TableHeaderValue : ObservableObject, ITableCellValue, IDisposable
    {
        #region Статическая часть

        /// <summary>
        /// Handles every mediator event, since the constructor subscribes to all of them. Only
        /// TableSearchCanceled is acted on and all other message types fall through. It is virtual
        /// so that derived headers can handle more message types.
        /// </summary>
        protected virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            switch(messageType)
            {
                case MessageType.TableSearchCanceled:
                    // Assigning through the property instead of the field raises change
                    // notifications for both FoundCellId and HasFoundCellId, so any bound
                    // highlight is cleared.
                    FoundCellId = string.Empty;
                    break;
            }
        }

        #endregion

        #region Члены класса

        #region Связи с сервисами

        /// <summary>
        /// These service references are resolved in field initializers, which run before the
        /// constructor body. The service locator must therefore be configured before any header is
        /// created, and each header instance holds its own set of references.
        /// </summary>
        protected IDialogService _dialog = ServiceLocator.Current.GetInstance<IDialogService>();
        protected IDataService _data=ServiceLocator.Current.GetInstance<IDataService>();
        protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();
        /// <summary>
        /// The cast yields null if the registered main view model is not a MainViewModel.
        /// IsCreatedFromTuples reads SelectedTable and ZHeaders through this cached field, while
        /// the two commands resolve the view model again each time they run.
        /// </summary>
        protected MainViewModel _mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
        protected IDispatcherService _dispatcher = ServiceLocator.Current.GetInstance<IDispatcherService>();

        #endregion

        // Telerik
        GridViewDataColumn _column = null;
        /// <summary>
        /// The Column and ColumnGroup getters fill these fields on first access. They are then
        /// reused for the lifetime of the header, so later changes to Name, Value or the open
        /// aspect names do not rebuild the header content.
        /// </summary>
        GridViewColumnGroup _columnGroup = null;

        /// <summary>
        /// The commands are created on first access and cached, so every button built for this
        /// header shares the same command instance.
        /// </summary>
        RelayCommand<Axis> _addAspectValueCommand = null;
        RelayCommand<Axis> _delAspectValueCommand = null;

        /// <summary>
        /// Nesting depth of the header; YHeaderMargin turns it into a left indent.
        /// </summary>
        int _yLevel = 0; 

        bool _isLeaf = false;

        /// <summary>
        /// Rollup, like EmptyNode, makes HasChildNodeOpenAspectName false, which hides the bound
        /// add button.
        /// </summary>
        bool _rollup = false;
        bool _hasRollup = false;

        TableHeaderValue _parent = null;

        bool _emptyNode = false;

        /// <summary>
        /// Both constraint lists start empty rather than null, but their setters accept any value,
        /// including null.
        /// </summary>
        List<constrainttype> _constraints = new List<constrainttype>();
        List<constrainttype> _openNodeConstraints = new List<constrainttype>();

        string _name = null;
        string _tagSelector = null;
        List<string> _tagSelectors = null;
        string _value = null;
        string _rcCode = null;

        /// <summary>
        /// Open aspect names for child nodes. Non-corner headers test ChildNodeOpenAspectName and
        /// use the X variant to pick the add axis. Corner headers use the X and Y variants to
        /// decide which of their two add buttons is shown.
        /// </summary>
        string _childNodeOpenAspectName = null;
        string _childNodeOpenAspectNameY = null;
        string _childNodeOpenAspectNameX = null;

        /// <summary>
        /// A non-blank value marks this header as an open aspect node (IsOpenAspectNode), which is
        /// what makes the delete button visible.
        /// </summary>
        string _nodeOpenAspectName = null;      

        bool _forDataEntry = false;

        FormatTypeEnum _formatType = FormatTypeEnum.Разрядность;

        /// <summary>
        /// This is a public field, so it can be written directly. ElType exposes it read-only, and
        /// it defaults to Decimal.
        /// </summary>
        public XsdType _eltype=XsdType.Decimal;

        FootNoteLink _footNoteLink = null;

        TableCellStateEnum _cellState = TableCellStateEnum.Empty;

        ObservableCollection<DomainElement> _enumItems = null;

        TableCellItemTypeEnum _itemType;

        /// <summary>
        /// Id of the cell found by a table search. An empty string means there is no match to
        /// highlight.
        /// </summary>
        string _foundCellId = String.Empty;
        /// <summary>
        /// This public field backs IsSelectedFoundCell; writing it directly bypasses the property
        /// change notification.
        /// </summary>
        public bool _isSelectedFoundCell = false;
        #endregion

        #region Конструктор

        /// <summary>
        /// Stores the header kind and subscribes to mediator events. The mediator then keeps a
        /// reference to this header until Dispose removes the handler.
        /// </summary>
        public TableHeaderValue(TableCellItemTypeEnum headerType )
        {
            _itemType = headerType;
            _mediator.NotifyEvent += ProcessMediatorNotifications;
        }

        #endregion

        #region Свойства

        // Telerik
        public GridViewDataColumn Column
        {
            get
            {
                // WPF elements must be created on the thread that owns them, so creation is
                // marshalled to the application dispatcher. Invoke is synchronous, so _column has
                // been assigned when the getter returns.
                if (_column == null)
                {
                    // Reading Parent?.ColumnGroup forces the parent's group, and in turn each
                    // ancestor's group, to be built first, so the column can refer to its group by
                    // name. When there is no parent, null is passed and the column is top-level.
                    App.Current.Dispatcher.Invoke(new Action(() => { _column = CreateColumn(Name, Value, Parent?.ColumnGroup); }));
                }
                return _column;
            }
        }

        public GridViewColumnGroup ColumnGroup
        {
            get
            {
                if (_columnGroup == null)
                {
                    // Caching matters here because CreateColumnGroup adds the new group to the
                    // parent's ChildGroups. Without the cache, each read of this property would
                    // register a duplicate group.
                    App.Current.Dispatcher.Invoke(new Action(() => { _columnGroup = CreateColumnGroup(Name, Value, Parent?.ColumnGroup); }));
                }
                return _columnGroup;
            }
        }

        /// <summary>
        /// Each run of the command re-resolves the main view model, so it acts on whichever table
        /// and Z selection are current at click time.
        /// </summary>
        public RelayCommand<Axis> AddAspectValueCommand
        {
            get { return _addAspectValueCommand ?? (_addAspectValueCommand = new RelayCommand<Axis>((axis) => {
                MainViewModel mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
                // This guard blocks adding X or Y tuples when the table has Z combinations but
                // none is selected; the Z axis itself is always allowed. Example: with 3 Z
                // combinations, SelectedZHeaders null and axis y, only the error is shown. When
                // ZHeaders is null, the lifted comparison null > 0 is false, so the dialog opens.
                if (mvm.ZHeaders?.ZHeaders.Count > 0 && mvm.ZHeaders.SelectedZHeaders == null && axis != Axis.z)
                {
                    _dialog.ShowError("Для ввода кортежей необходимо ввести значение Z оси.");
                }
                else
                {
                    // The period aspect gets its own dialog. Every other aspect name goes to the
                    // generic dialog, which also receives the aspect name.
                    if (ChildNodeOpenAspectName == "period")
                    {
                        var addValDialog = _dialog.CreateDialogWindow<UIDialogs.AddOpenAspectPeriodDlg.View.AddOpenAspectPeriodDlgControl>();
                        UIWindowWithHelp dilogWindowWithHelp;
                        // The dialog's view model is configured and the dialog shown only when
                        // CreateDialogWindow returns a UIWindowWithHelp. For any other window
                        // type, the click does nothing.
                        if ((dilogWindowWithHelp = addValDialog as UIWindowWithHelp) != null)
                        {
                            UIDialogs.AddOpenAspectPeriodDlg.ViewModel.AddOpenAspectPeriodDlgControlViewModel dialogVM =
                                (((UIWindowWithHelp)addValDialog).Window.Content as UIDialogs.AddOpenAspectPeriodDlg.View.AddOpenAspectPeriodDlgControl).DataContext as UIDialogs.AddOpenAspectPeriodDlg.ViewModel.AddOpenAspectPeriodDlgControlViewModel;
                            dialogVM.Axistype = axis;
                            // A corner header passes null as the parent, so the new value is not
                            // placed under any header. Every other header passes itself as the
                            // parent of the new value.
                            if (_itemType == TableCellItemTypeEnum.HeaderLeftCorner)
                                dialogVM.ParentHeader = null;
                            else
                                dialogVM.ParentHeader = this;
                            dialogVM.TableUri = mvm.SelectedTable.Role;

                            // The selected Z combination is passed only when Z headers exist and
                            // the list is non-empty; otherwise AxisZ is null.
                            dialogVM.AxisZ = mvm.ZHeaders == null ? null : (mvm.ZHeaders?.ZHeaders.Count == 0 ? null : mvm.ZHeaders.SelectedZHeaders);

                            addValDialog.ShowDialog();
                        }
                    }
                    else
                    {
                        var addValDialog = _dialog.CreateDialogWindow<UIDialogs.AddOpenAspectDlg.View.AddOpenAspectDlgControl>();
                        UIWindowWithHelp dilogWindowWithHelp;
                        if ((dilogWindowWithHelp = addValDialog as UIWindowWithHelp) != null)
                        {
                            UIDialogs.AddOpenAspectDlg.ViewModel.AddOpenAspectDlgControlViewModel dialogVM =
                                (((UIWindowWithHelp)addValDialog).Window.Content as UIDialogs.AddOpenAspectDlg.View.AddOpenAspectDlgControl).DataContext as UIDialogs.AddOpenAspectDlg.ViewModel.AddOpenAspectDlgControlViewModel;
                            // X uses the X-specific aspect name. Y and Z use
                            // ChildNodeOpenAspectName, not the Y variant.
                            if(axis==Axis.x)
                                dialogVM.AspectName = ChildNodeOpenAspectNameX;
                            else
                                dialogVM.AspectName = ChildNodeOpenAspectName;
                            dialogVM.Axistype = axis;
                            if (_itemType == TableCellItemTypeEnum.HeaderLeftCorner)
                                dialogVM.ParentHeader = null;
                            else
                                dialogVM.ParentHeader = this;
                            dialogVM.TableUri = mvm.SelectedTable.Role;

                            dialogVM.AxisZ = mvm.ZHeaders==null?null: (mvm.ZHeaders?.ZHeaders.Count == 0 ? null :  mvm.ZHeaders.SelectedZHeaders);
                            // Only the generic dialog receives the current data filter; the period
                            // dialog does not.
                            dialogVM.Filter = _data.Filter;

                            addValDialog.ShowDialog();
                        }
                    }

                }
            })); }
        }

        /// <summary>
        /// Removes the tuples identified by IdOpenAspectNode from the tuple set that matches the
        /// current table, the header's axis and the selected Z combination. Called with axis z, it
        /// does nothing. Otherwise the order is: clear table data, optionally reassign the parent,
        /// then delete.
        /// </summary>
        public void DelAspectValue(Axis axis, bool delTableData = false, TableLinkbase table=null,bool setParentTupleForDE=false)
        {
                if (axis != Axis.z)
                {
                    Axis axistype = axis;
                    // For X, Y and Z headers, the header's own kind overrides the axis argument.
                    // Example: a HeaderZ header called with axis y works on the Z tuple set.
                    // Corner and RC code headers keep the passed axis.
                    if (ItemType == TableCellItemTypeEnum.HeaderX)
                        axistype = Axis.x;
                    else if (ItemType == TableCellItemTypeEnum.HeaderY)
                        axistype = Axis.y;
                    else if (ItemType == TableCellItemTypeEnum.HeaderZ)
                        axistype = Axis.z;

                    MainViewModel mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
                    string currentTable = mvm.SelectedTable.Role;
                    AxisZHeaderCombination axisZ = null;
                    if(mvm.ZHeaders!=null)
                        axisZ=mvm.ZHeaders.ZHeaders.Count==0 ? null:mvm.ZHeaders.SelectedZHeaders;
                    List<TableTuples> TableTuples = _data.Package.GetTuplesForTable(currentTable);
                    // A tuple set matches if it has the same axis and either both Z combinations
                    // are null or its AxisZ equals the selected one. Example: with no Z selection,
                    // the y set whose AxisZ is null matches, while a y set stored for a Z
                    // combination does not.
                    TableTuples currentTableTuples = TableTuples.FirstOrDefault(p => (p.AxisZ == null && axisZ == null && p.Axistype == axistype) || (p.Axistype == axistype && p.AxisZ?.Equals(axisZ) == true) );
                    // If no tuple set matches, nothing is removed and no error is raised.
                    if (currentTableTuples != null)
                    {
                        // An empty id is reported only after a matching tuple set has been found.
                        if (String.IsNullOrEmpty(IdOpenAspectNode))
                            throw new Exception("Обнаружен пустой идентификатор у AspectNode");

                        // Table data tied to this id is cleared before the tuples are removed, so
                        // table must be supplied whenever delTableData is true.
                        if (delTableData)
                            table.ClearDataByOpenAspectNodeId(IdOpenAspectNode);


                        // This step runs before DelTuplesById, while the tuples with this id are
                        // still in the set.
                        if (setParentTupleForDE)
                            currentTableTuples.SetTupleParentForDataEntryById(IdOpenAspectNode);
                        currentTableTuples.DelTuplesById(IdOpenAspectNode);
                    }
                }
        }

        public RelayCommand<Axis> DelAspectValueCommand
        {
            get
            {
                // The delete command asks for confirmation and then deletes this header's tuples
                // together with their table data, reassigning the parent tuple for data entry.
                // After the deletion it notifies mediator subscribers with TableTupleCreated and
                // no payload.
                return _delAspectValueCommand ?? (_delAspectValueCommand = new RelayCommand<Axis>(
                    (Axis axis) =>
                    {
                        if (_dialog.AskUser("Удалить кортеж и связанные с ним данные?"))
                        {
                            DelAspectValue(axis, true, _data.Table,true);
                            _mediator.Notify(MessageType.TableTupleCreated, null);
                        }
                    }));
            }
        }

        /// <summary>
        /// Builds the same flat plus button as CreateAddButton but with no visibility binding, so
        /// its visibility is left entirely to the caller.
        /// </summary>
        protected virtual Button CreateAddButtonXY(ICommand command, object commandParameter, Thickness margin)
        {
            // The image is loaded from a relative URI, and the style is looked up in application
            // resources; FindResource throws if the key is missing.
            BitmapImage bi = new BitmapImage(new Uri("Image\\Plus.png", UriKind.Relative));

            var im = new Image()
            {
                Stretch = Stretch.None,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = bi
            };
            var button = new Button()
            {
                Margin = margin,
                Content = im,
                DataContext = this,
                Style = Application.Current.FindResource("stlFlatButton") as Style,
                Command = command,
                CommandParameter = commandParameter

            };
            return button;
        }

        /// <summary>
        /// Builds a flat plus button whose visibility follows HasChildNodeOpenAspectName, unless a
        /// caller later sets Visibility locally.
        /// </summary>
        protected virtual Button CreateAddButton(ICommand command, object commandParameter, Thickness margin)
        {
            BitmapImage bi = new BitmapImage(new Uri("Image\\Plus.png", UriKind.Relative));

            var im = new Image()
            {
                Stretch = Stretch.None,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = bi
            };
            var button = new Button()
            {
                Margin = margin,
                Content = im,
                DataContext = this,
                Style = Application.Current.FindResource("stlFlatButton") as Style,
                Command = command,
                CommandParameter = commandParameter

            };

            // The binding source is this header, and HasChildNodeOpenAspectName raises no change
            // notification. Its value is read when the binding is applied and is not refreshed
            // later.
            Binding BindingVisibilityExtAddVisibilityButton = new Binding();
            BindingVisibilityExtAddVisibilityButton.Source = this;
            BindingVisibilityExtAddVisibilityButton.Path = new PropertyPath("HasChildNodeOpenAspectName");
            BindingVisibilityExtAddVisibilityButton.Converter = Application.Current.FindResource("BooleanToVisibilityConverter") as IValueConverter;
            button.SetBinding(Button.VisibilityProperty, BindingVisibilityExtAddVisibilityButton);

            return button;
        }

        /// <summary>
        /// Builds a flat minus button that is visible only when this header is an open aspect node,
        /// through a binding to IsOpenAspectNode.
        /// </summary>
        protected virtual Button CreateDelButton(ICommand command, object commandParameter, Thickness margin)
        {
            BitmapImage bi = new BitmapImage(new Uri("Image\\Minus.png", UriKind.Relative));

            var im = new Image()
            {
                Stretch = Stretch.None,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = bi
            };
            var button = new Button()
            {
                Margin = margin,
                Content = im,
                DataContext = this,
                Style = Application.Current.FindResource("stlFlatButton") as Style,
                Command = command,
                CommandParameter = commandParameter
            };

            Binding BindingVisibilityExtAddVisibilityButton = new Binding();
            BindingVisibilityExtAddVisibilityButton.Source = this;
            BindingVisibilityExtAddVisibilityButton.Path = new PropertyPath("IsOpenAspectNode");
            BindingVisibilityExtAddVisibilityButton.Converter = Application.Current.FindResource("BooleanToVisibilityConverter") as IValueConverter;
            button.SetBinding(Button.VisibilityProperty, BindingVisibilityExtAddVisibilityButton);

            return button;
        }

        /// <summary>
        /// Builds the column for the left-corner header. When an X or Y child aspect name is set,
        /// the header becomes a one-row grid laid out as Y add button, header text, X add button.
        /// Otherwise it is a plain wrapping TextBlock.
        /// </summary>
        GridViewDataColumn CreateColumnXY(string name, string header, GridViewColumnGroup parentGroup)
        {
            CustomGridViewDataColumn c = new CustomGridViewDataColumn();
            // Grid cells bind to UiValue by member path.
            c.ObjectMemberBinding = "UiValue";
            c.Name = name;

            if (!String.IsNullOrEmpty(ChildNodeOpenAspectNameX) || !String.IsNullOrEmpty(ChildNodeOpenAspectNameY))
            {
                Grid g=new Grid()
                {
                    VerticalAlignment=VerticalAlignment.Top,
                    HorizontalAlignment=HorizontalAlignment.Left,
                    DataContext=this
                };

                ColumnDefinition def=new ColumnDefinition();
                // For Auto columns WPF ignores the numeric value, so the 10 and 90 here have no
                // effect and each column sizes to its content.
                def.Width=new GridLength(10, GridUnitType.Auto);

                ColumnDefinition def2=new ColumnDefinition();
                def2.Width=new GridLength(90, GridUnitType.Auto);

                ColumnDefinition def3=new ColumnDefinition();
                def3.Width=new GridLength(10, GridUnitType.Auto);

                g.ColumnDefinitions.Add(def);
                g.ColumnDefinitions.Add(def2);
                g.ColumnDefinitions.Add(def3);

                RowDefinition rowDef=new RowDefinition();
                g.RowDefinitions.Add(rowDef);

                Button addButton = CreateAddButton(AddAspectValueCommand,Axis.y,  new Thickness(5, 0, 0, 0));
                // Setting Visibility locally replaces the binding that CreateAddButton set, so in
                // this layout only the Y name decides whether the button shows. The X button below
                // follows the same rule with the X name.
                addButton.Visibility = String.IsNullOrEmpty(ChildNodeOpenAspectNameY) ? Visibility.Collapsed : Visibility.Visible;
                g.Children.Add(addButton);
                Grid.SetColumn(addButton, 0);
                Grid.SetRow(addButton, 0);

                // The header text is a read-only, borderless, transparent TextBox that wraps.
                TextBox tx=new TextBox()
                {
                    Text=header,
                    TextWrapping=TextWrapping.Wrap,
                    BorderThickness=new Thickness(0,0,0,0),
                    IsReadOnly=true,
                    Background=Brushes.Transparent
                };
                              
                g.Children.Add(tx);
                Grid.SetColumn(tx, 1);
                Grid.SetRow(tx, 0);

                Button addButtonX = CreateAddButton(AddAspectValueCommand, Axis.x, new Thickness(5, 0, 0, 0));
                addButtonX.Visibility = String.IsNullOrEmpty(ChildNodeOpenAspectNameX) ? Visibility.Collapsed : Visibility.Visible;
                g.Children.Add(addButtonX);
                Grid.SetColumn(addButtonX, 2);
                Grid.SetRow(addButtonX, 0);
              
                c.Header = g;
            }
            else
            {
                c.Header = new TextBlock() { Text = header, TextWrapping=TextWrapping.Wrap, DataContext = this };
            }
            // The column is attached to its parent's group by name; with no parent the name is
            // null and the column stays ungrouped.
            c.ColumnGroupName = parentGroup?.Name;

            return c;
        }

        /// <summary>
        /// Corner headers are sent to the XY layout. Any other header shows its text in a
        /// star-sized first column, followed by an add button and a delete button, whenever it has
        /// a child open aspect name or is an open aspect node itself.
        /// </summary>
        GridViewDataColumn CreateColumn(string name, string header, GridViewColumnGroup parentGroup)
        {
            if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
            {
                return CreateColumnXY(name, header, parentGroup);
            }

            CustomGridViewDataColumn c = new CustomGridViewDataColumn();

            c.ObjectMemberBinding = "UiValue";
            c.Name = name;

            if(!String.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode)
            {
                Grid g=new Grid()
                {
                    VerticalAlignment=VerticalAlignment.Top,
                    HorizontalAlignment=HorizontalAlignment.Left,
                    DataContext=this
                };

                ColumnDefinition def=new ColumnDefinition();
                def.Width=new GridLength(90, GridUnitType.Star);

                ColumnDefinition def2=new ColumnDefinition();
                def2.Width=new GridLength(10, GridUnitType.Auto);

                ColumnDefinition def3=new ColumnDefinition();
                def3.Width=new GridLength(10, GridUnitType.Auto);

                g.ColumnDefinitions.Add(def);
                g.ColumnDefinitions.Add(def2);
                g.ColumnDefinitions.Add(def3);

                RowDefinition rowDef=new RowDefinition();
                g.RowDefinitions.Add(rowDef);

                TextBox tx=new TextBox()
                {
                    Text=header,
                    TextWrapping=TextWrapping.Wrap,
                    BorderThickness=new Thickness(0,0,0,0),
                    IsReadOnly=true,
                    Background=Brushes.Transparent
                };

                g.Children.Add(tx);
                Grid.SetColumn(tx, 0);
                Grid.SetRow(tx, 0);

                // Only one add button is shown, so one axis is chosen: x when an X name is set,
                // otherwise y. Example: with X "a" and Y "b", the axis is x.
                Axis ax = Axis.y;
                if (!String.IsNullOrEmpty(ChildNodeOpenAspectNameX))
                    ax = Axis.x;

                // This button keeps its binding to HasChildNodeOpenAspectName. It can therefore be
                // hidden even when only the X name is set, if ChildNodeOpenAspectName is blank.
                Button addButton = CreateAddButton(AddAspectValueCommand, ax, new Thickness(5,0,0,0));
                g.Children.Add(addButton);
                Grid.SetColumn(addButton, 1);
                Grid.SetRow(addButton, 0);

                // The delete button passes null as its command parameter.
                Button delButton = CreateDelButton(DelAspectValueCommand, null, new Thickness(5, 0, 0, 0));
                g.Children.Add(delButton);
                Grid.SetColumn(delButton, 2);
                Grid.SetRow(delButton, 0);

                c.Header = g;
            }
            else
            {
                // A plain header's alignment is bound to TextAlignment, which centres RC code
                // headers and left-aligns the rest.
                TextBlock tb = new TextBlock() { Text = header, TextWrapping=TextWrapping.Wrap, DataContext = this };
                Binding textAlignBinging = new Binding("TextAlignment");
                textAlignBinging.Source = this;
                tb.SetBinding(TextBlock.TextAlignmentProperty, textAlignBinging);

                c.Header = tb;
            }
            c.ColumnGroupName = parentGroup?.Name;

            return c;
        }

        /// <summary>
        /// Builds the group header for the left-corner header. It uses the same three-part
        /// Y-button, text, X-button layout as CreateColumnXY, but the layout is chosen by
        /// ChildNodeOpenAspectName or IsOpenAspectNode rather than by the X or Y names.
        /// </summary>
        GridViewColumnGroup CreateColumnGroupXY(string name, string header, GridViewColumnGroup parentGroup)
        {
            GridViewColumnGroup cg = new GridViewColumnGroup();
            cg.Name = name;
            if (!String.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode)
            {
                Grid g=new Grid()
                {
                    VerticalAlignment=VerticalAlignment.Top,
                    HorizontalAlignment=HorizontalAlignment.Left,
                    DataContext=this
                };

                ColumnDefinition def=new ColumnDefinition();
                // The first column is star-sized, so it takes any space left beside the Auto
                // columns.
                def.Width=new GridLength(10, GridUnitType.Star);
                ColumnDefinition def2=new ColumnDefinition();
                def2.Width=new GridLength(90, GridUnitType.Auto);
                ColumnDefinition def3=new ColumnDefinition();
                def3.Width=new GridLength(10, GridUnitType.Auto);
                g.ColumnDefinitions.Add(def);
                g.ColumnDefinitions.Add(def2);
                g.ColumnDefinitions.Add(def3);


                RowDefinition rowDef=new RowDefinition();
                g.RowDefinitions.Add(rowDef);

                Button addButton = CreateAddButton(AddAspectValueCommand, Axis.y, new Thickness(5, 0, 0, 0));
                addButton.Visibility = String.IsNullOrEmpty(ChildNodeOpenAspectNameY) ? Visibility.Collapsed : Visibility.Visible;
                g.Children.Add(addButton);
                Grid.SetColumn(addButton, 0);
                Grid.SetRow(addButton, 0);

                TextBox tx=new TextBox()
                {
                    Text=header,
                    TextWrapping=TextWrapping.Wrap,
                    BorderThickness=new Thickness(0,0,0,0),
                    IsReadOnly=true,
                    Background=Brushes.Transparent
                };

                g.Children.Add(tx);
                Grid.SetColumn(tx, 1);
                Grid.SetRow(tx, 0);

                Button addButtonX = CreateAddButton(AddAspectValueCommand, Axis.x, new Thickness(5, 0, 0, 0));
                addButtonX.Visibility = String.IsNullOrEmpty(ChildNodeOpenAspectNameX) ? Visibility.Collapsed : Visibility.Visible;
                g.Children.Add(addButtonX);
                Grid.SetColumn(addButtonX, 2);
                Grid.SetRow(addButtonX, 0);

                cg.Header = g;
            }
            else
            {
                // The plain group header is a read-only TextBox whose alignment is bound to this
                // header's TextAlignment.
                TextBox tb = new TextBox() { Text = header, TextWrapping=TextWrapping.Wrap, BorderThickness = new Thickness(0, 0, 0, 0), IsReadOnly = true, Background=Brushes.Transparent, DataContext = this };
                Binding textAlignBinging = new Binding("TextAlignment");
                textAlignBinging.Source = this;
                tb.SetBinding(TextBox.TextAlignmentProperty, textAlignBinging);
                cg.Header = tb;
            }
            // The new group is registered in the parent's ChildGroups. A group without a parent is
            // not attached anywhere by this method.
            parentGroup?.ChildGroups.Add(cg);

            return cg;
        }

        /// <summary>
        /// Builds the group header for every header except the corner. It uses the same text, add
        /// and delete layout as CreateColumn, and ends by registering the group with its parent.
        /// </summary>
        GridViewColumnGroup CreateColumnGroup(string name, string header, GridViewColumnGroup parentGroup)
        {
            if (ItemType == TableCellItemTypeEnum.HeaderLeftCorner)
            {
                return CreateColumnGroupXY(name, header, parentGroup);
            }

            GridViewColumnGroup cg = new GridViewColumnGroup();
            cg.Name = name;
            if (!String.IsNullOrEmpty(ChildNodeOpenAspectName) || IsOpenAspectNode)
            {
                Grid g=new Grid()
                {
                    VerticalAlignment=VerticalAlignment.Top,
                    HorizontalAlignment=HorizontalAlignment.Left,
                    DataContext=this
                };

                ColumnDefinition def=new ColumnDefinition();
                def.Width=new GridLength(90, GridUnitType.Star);

                ColumnDefinition def2=new ColumnDefinition();
                def2.Width=new GridLength(10, GridUnitType.Auto);

                ColumnDefinition def3=new ColumnDefinition();
                def3.Width=new GridLength(10, GridUnitType.Auto);

                g.ColumnDefinitions.Add(def);
                g.ColumnDefinitions.Add(def2);
                g.ColumnDefinitions.Add(def3);

                RowDefinition rowDef=new RowDefinition();
                g.RowDefinitions.Add(rowDef);

                TextBox tx=new TextBox()
                {
                    Text=header,
                    TextWrapping=TextWrapping.Wrap,
                    BorderThickness=new Thickness(0,0,0,0),
                    IsReadOnly=true,
                    Background=Brushes.Transparent
                };

                g.Children.Add(tx);
                Grid.SetColumn(tx, 0);
                Grid.SetRow(tx, 0);


                // The axis is picked as in CreateColumn: x if an X name is set, else y.
                Axis ax = Axis.y;
                if (!String.IsNullOrEmpty(ChildNodeOpenAspectNameX))
                    ax = Axis.x;

                Button addButton = CreateAddButton(AddAspectValueCommand, ax, new Thickness(5, 0, 0, 0));
                g.Children.Add(addButton);
                Grid.SetColumn(addButton, 1);
                Grid.SetRow(addButton, 0);

                Button delButton = CreateDelButton(DelAspectValueCommand, null, new Thickness(5, 0, 0, 0));
                g.Children.Add(delButton);
                Grid.SetColumn(delButton, 2);
                Grid.SetRow(delButton, 0);

                cg.Header = g;

            }
            else
            {
                TextBox tb = new TextBox() { Text = header, TextWrapping = TextWrapping.Wrap, BorderThickness = new Thickness(0, 0, 0, 0), IsReadOnly = true, Background=Brushes.Transparent, DataContext = this };
                Binding textAlignBinging = new Binding("TextAlignment");
                textAlignBinging.Source = this;
                tb.SetBinding(TextBox.TextAlignmentProperty, textAlignBinging);
                cg.Header = tb;
            }

            parentGroup?.ChildGroups.Add(cg);

            return cg;
        }

        public Thickness BorderThickness { get; set; }

        public int YLevel { get { return _yLevel; } set { _yLevel = value; } }

        /// <summary>
        /// The indent grows by 25 per level; for example, YLevel 2 gives a left margin of 50.
        /// </summary>
        public Thickness YHeaderMargin { get { return new Thickness(25 * YLevel, 0, 0, 0); } }

        public bool Rollup { get { return _rollup; } set { _rollup = value; } }
        public bool HasRollup { get { return _hasRollup; } set { _hasRollup = value; } }

        public bool EmptyNode {get{return _emptyNode;}set{_emptyNode=value;}}

        public bool IsLeaf { get { return _isLeaf; } set { _isLeaf = value; } }

        public TableHeaderValue Parent { get { return _parent; } set { _parent = value; } }

        public List<constrainttype> Constraints { get { return _constraints; } set { _constraints = value; } }

        public List<constrainttype> OpenNodeConstraints { get { return _openNodeConstraints; } set { _openNodeConstraints = value; } }

        public string Name { get { return _name; } set { _name = value; } }

        public string TagSelector { get { return _tagSelector; } set { _tagSelector = value; } }

        public List<string> TagSelectors { get { return _tagSelectors; } set { _tagSelectors = value; } }

        /// <summary>
        /// UiValue mirrors Value for the grid's member binding, and its setter discards writes, so
        /// editing the cell never changes the header.
        /// </summary>
        public string UiValue { get { return Value; } set { } }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }

        }

        public string RcCode
        {
            get
            {
                return _rcCode;
            }
            set
            {
                _rcCode = value;
            }
        }

        public string ChildNodeOpenAspectName { get { return _childNodeOpenAspectName; } set { _childNodeOpenAspectName = value; } }
        public string ChildNodeOpenAspectNameY { get { return _childNodeOpenAspectNameY; } set { _childNodeOpenAspectNameY = value; } }
        public string ChildNodeOpenAspectNameX { get { return _childNodeOpenAspectNameX; } set { _childNodeOpenAspectNameX = value; } }

        /// <summary>
        /// The name must be non-blank and the node must be neither empty nor a rollup. Example:
        /// name "period" with Rollup true gives false.
        /// </summary>
        public bool HasChildNodeOpenAspectName { get { return !string.IsNullOrWhiteSpace(ChildNodeOpenAspectName) && !EmptyNode && !Rollup; } }
        public string NodeOpenAspectName { get {return _nodeOpenAspectName;} set {_nodeOpenAspectName=value;} }

        /// <summary>
        /// A null, empty or whitespace-only name means the header is not an open aspect node.
        /// </summary>
        public bool IsOpenAspectNode { get { return !String.IsNullOrWhiteSpace(NodeOpenAspectName); } }

        public bool ForDataEntry { get { return _forDataEntry; }set {_forDataEntry=value;} }

        /// <summary>
        /// Recomputed on every read. The result is true only for an open aspect node that has an
        /// id, when the header is X, Y or Z, a table is selected, the package holds tuple sets for
        /// that table's role, and the first matching set contains a tuple whose Member2 id equals
        /// this header's id.
        /// </summary>
        public bool IsCreatedFromTuples
        {
            get
            {
                if (IsOpenAspectNode&&!string.IsNullOrWhiteSpace(IdOpenAspectNode))
                {
                    Axis axis = Axis.y;
                    switch (ItemType)
                    {
                        case TableCellItemTypeEnum.HeaderX:
                            axis = Axis.x;
                        break;

                        case TableCellItemTypeEnum.HeaderY:
                            axis = Axis.y;
                        break;

                        case TableCellItemTypeEnum.HeaderZ:
                            axis = Axis.z;
                        break;

                        default:
                            // Corner and RC code headers never count as created from tuples.
                            return false;
                    }
                    if (_mvm.SelectedTable != null)
                    {
                        List<TableTuples> tuples;
                        if (_data.Package.TableTuples.TryGetValue(_mvm.SelectedTable.Role, out tuples))
                        {
                            TableTuples tableTuples = null;
                            // When a Z combination is selected, only tuple sets of the header's
                            // axis stored for that combination are considered.
                            if (_mvm.ZHeaders?.SelectedZHeaders != null && _mvm.ZHeaders?.ZHeaders.Count > 0)
                            {
                                tableTuples = tuples.Where(p => (axis == Axis.z && p.Axistype == Axis.z && p.AxisZ.Equals(_mvm.ZHeaders?.SelectedZHeaders)) || (axis != Axis.z && p.Axistype == axis && p.AxisZ?.Equals(_mvm.ZHeaders?.SelectedZHeaders) == true))?.FirstOrDefault();
                            }
                            else
                            {
                                // Without a Z selection, a Z header matches any Z tuple set, while
                                // X and Y headers match only sets stored without a Z combination.
                                tableTuples = tuples.Where(p => (axis == Axis.z && p.Axistype == Axis.z) || ((axis == p.Axistype) && p.AxisZ==null))?.FirstOrDefault();
                            }

                            if (tableTuples != null)
                            {
                                // The header id is compared with the Member2 id of each tuple in
                                // the set.
                                if (tableTuples.Tuples.Any(p => p.Member2.Id == IdOpenAspectNode))
                                    return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Private backing property for IdOpenAspectNode, which is virtual so derived headers can
        /// supply the id in another way.
        /// </summary>
        private string _idOpenAspectNode { get; set; }

        public virtual string IdOpenAspectNode { get { return _idOpenAspectNode; } set {_idOpenAspectNode=value;} }

        /// <summary>
        /// Header cells are never editable and never report comments; the setters of these members
        /// ignore assignments.
        /// </summary>
        public bool Editable { get => false; set { } }

        FormatTypeEnum FormatType { get => _formatType; set => _formatType = value; }

        public bool HasComments { get => false; set { } }

        public FootNoteLink FootNoteLink { get => _footNoteLink; set => _footNoteLink = value; }

        public ObservableCollection<DomainElement> EnumItems { get => _enumItems ; set => _enumItems = value; }

        public XsdType ElType { get => _eltype;}

        public TableCellItemTypeEnum ItemType { get => _itemType;}

        public TableCellStateEnum CellState { get => _cellState; set => _cellState = value; }
        /// <summary>
        /// EnumItem always returns null, as do both the public LocObj and the explicit interface
        /// LocObj; their setters ignore assignments.
        /// </summary>
        public DomainElement EnumItem { get => null; set { } }

        public Loc LocObj { get => null; }
        Loc ITableCellValue.LocObj { get => null; set { } }

        public string FoundCellId
        {
            get => _foundCellId;
            // The setter does not check for equality, so assigning the same value still raises
            // both notifications.
            set
            {
                _foundCellId = value;
                this.RaisePropertyChanged("FoundCellId");
                this.RaisePropertyChanged("HasFoundCellId");
            }
        }

        /// <summary>
        /// Derived from FoundCellId, which is why the FoundCellId setter also raises this
        /// property's notification.
        /// </summary>
        public bool HasFoundCellId => !String.IsNullOrEmpty(FoundCellId);

        public bool IsSelectedFoundCell
        {
            get => _isSelectedFoundCell;
            set
            {
                _isSelectedFoundCell = value;
                this.RaisePropertyChanged("IsSelectedFoundCell");
            }
        }

        /// <summary>
        /// Only the mediator subscription is released; the cached column, group and commands are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            _mediator.NotifyEvent -= ProcessMediatorNotifications;
        }

        /// <summary>
        /// RC code headers, X or Y, are centred and all others are left-aligned. No change
        /// notification is needed because ItemType is fixed after construction.
        /// </summary>
        public System.Windows.TextAlignment TextAlignment => (ItemType == TableCellItemTypeEnum.HeaderRcCodeX) || (ItemType == TableCellItemTypeEnum.HeaderRcCodeY) ? System.Windows.TextAlignment.Center : System.Windows.TextAlignment.Left;

        #endregion
    }
}
