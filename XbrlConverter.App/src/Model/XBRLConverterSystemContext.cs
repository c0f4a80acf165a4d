/*
 * Presents the current converter state as an IXBRLConverterContext by reading it live from the
 * main view model and the data service. Both are resolved from Ioc.Default when the object is
 * created. The selected table role and the Z-axis headers come from the view model, while the
 * instance, tuples and default context parts come from the data service and its package. Every
 * setter present throws NotImplementedException, so the context is read-only, and TableModel and
 * TableLinkbaseModel throw even on get.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model {
	public class XBRLConverterSystemContext : IXBRLConverterContext {
		public string SelectedTableRole {
			// This returns null when no table is selected.
			get { return _mvm.SelectedTable?.Role; }
			set { throw new NotImplementedException(); }
		}
		public AxisZHeaderCombination SelectedZHeaders {
			get { return _mvm.ZHeaders?.SelectedZHeaders; }
			set { throw new NotImplementedException(); }
		}
		public IList<AxisZHeaderCombination> AllZHeaderCombinatons {
			get { return _mvm.ZHeaders?.GetAllHeaderCombinatons(); }
			set { throw new NotImplementedException(); }
		}
		public int ZHeadersCount {
			// This returns 0 when the view model has no Z-header object.
			get { return _mvm.ZHeaders?.ZHeaders.Count ?? 0; }
			set { throw new NotImplementedException(); }
		}
		public AspectTupleInstanceCreator TupleInstanceCreator {
			// The getters that go through Package dereference it without a check, so they need a
			// loaded package; with a null Package they throw NullReferenceException.
			get { return _data.Package.AspectTupleInstanceCreator; }
			set { throw new NotImplementedException(); }
		}
		public TableFilter Filter {
			get { return _data.Filter; }
			set { throw new NotImplementedException(); }
		}
		public SModel StructuralTableModel {
			get { return _data.StructuralTableModel; }
			set { throw new NotImplementedException(); }
		}
		public tableModel TableModel {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
		public TableLinkbase TableLinkbaseModel {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
		public XbrlConverter.Instance.Instance XBRLInstance {
			get { return _data.Package.XBRLInstance; }
			set { throw new NotImplementedException(); }
		}
		public Period DefInstantPeriod {
			get { return _data.Package.DefInstantPeriod; }
			set { throw new NotImplementedException(); }
		}
		public Period DefDurationPeriod {
			get { return _data.Package.DefDurationPeriod; }
			set { throw new NotImplementedException(); }
		}
		public Unit DefaultUnit {
			get { return _data.Package.DefaultUnit; }
			set { throw new NotImplementedException(); }
		}
		public Entity DefEntity {
			get { return _data.Package.DefEntity; }
			set { throw new NotImplementedException(); }
		}
		public string SchemaReferenceHref {
			get { return _data.Package.SchemaReferenceHref; }
			set { throw new NotImplementedException(); }
		}
		public TreeItemHypercube TreeHypercube {
			get { return _data.TreeHypercube; }
			set { throw new NotImplementedException(); }
		}
		/// <summary>
		/// This property and SliceEliminationCompleted expose the package's own dictionaries, so
		/// callers that change them change the package state directly.
		/// </summary>
		public IDictionary<string, List<TableTuples>> TableTuples {
			get { return _data.Package.TableTuples; }
		}
		public IDictionary<RoleHeadersCombination, bool> SliceEliminationCompleted {
			get { return _data.Package.SliceEliminationCompleted; }
		}
		public ClosedDimMembersManager ClosedDimMembersManager {
			get { return _data.ClosedDimMembersManager; }
			set { throw new NotImplementedException(); }
		}
		public List<TableTuples> GetTuplesForTable(string key) {
			return _data.Package.GetTuplesForTable(key);
		}

		/// <summary>
		/// Both services are resolved once, when the object is constructed. If a service is not
		/// registered, GetService returns null and every getter that uses that field throws.
		/// </summary>
		protected MainViewModel _mvm = Ioc.Default.GetService<MainViewModel>();
		protected IDataService _data = Ioc.Default.GetService<IDataService>();
	}
}
