/*
 * Backs the filter panel of the table view: it reacts to messenger events that reset, create or
 * drop the table filter, and it keeps the filter's dimension list and the tree selection for
 * binding. It also exposes commands that apply, save, reject or set defaults on that filter. The
 * filter itself lives in the shared _data object, so this view model only wraps it and subscribes
 * to its PropertyChanged to re-raise changes. SelectedItem, set when a tree is expanded, drives
 * SelectedDimension, which gates the per-dimension commands. Open-dimension editing hands the
 * current dimension QNames to a separate dialog and then refreshes the main view model's commands.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.App.UIDialogs.OpenDimensionsDlg;
using XbrlConverter.Model;
using XbrlConverter.Services;
using System.Xml;
using TreeView = Avalonia.Controls.TreeView;

namespace XbrlConverter.App.UIDialogs
{
  public class TableFilterControlViewModel : XbrlConverterBaseViewModel,
    IRecipient<TableFilterResetMessage>,
    IRecipient<TableSMCreatedMessage>,
    IRecipient<TableReportSelectedMessage>,
    IRecipient<TableFilterMembersChangedMessage>,
    IRecipient<PackageSetNullMessage>
  {
    protected IFilterService _filter;
    private MainViewModel mvm;
    public TableFilterControlViewModel(MainViewModel mvm, IFilterService filter)
    {
      this.mvm = mvm;
      this._filter = filter;
    }

    public void Receive(TableFilterResetMessage message)
    {
      FilterReset = true;
      SelectedItem = null;
    }

    /// <summary>
    /// Re-assigns the shared filter through the setter so its PropertyChanged handler is attached,
    /// then exposes that filter's own dimension list rather than a copy, or null when there is no
    /// filter.
    /// </summary>
    public void Receive(TableSMCreatedMessage message)
    {
      Filter = _data.Filter;
      FilterReset = false;
      SelectedItem = null;
      Dimensions = this.Filter == null ? null : this.Filter.Dimensions;
    }

    public void Receive(TableReportSelectedMessage message)
    {
      // A null message clears the filter; any other message keeps it, and only the selection and
      // the Dimensions binding are refreshed.
      if (message == null)
      {
        Filter = null;
      }
      SelectedItem = null;
      this.OnPropertyChanged("Dimensions");
    }

    public void Receive(TableFilterMembersChangedMessage message)
    {
      // Dimensions passes through null before being set again, so bound views see a change even
      // when the filter returns the same list instance; with no filter, an empty list is used
      // instead of null.
      SelectedItem = null;
      Dimensions = null;

      List<FilterDimension> dims = this.Filter?.Dimensions;
      if (dims != null)
      {
        Dimensions = dims;
      }
      else
      {
        Dimensions = new List<FilterDimension>();
      }
    }

    public void Receive(PackageSetNullMessage message)
    {
      SelectedItem = null;
      Dimensions = null;
    }


    public bool FilterReset { get; set; }

    private RelayCommand<RoutedEventArgs> _expandedCommand;
    /// <summary>
    /// Runs on a tree view event: the DataContext of the tree that raised it becomes the selection,
    /// which also updates SelectedDimension.
    /// </summary>
    public RelayCommand<RoutedEventArgs> ExpandedCommand => _expandedCommand ?? (_expandedCommand = new RelayCommand<RoutedEventArgs>(p =>
      {
        var tv = p.Source as TreeView;
        if (tv != null)
        {
          if (SelectedItem != tv.DataContext)
          {
            SelectedItem = tv.DataContext;
          }
        }
      },
      p => { return true; }));
  
    private AsyncRelayCommand _applyFilterCommand;
    public AsyncRelayCommand ApplyFilterCommand => _applyFilterCommand ?? (_applyFilterCommand = new AsyncRelayCommand(
      () => {
        return Filter?.Apply();
      },
      () =>
      {
        // Enabled only for a changed filter that is not yet applied; with no filter, FilterApplied
        // == false compares null to false and yields false.
        return (Filter?.FilterChanged ?? false) && Filter?.FilterApplied == false;
      }
    ));

    private AsyncRelayCommand _saveFilterCommand;
    public AsyncRelayCommand SaveFilterCommand => _saveFilterCommand ?? (_saveFilterCommand = new AsyncRelayCommand(
      () =>
      {
        return Filter?.SaveCustomFilter();
      },
      () =>
      {
        return Filter?.FilterChanged ?? false;
      }
    ));

    private RelayCommand _rejectFilterCommand;
    public RelayCommand RejectFilterCommand => _rejectFilterCommand ?? (_rejectFilterCommand = new RelayCommand(
       () => {
         Filter?.Refresh();
         this.Dimensions = Filter.Dimensions;
         SelectedItem = null;

         // Если фильтр был применен, тогда пересоздается вся состовляющая, в котрой выбран фильтр,
         // если фильтр был в состоянии измененно, тогда фильтр откатывается к первоначальному.
         if (Filter.FilterApplied)
         {
           WeakReferenceMessenger.Default.Send(new TableFilterRejectedMessage());
         }
      },
      () =>
      {
        return Filter?.FilterChanged ?? false;
      }
    ));

    private AsyncRelayCommand _setMembersDefaultsCommand;
    public AsyncRelayCommand SetMembersDefaultsCommand => _setMembersDefaultsCommand ?? (_setMembersDefaultsCommand = new AsyncRelayCommand(
      async () =>
      {
        await this.SaveDefaultFilter();
      },
      () =>
      {
        return SelectedDimension != null;
      }
    ));

    private async Task SaveDefaultFilter()
    {
      // The short-circuit skips the prompt when no dimension is selected; the default is saved
      // only after the user confirms, and the prompt warns that it cannot be undone.
      bool bANSWER = SelectedDimension != null && await SingletonDialogService.AskUser("Сохранить выбранное значение фильтра для оси " + SelectedDimension.DisplayName + " для всего пакета? Отменить действие будет невозможно.");
      if (bANSWER)
      {
        Filter?.SaveDefaultFilter(SelectedDimension);
      }
    }

    private AsyncRelayCommand _selectAllCommand;
    public AsyncRelayCommand SelectAllCommand => _selectAllCommand ?? (_selectAllCommand = new AsyncRelayCommand(
      () => {
        // Works on the whole dimension even when a member is selected, since SelectedDimension
        // maps a member to its dimension.
        return SelectedDimension.SelectAllMembes();
      },
      () =>
      {
        return SelectedDimension != null;
      }
    ));

    private AsyncRelayCommand _deSelectAllCommand;
    public AsyncRelayCommand DeSelectAllCommand => _deSelectAllCommand ?? (_deSelectAllCommand = new AsyncRelayCommand(
      () => {
        return SelectedDimension.DeSelectAllMembes();
      },
      () =>
      {
        return SelectedDimension != null;
      }
    ));

    private AsyncRelayCommand _editOpenDimensionsCommand;
    public AsyncRelayCommand EditOpenDimensionsCommand => _editOpenDimensionsCommand ?? (_editOpenDimensionsCommand = new AsyncRelayCommand(
      EditOpenDimensionsCommandExecute,
      () =>
      {
        // Enabled only for a package opened in package mode whose current dimensions include at
        // least one typed dimension.
        return this._data.Package != null &&
               this._data.Package.OpenMode == OpenModeEnum.package &&
               Dimensions != null &&
               Dimensions.Where(p => p.IsTyped).Count() > 0;
      }
    ));

    private TableFilter Filter
    {
      get
      {
        return _data.Filter;
      }
      set
      {
        if (_data.Filter != value)
        {
          if (_data.Filter != null)
          {
            _data.Filter.PropertyChanged -= this.Filter_PropertyChanged;
          }
          _data.Filter = value;
        }
        // Runs even when the value is unchanged; removing before adding keeps exactly one handler
        // attached however often the setter is called, for example on each TableSMCreatedMessage.
        if (_data.Filter != null) 
        {
          _data.Filter.PropertyChanged -= this.Filter_PropertyChanged;
          _data.Filter.PropertyChanged += this.Filter_PropertyChanged;
        }
      }
    }

    private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Re-raises any filter change under the name Filter so bindings on this view model notice
      // it.
      OnPropertyChanged(nameof(Filter));
    }

    private List<FilterDimension> _dimensions;
    public List<FilterDimension> Dimensions
    {
      get { return _dimensions; }
      set
      {
        _dimensions = value;
        OnPropertyChanged(nameof(Dimensions));
      }
    }

    private object _selectedItem;
    public object SelectedItem 
    { 
      get
      {
        return _selectedItem;
      }
      set
      {
        if (_selectedItem != value)
        {
          _selectedItem = value;
          OnPropertyChanged(nameof(SelectedItem));
          // SelectedDimension is derived from SelectedItem, so it is announced together with it.
          OnPropertyChanged(nameof(SelectedDimension));
        }
      }
    }

    public FilterDimension SelectedDimension
    {
      get
      {
        // A selected FilterDimension is returned as is; a selected FilterMember yields its owning
        // dimension; anything else, including null, yields null.
        FilterDimension dim = this.SelectedItem as FilterDimension;
        if (dim == null)
        {
          FilterMember res = this.SelectedItem as FilterMember;
          dim = res?.Dimension;
        }
        return dim;
      }
    }

    private async Task EditOpenDimensionsCommandExecute()
    {
      // Distinct QNames of the listed dimensions; the set collapses dimensions that share a QName,
      // so two entries with the same QName give one element.
      HashSet<XmlQualifiedName> CurrentDimsQnames = new HashSet<XmlQualifiedName>();
      foreach (FilterDimension dim in this.Dimensions)
      {
        if (!CurrentDimsQnames.Contains(dim.Qname))
        {
          CurrentDimsQnames.Add(dim.Qname);
        }
      }

      OpenDimensionsControlViewModel openDim = SingletonDialogService.CreateDialogWindow<OpenDimensionsControlViewModel>();
      openDim.CurrentDimsQnames = CurrentDimsQnames;

      await SingletonDialogService.ShowDialogWindow<OpenDimensionsControlViewModel>(mvm, openDim);
      // Once the dialog closes, the main view model refreshes its command states so they reflect
      // whatever the dialog changed.
      mvm.NotifyCanExecuteChanged();
    }
  }
}
