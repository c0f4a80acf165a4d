/*
 * Represents one selectable member of a filter dimension and reports selection changes through an
 * event that carries both the owning dimension and the member.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
	public class FilterMember : ObservableObject
	{
		private bool _isSelected = true;
		private bool isExpanded = false;

		public FilterMember(FilterDimension fd)
		{
			Dimension = fd;
		}
		public string TargetRole { get; set; }

		public delegate void SelectedChangedDelegate(FilterDimension fd, FilterMember fm);
		public FilterDimension Dimension { get; private set; }
		public event SelectedChangedDelegate SelectedChangedEvent;

		public void OnSelectionChanged(FilterDimension fd, FilterMember fm)
		{
			if (SelectedChangedEvent != null)
			{
                SelectedChangedEvent(fd, fm);
			}
		}

		public XmlQualifiedName Qname { get; set; }
		public string Id { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Starts as true. The event fires before the property notification, and neither fires when
		/// the assigned value equals the current one, so assigning true to a new member is silent.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					OnSelectionChanged(Dimension, this);
					OnPropertyChanged(nameof(IsSelected));
				}
			}
		}

		public bool IsExpanded
		{
			get 
			{ 
				return isExpanded; 
			}
			set
			{
				isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
		}
	}
}
