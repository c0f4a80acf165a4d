/*
 * Holds one filter axis of a table and keeps lookup dictionaries and a paginator in step with its
 * member list. Assigning Members is the one point that rebuilds the lookups: typed axes are
 * indexed by member display value, and explicit axes by member qname and by label. The Find
 * methods answer from those dictionaries and return null when nothing was indexed or the key is
 * absent. Bulk select and deselect set IsSelected on each member, so each member raises its own
 * change event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
	public class FilterDimension : ObservableObject
	{
		private bool isExpanded = false;
		private ListPaginator<FilterMember> membersPaginator = null;

		public XmlQualifiedName Qname { get; set; }
		public string Id { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Диамензия с типизированными членами измерений.
		/// </summary>
		public bool IsTyped { get; set; }
		/// <summary>
		/// Raises the change notification on every assignment, even when the value is unchanged.
		/// </summary>
		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}
		public ListPaginator<FilterMember> MembersPage 
		{ 
			get { return membersPaginator; }
			set
			{
				membersPaginator = value;
				OnPropertyChanged(nameof(MembersPage));
			}
		}


		/// <summary>
		/// Filled only for typed dimensions and keyed by member DisplayName; it stays null until
		/// Members is assigned a non-null list.
		/// </summary>
		private Dictionary<string, FilterMember> typedMemberByValueDict = null;
		public FilterMember FindTypedMemberByValue(string value)
		{
			FilterMember result;
			if (typedMemberByValueDict != null && 
				typedMemberByValueDict.TryGetValue(value, out result))
			{
				return result;
			}
			return null;
		}

		private Dictionary<XmlQualifiedName, FilterMember> explicitMemberByQnameDict = null;
		public FilterMember FindExplicitMemberByQname(XmlQualifiedName qname)
		{
			FilterMember result;
			if (explicitMemberByQnameDict != null &&
				explicitMemberByQnameDict.TryGetValue(qname, out result))
			{
				return result;
			}
			return null;
		}

		private Dictionary<string, FilterMember> explicitMemberByLabelDict = null;
		public FilterMember FindExplicitMemberByLabel(string value)
		{
			FilterMember result;
			if (explicitMemberByLabelDict != null &&
				explicitMemberByLabelDict.TryGetValue(value, out result))
			{
				return result;
			}
			return null;
		}
			
		/// <summary>
		/// When two members share a key, the first one in list order is kept, and later ones are
		/// reachable only through Members.
		/// </summary>
		private void AddMembersToDict()
		{
			typedMemberByValueDict = null;
			explicitMemberByQnameDict = null;
			if (IsTyped)
			{
				typedMemberByValueDict = new Dictionary<string, FilterMember>();
				foreach(var item in Members)
				{
					if (!typedMemberByValueDict.ContainsKey(item.DisplayName))
					{
						typedMemberByValueDict.Add(item.DisplayName, item);
					}
				}
			}
			else
			{
				explicitMemberByQnameDict = new Dictionary<XmlQualifiedName, FilterMember>();
				explicitMemberByLabelDict = new Dictionary<string, FilterMember>();
				foreach (var item in Members)
				{
					if (!explicitMemberByQnameDict.ContainsKey(item.Qname))
					{
						explicitMemberByQnameDict.Add(item.Qname, item);
					}
					if (!explicitMemberByLabelDict.ContainsKey(item.DisplayName))
					{
						explicitMemberByLabelDict.Add(item.DisplayName, item);
					}
				}
			}
		}

		List<FilterMember> members;
		public List<FilterMember> Members 
		{ 
			get { return members; }
			set
			{
				SetProperty(ref members, value);
				if (members != null)
				{
					AddMembersToDict();
				}
				else
				{
					typedMemberByValueDict = null;
					explicitMemberByQnameDict = null;
				}
				// A new paginator is created on every assignment, including for a null list, so
				// the paged view matches the latest members.
				MembersPage = new ListPaginator<FilterMember>(members);

			}
		}

		/// <summary>
		/// Only members whose value actually changes fire their SelectedChangedEvent, and a null
		/// Members list makes the loop throw.
		/// </summary>
		public async Task SelectAllMembes()
		{
			foreach(var fm in Members)
			{
				fm.IsSelected = true;
			}
		}
		public async Task DeSelectAllMembes()
		{
			foreach (var fm in Members)
			{
				fm.IsSelected = false;
			}
		}
	}
}
