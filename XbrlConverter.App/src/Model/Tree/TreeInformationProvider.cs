/*
 * Supplies tree items with the taxonomy, a cell factory, the dispatcher, the members of a
 * hypercube axis and the list of period columns, all drawn from the data service and its opened
 * package. For a typed axis, GetDimensionMembers reads the package's opened dimension domains; for
 * an explicit axis, it reads the effective members; in both cases it drops members that the
 * hypercube filter marks as unselected. GetPeriods builds the columns in a fixed order and caches
 * the last list, so callers get the same instance back while the content is unchanged. The cell
 * factory is built lazily, and OnExpandChanged broadcasts an expand message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Messages;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model.Tree
{
    public class TreeInformationProvider : ITreeInformationProvider
    {
        private IDataService data;
        private IDialogService dialog;
        private IDispatcherService dispatcher;
        private ICellSyncService cellSync;
        private ITreeCellsFactory cellsFactory;
        /// <summary>
        /// Last list built by GetPeriods. It is handed back again when a rebuild produces equal
        /// content, so item arrays sized from it stay consistent.
        /// </summary>
        private List<TreePeriod> periods;

        public TreeInformationProvider(IDataService data, IDialogService dialog, IDispatcherService dispatcher, ICellSyncService cellSync)
        {
            this.data = data;
            this.dialog = dialog;
            this.dispatcher = dispatcher;
            this.cellSync = cellSync;

            // Assigned only here (the setter is private). Every TreeItem.IsExpanded set calls
            // this, so each set broadcasts a TreeItemExpandChangedMessage.
            OnExpandChanged = () =>
            {
                WeakReferenceMessenger.Default.Send(new TreeItemExpandChangedMessage());
            };
        }

        public ITaxonomyXBRL Taxonomy
        {
            get
            {
                return data.TaxonomyInfo.Taxonomy;
            }
        }

        public ITreeCellsFactory CellsFactory
        {
            get
            {
                // Built once on first access and then reused. The wrapper captures data.Context as
                // it is at that moment.
                if (this.cellsFactory == null)
                {
                    var ctx = new XBRLConverterTreeSystemContext(data.Context);
                    this.cellsFactory = new TreeCellsFactory(ctx, data, dialog, cellSync);
                }
                return cellsFactory;
            }
        }

        public IDispatcherService DispatcherService
        {
            get
            {
                return dispatcher;
            }
        }

        public List<DimensionMember> GetDimensionMembers(TreeHypercube hc, HypercubeDimension dim)
        {
            var result = new List<DimensionMember>();

            // Typed axis: members come from the package's opened dimension, not from the taxonomy.
            // Each value's DisplayName becomes the member name.
            if (dim is HypercubeTypedDimension tdim)
            {
                var tdto = Taxonomy.GetElementByHref(tdim.Concept.TypedDomainRef);

                // The concept href is converted into the form that the package stores in
                // OpenedDimension.Href before matching.
                var href = Utility.GetConverterHref(tdim.Concept.href);
                var domain = data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == href);
                // An axis with no opened dimension in the package yields an empty list here.
                // GetOpenDimensionMembers throws instead.
                if (domain == null)
                {
                    return result;
                }
                foreach (var e in domain.Domains)
                {
                    if (hc.Filter != null)
                    {
                        var fd = hc.Filter.Dimensions.FirstOrDefault(p => p.Qname == tdim.Qname);
                        if (fd != null)
                        {
                            var dm = fd.FindTypedMemberByValue(e.DisplayName);
                            // A value is skipped only when the filter knows it and has it
                            // unselected. A value absent from the filter gives null, null == false
                            // is false, and the value is kept.
                            if (dm?.IsSelected == false)
                            {
                                continue;
                            }
                        }
                    }
                    result.Add(new DimensionTypedMember(dim.Qname, e.DisplayName));
                }

                return result;
            }
            else if (dim is HypercubeExplicitDimension edim)
            {
                // Explicit axis: only entries whose value is a DimensionExplicitMember marked
                // Usable are candidates. The filter is consulted by the entry's key.
                foreach (var m in edim.EffectiveMembers)
                {
                    if (m.Value is DimensionExplicitMember dm)
                    {
                        if (dm.Usable)
                        {
                            if (hc.Filter != null)
                            {
                                var fd = hc.Filter.Dimensions.FirstOrDefault(p => p.Qname == edim.Qname);
                                if (fd != null)
                                {
                                    var m1 = fd.FindExplicitMemberByQname(m.Key);
                                    if (m1?.IsSelected == false)
                                    {
                                        continue;
                                    }
                                }
                            }
                            result.Add(dm);
                        }
                    }
                }
                return result;
            }
            

            // An axis that is neither typed nor explicit yields an empty list.
            return result;
        }

        public List<string> GetOpenDimensionMembers(HypercubeTypedDimension tdim)
        {
            var result = new List<string>();

            var tdto = Taxonomy.GetElementByHref(tdim.Concept.TypedDomainRef);

            var href = Utility.GetConverterHref(tdim.Concept.href);
            var domain = data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == href);
            if (domain == null)
            {
                // Throws when no opened dimension matches the converted href, so callers must
                // expect an exception rather than an empty list.
                throw new Exception("Не найдена открытая ось " + tdim.Concept.href);
            }
            foreach (var e in domain.Domains)
            {
                result.Add(e.DisplayName);
            }

            return result;
        }

        public List<TreePeriod> GetPeriods()
        {
            var result = new List<TreePeriod>();

            // With no data service or no package, the result is empty and the cache is left as it
            // was.
            if (data?.Package != null)
            {
                // Column 0 is always the current context period. When an additional period is
                // needed, it comes next. The flag patterns passed for these two periods differ
                // from the ones used for the rest.
                result.Add(new TreePeriod(data.Package.CurrentContextPeriod.StartDate, data.Package.CurrentContextPeriod.EndDate, true, true, false));

                if (data.Package.IsAdditionalPeriodNeeded)
                {
                    result.Add(new TreePeriod(data.Package.CurrentAdditionalContextPeriod.StartDate, data.Package.CurrentAdditionalContextPeriod.EndDate, true, false, true));
                }

                // The remaining package periods follow, latest end date first; ties are broken by
                // later start date first. Their visibility is taken from the period.
                foreach (ContextPeriod pair in data.Package.ContextPeriods.OrderByDescending(p => p.EndDate).ThenByDescending(p => p.StartDate))
                {
                    result.Add(new TreePeriod(pair.StartDate, pair.EndDate, pair.IsVisible, false, false));
                }

                // Same count, and neither list has an element the other lacks under TreePeriod
                // equality: the cached instance is returned and the new list is discarded.
                if (periods != null && periods.Count == result.Count)
                {
                    if (!periods.Except(result).Any() && !result.Except(periods).Any())
                    {
                        return periods;
                    }
                }

                periods = result;
            }

            return result;
        }
        /// <summary>
        /// Always reports false for every hypercube.
        /// </summary>
        public bool OpenFilterSetings(TreeHypercube hc)
        {
            return (false);
        }

        public Action OnExpandChanged
        {
            get;
            private set;
        }
    }
}
