/*
 * Supplies tree nodes with the loaded taxonomy, package data and UI services. GetDimensionMembers
 * builds the member list for one hypercube dimension and drops members the hypercube's filter has
 * unselected. GetPeriods builds the period columns and keeps the last list so that an unchanged
 * result comes back as the same instance. CellsFactory is built on first use and then shared by
 * every caller. The constructor wires OnExpandChanged to a mediator broadcast, and tree items
 * raise it when they expand or collapse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XBRLConverter.Model.Tree
{
	public class TreeInformationProvider : ITreeInformationProvider
	{
		private XBRLConverter.Services.IDataService data;
		private XBRLConverter.Services.IDialogService dialog;
		private XBRLConverter.Services.IMediatorService mediator;
		private Services.IDispatcherService dispatcher;
		private XBRLConverter.Services.ICellSyncService cellSync;
		private ITreeCellsFactory cellsFactory;
		/// <summary>
		/// Last list returned by GetPeriods, handed back again when a rebuilt list holds the same
		/// periods.
		/// </summary>
		private List<TreePeriod> periods;

		public TreeInformationProvider(XBRLConverter.Services.IDataService data, XBRLConverter.Services.IDialogService dialog, XBRLConverter.Services.IMediatorService mediator, XBRLConverter.Services.IDispatcherService dispatcher, 
						XBRLConverter.Services.ICellSyncService cellSync)
		{
			this.data = data;
			this.dialog = dialog;
			this.mediator = mediator;
			this.dispatcher = dispatcher;
			this.cellSync = cellSync;
			// TreeItem.IsExpanded invokes this on every set, so each expand or collapse sends
			// TreeItemExpandChanged with a null payload.
			OnExpandChanged = () =>
			{
				mediator.Notify(Services.MessageType.TreeItemExpandChanged, null);
			};
		}

		public XBRLConverter.Taxonomy.ITaxonomyXBRL Taxonomy => data.TaxonomyInfo.Taxonomy;

		public ITreeCellsFactory CellsFactory
		{
			get
			{
				// Created on first access from the data context and services, then reused.
				if (cellsFactory == null) cellsFactory = new TreeCellsFactory(new XBRLConverterTreeSystemContext(data.Context), data, dialog, mediator, dispatcher, cellSync);
				return cellsFactory;
			}
		}

		public XBRLConverter.Services.IDispatcherService DispatcherService => dispatcher;

		/// <summary>
		/// A typed dimension yields one typed member per domain of the opened dimension matched by
		/// converter href. An explicit dimension yields its usable effective members. Any other
		/// dimension kind yields an empty list. A member is dropped only when the filter lists it
		/// and it is unselected.
		/// </summary>
		public List<XBRLConverter.Taxonomy.Dimension.DimensionMember> GetDimensionMembers(TreeHypercube hc, XBRLConverter.Taxonomy.Dimension.HypercubeDimension dim)
		{
			List<Taxonomy.Dimension.DimensionMember> lstRes = new List<XBRLConverter.Taxonomy.Dimension.DimensionMember>();
			var tdim = dim as XBRLConverter.Taxonomy.Dimension.HypercubeTypedDimension;
			if (tdim != null)
			{
				List<XBRLConverter.Taxonomy.IHrefElement> lstTemp = Taxonomy.GetElementByHref(tdim.Concept.TypedDomainRef);
				string converterHref = Utility.GetConverterHref(tdim.Concept.href);
				var hycDim = this.data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == converterHref);
				// With no matching opened dimension the result is an empty list, while
				// GetOpenDimensionMembers throws in the same case.
				if (hycDim == null) return lstRes;
				foreach (var dom in hycDim.Domains)
				{
					if (hc.Filter != null)
					{
						var filterDim = hc.Filter.Dimensions.FirstOrDefault(p => p.Qname == tdim.Qname);
						if (filterDim != null)
						{
							// Typed members are matched to the filter by display name, and
							// explicit members by Qname (see below).
							var filterMem = filterDim.Members.FirstOrDefault(p => p.DisplayName == dom.DisplayName);
							// A member missing from the filter gives null here, which is not
							// false, so the member is kept.
							if (filterMem?.IsSelected == false)
							{
								continue;
							}
						}
					}
					lstRes.Add(new XBRLConverter.Taxonomy.Dimension.DimensionTypedMember(dim.Qname, dom.DisplayName));
				}
				return lstRes;
			}
			var edim = dim as XBRLConverter.Taxonomy.Dimension.HypercubeExplicitDimension;
			if (edim != null)
			{
				foreach (var mem in edim.EffectiveMembers)
				{
					var expMem = mem.Value as XBRLConverter.Taxonomy.Dimension.DimensionExplicitMember;
					if (expMem != null)
					{
						// Unusable members are skipped before the filter is consulted.
						if (!expMem.Usable) continue;
						if (hc.Filter != null)
						{
							var filterDim = hc.Filter.Dimensions.FirstOrDefault(p => p.Qname == edim.Qname);
							if (filterDim != null)
							{
								var filterMem = filterDim.Members.FirstOrDefault(p => p.Qname == mem.Key);
								if (filterMem?.IsSelected == false)
								{
									continue;
								}
							}
						}
						// A fresh member is created from the dimension Qname and the member Qname
						// rather than reusing the taxonomy object.
						lstRes.Add(new XBRLConverter.Taxonomy.Dimension.DimensionExplicitMember(dim.Qname, expMem.Qname));
					}
				}
				return lstRes;
			}
			return lstRes;
		}

		public List<string> GetOpenDimensionMembers(XBRLConverter.Taxonomy.Dimension.HypercubeTypedDimension tdim)
		{
			List<string> lstRes = new List<string>();
			var lstTemp = Taxonomy.GetElementByHref(tdim.Concept.TypedDomainRef);
			string converterHref = Utility.GetConverterHref(tdim.Concept.href);
			var hycDim = this.data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == converterHref);
			// Throws when the package has no opened dimension for this href.
			if (hycDim == null) throw new Exception("Не найдена открытая ось " + tdim.Concept.href);
			foreach (var dom in hycDim.Domains)
			{
				lstRes.Add(dom.DisplayName);
			}
			return lstRes;
		}

		/// <summary>
		/// The current period always comes first, flagged as current. The additional period follows
		/// when the package needs one. The package's context periods come next, latest end date
		/// first, with ties broken by the later start date. With two context periods, the result
		/// has three entries, or four with the additional period.
		/// </summary>
		public List<TreePeriod> GetPeriods()
		{
			List<TreePeriod> lstRes = new List<TreePeriod>();
			lstRes.Add(new TreePeriod(this.data.Package.CurrentContextPeriod.StartDate, this.data.Package.CurrentContextPeriod.EndDate, true, true, false));
			if (this.data.Package.IsAdditionalPeriodNeeded)
				lstRes.Add(new TreePeriod(this.data.Package.CurrentAdditionalContextPeriod.StartDate, this.data.Package.CurrentAdditionalContextPeriod.EndDate, true, false, true));

			foreach (var period in this.data.Package.ContextPeriods.OrderByDescending(p => p.EndDate).ThenByDescending(p => p.StartDate))
			{
				lstRes.Add(new TreePeriod(period.StartDate, period.EndDate, period.IsVisible, false, false));
			}

			// The lists are compared as sets with equal counts. On a match the cached list is
			// returned, so references held by tree items stay valid.
			if (periods != null && periods.Count == lstRes.Count && !periods.Except(lstRes).Any() && !lstRes.Except(periods).Any())
				return periods;
			else
			{
				periods = lstRes;
				return lstRes;
			}

		}

		/// <summary>
		/// Returns true only when the created window is a UIWindowWithHelp and the dialog closes
		/// with true. The hypercube is handed to the view model before the dialog is shown.
		/// </summary>
		public bool OpenFilterSetings(TreeHypercube hc)
		{
			var dlg = dialog.CreateDialogWindow<XBRLConverter.UIDialogs.TreeFilterDialogControl>();

			var dlgWithHelp = dlg as XBRLConverter.Services.UIWindowWithHelp;
			if (dlgWithHelp == null) return false;

			(dlgWithHelp.Window.Content as XBRLConverter.UIDialogs.TreeFilterDialogControl).ViewModel.Hypercube = hc;

			return dialog.ShowDialogWindow(dlg) == true;
		}

		public Action OnExpandChanged { get; private set; }
	}

}
