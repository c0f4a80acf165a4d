/*
 * Backs the filter panel of the tree view: a selected hypercube supplies the filter, and the panel
 * shows a copy of that filter's dimensions as an ObservableCollection together with the current
 * tree selection. The filter is kept in a private field rather than in shared data; its setter
 * swaps the PropertyChanged subscription and rebuilds the dimension copy whenever the filter
 * instance changes. Messenger events reset the selection, rebuild the copy after member changes,
 * or clear everything when the package is dropped. Commands apply, save, reject or set defaults on
 * the filter and open the open-dimension dialog.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.App.UIDialogs.OpenDimensionsDlg;
using XbrlConverter.Model;
using XbrlConverter.Services;
using System.Xml;
using TreeView = Avalonia.Controls.TreeView;
using System.Reflection.Metadata;
using System.Xml.Schema;

namespace XbrlConverter.App.UIDialogs
{
  public class TreeFilterControlViewModel : XbrlConverterBaseViewModel, 
    IRecipient<TreeFilterResetMessage>,
    IRecipient<TreeHypecubeSelectedMessage>,
    IRecipient<TreeFilterMembersChangedMessage>,
    IRecipient<PackageSetNullMessage>
  {
    protected IFilterService _filter;
    private MainViewModel mvm;
    public TreeFilterControlViewModel(MainViewModel mvm, IFilterService filter)
    {
      this.mvm = mvm;
      this._filter = filter;
    }

    public void Receive(TreeFilterResetMessage message)
    {
      FilterReset = true;
      SelectedItem = null;
    }

    public void Receive(TreeHypecubeSelectedMessage message)
    {
      // A hypercube selection takes that hypercube's filter; a null value drops the filter, which
      // also sets Dimensions to null through the setter.
      if (message.Value != null)
      {
        Filter = message.Value.Hypercube.Filter;
      }
      else
      {
        Filter = null;
      }
      // Raised again even when the filter instance is unchanged and the setter skipped its
      // rebuild.
      this.OnPropertyChanged("Dimensions");
    }

    public void Receive(TreeFilterMembersChangedMessage message)
    {
      SelectedItem = null;
      Dimensions = null;

      ObservableCollection<FilterDimension> dims = this.Filter?.Dimensions;
      if (dims != null)
      {
        // The view gets a new collection built from the filter's dimensions, so later changes to
        // the filter's own collection do not reach the view until a message or a reject rebuilds
        // it.
        Dimensions = new ObservableCollection<FilterDimension>(dims);
      }
      else
      {
        Dimensions = new ObservableCollection<FilterDimension>();
      }
    }

    public void Receive(PackageSetNullMessage message)
    {
      SelectedItem = null;
      Dimensions = null;
    }


    public bool FilterReset { get; set; }

    private AsyncRelayCommand _applyFilterCommand;
    public AsyncRelayCommand ApplyFilterCommand => _applyFilterCommand ?? (_applyFilterCommand = new AsyncRelayCommand(
      () => {
        return Filter?.Apply();
      },
      () =>
      {
        // Enabled only for a changed filter that is not yet applied; a null filter gives false on
        // both sides.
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
         // The copy is rebuilt after Refresh because the view holds its own collection, not the
         // filter's.
         Dimensions = new ObservableCollection<FilterDimension>(Filter?.Dimensions);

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
      () =>
      {
        // Saves the selected dimension's default directly, with no confirmation prompt.
        return Filter?.SaveDefaultFilter(SelectedDimension);
      },
      () =>
      {
        return SelectedDimension != null;
      }
    ));

    private AsyncRelayCommand _selectAllCommand;
    public AsyncRelayCommand SelectAllCommand => _selectAllCommand ?? (_selectAllCommand = new AsyncRelayCommand(
      () => {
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
        // Enabled only for a package opened in package mode with at least one typed dimension in
        // the displayed copy.
        return this._data.Package != null &&
               this._data.Package.OpenMode == OpenModeEnum.package &&
               Dimensions != null &&
               Dimensions.Where(p => p.IsTyped).Count() > 0;
      }
    ));

    private TreeFilter filter;
    private TreeFilter Filter
    {
      get
      {
        return filter;
      }
      set
      {
        if (filter != value)
        {
          if (filter != null)
          {
            filter.PropertyChanged -= this.Filter_PropertyChanged;
          }
          // The backing field is cleared before the new filter is stored; the Dimensions setter
          // then announces either null or a fresh copy of the new filter's dimensions.
          _dimensions = null;
          filter = value;
          this.Dimensions = this.Filter == null ? null : new ObservableCollection<FilterDimension>(this.Filter.Dimensions);
        }
        // Runs for the same instance too; removing before adding leaves exactly one handler
        // attached.
        if (filter != null) 
        {
          filter.PropertyChanged -= this.Filter_PropertyChanged;
          filter.PropertyChanged += this.Filter_PropertyChanged;
        }
      }
    }

    private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      OnPropertyChanged(nameof(Filter));
    }

    private ObservableCollection<FilterDimension> _dimensions;
    public ObservableCollection<FilterDimension> Dimensions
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
          // Changes only when a different object is set, and then announces SelectedDimension as
          // well, since it is computed from SelectedItem.
          _selectedItem = value;
          OnPropertyChanged(nameof(SelectedItem));
          OnPropertyChanged(nameof(SelectedDimension));
        }
      }
    }
    public FilterDimension SelectedDimension 
    { 
      get 
      {
        // A FilterMember selection maps to its owning dimension; any other value that is not a
        // dimension gives null, which disables the per-dimension commands.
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
      // Duplicate QNames in the displayed dimensions collapse into one entry of the set handed to
      // the dialog.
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
      // Main view model command states are refreshed once the dialog has closed.
      mvm.NotifyCanExecuteChanged();
    }



  }
}
