/*
 * Splits a list into fixed-size pages for data binding and keeps the visible page, a text page
 * number and an integer page number in step. A number typed as text is validated, and a valid one
 * is passed on to the integer, which reloads the page. GoToPage and the navigation commands set
 * the integer with reloading suppressed and build the page themselves. Validation errors are
 * exposed through INotifyDataErrorInfo, keyed by property name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace XbrlConverter.Model
{
    public partial class ListPaginator<T> : ObservableObject, INotifyDataErrorInfo
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MoreThanOnePage))]
        [NotifyPropertyChangedFor(nameof(TotalPages))]
        [NotifyPropertyChangedFor(nameof(CurrentPage))]
        [NotifyPropertyChangedFor(nameof(CurrentPageInt))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
        private IList<T> list;

        [ObservableProperty]
        private ObservableCollection<T> page;

        /// <summary>
        /// Set by GoToPage while it assigns CurrentPageInt, so OnCurrentPageIntChanged does not
        /// call GoToPage again; GoToPage then builds Page itself.
        /// </summary>
        private bool stopOnCurrentPageChanged;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MoreThanOnePage))]
        [NotifyPropertyChangedFor(nameof(TotalPages))]
        [NotifyPropertyChangedFor(nameof(CurrentPage))]
        [NotifyPropertyChangedFor(nameof(CurrentPageInt))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
        private int pageSize = 100;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
        private string currentPage = "1";

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
        private int currentPageInt = 1;

        public ListPaginator(IList<T> list)
        {
            // A null list becomes an empty one, and GoToPage(1) fills Page so it is not null after
            // construction.
            this.list = list ?? new List<T>();
            GoToPage(1);
        }

        public bool MoreThanOnePage => this.List.Count > PageSize;

        /// <summary>
        /// Ceiling division kept at a minimum of 1. For example, 250 items with size 100 give (250
        /// + 99) / 100 = 3, and 0 items give 0, which is raised to 1.
        /// </summary>
        private int TotalPages => Math.Max(1, (this.List.Count + PageSize - 1) / PageSize);

        partial void OnCurrentPageChanging(string value)
        {
            string error = "";
            // Text that is not a number gets one message, and a number outside 1 to TotalPages
            // gets a message showing that range. A valid number passes an empty error, which
            // clears any earlier one.
            if (int.TryParse(value, out int numPage))
            {
                if (numPage < 1 || numPage > TotalPages)
                {
                    error = $"Значение должно быть целым числом от 1 до {TotalPages}";
                }
                else
                {
                    CurrentPageInt = numPage;
                }
            }
            else
            {
                error = "Значение должно быть целым числом";
            }

            SetError(nameof(CurrentPage), error);
        }

        partial void OnCurrentPageIntChanged(int value)
        {
            if (!stopOnCurrentPageChanged)
            {
                GoToPage(value);
            }

            // Keeps the text in step when the integer is changed from code.
            CurrentPage = value.ToString();
        }

        [RelayCommand(CanExecute = nameof(CanExecuteNextPage))]
        private void NextPage()
        {
            GoToPage(CurrentPageInt + 1);
        }

        public bool CanExecuteNextPage()
        {
            // With a single page, both this and the previous-page command are disabled.
            return this.TotalPages > 1 && this.CurrentPageInt < this.TotalPages;
        }

        [RelayCommand(CanExecute = nameof(CanExecutePreviousPage))]
        private void PreviousPage()
        {
            GoToPage(CurrentPageInt - 1);
        }

        public bool CanExecutePreviousPage()
        {
            return this.TotalPages > 1 && this.CurrentPageInt > 1;
        }

        [RelayCommand]
        private void FirstPage()
        {
            GoToPage(1);
        }

        [RelayCommand]
        private void LastPage()
        {
            GoToPage(this.TotalPages);
        }

        [RelayCommand]
        private void GoToPage(int numPage)
        {
            // Out-of-range requests are clamped by recursing once with the nearest bound. For
            // example, with 3 pages, GoToPage(7) becomes GoToPage(3).
            if (numPage < 1)
            {
                GoToPage(1);
                return;
            }

            if (numPage > TotalPages)
            {
                GoToPage(TotalPages);
                return;
            }

            stopOnCurrentPageChanged = true;
            CurrentPageInt = numPage;
            stopOnCurrentPageChanged = false;
            // Page 2 with size 100 skips 100 items and takes indices 100 to 199; the last page may
            // be shorter. A new collection replaces Page each time.
            Page = new ObservableCollection<T>(this.List.Skip(this.PageSize * (CurrentPageInt - 1)).Take(this.PageSize));
        }



        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        private Dictionary<string, List<string>> _errorLookup
            = new Dictionary<string, List<string>>();


        public void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores at most one message per property, replacing the old one. An empty error removes
        /// the entry, and the event is raised only if something was actually removed.
        /// </summary>
        public void SetError(string propertyName, string error)
        {
            // Clear any errors if 'error' is null or empty
            if (string.IsNullOrEmpty(error))
            {
                if (this._errorLookup.Remove(propertyName)) OnErrorsChanged(propertyName);
                return;
            }

            // Get the error list for the Property.
            if (this._errorLookup.TryGetValue(propertyName, out var errorsForPropertyName))
            {
                // Clear the errors for our propertyName
                errorsForPropertyName.Clear();
                // Add the error to the list
                errorsForPropertyName.Add(error);
            }
            else
            {
                // Create the list for the propertyName errors
                List<string> errors = new List<string>() { error };
                // Add to the Dictionary.
                this._errorLookup.Add(propertyName, errors);
            }

            // Notify the UI
            OnErrorsChanged(propertyName);
        }

        public virtual bool HasErrors
        {
            get { return this._errorLookup.Count > 0; }
        }

        /// <summary>
        /// Returns the stored list for the property, or an empty array when the name is null or has
        /// no errors.
        /// </summary>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            if (propertyName != null && this._errorLookup.TryGetValue(propertyName, out var value))
                return value;
            else
                return Array.Empty<object>();
        }






        /// <summary>
        /// Appends the item, then jumps to the last page so the new item is shown.
        /// </summary>
        public void AddElement(T e)
        {
            this.List.Add(e);
            LastPage();
        }

        /// <summary>
        /// Returns the item's index within the current page before removal, or -1 if it is not on
        /// it. The item is removed from both the list and the page, but the page is not refilled.
        /// </summary>
        public int DelElement(T e)
        {
            int index = this.Page.IndexOf(e);

            this.List.Remove(e);
            this.Page.Remove(e);

            return index;
        }
    }
}
