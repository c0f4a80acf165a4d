/*
 * Base node of a lazily built tree. Children are produced by FillChildNodes the first time
 * Children is read or the node is expanded. Collapsing disposes and rebuilds them, unless a found
 * search cell lies in the branch. Setting FoundCellId raises FoundCellIdInBranch on the node and
 * on every ancestor through Parent links, and a TableSearchCanceledMessage clears it. Values gives
 * one cell per period column, defaulting to the shared empty cell value. Dispose releases cells
 * and children and unregisters from the messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Messages;

namespace XbrlConverter.Model.Tree
{
    public abstract class TreeItem : ObservableRecipient, IDisposable
    {
        protected ITreeInformationProvider informationProvider;
        protected TreeItem(ITreeInformationProvider informationProvider)
        {
            this.informationProvider = informationProvider;
            // Setting IsActive to true runs OnActivated, which registers the node for
            // search-cancel messages as soon as it is constructed.
            IsActive = true;
        }
        public TreeItem Parent { get; set; }
        public bool PopulateChildrenOnExpand => true;
        protected override void OnActivated()
        {
            WeakReferenceMessenger.Default.Register<TreeItem, TableSearchCanceledMessage>(this, (r, m) =>
            {                
                // Clearing the id through the setter also pushes FoundCellIdInBranch = false up to
                // the root.
                r.FoundCellId = string.Empty;
            });
        }

        protected override void OnDeactivated()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        private bool isPopulated = false;
        private bool isPopulating = false;

        private bool _foundCellIdInBranch = false;
        public bool FoundCellIdInBranch
        {
            get
            {
                return _foundCellIdInBranch;
            }
            set
            {
                // Writes the same value to every ancestor up to the root, so the flag on an
                // ancestor reflects the last write from any descendant.
                _foundCellIdInBranch = value;
                if (Parent != null)
                {
                    Parent.FoundCellIdInBranch = value;
                }
                OnPropertyChanged("FoundCellIdInBranch");
            }
        }

        private string _foundCellId = string.Empty;
        public string FoundCellId
        {
            get
            {
                return _foundCellId;
            }
            set
            {
                _foundCellId = value;
                // The flag follows the id: any non-empty id sets it, and an empty or null id
                // clears it along the parent chain.
                this.FoundCellIdInBranch = this.HasFoundCellId;
                OnPropertyChanged("FoundCellId");
                OnPropertyChanged("HasFoundCellId");
            }
        }

        public bool HasFoundCellId
        {
            get
            {
                return !string.IsNullOrEmpty(this.FoundCellId);
            }
        }

        public bool _isSelectedFoundCell = false;
        public bool IsSelectedFoundCell
        {
            get
            {
                return _isSelectedFoundCell;
            }
            set
            {
                _isSelectedFoundCell = value;
                OnPropertyChanged("IsSelectedFoundCell");
            }
        }

        private void PopulateChildren()
        {
            // isPopulating blocks re-entry when FillChildNodes or a child reads this node's
            // Children while filling. isPopulated makes later calls no-ops until a dispose resets
            // it.
            if (!isPopulated && !isPopulating)
            {
                isPopulating = true;

                try
                {
                    if (PopulateChildrenOnExpand)
                    {
                        if (!isPopulated)
                        {
                            // A lone TreeItemDummy placeholder is removed before real children are
                            // added.
                            if (_children.Count == 1 && _children[0] is TreeItemDummy)
                            {
                                _children.Clear();
                            }
                            this.FillChildNodes();
                            isPopulated = true;
                        }
                        else if (this.CanExpand && Children.Count == 0)
                        {
                            _children.Add(new TreeItemDummy(informationProvider));
                        }
                    }
                    else
                    {
                        if (_children.Count == 1 && _children[0] is TreeItemDummy)
                        {
                            _children.Clear();
                        }

                        this.FillChildNodes();
                        isPopulated = true;

                        if (this.Parent == null || (this.Parent?.Parent == null || (this.Parent?.Parent?.IsExpanded ?? false)))
                        {
                            foreach (TreeItem child in _children)
                            {
                                var tmp = child.Children;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrown unchanged. The finally block still clears isPopulating, so a failed
                    // fill can be retried on the next read, because isPopulated stays false.
                    throw;
                }
                finally
                {
                    isPopulating = false;
                }
            }
        }

        private void PopulateChildrenWODummy()
        {
            if (!isPopulated && !isPopulating)
            {
                isPopulating = true;

                try
                {
                    this.FillChildNodes();
                    isPopulated = true;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    isPopulating = false;
                }
            }
        }

        /// <summary>
        /// Clears the search flag along the chain, drops the current children and builds a fresh
        /// set, then notifies the view of the new Children list.
        /// </summary>
        public void ReloadChildren()
        {
            this.FoundCellIdInBranch = false;
            DisposeChildren();
            this.PopulateChildren();
            OnPropertyChanged("Children");
        }

        private List<TreeItem> _children = new List<TreeItem>();
        /// <summary>
        /// Reading this has a side effect: the first read fills the children. A subclass whose
        /// CanExpand reads Children therefore populates on that check.
        /// </summary>
        public List<TreeItem> Children
        {
            get
            {
                if (!isPopulated)
                {
                    PopulateChildren();
                }
                return _children;
            }
        }

        public virtual bool CanExpand => true;

        /// <summary>
        /// Setting Parent is what lets search flags propagate upward and lets subclasses walk up to
        /// their ancestors. Add children only through this method.
        /// </summary>
        public void AddChild(TreeItem newChild)
        {
            newChild.Parent = this;
            _children.Add(newChild);
        }

        public void RemoveChild(TreeItem newChild)
        {
            newChild.Parent = null;
            // The removed child is detached but not disposed; the caller keeps ownership.
            _children.Remove(newChild);
        }

        public virtual string UiValue => Label;

        public virtual string Label { get; }

        /// <summary>
        /// Default leaves the node childless; subclasses add nodes here through AddChild.
        /// </summary>
        public virtual void FillChildNodes()
        {

        }

        private bool isExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // Expanding fills the children only if they are not already filled.
                if (!isExpanded && value == true)
                {
                    isExpanded = value;
                    if (!isPopulated)
                    {
                        PopulateChildren();
                    }
                }
                else if (isExpanded && !value && !this.FoundCellIdInBranch)
                {
                    isExpanded = value;
                    DisposeChildren();
                    isPopulated = false;
                    PopulateChildren();
                }
                informationProvider.OnExpandChanged?.Invoke();
                // The stored state always takes the new value, including a collapse that kept its
                // children because of a found cell.
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        private Guid id = Guid.NewGuid();
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        private static Dictionary<int, ITableCell[]> dictEmptyValues = new Dictionary<int, ITableCell[]>();

        /// <summary>
        /// Returns an array of n entries, each the shared TreeEmptyCellValue.CellValue. The static
        /// dictionary, shared by all items, is checked first.
        /// </summary>
        protected ITableCell[] GetEmptyValues(int n)
        {
            ITableCell[] result;
            if (!dictEmptyValues.TryGetValue(n, out result))
            {
                result = new ITableCell[n];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = TreeEmptyCellValue.CellValue;
                }
            }
            return result;
        }

        private ITableCell[] values;
        public virtual ITableCell[] Values
        {
            get
            {
                // Sized on first read to the period count at that moment, and kept at that length
                // afterwards.
                return values ?? (values = GetEmptyValues(informationProvider.GetPeriods().Count));
            }
        }

        public void DisposeChildren()
        {
            if (_children != null)
            {
                foreach (var child in _children)
                {
                    child.Dispose();
                }
                // A new list: the grid's row keeps its child rows while the list it read is the same one.
                _children = new List<TreeItem>();
            }
            // With the flag reset, the next read of Children runs FillChildNodes again.
            isPopulated = false;
        }

        /// <summary>
        /// Disposable cells are disposed and replaced in place by the empty cell value. Children
        /// are disposed recursively and this same list is cleared, unlike DisposeChildren, which
        /// swaps in a new list.
        /// </summary>
        public void Dispose()
        {
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is IDisposable val)
                    {
                        val.Dispose();
                    }
                    values[i] = TreeEmptyCellValue.CellValue;
                }
            }

            if (_children != null)
            {
                foreach (var child in _children)
                {
                    child.Dispose();
                }
                _children.Clear();
            }
            isPopulated = false;
            isExpanded = false;
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        private ICommand editFilterSetingsCommand;
        public ICommand EditFilterSetingsCommand
        {
            get
            {
                // Created once. CanExecute follows CanOpenFilterSetings, which is false unless a
                // subclass overrides it.
                return editFilterSetingsCommand ??
                    (editFilterSetingsCommand = new RelayCommand(() =>
                    {
                        this.OpenFilterSetings();
                    },
                    () =>
                    {
                        return this.CanOpenFilterSetings;
                    }));
            }
        }

        public virtual bool CanOpenFilterSetings => false;

        public virtual void OpenFilterSetings()
        {

        }
    }
}
