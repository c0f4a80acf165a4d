/*
 * Backs a dialog where the user ticks a subset of a table cell's enum items. Assigning CurrentCell
 * copies the cell's selected items into a private working collection, wraps each enum item
 * together with that collection, and derives the tri-state IsAllSelected flag. Edits stay in the
 * working copy until OK writes them back through SetSelectedEnumItems and closes the dialog.
 * Cancel closes the dialog without writing anything. Setting IsAllSelected to true or false pushes
 * that state to every wrapper, while changes to the working collection recompute the flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Collections;
using Avalonia.Platform;
using Avalonia.Controls.ApplicationLifetimes;

using HanumanInstitute.MvvmDialogs;
using HanumanInstitute.MvvmDialogs.Avalonia;

using NP.Utilities;

using XbrlConverter.Model;
using XbrlConverter.App.Helpers;

namespace XbrlConverter.App.UIDialogs.EnumSetDlg;

public class EnumSetControlViewModel : ViewModels.XbrlConverterBaseViewModel
{
    /// <summary>
    /// Both commands are created on first read and then reused.
    /// </summary>
    private AsyncRelayCommand? _okCommand;
    private AsyncRelayCommand? _cancelCommand;

    private ITableCellValue currentCell;

    public ObservableCollection<SelectableWrapper<DomainElement>> enumItems;

    /// <summary>
    /// Эти элементы нам нужно видеть в состоянии "выбран"
    /// </summary>
    private ObservableCollection<DomainElement>? selectedTableItems;

    /// <summary>
    /// True while IsAllSelected pushes its state to every wrapper, so collection changes raised
    /// during that loop do not recompute IsAllSelected partway through.
    /// </summary>
    private bool pauseSelectedTableItemsCollectionChanged;

    /// <summary>
    /// Выбранные все EnumItems или нет.
    /// </summary>
    public bool? isAllSelected;

    /// <summary>
    /// Set this to true if changes are applied to cell's EnumItemsSeleted.
    /// </summary>
    private bool changesApplied;

    /// <summary>
    /// The getter returns false whatever was assigned, so this dialog reports no help button; the
    /// setter still forwards the value to the base.
    /// </summary>
    public override bool ShowHelpWindowButton
    {
        get
        {
            return false;
        }
        set
        {
            base.ShowHelpWindowButton = value;
        }
    }

    public AsyncRelayCommand OKCommand
    {
        get
        {
            // OK can run only when the loaded package's OpenMode is package. With no package, the
            // null-conditional gives null, which is not equal to the enum value, so OK is
            // disabled.
            return (_okCommand ??= new AsyncRelayCommand(
                new Func<Task>(() => _uex.Invoke(OKPressed)),
                () => _data.Package?.OpenMode == XbrlConverter.Model.OpenModeEnum.package));
        }
    }

    private async Task CancelPressed()
    {
        CloseDialog(false, null);
    }

    private async Task OKPressed()
    {
        // If SetSelectedEnumItems throws, changesApplied stays false and the dialog is not closed.
        ApplyChanges();

        // Очевидно, что без сохранения изменённая ячейка не может обрабатываться.
        if (changesApplied)
            CloseDialog(true, null);
    }

    public AsyncRelayCommand CancelCommand
    {
        get
        {
            return (_cancelCommand ??= new AsyncRelayCommand(
                new Func<Task>(CancelPressed)));
        }
    }


    public ITableCellValue CurrentCell
    {
        get
        {
            return currentCell;
        }

        set
        {
            currentCell = value;
            // Must run before EnumItems is built, because each wrapper receives this collection;
            // SetAllSelected runs last so it compares against the new item count.
            SelectedTableItems = currentCell.SelectedEnumItems;

            EnumItems = currentCell.EnumItems
                .Select(p => new SelectableWrapper<DomainElement>(p, SelectedTableItems)).ToObservableCollection();

            SetAllSelected();
        }
    }

    public ObservableCollection<SelectableWrapper<DomainElement>> EnumItems
    {
        get { return enumItems; }
        set
        {
            this.enumItems = value;
            OnPropertyChanged("EnumItems");
        }
    }


    public ObservableCollection<DomainElement> SelectedTableItems
    {
        // Lazy creation goes through the setter so the new empty collection also gets the
        // CollectionChanged handler.
        get { return selectedTableItems ?? (SelectedTableItems = new ObservableCollection<DomainElement>()); }
        set
        {
            if (selectedTableItems != null)
                selectedTableItems.CollectionChanged -= this.SelectedTableItems_CollectionChanged;

            // Copies the items, so the cell's own collection is untouched until ApplyChanges; the
            // handler moves from the old copy to the new one.
            selectedTableItems = new ObservableCollection<DomainElement> (value);
            selectedTableItems.CollectionChanged += this.SelectedTableItems_CollectionChanged;
        }
    }

    private void SelectedTableItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (!pauseSelectedTableItemsCollectionChanged)
            SetAllSelected();
    }

    private void SetAllSelected()
    {
        // Only counts are compared: 0 selected gives false, 5 of 5 gives true, and 2 of 5 gives
        // null, the mixed state.
        if (selectedTableItems?.Count == 0)
        {
            IsAllSelected = false;
            return;
        }

        if (selectedTableItems?.Count == EnumItems?.Count)
        {
            IsAllSelected = true;
            return;
        }

        IsAllSelected = null;
    }

    public bool? IsAllSelected
    {
        get
        {
            return isAllSelected;
        }
        set
        {
            isAllSelected = value;
            // Если isAllSelected == null, то выбор конкретного значения примет пользователь
            if (isAllSelected != null)
            {
                // A null value only records the mixed state, and nothing is pushed to the items.
                try
                {
                    pauseSelectedTableItemsCollectionChanged = true;
                    foreach (var item in EnumItems)
                    {
                        item.IsSelected = isAllSelected.Value;
                    }
                }
                finally
                {
                    pauseSelectedTableItemsCollectionChanged = false;
                }
            }

            // Raised after the loop even when the value is unchanged, so bindings see the final
            // state.
            OnPropertyChanged("IsAllSelected");
        }
    }

    private void ApplyChanges()
    {
        changesApplied = false;
        // Writes the working copy back to the cell; changesApplied becomes true only after this
        // call returns.
        CurrentCell.SetSelectedEnumItems(SelectedTableItems);
        changesApplied = true;
    }

    public EnumSetControlViewModel()
    {
    }

}
