/*
 * Backs the tree filter dialog for a selected hypercube: it holds the hypercube's TreeFilter,
 * exposes a separate collection of its dimensions for binding, and offers commands to apply, save,
 * reject or set defaults for the filter and to select or clear members. The filter arrives through
 * mediator messages; selecting a hypercube assigns its filter, which rebuilds Dimensions, while
 * member changes and package unloading rebuild or clear the list. SelectedItem may be a dimension
 * or a member, and SelectedDimension resolves either one to its dimension so the member commands
 * work from both. Most command availability follows the filter's FilterChanged and FilterApplied
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using XBRLConverter.Model;
using XBRLConverter.Model.Tree;
using System.Xml;
using XBRLConverter.Services;
using CommonServiceLocator;
using XBRLConverter.ViewModel;


namespace XBRLConverter.UIDialogs
{
    public class TreeFilterControlViewModel : XBRLConverterBaseViewModel, IDlgControlViewModel, IDisposable
    {
        #region Constructors
        public TreeFilterControlViewModel()
        {
            
           
        }

       
       #endregion //Constructors     

       #region Properties and fields
        protected IFilterService _filter = ServiceLocator.Current.GetInstance<IFilterService>();
        /// <summary>
        /// Set to true when a TreeFilterReset message arrives; nothing in this class sets it back.
        /// </summary>
        public bool FilterReset {get;set;}=false;
        #region IDlgControlViewModel
        /// <summary>
        /// Invoked by OKPressed and CancelPressed when they are set.
        /// </summary>
        public Action OKAction { get; set; }
        public Action CancelAction { get; set; }
        #endregion //IDlgControlViewModel

        private TreeFilter filter;
        private Action _emptyAction = () => { };

        #endregion //Properties and fields

        #region Commands
        private RelayCommand _okCommand = null;
        /// <summary>
        /// Enabled only when a filter exists and reports changes; a null filter gives false through
        /// the ?? fallback.
        /// </summary>
        public RelayCommand OKCommand => _okCommand ?? (_okCommand = new RelayCommand(OKPressed, () => Filter?.FilterChanged ?? false));

        void CancelPressed()
        {
            if (CancelAction != null) CancelAction();
        }
        void OKPressed()
        {
            if (OKAction != null) OKAction();
        }

        private RelayCommand _applyFilterCommand = null;
        /// <summary>
        /// Availability is decided by CanApplyFilter, so apply needs changes that are not yet
        /// applied.
        /// </summary>
        public RelayCommand ApplyFilterCommand => _applyFilterCommand ?? (_applyFilterCommand = new RelayCommand(
() =>
{
    if (Filter != null)
        Filter.Apply();
}, CanApplyFilter));

        private RelayCommand _saveFilterCommand = null;
        public RelayCommand SaveFilterCommand => _saveFilterCommand ?? (_saveFilterCommand = new RelayCommand(
() =>
{
    Filter?.SaveCustomFilter();
}, () => Filter?.FilterChanged ?? false));

        private RelayCommand _rejectFilterCommand = null;
        /// <summary>
        /// Dimensions is a separate collection built from Filter.Dimensions, so it is rebuilt after
        /// Refresh to pick up any change Refresh made to the list.
        /// </summary>
        public RelayCommand RejectFilterCommand => _rejectFilterCommand ?? (_rejectFilterCommand = new RelayCommand(
() =>
{
    if (Filter != null)
    {
        Filter.Refresh();
        Dimensions = new ObservableCollection<FilterDimension>(Filter.Dimensions);
        // FilterApplied is read after Refresh, and the rejection is broadcast only when it is
        // still true.
        if (Filter.FilterApplied)
            _mediator.Notify(MessageType.TableFilterRejected, null);
    }
}, () => Filter?.FilterChanged ?? false));

        private RelayCommand _setMembersDefaultsCommand = null;
        public RelayCommand SetMembersDefaultsCommand => _setMembersDefaultsCommand ?? (_setMembersDefaultsCommand = new RelayCommand(
() =>
{
    // Defaults are saved for the dimension behind the selection, which is the selected dimension
    // itself or a selected member's dimension.
    Filter?.SaveDefaultFilter(SelectedDimension);
}, () => SelectedDimension != null));

        private RelayCommand _selectAllCommand = null;
        public RelayCommand SelectAllCommand => _selectAllCommand ?? (_selectAllCommand = new RelayCommand(
() => SelectedDimension.SelectAllMembes()
  , () => SelectedDimension != null));

        private RelayCommand _deSelectAllCommand = null;
        public RelayCommand DeSelectAllCommand => _deSelectAllCommand ?? (_deSelectAllCommand = new RelayCommand(
() => SelectedDimension.DeSelectAllMembes()
  , () => SelectedDimension != null));
        void EditOpenDimensionsCommandExecute()
        {
            IUIWindow dlg = this._dialog.CreateDialogWindow<OpenDimensionsControl>();
            UIWindowWithHelp windowWithHelp = dlg as UIWindowWithHelp;
            if (windowWithHelp != null)
            {
                // Qualified names of the dimensions already listed, each added once, are passed to
                // the open-dimensions dialog's Init.
                HashSet<XmlQualifiedName> existingDimensions = new HashSet<XmlQualifiedName>();
                foreach (FilterDimension dim in Dimensions)
                {
                    if (!existingDimensions.Contains(dim.Qname))
                        existingDimensions.Add(dim.Qname);
                }
                OpenDimensionsControlViewModel openDimensionsViewModel = (windowWithHelp.Window.Content as OpenDimensionsControl).DataContext as OpenDimensionsControlViewModel;
                openDimensionsViewModel.Init(existingDimensions);
            }
            // The dialog is shown for any window type, although its view model is initialised only
            // for a UIWindowWithHelp.
            this._dialog.ShowDialogWindow(dlg);
        }

        private RelayCommand _editOpenDimensionsCommand = null;
        /// <summary>
        /// Enabled only when the list holds at least one typed dimension.
        /// </summary>
        public RelayCommand EditOpenDimensionsCommand => _editOpenDimensionsCommand ?? (_editOpenDimensionsCommand = new RelayCommand(EditOpenDimensionsCommandExecute, () => Dimensions != null && (Dimensions.Where(p => p.IsTyped)).Count() > 0));

        #endregion //Commands

     

       #region Properties
        /// <summary>
        /// Assigning the same filter reference does nothing; for example, selecting the same
        /// hypercube again keeps the current Dimensions and selection untouched.
        /// </summary>
        private TreeFilter Filter
        {
            get { return filter; }
            set
            {
                if (filter != value)
                {
                    _dimensions = null;
                    filter = value;
                    // Reads the getter, which already returns the new filter, and builds a new
                    // collection, or null when the filter is cleared.
                    Dimensions = (Filter == null ? null : new ObservableCollection<FilterDimension>(Filter.Dimensions));
                }
            }
        }
    

        ObservableCollection<FilterDimension> _dimensions = null;        
        public ObservableCollection<FilterDimension> Dimensions
        {
            get { return _dimensions; }
            set
            {
                _dimensions = value;
                RaisePropertyChanged("Dimensions");
            }
        }

        object _selectedItem = null;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Compared by reference; both notifications are raised because SelectedDimension
                // is derived from SelectedItem.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                    RaisePropertyChanged("SelectedDimension");
                }
            }
        }
        public FilterDimension SelectedDimension
        {
            get
            {
                // A selected dimension is returned as is, a selected member yields its Dimension,
                // and anything else yields null.
                FilterDimension dim = SelectedItem as FilterDimension;
                if (dim == null)
                {
                    FilterMember member = SelectedItem as FilterMember;
                    if (member != null)
                        dim = member.Dimension;
                }
                return dim;
            }
        }


        #endregion // Properties


        #region Methods
        override public void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            switch (messageType)
            {
                case MessageType.TreeFilterReset:
                    // The selection is also cleared, so commands that depend on SelectedDimension
                    // become disabled.
                    FilterReset = true;
                    SelectedItem = null;
                    break;
                case MessageType.TreeHypecubeSelected:
                    // Data that is not a TreeItemHypercube, including null, clears the filter.
                    TreeItemHypercube hypercubeItem = messageData as TreeItemHypercube;
                    if (hypercubeItem != null)
                        Filter = hypercubeItem.Hypercube.Filter;
                    else
                        Filter = null;
                    // Raised even when the filter setter changed nothing, so the view re-reads
                    // Dimensions either way.
                    RaisePropertyChanged("Dimensions");
                    break;
                case MessageType.TreeFilterMembersChanged:
                    // The selection and list are cleared first, then rebuilt from the current
                    // filter, or set to an empty list when there is no filter.
                    SelectedItem = null;
                    Dimensions = null;
                    ObservableCollection<FilterDimension> filterDimensions = Filter?.Dimensions;
                    if (filterDimensions != null)
                        Dimensions = new ObservableCollection<FilterDimension>(filterDimensions);
                    else
                        Dimensions = new ObservableCollection<FilterDimension>();
                    break;
                case MessageType.PackageSetNull:
                    SelectedItem = null;
                    // Unlike the member-change case, the list is left null rather than empty.
                    Dimensions = null;
                    break;
            }
        }

        /// <summary>
        /// True only for changes not yet applied: FilterChanged true with FilterApplied false
        /// enables apply, while FilterApplied true after applying disables it again.
        /// </summary>
        private bool CanApplyFilter()
        {
            if (Filter?.FilterChanged ?? false)
            {
                TreeFilter currentFilter = Filter;
                return currentFilter != null && !currentFilter.FilterApplied;
            }
            return false;
        }
              
        #endregion //Methods
    }
}
