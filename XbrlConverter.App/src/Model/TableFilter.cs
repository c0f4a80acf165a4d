/*
 * Builds and tracks the member filter for one table. It reads the table's open aspects, turns each
 * aspect other than concept, entity identifier, unit and period into a FilterDimension, and
 * presets each member's selection from the stored custom filter or, failing that, the default
 * filter. Member selection events feed OnSelectionChanged, which records pending changes and flips
 * FilterChanged and FilterApplied. Once activated, it listens for typed member and package
 * messages and rebuilds typed members while keeping selections already made.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Messages;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaxonomyReader;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
	public class TableFilter : ObservableRecipient, IDisposable
	{
		/// <summary>
		/// Services are resolved from the default container when the instance is created, so they
		/// must be registered before any TableFilter is constructed.
		/// </summary>
		protected XbrlConverter.Services.IConfigurationService _config = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.IConfigurationService>();
		protected XbrlConverter.Services.ILogService _log = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.ILogService>();
		protected XbrlConverter.Services.IDataService _data = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.IDataService>();
		protected XbrlConverter.Services.IPathService _path = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.IPathService>();
		protected XbrlConverter.Services.IFilterService _filter = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.IFilterService>();

		List<AxisFilter> customFilter;
		List<AspectNode> openAspects;
		/// <summary>
		/// When false, Apply and RefreshTypedDimMembers send no messages, and Apply leaves
		/// FilterApplied unchanged.
		/// </summary>
		bool notifyOnChanges = true;
		private bool _filterChanged;
		private bool _filterApplied = true;

        /// <summary>
        /// Seeded from the stored custom filter in FillDimensions, updated on each member selection
        /// change, and cleared when FilterChanged becomes false.
        /// </summary>
        Dictionary<string /*axis*/, Dictionary<string /*member*/, bool /*isSelected*/>> filterChanges = new Dictionary<string, Dictionary<string, bool>>();

		/// <summary>
		/// Runs when IsActive becomes true at the end of the constructor, so messages are handled
		/// only after the dimensions are first built. Creating or deleting a typed member, or
		/// loading a data file, triggers a full typed member rebuild, while a rename only patches
		/// the existing member.
		/// </summary>
		protected override void OnActivated()
		{
			Messenger.Register<TableFilter, OpenDimensionMemberChangedMessage>(this, (r, m) =>
			{
				r.ChangeTypedDimMember(m.Value);
			});
            Messenger.Register<TableFilter, OpenDimensionMemberCreatedMessage>(this, (r, m) =>
            {
                r.RefreshTypedDimMembers();
            });
            Messenger.Register<TableFilter, OpenDimensionMemberDeletedMessage>(this, (r, m) =>
            {
                r.RefreshTypedDimMembers();
            });
            Messenger.Register<TableFilter, DataFileLoadedMessage>(this, (r, m) =>
            {
                r.RefreshTypedDimMembers();
            });
            Messenger.Register<TableFilter, PackageSetNullMessage>(this, (r, m) =>
            {
                r.PackageSetNull();
            });
			
		}
        /// <summary>
        /// Removes every registration this instance holds in the default weak reference messenger.
        /// </summary>
        public void Dispose()
        {            
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
		public bool FilterChanged 
		{
			get { return _filterChanged; }
			// Resetting to false also discards pending changes and marks the filter as applied;
			// setting it to true leaves FilterApplied to the caller.
			set
			{
				if (_filterChanged != value)
				{
					_filterChanged = value;
					if (!_filterChanged)
					{
						filterChanges.Clear();
						FilterApplied = true;
					}
					OnPropertyChanged(nameof(FilterChanged));
				}
			}
		}

		public bool FilterApplied 
		{
			get { return _filterApplied; }
			set
			{
				if (_filterApplied != value)
				{
					_filterApplied = value;
					OnPropertyChanged(nameof(FilterApplied));
				}
			}
		}

		public string TableUri { get; private set; }

		/// <summary>
		/// Словарь для поиска измерения по его Id
		/// </summary>
        Dictionary<string, FilterDimension> dimensionById = new Dictionary<string, FilterDimension>();
		public FilterDimension FindDimensionById(string id)
		{
			FilterDimension result;
			if (dimensionById != null &&
				dimensionById.TryGetValue(id, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Словарь для поиска измерения по его Qname
		/// </summary>
		Dictionary<XmlQualifiedName, FilterDimension> dimensionByQname = new Dictionary<XmlQualifiedName, FilterDimension>();
		public FilterDimension FindDimensionByQname(XmlQualifiedName qname)
		{
			FilterDimension result;
			if (dimensionByQname != null &&
				dimensionByQname.TryGetValue(qname, out result))
			{
				return result;
			}
			return null;
		}
		/// <summary>
		/// Both lookups are rebuilt from scratch on each Dimensions assignment; when two dimensions
		/// share an Id or a qname, the first in list order wins.
		/// </summary>
		private void AddDimensionsToDict()
		{
			dimensionById = new Dictionary<string, FilterDimension>();
			dimensionByQname = new Dictionary<XmlQualifiedName, FilterDimension>();
			if (Dimensions != null)
			{
				foreach (var item in Dimensions)
				{
					if (!dimensionById.ContainsKey(item.Id))
					{
						dimensionById.Add(item.Id, item);
					}
					if (!dimensionByQname.ContainsKey(item.Qname))
					{
						dimensionByQname.Add(item.Qname, item);
					}
				}
			}
		}
		private List<FilterDimension> dimensions;
		public List<FilterDimension> Dimensions
		{
			get { return dimensions; }
			set
			{
				dimensions = value;
				AddDimensionsToDict();
			}
		}
		/// <summary>
		/// FillDimensions depends on openAspects, so the aspects are read first.
		/// </summary>
		public TableFilter( string tableUri, bool notifyOnChanges = true)
		{
			TableUri = tableUri;
			Dimensions = new List<FilterDimension>();
			this.notifyOnChanges = notifyOnChanges;
			openAspects = _data.ClosedDimMembersManager.GetOpenAspects(tableUri, _data.StructuralTableModel);
			_filterChanged = false;
			FillDimensions();
            IsActive = true;
        }
		private List<AspectNode> GetOpenAspectNodeChildrenInt(AspectNode startAn)
		{
			List<AspectNode> aspectNodeChildren = startAn.Children.Where(p => p is AspectNode).Select(p => p as AspectNode).ToList();
			if (aspectNodeChildren.Any())
			{
				foreach (var item in aspectNodeChildren)
				{
					var res = GetOpenAspectNodeChildrenInt(item);
					aspectNodeChildren = aspectNodeChildren.Union(res).ToList();
				}
			}
			return aspectNodeChildren;
		}
		private List<AspectNode> GetOpenAspectNodeChildren(Dictionary<AspectNode, List<AspectNode>> lan)
		{
			List<AspectNode> res = new List<AspectNode>();

			Dictionary<string, AspectNode> itemsDict = new Dictionary<string, AspectNode>();
			foreach (var item in lan)
			{
				if (!itemsDict.Keys.Contains(item.Key.AspectName))
				{
					itemsDict.Add(item.Key.AspectName, item.Key);
				}
			}
			foreach (var item in itemsDict.Values)
			{
				res.Add(item);

				var allChildren = GetOpenAspectNodeChildrenInt(item);
				res.AddRange(allChildren);

				var lanItems = lan[item];
				foreach (var lanItem in lanItems)
				{
					res.Add(lanItem);
					var lanChildren = GetOpenAspectNodeChildrenInt(lanItem);
					res.AddRange(lanChildren);
				}
			}
			return res;
		}
		/// <summary>
		/// Subscribed to each member's SelectedChangedEvent. It adds the inner dictionary for a
		/// dimension on first use and overwrites one entry per member. For example, toggling member
		/// m2 of axis A off and on leaves filterChanges[A][m2] true while FilterChanged stays true.
		/// </summary>
		public void OnSelectionChanged(FilterDimension fd, FilterMember fm)
		{
			FilterChanged = true;
			FilterApplied = false;
            Dictionary<string, bool> dd = null;
            if (!filterChanges.TryGetValue(fd.Id, out dd))
            {
                dd = new Dictionary<string, bool>();
                filterChanges.Add(fd.Id, dd);
            }
            bool bb;
            if (dd.TryGetValue(fm.Id, out bb))
            {
                dd[fm.Id] = fm.IsSelected;
            }
            else
            {
                dd.Add(fm.Id, fm.IsSelected);
            }

			OnPropertyChanged(nameof(OnSelectionChanged));
		}
		/// <summary>
		/// Does nothing when notification is disabled.
		/// </summary>
		public async Task Apply()
		{
			if (notifyOnChanges)
			{
				Messenger.Send<TableFilterAppliedMessage>();
				FilterApplied = true;
			}
		}

        /// <summary>
        /// Resetting FilterChanged first clears the pending changes; FillDimensions then seeds them
        /// again from the stored custom filter and rebuilds every dimension.
        /// </summary>
        public async Task Refresh()
        {
            Dimensions = new List<FilterDimension>();
            FilterChanged = false;
            FillDimensions();
        }

        /// <summary>
        /// Runs only when there are unsaved selections. The snapshot holds every member of every
        /// dimension, not only changed ones, and a repeated dimension or member Id would make
        /// Dictionary.Add throw. Apply is started without being awaited, and resetting
        /// FilterChanged afterwards clears the pending changes.
        /// </summary>
        public async Task SaveCustomFilter()
        {
			if (FilterChanged)
			{
				Dictionary<string, Dictionary<string, bool>> bb = new Dictionary<string, Dictionary<string, bool>>();
				foreach (var fd in Dimensions)
				{
					Dictionary<string, bool> cc = new Dictionary<string, bool>();
					bb.Add(fd.Id, cc);
					foreach (var fm in fd.Members)
					{
						cc.Add(fm.Id, fm.IsSelected);
					}
				}
				_filter.ApplyCustomFilterChanges(TableUri, bb);
				Apply();
				FilterChanged = false;
			}
        }
        /// <summary>
        /// Stores one dimension's current selections as defaults, then saves the whole table
        /// filter, which has effect only when FilterChanged is true.
        /// </summary>
        public void SaveDefaultFilter(FilterDimension fd)
        {
			if (fd != null)
			{ 
				Dictionary<string, Dictionary<string, bool>> bb = new Dictionary<string, Dictionary<string, bool>>();

				Dictionary<string, bool> cc = new Dictionary<string, bool>();
				foreach (var fm in fd.Members)
				{
					cc.Add(fm.Id, fm.IsSelected);
				}
				bb.Add(fd.Id, cc);
				_filter.SetDefaultFilterChanges(bb);
				SaveCustomFilter();
			}
        }
		public CancellationToken token { get; set; }
		/// <summary>
		/// Text after the last colon becomes the local name and everything before it becomes the
		/// namespace argument; for example, a:b:c gives local name c with namespace a:b. Without a
		/// colon, the whole string is the name and the namespace is empty.
		/// </summary>
		private XmlQualifiedName GetQname(string aspectNameString)
		{
			XmlQualifiedName res = null;
			if (aspectNameString.Contains(":"))
			{
				string[] ss = aspectNameString.Split(':');
				string nmspace = ss[ss.Length - 1];
				string prefix = aspectNameString.Substring(0, aspectNameString.Length - nmspace.Length - 1);
				res = new XmlQualifiedName(nmspace, prefix);
			}
			else
			{
				res = new XmlQualifiedName(aspectNameString);
			}

			return res;
		}
		/// <summary>
		/// Works in three passes: choose the axis filter source, seed pending changes from it, then
		/// build a FilterDimension for each filterable open aspect. The list is assigned only at
		/// the end, so the lookups are rebuilt once.
		/// </summary>
		private void FillDimensions()
		{
			List<FilterDimension> dimensions = new List<FilterDimension>();
			List<AxisFilter> cf;
			// A stored custom filter for the table is used as is; otherwise one is assembled from
			// default filter entries for the filterable aspects, and aspects without a default
			// entry are left out.
			if (_filter.CustomFilter.TryGetValue(TableUri, out cf))
			{
				customFilter = cf;
			}
			else
			{
				customFilter = new List<AxisFilter>();
				foreach (var aspectNameObject in openAspects.Where(p => p.AspectName != "concept" && p.AspectName != "entityIdentifier" && p.AspectName != "unit" && p.AspectName != "period"))
				{
					XmlQualifiedName name = GetQname(aspectNameObject.AspectName);
					var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(name);
					List<DomainInfo> csId;
					if (_filter.DefaultFilter.TryGetValue(concept.Id, out csId))
					{
						customFilter.Add(new AxisFilter { Id = concept.Id, Members = new List<DomainInfo>(csId) });
					}
				}
			}
            foreach (var item in customFilter)
            {
                Dictionary<string, bool> dd = null;
                if (!filterChanges.TryGetValue(item.Id, out dd))
                {
                    dd = new Dictionary<string, bool>();
                    filterChanges.Add(item.Id, dd);
                }
                foreach (var mem in item.Members)
                {
                    bool bb;
                    if (dd.TryGetValue(mem.Id, out bb))
                    {
                        dd[mem.Id] = mem.IsSelected;
                    }
                    else
                    {
                        dd.Add(mem.Id, mem.IsSelected);
                    }
                }
            }
            foreach (var aspectNameObject in openAspects.Where(p => p.AspectName != "concept" && p.AspectName != "entityIdentifier" && p.AspectName != "unit" && p.AspectName != "period"))
			{

				XmlQualifiedName name = GetQname(aspectNameObject.AspectName);
				var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(name);
				string href = Utility.GetConverterHref(concept.href);
				Dictionary<string, DomainInfo> axisFilter = GetAxisFilter(concept.Id);
				// A non-empty typed domain reference marks a typed dimension, whose members come
				// from the package's opened dimension whose Href equals the href derived by
				// Utility.GetConverterHref.
				if (concept.TypedDomainRef != null && !concept.TypedDomainRef.Equals(string.Empty))
				{
					_data.TaxonomyInfo.Taxonomy.GetElementByHref(concept.TypedDomainRef);

					HycDimensionExt dimension = _data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == href);

					string displayName = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(concept.href, TableUri, "ru")?.FirstOrDefault();
					var filterDimension = new FilterDimension()
					{
						DisplayName = displayName,
						IsTyped = true,
						Qname = concept.Qname,
						Id = concept.Id
					};
					// Each member's selection is set before the handler is attached, so presetting
					// from the filter does not count as a user change.
					if (dimension != null)
					{
						filterDimension.Members = new List<FilterMember>(GetOpenDimMembers(filterDimension, dimension));
						foreach (var item in filterDimension.Members)
						{
							item.IsSelected = IsMemberSelected(item.Id, axisFilter);
							item.SelectedChangedEvent += OnSelectionChanged;
						}
					}
					else
					{
						// создание нового типизированного измерения
						filterDimension.Members = new List<FilterMember>();
					}

					dimensions.Add(filterDimension);					
				}
				else
				{
					// Explicit dimensions take their label and members from the closed dimension
					// manager; members start selected and are then narrowed by the axis filter
					// before the handler is attached.
					ClosedDimension closeDimentsion = _data.ClosedDimMembersManager.GetClosedDimension(name, TableUri, aspectNameObject, _data.TaxonomyInfo);
					FilterDimension fd = new FilterDimension()
					{
						DisplayName = closeDimentsion.DisplayName,
						IsTyped = false,
						Qname = concept.Qname,
						Id = concept.Id,
					};

					var members = closeDimentsion.Members.Select(p => new FilterMember(fd) { 
						TargetRole = p.TargetRole,
						DisplayName = p.DisplayName, 
						Id = p.Id,
						Qname = p.MemQname,
						IsSelected = true
					}).ToList();

					foreach (var dm in members)
					{
						dm.IsSelected = IsMemberSelected(dm.Id, axisFilter);
						dm.SelectedChangedEvent += OnSelectionChanged;
					}
					fd.Members = members;
					dimensions.Add(fd);
				}
			}
			Dimensions = dimensions;
		}
		/// <summary>
		/// Members are sorted by display value, and the value also serves as Id, so typed members
		/// are matched by value. The sequence is lazy and builds new FilterMember objects on each
		/// enumeration, so callers copy it into a List before attaching handlers.
		/// </summary>
		private IEnumerable<FilterMember> GetOpenDimMembers(FilterDimension fd, HycDimensionExt dim)
		{
			 return dim.Domains.OrderBy(it => it.DisplayName).Select(a =>
					 new FilterMember(fd)
					 {
						 DisplayName = a.DisplayName,
						 Id = a.DisplayName,
						 IsSelected = true,
					 }
				 );
		}
		private void PackageSetNull()
		{
			Dimensions= new List<FilterDimension>();
			FilterChanged = false;
		}
		/// <summary>
		/// For each opened dimension in the package that matches a filter dimension by qname, it
		/// builds fresh members, keeps the selection of members whose value already existed, and
		/// takes the rest from the axis filter. Assigning Members rebuilds that dimension's lookups
		/// and paginator, and one members changed message is sent if any dimension was rebuilt.
		/// </summary>
		private void RefreshTypedDimMembers()
		{
			bool hasChanges = false;
            foreach(var it in _data.Package.OpenedDimensions)
			{
				string id = it.Href.Split('#')[1];
				FilterDimension a = FindDimensionByQname(it.Qname);
				if (a != null)
				{
					var dict = a.Members.ToDictionary(x => x.Id, x => x);
					var axisFilter = GetAxisFilter(a.Id);
					var newMembers = new List<FilterMember>(GetOpenDimMembers(a, it));
					foreach (var newMem in newMembers)
					{
                        FilterMember oldMem;
                        dict.TryGetValue(newMem.Id, out oldMem);
						if (oldMem != null)
						{
                            newMem.IsSelected = oldMem.IsSelected;
						}
						else
						{
                            newMem.IsSelected = IsMemberSelected(newMem.Id, axisFilter);
						}
						newMem.SelectedChangedEvent += OnSelectionChanged;
					}

					a.Members = newMembers;
					hasChanges = true;
				}
			}
			if (notifyOnChanges && hasChanges)
			{
				Messenger.Send<TableFilterMembersChangedMessage>();
			}
		}


		/// <summary>
		/// Renames in place the typed member whose value equals OldValue; the dimension's value
		/// lookup keeps the old key until Members is next assigned. Nothing happens when the
		/// dimension or the member is not found.
		/// </summary>
		private void ChangeTypedDimMember(OpenDimensionMemberChangedInfo openDimensionMemberChangedInfo)
		{
			FilterDimension fd = FindDimensionByQname(QnameExtension.GetQname(openDimensionMemberChangedInfo.Aspect));
			if (fd != null)
			{
				FilterMember fm = fd.FindTypedMemberByValue(openDimensionMemberChangedInfo.OldValue);
				if (fm != null)
				{
                    fm.DisplayName = openDimensionMemberChangedInfo.NewValue;
					fm.Id = openDimensionMemberChangedInfo.NewValue;
				}
			}
		}
		/// <summary>
		/// A custom filter entry for the axis takes precedence over the default filter, and null
		/// means neither has one. Member Ids must be distinct, since ToDictionary throws on a
		/// repeated key.
		/// </summary>
		private Dictionary<string, DomainInfo> GetAxisFilter(string axisId)
		{
			List<DomainInfo> res = null;
			var customFilterItem = customFilter.FirstOrDefault(p => p.Id == axisId);
			if (customFilterItem == null)
			{
				_filter.DefaultFilter.TryGetValue(axisId, out res);
			}
			else
			{
				res = customFilterItem.Members;
			}
			if (res == null)
			{
				return null;
			}
			return res.ToDictionary(p => p.Id, p => p);
		}
		/// <summary>
		/// Members are selected unless the axis filter lists them as unselected. For example, with
		/// a filter holding only m1 as false, m1 gives false and m2 gives true, and a null filter
		/// gives true for every member.
		/// </summary>
		private bool IsMemberSelected(string memberId, Dictionary<string, DomainInfo> axisFilter)
		{
			bool res = true;
			if (axisFilter != null)
			{
				DomainInfo di;
				axisFilter.TryGetValue(memberId, out di);
				if (di != null)
				{
					res = di.IsSelected;
				}
				else
				{
					res = true;
				}
			}
			return res;
		}
	}
}
