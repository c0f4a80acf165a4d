using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using XbrlConverter.App.Messages;
using XbrlConverter.Instance;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xbrl.org/2016/taxonomy-package")]
	public class taxonomyPackageEntryPointEntryPointDocument {
		
		private string hrefField;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string href {
			get {
				return this.hrefField;
			}
			set {
				this.hrefField = value;
			}
		}
	}

    public class TempFileStream : FileStream
    {
        private string tempFilePath;

        public TempFileStream(string path, FileMode mode) : base(path, mode)
        {
            this.tempFilePath = path;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Удаляем временный файл, когда поток закрывается
                File.Delete(tempFilePath);
            }
        }
    }

    #region Таксономия
    public class TreeFilter : ObservableRecipient, IDisposable
    {
        protected readonly IConfigurationService _config = Ioc.Default.GetService<IConfigurationService>();
        protected readonly ILogService _log = Ioc.Default.GetService<ILogService>();
        protected readonly IDataService _data = Ioc.Default.GetService<IDataService>();
        protected readonly IPathService _path = Ioc.Default.GetService<IPathService>();
        protected readonly IFilterService _filter = Ioc.Default.GetService<IFilterService>();
        protected readonly IDispatcherService _dispatcher = Ioc.Default.GetService<IDispatcherService>();

        private List<AxisFilter> customFilter;
        private bool notifyOnChanges;


        protected override void OnActivated()
        {
            this.Messenger.Register<TreeFilter, OpenDimensionMemberChangedMessage>(this, (r, m) =>
            {
                r.ChangeTypedDimMember(m.Value);
            });
            
            this.Messenger.Register<TreeFilter, OpenDimensionMemberCreatedMessage>(this, (r, m) =>
            {
                r.RefreshTypedDimMembers();
            });
            
            this.Messenger.Register<TreeFilter, OpenDimensionMemberDeletedMessage>(this, (r, m) =>
            {
                r.RefreshTypedDimMembers();
            });
            
            this.Messenger.Register<TreeFilter, DataFileLoadedMessage>(this, (r, m) =>
            {
                r.RefreshTypedDimMembers();
            });
            
            this.Messenger.Register<TreeFilter, PackageSetNullMessage>(this, (r, m) =>
            {
                r.PackageSetNull();
            });
        }

        public void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        bool _filterChanged = false;
        public bool FilterChanged
        {
            get { return _filterChanged; }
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

                    OnPropertyChanged();
                }
            }
        }

        bool _filterApplied = true;
        public bool FilterApplied
        {
            get { return _filterApplied; }
            set
            {
                if (_filterApplied != value)
                {
                    _filterApplied = value;
                    OnPropertyChanged();
                }
            }
        }

        string _roleUriHcKey;
        public string RoleUriHcKey
        {
            get
            {
                if (_roleUriHcKey == null)
                {
                    _roleUriHcKey = hc.Hypercube.Link.Role + "#" + hc.PI.Qname.ToString();
                }
                return _roleUriHcKey;
            }
        }

        TreeHypercube hc;
        public ObservableCollection<FilterDimension> Dimensions { get; set; }

        Dictionary<string, Dictionary<string, bool>> filterChanges = new Dictionary<string, Dictionary<string, bool>>();

        public TreeFilter(TreeHypercube hc, bool notifyOnChanges = true)
        {
            this.hc = hc;
            this.Dimensions = new ObservableCollection<FilterDimension>();
            this.notifyOnChanges = notifyOnChanges;
            this._filterChanged = false;
            FillDimensions();
            IsActive = true;
        }

        public void OnSelectionChanged(FilterDimension fd, FilterMember fm)
        {
            FilterChanged = true;
            FilterApplied = false;

            // Добавляем изменения
            Dictionary<string, bool> dimMembers = null;
            if (!filterChanges.TryGetValue(fd.Id, out dimMembers))
            {
                dimMembers = new Dictionary<string, bool>();
                filterChanges.Add(fd.Id, dimMembers);
            }
            bool m_value;
            if (dimMembers.TryGetValue(fm.Id, out m_value))
            {
                dimMembers[fm.Id] = fm.IsSelected;
            }
            else
            {
                dimMembers.Add(fm.Id, fm.IsSelected);
            }

            OnPropertyChanged("OnSelectionChanged");
        }

        public async Task Apply()
        {
            if (notifyOnChanges)
            {
                Messenger.Send<TreeFilterAppliedMessage>(new TreeFilterAppliedMessage { });
                FilterApplied = true;
            }
        }

        /// <summary>
        /// Повторно заполняет измерения и их состав.
        /// При очищается filterChanges (изменения, сделанные пользователем без нажатия кнопки Применить) 
        /// и начинают действовать настройки фильтра по умолчанию
        /// </summary>
        public async Task Refresh()
        {
            Dimensions.Clear();
            FilterChanged = false;
            FillDimensions();
        }

        public async Task SaveCustomFilter()
        {
            if (FilterChanged)
            {
                _filter.ApplyCustomFilterChanges(RoleUriHcKey, this.filterChanges);
                Apply();
                FilterChanged = false;
            }
        }

        public async Task SaveDefaultFilter(FilterDimension fd)
        {
            if (fd != null)
            {
                Dictionary<string, Dictionary<string, bool>> defaultFilterChanges = new Dictionary<string, Dictionary<string, bool>>();
                Dictionary<string, bool> dim_items = new Dictionary<string, bool>();
                foreach (FilterMember fm in fd.Members)
                {
                    if (fm.IsSelected)
                    {
                        dim_items.Add(fm.Id, fm.IsSelected);
                    }
                }
                defaultFilterChanges.Add(fd.Id, dim_items);
                _filter.SetDefaultFilterChanges(defaultFilterChanges);
            }
        }

        private void ChangeTypedDimMember(OpenDimensionMemberChangedInfo openDimensionMemberChangedInfo)
        {
            FilterDimension fd = Dimensions.FirstOrDefault(p => p.Id == openDimensionMemberChangedInfo.Id);
            if (fd != null)
            {
                var member = fd.FindTypedMemberByValue(openDimensionMemberChangedInfo.OldValue);
                if (member != null)
                {
                    member.DisplayName = openDimensionMemberChangedInfo.NewValue;
                    member.Id = openDimensionMemberChangedInfo.NewValue;
                }
            }
        }

        public CancellationToken token { get; set; }

        private XmlQualifiedName GetQname(string aspectNameString)
        {
            XmlQualifiedName ret = null;

            if (aspectNameString.Contains(":")) // QName in concept 
            {
                string[] txtval = aspectNameString.Split(":");
                string AttributeValue = txtval[txtval.Length - 1];
                string AttributeNamespace = aspectNameString.Substring(0, aspectNameString.Length - AttributeValue.Length - 1);
                ret = new XmlQualifiedName(AttributeValue, AttributeNamespace);
            }
            else
            {
                ret = new XmlQualifiedName(aspectNameString);
            }

            return ret;
        }
        private void FillDimensions()
        {
            if (_filter.CustomFilter.TryGetValue(RoleUriHcKey, out List<AxisFilter> axisFilters))
            {
                customFilter = axisFilters;
            }
            else
            {
                customFilter = new List<AxisFilter>();
                foreach (HypercubeDimension item in hc.Hypercube.HypercubeDimensions.Values)
                {
                    if (_filter.DefaultFilter.TryGetValue(item.Concept.Id, out List<DomainInfo> axisMembers))
                    {
                        customFilter.Add(new AxisFilter { Id = item.Concept.Id, Members = axisMembers });
                    }
                }
            }
            foreach (AxisFilter axisItems in customFilter)
            {
                Dictionary<string, bool> dimMems = null;
                if (!filterChanges.TryGetValue(axisItems.Id, out dimMems))
                {
                    dimMems = new Dictionary<string, bool>();
                    filterChanges.Add(axisItems.Id, dimMems);
                }
                foreach (DomainInfo domainItem in axisItems.Members)
                {
                    bool m_value;
                    if (dimMems.TryGetValue(domainItem.Id, out m_value))
                    {
                        dimMems[domainItem.Id] = domainItem.IsSelected;
                    }
                    else
                    {
                        dimMems.Add(domainItem.Id, domainItem.IsSelected);
                    }
                }
           }

            foreach (HypercubeDimension d in hc.Hypercube.HypercubeDimensions.Values)
            {
                IConcept dc = d.Concept;
                string href = Utility.GetConverterHref(dc.href);
                List<DomainInfo> axisFilter = GetAxisFilter(dc.Id);
                if (dc.TypedDomainRef != null && !dc.TypedDomainRef.Equals(string.Empty))
                {
                    _data.TaxonomyInfo.Taxonomy.GetElementByHref(dc.TypedDomainRef);
                    HycDimensionExt dim = this._data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == href);
                    string labelsText = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(dc.href, d.Link.Role, "ru")?.FirstOrDefault();
                    FilterDimension dim_new = new FilterDimension() { DisplayName = labelsText, IsTyped = true, Qname = dc.Qname, Id = dc.Id };
                    if (dim != null)
                    {
                        dim_new.Members = GetOpenDimMembers(dim_new, dim);
                        foreach (var member in dim_new.Members)
                        {
                            member.IsSelected = IsMemberSelected(member.Id, axisFilter);
                            member.SelectedChangedEvent += OnSelectionChanged;
                        }
                    }
                    else
                    {
                        dim_new.Members = new List<FilterMember>();
                    }
                    Dimensions.Add(dim_new);
                }
                else
                {
                    string labelsText = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(dc.href, d.Link.Role, "ru")?.FirstOrDefault();
                    FilterDimension dim_new = new FilterDimension() { DisplayName = labelsText, IsTyped = false, Qname = dc.Qname, Id = dc.Id };
                    List<FilterMember> dim_new_members = GetClosedDimMembers(dim_new, dc.Qname);
                    dim_new_members.ToArray().ToList().ForEach(member =>
                    {
                        var axisDim = new AspectExplicitDimension(_data.TaxonomyInfo, dc.Qname, false, member.Qname, string.Empty, null, member.TargetRole);
                        member.IsSelected = IsMemberSelected(member.Id, axisFilter);
                        member.SelectedChangedEvent += OnSelectionChanged;
                    });
                    dim_new.Members = dim_new_members;
                    Dimensions.Add(dim_new);
                }
            }
        }

        private List<FilterMember> GetClosedDimMembers(FilterDimension fd, XmlQualifiedName axisQname)
        {
            List<FilterMember> dim_new_members = new List<FilterMember>();
            HypercubeExplicitDimension he_d = hc.Hypercube.HypercubeDimensions[axisQname] as HypercubeExplicitDimension;

            if (he_d != null)
            {
                foreach (var item in he_d.EffectiveMembers)
                {
                    DimensionExplicitMember mem = item.Value as DimensionExplicitMember;
                    if (mem != null && mem.Usable)
                    {
                        var mem_concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(mem.Qname);
                        string labelsText = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(mem_concept.href, he_d.Link.Role, "ru").FirstOrDefault();
                        dim_new_members.Add(new FilterMember(fd)
                        {
                            TargetRole = he_d.Link.Role,
                            DisplayName = labelsText != null ? labelsText.Trim() : "",
                            Id = mem_concept.Id,
                            Qname = mem_concept.Qname,
                            IsSelected = true
                        }); ;
                    }
                }
            }
            return dim_new_members;
        }       
        
        private List<FilterMember> GetOpenDimMembers(FilterDimension fd, HycDimensionExt dim)
        {
            return new List<FilterMember>(dim.Domains.Select(a => new FilterMember(fd) { DisplayName = a.DisplayName, Id = a.DisplayName, IsSelected = true }));
        }

        private void PackageSetNull()
        {
            Dimensions = new ObservableCollection<FilterDimension>();
            FilterChanged = false;
        }

        private void RefreshTypedDimMembers(HycDimensionExt hycDim)
        {
            string[] href_parts = hycDim.Href.Split('#');
            string openDimHrefId = href_parts[1];
            FilterDimension fd = Dimensions.FirstOrDefault(p => p.Id == openDimHrefId);
            if (fd != null)
            {
                List<DomainInfo> axisFilter = GetAxisFilter(fd.Id);
                fd.Members.Clear();
                fd.Members = GetOpenDimMembers(fd, hycDim);
                foreach (var member in fd.Members)
                {
                    member.IsSelected = IsMemberSelected(member.Id, axisFilter);
                    member.SelectedChangedEvent += OnSelectionChanged;
                }
                if (notifyOnChanges) Messenger.Send<TableFilterMembersChangedMessage>(new TableFilterMembersChangedMessage { });
            }
        }

        private void RefreshTypedDimMembers()
        {
            bool someItemExist = false;
            foreach (var hycDim in this._data.Package.OpenedDimensions)
            {
                string[] href_parts = hycDim.Href.Split('#');
                string openDimHrefId = href_parts[1];
                FilterDimension fd = Dimensions.FirstOrDefault(p => p.Id == openDimHrefId);
                if (fd != null)
                {
                    List<FilterMember> originalMembers = fd.Members;
                    List<DomainInfo> axisFilter = GetAxisFilter(fd.Id);
                    fd.Members = GetOpenDimMembers(fd, hycDim);
                    foreach (var newMember in fd.Members)
                    {
                        FilterMember originalMember = originalMembers != null ? originalMembers.FirstOrDefault(p => p.Id == newMember.Id) : null;
                        if (originalMember != null)
                        {
                            newMember.IsSelected = originalMember.IsSelected;
                        }
                        else
                        {
                            newMember.IsSelected = IsMemberSelected(newMember.Id, axisFilter);
                        }
                        newMember.SelectedChangedEvent += OnSelectionChanged;
                    }
                    someItemExist = true;
                }
            }
            if (notifyOnChanges & someItemExist) Messenger.Send<TreeFilterMembersChangedMessage>(new TreeFilterMembersChangedMessage { });
        }

        private List<DomainInfo> GetAxisFilter(string axisId)
        {
            List<DomainInfo> axisFilter = null;
            AxisFilter custAxisItem = customFilter.FirstOrDefault(p => p.Id == axisId);

            if (custAxisItem == null)
            {
                _filter.DefaultFilter.TryGetValue(axisId, out axisFilter);
            }
            else
            {
                axisFilter = custAxisItem.Members;
            }

            return axisFilter;
        }

        private bool IsMemberSelected(string memberId, List<DomainInfo> axisFilter)
        {
            bool ret = true;
            if (axisFilter != null)
            {
                var res = axisFilter.Find(d => d.Id == memberId);
                if (res != null)
                {
                    ret = res.IsSelected;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        public void SetFilterByData()
        {
            // Мапа, которая содержит аски и значения
            var aspectchecks = new Dictionary<XmlQualifiedName, HashSet<string>>();
            List<Fact> structureFacts = Utility.GetFactsOfHypercube(_data.TaxonomyInfo.Taxonomy, _data.Package.XBRLInstance, hc.Hypercube);
            if (structureFacts.Count <= 0)
                throw new NoFactsForSetFilterByData();


            foreach (var fact in structureFacts)
            {
                foreach (var wDim in Utility.GetMembersFromContext(fact.Context))
                {
                    HashSet<string> dimValues;
                    if (!aspectchecks.TryGetValue(wDim.DimensionQname, out dimValues))
                    {
                        dimValues = new HashSet<string>();
                        aspectchecks.Add(wDim.DimensionQname, dimValues);
                    }
                    string wKey = null;
                    if (wDim is DimensionTypedMember dtmem)
                    {
                        wKey = dtmem.Name;
                    }
                    else if (wDim is DimensionExplicitMember demem)
                    {
                        wKey = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(demem.Qname).Id;
                    }
                    if (wKey != null && !dimValues.Contains(wKey))
                    {
                        dimValues.Add(wKey);
                    }
                }
            }

            // Теперь аски в мапу
            foreach (var hd in hc.Hypercube.HypercubeDimensions.Values)
            {
                FilterDimension fd = Dimensions.FirstOrDefault(it => it.Qname == hd.Qname);
                if (fd != null)
                {
                    if (!aspectchecks.TryGetValue(hd.Qname, out var validDimValies))
                        continue;
                    foreach (FilterMember mem in fd.Members)
                    {
                        if (!validDimValies.Contains(mem.Id))
                        {
                            _dispatcher.Invoke(() => { mem.IsSelected = false; });
                        }
                        else
                        {
                            _dispatcher.Invoke(() => { mem.IsSelected = true; });
                        }
                    }
                }
            }

            Apply();
        }
    }

    public class NoFactsForSetFilterByData : Exception
    {
        public NoFactsForSetFilterByData() : base() { }
    }
    #endregion

    public class XBRLConverterTreeSystemContext : IXBRLConverterContext
    {
        private IXBRLConverterContext ctx;

        public XBRLConverterTreeSystemContext(IXBRLConverterContext ctx)
        {
            this.ctx = ctx;
        }
        public string SelectedTableRole
        {
            get { return ctx.SelectedTableRole; }
            set { ctx.SelectedTableRole = value; }
        }

        public AxisZHeaderCombination SelectedZHeaders
        {
            get { return ctx.SelectedZHeaders; }
            set { ctx.SelectedZHeaders = value; }
        }

        public IList<AxisZHeaderCombination> AllZHeaderCombinatons
        {
            get { return ctx.AllZHeaderCombinatons; }
            set { ctx.AllZHeaderCombinatons = value; }
        }

        public int ZHeadersCount
        {
            get { return 0; }
            set { }
        }

        public AspectTupleInstanceCreator TupleInstanceCreator
        {
            get { return ctx.TupleInstanceCreator; }
            set { ctx.TupleInstanceCreator = value; }
        }

        public TableFilter Filter
        {
            get { return ctx.Filter; }
            set { ctx.Filter = value; }
        }

        public XbrlTaxonomyNet.Table.SModel StructuralTableModel
        {
            get { return ctx.StructuralTableModel; }
            set { ctx.StructuralTableModel = value; }
        }

        public XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.tableModel TableModel
        {
            get { return ctx.TableModel; }
            set { ctx.TableModel = value; }
        }

        public TableLinkbase TableLinkbaseModel
        {
            get { return ctx.TableLinkbaseModel; }
            set { ctx.TableLinkbaseModel = value; }
        }

        public XbrlConverter.Instance.Period DefInstantPeriod
        {
            get { return ctx.DefInstantPeriod; }
            set { ctx.DefInstantPeriod = value; }
        }

        public XbrlConverter.Instance.Period DefDurationPeriod
        {
            get { return ctx.DefDurationPeriod; }
            set { ctx.DefDurationPeriod = value; }
        }

        public XbrlConverter.Instance.Unit DefaultUnit
        {
            get { return ctx.DefaultUnit; }
            set { ctx.DefaultUnit = value; }
        }

        public XbrlConverter.Instance.Entity DefEntity
        {
            get { return ctx.DefEntity; }
            set { ctx.DefEntity = value; }
        }

        public string SchemaReferenceHref
        {
            get { return ctx.SchemaReferenceHref; }
            set { ctx.SchemaReferenceHref = value; }
        }

        public XbrlConverter.Instance.Instance XBRLInstance
        {
            get { return ctx.XBRLInstance; }
            set { ctx.XBRLInstance = value; }
        }

        public TreeItemHypercube TreeHypercube
        {
            get { return ctx.TreeHypercube; }
            set { ctx.TreeHypercube = value; }
        }

        public IDictionary<string, List<TableTuples>> TableTuples
        {
            get { return ctx.TableTuples; }
        }

        public IDictionary<RoleHeadersCombination, bool> SliceEliminationCompleted
        {
            get { return ctx.SliceEliminationCompleted; }
        }

        public List<TableTuples> GetTuplesForTable(string key)
        {
            return ctx.GetTuplesForTable(key);
        }

        public ClosedDimMembersManager ClosedDimMembersManager
        {
            get { return ctx.ClosedDimMembersManager; }
            set { ctx.ClosedDimMembersManager = value; }
        }
    }
}
