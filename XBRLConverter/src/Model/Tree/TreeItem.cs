/*
 * Base node of a lazily filled tree bound to a WPF view. Children appear through the subclass
 * override FillChildNodes on the first read of Children or on expansion. Collapsing throws them
 * away and refills them, unless the branch holds a found cell. The found-cell flag travels up the
 * Parent chain, so the whole path to a hit is marked. Values default to one empty cell per period
 * column from the information provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace XBRLConverter.Model.Tree
{
	public abstract class TreeItem : GalaSoft.MvvmLight.ObservableObject, IDisposable
	{
		protected ITreeInformationProvider informationProvider;
		private ITableCell[] values;
		private List<TreeItem> _children = new List<TreeItem>();
		private bool isPopulated = false;
		/// <summary>
		/// Guards against re-entry when FillChildNodes itself reads Children.
		/// </summary>
		private bool isPopulating = false;
		private bool _foundCellIdInBranch = false;
		private string _foundCellId = string.Empty;
		public bool _isSelectedFoundCell = false;
		private bool isExpanded = false;
		private Guid id = Guid.NewGuid();
		private ICommand editFilterSetingsCommand;
		protected TreeItem(ITreeInformationProvider informationProvider)
		{
			this.informationProvider = informationProvider;
		}

		public TreeItem Parent { get; set; }

		public bool PopulateChildrenOnExpand => true;

		public bool FoundCellIdInBranch
		{
			get => _foundCellIdInBranch;
			set
			{
				_foundCellIdInBranch = value;
				// Each set is pushed to every ancestor, and clearing it also clears every
				// ancestor, whatever their other children hold.
				if (Parent != null) Parent.FoundCellIdInBranch = value;
				RaisePropertyChanged("FoundCellIdInBranch");
			}
		}

		public string FoundCellId
		{
			get => _foundCellId;
			set
			{
				_foundCellId = value;
				// The branch flag follows whether the id is non-empty.
				FoundCellIdInBranch = HasFoundCellId;
				RaisePropertyChanged("FoundCellId");
				RaisePropertyChanged("HasFoundCellId");
			}
		}

		public bool HasFoundCellId => !string.IsNullOrEmpty(FoundCellId);

		public bool IsSelectedFoundCell
		{
			get => _isSelectedFoundCell;
			set
			{
				_isSelectedFoundCell = value;
				RaisePropertyChanged("IsSelectedFoundCell");
			}
		}

		/// <summary>
		/// This runs only when the node is neither populated nor already populating.
		/// PopulateChildrenOnExpand is always true, so it drops a lone dummy placeholder, calls
		/// FillChildNodes and marks the node populated. The finally block resets isPopulating even
		/// if filling throws, and isPopulated then stays false so a later read retries.
		/// </summary>
		private void PopulateChildren()
		{
			if (!isPopulated && !isPopulating)
			{
				isPopulating = true;
				try
				{
					if (PopulateChildrenOnExpand)
					{
						if (!isPopulated)
						{
							if (_children.Count == 1 && _children[0] is TreeItemDummy) _children.Clear();

							FillChildNodes();
							isPopulated = true;
						}
						else if (CanExpand)
						{
							if (Children.Count == 0)
								_children.Add(new TreeItemDummy(this.informationProvider));
						}
					}
					else
					{
						if (_children.Count == 1 && _children[0] is TreeItemDummy) _children.Clear();

						FillChildNodes();
						isPopulated = true;
						if (this.Parent?.Parent == null || this.Parent?.Parent?.IsExpanded == true)
						{
							foreach (TreeItem item in _children)
							{
								var cnt = item.Children;
							}
						}
					}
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

		private void PopulateChildrenWODummy()
		{
			if (!isPopulated && !isPopulating)
			{
				isPopulating = true;
				try
				{
					FillChildNodes();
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
		/// The found flags are cleared first, here and in ancestors. Children are then disposed and
		/// refilled at once, and Children is raised so bound views refresh.
		/// </summary>
		public void ReloadChildren()
		{
			FoundCellIdInBranch = false;
			DisposeChildren();
			PopulateChildren();
			RaisePropertyChanged("Children");
		}

		public List<TreeItem> Children
		{
			get
			{
				// The first read fills the list.
				if (!isPopulated) PopulateChildren();
				return _children;
			}
		}

		public virtual bool CanExpand => true;

		public void AddChild(TreeItem newChild)
		{
			// Parent must be set because found-flag propagation and the constraint and hypercube
			// lookups in subclasses walk the Parent chain.
			newChild.Parent = this;
			_children.Add(newChild);
		}
		public void RemoveChild(TreeItem newChild)
		{
			newChild.Parent = null;
			_children.Remove(newChild);
		}

		public virtual string UiValue => Label;


		public virtual string Label
		{
			get;
		}

		public virtual void FillChildNodes()
		{ }

		/// <summary>
		/// Expanding fills the children if needed. Collapsing disposes them and refills them
		/// immediately, unless FoundCellIdInBranch is set, in which case the found branch's nodes
		/// are kept. OnExpandChanged fires on every set, even when the value does not change.
		/// </summary>
		public bool IsExpanded
		{
			get => isExpanded;
			set
			{
				if (!this.isExpanded && value)
				{
					this.isExpanded = value;
					if (!isPopulated) PopulateChildren();
				}
				else if (this.isExpanded && !value && !FoundCellIdInBranch)
				{
					this.isExpanded = value;
					DisposeChildren();
					isPopulated = false;
					PopulateChildren();
				}
				informationProvider.OnExpandChanged?.Invoke();
				this.isExpanded = value;
			}
		}

		public Guid Id => id;

		static Dictionary<int, ITableCell[]> dictEmptyValues = new Dictionary<int, ITableCell[]>();

		/// <summary>
		/// Returns n entries, each set to TreeEmptyCellValue.CellValue.
		/// </summary>
		protected ITableCell[] GetEmptyValues(int n)
		{
			if (!dictEmptyValues.TryGetValue(n, out ITableCell[] arrRes))
			{
				arrRes = new ITableCell[n];
				for (int i = 0; i < arrRes.Length; i++) arrRes[i] = TreeEmptyCellValue.CellValue;
			}
			return arrRes;
		}

		/// <summary>
		/// Computed once per node, with one entry per column returned by GetPeriods.
		/// </summary>
		public virtual ITableCell[] Values => values ?? (values = GetEmptyValues(informationProvider.GetPeriods().Count));

		/// <summary>
		/// Each child is disposed, which recurses into its own cells and children, before the list
		/// is cleared.
		/// </summary>
		public void DisposeChildren()
		{
			if (_children != null)
			{
				foreach (var item in _children) item.Dispose();
				_children.Clear();
			}
			isPopulated = false;
		}

		public void Dispose()
		{
			if (values != null)
			{
				for(int i = 0; i < values.Length; i++)
				{
					var item = values[i];
					// Only cells that implement IDisposable are disposed, and every slot is
					// nulled.
					if (item is IDisposable) (item as IDisposable).Dispose();
					values[i] = null;
				}
			}
			if (_children != null)
			{
				foreach (var item in _children) item.Dispose();
				_children.Clear();
			}
			isPopulated = false;
		}

		/// <summary>
		/// Built once. Execution is enabled by CanOpenFilterSetings, which is false in the base
		/// class.
		/// </summary>
		public ICommand EditFilterSetingsCommand => editFilterSetingsCommand ?? (editFilterSetingsCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() => OpenFilterSetings(), () => CanOpenFilterSetings, false));

		public virtual bool CanOpenFilterSetings => false;

		public virtual void OpenFilterSetings()
		{ }


	}
}
