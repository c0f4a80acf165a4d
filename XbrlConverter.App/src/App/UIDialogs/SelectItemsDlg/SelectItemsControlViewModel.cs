/*
 * Backs a dialog in which the user ticks strings from a list, with a tri-state "select all" value
 * kept in step with the ticks. Init wraps each string in a SelectableWrapper given the shared
 * SelectedItems collection. Changes to that collection recompute IsAllSelected, and setting
 * IsAllSelected to true or false pushes that value to every wrapper. OK and Cancel close the
 * dialog with true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Input;

using NP.Utilities;

namespace XbrlConverter.App.UIDialogs.SelectItemsDlg
{
    using XbrlConverter.App.Helpers;
    using XbrlConverter.App.ViewModels;
    using XbrlConverter.Instance;
    using XbrlConverter.XbrlCsv;

    using System.IO.Compression;

    /// <summary>
    /// ViewModel для отмеченных элементов
    /// </summary>
    public class SelectItemsControlViewModel : XbrlConverterBaseViewModel
    {
        private AsyncRelayCommand _okCommand;
        private AsyncRelayCommand _cancelCommand;

        /// <summary>
        /// ShowHelpWindowButton property
        /// </summary>
        public override bool ShowHelpWindowButton
        {
            // The getter returns false whatever the setter stored, so the help button stays
            // hidden.
            get => false;
            set => base.ShowHelpWindowButton = value;
        }

        /// <summary>
        /// Команда подтверждения выбора
        /// </summary>
        public AsyncRelayCommand OKCommand
            => _okCommand ?? (_okCommand = new AsyncRelayCommand(
                () => this._uex.Invoke(OKPressed),
                () => this._data.Package != null));

        /// <summary>
        /// Нажатие Отмена
        /// </summary>
        /// <returns></returns>
        private async Task CancelPressed()
        {
            // Passing false tells the caller the selection was cancelled.
            CloseDialog(false);
        }

        /// <summary>
        /// Reset before each ApplyChanges call, so the dialog closes only when that call sets it
        /// again.
        /// </summary>
        private bool changesApplied;

        private async Task OKPressed()
        {
            changesApplied = false;
            ApplyChanges();
            if (changesApplied)
            {
                CloseDialog(true);
            }
        }

        /// <summary>
        /// Команда отмены изменений
        /// </summary>
        public AsyncRelayCommand CancelCommand
            => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelPressed));

        /// <summary>
        /// Инициализация
        /// </summary>
        public void Init(IList<string> allItems, IList<string> selectedItems = null)
        {
            // The setter copies this list, so later changes to the caller's list are not seen
            // here.
            if (selectedItems != null)
                SelectedItems = new ObservableCollection<string>(selectedItems);
            // If no selection was passed, the SelectedItems getter creates an empty collection
            // here, so every wrapper shares one instance and the field is non-null before
            // SetAllSelected runs.
            Items = allItems.Select(p => new SelectableWrapper<string>(p, this.SelectedItems)).ToObservableCollection();

            SetAllSelected();
        }

        /// <summary>
        /// Элементы таблицы
        /// </summary>
        public ObservableCollection<SelectableWrapper<string>> items;

        /// <summary>
        /// Элементы таблицы
        /// </summary>
        public ObservableCollection<SelectableWrapper<string>> Items
        {
            get => this.items;
            set
            {
                this.items = value;
                this.OnPropertyChanged(nameof(this.Items));
            }
        }

        private ObservableCollection<string> selectedItems;
        public ObservableCollection<string> SelectedItems
        {
            // Creating through the setter also subscribes the change handler.
            get { if (selectedItems == null) SelectedItems = new ObservableCollection<string>(); return selectedItems; }
            set
            {
                // Unsubscribing the old collection stops its changes from still recomputing
                // IsAllSelected.
                if (selectedItems != null)
                    selectedItems.CollectionChanged -= SelectedTableItems_CollectionChanged;
                selectedItems = new ObservableCollection<string>(value);
                selectedItems.CollectionChanged += SelectedTableItems_CollectionChanged;
            }
        }

        private bool pauseSelectedTableItemsCollectionChanged;
        private void SelectedTableItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The flag is set while IsAllSelected updates items in bulk, so those changes do not
            // recompute it midway.
            if (!pauseSelectedTableItemsCollectionChanged)
                SetAllSelected();
        }

        private void SetAllSelected()
        {
            // Example with 3 items: 0 selected gives false, 3 gives true, 1 or 2 give null,
            // meaning a partial selection.
            if (selectedItems?.Count == 0)
                IsAllSelected = false;
            else if (selectedItems?.Count == Items?.Count)
                IsAllSelected = true;
            else
                IsAllSelected = null;
        }

        public bool? isAllSelected;

        /// <summary>
        /// Выбраны все
        /// </summary>
        public bool? IsAllSelected
        {
            get => isAllSelected;
            set
            {
                isAllSelected = value;

                // Null only reports a partial selection and leaves the items unchanged.
                if (isAllSelected != null)
                {
                    try
                    {
                        // Without this flag, each item change could run SetAllSelected and
                        // overwrite isAllSelected with an intermediate value such as null.
                        pauseSelectedTableItemsCollectionChanged = true;
                        foreach (var item in Items)
                            item.IsSelected = (bool)isAllSelected;
                    }
                    finally
                    {
                        // Cleared in finally so an exception in the loop does not block later
                        // recalculation.
                        pauseSelectedTableItemsCollectionChanged = false;
                    }
                }

                this.OnPropertyChanged(nameof(this.IsAllSelected));
            }
        }

        /// <summary>
        /// Применение изменений
        /// </summary>
        private void ApplyChanges()
        {
            // OKPressed reads this flag to decide whether to close with true.
            this.changesApplied = true;
        }
    }
}
