/*
 * Builds a lookup from each filled XBRL fact to the tables and Z-header selections that display
 * it. TableIndexer walks its table models. For each one it builds a TableLinkbase through one
 * shared converter context, lists every Z-header combination, and fills the table for each
 * combination. It then records every body cell that has a concept and a non-empty displayed value.
 * The key is the fact's concept, context id and unit id, and the value is a set of table entries
 * told apart by role and Z-header labels. The context caches the last built table and its
 * combinations, so building and filling must run in sequence through that same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter;
using XBRLConverter.Instance;
using XBRLConverter.Model;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Dimension;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
	/// <summary>
	/// Dictionary key for one fact, made of concept, context id and unit id; the fields are set
	/// only in the constructor, so a stored key keeps its hash.
	/// </summary>
	public class TableIndexerXbrlValue
	{
		private System.Xml.XmlQualifiedName conceptQname;
		private string contextId;
		private string unitId;
		#region accessors

		/// <summary>
		/// Concept and context id are required; a null unit is stored as an empty string, so a fact
		/// without a unit equals one whose unit id is empty.
		/// </summary>
		public TableIndexerXbrlValue(System.Xml.XmlQualifiedName conceptQname, string contextId, string unitId)
		{
			this.conceptQname = conceptQname ?? throw new ArgumentNullException(nameof(conceptQname));
			this.contextId = contextId ?? throw new ArgumentNullException(nameof(contextId));
			// unit may be null
			this.unitId = unitId ?? "";
		}

		public System.Xml.XmlQualifiedName ConceptQname => conceptQname;

		public string ContextId => contextId;
		public string UnitId => unitId;

		#endregion


		public override bool Equals(object obj)
		{
			var other = obj as TableIndexerXbrlValue;
			return other != null &&
				   EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(conceptQname, other.conceptQname) &&
				   contextId == other.contextId &&
				   unitId == other.unitId;
		}

		/// <summary>
		/// Multiply-and-add over the same three fields that Equals compares, so equal keys land in
		/// the same dictionary bucket.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 2085579171;
			hashCode = hashCode * -1521134295 + EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(conceptQname);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(contextId);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(unitId);
			return hashCode;
		}

	}

	/// <summary>
	/// Indexer for tables
	/// 
	/// Holds all XBRL values, which appear in a table and
	/// points to one or more tables.
	/// 
	/// </summary>
	public class TableIndexerTable
	{

		private string role;
		private string name;
		/// <summary>
		/// Null when the table entry has no Z selection; otherwise the Z-axis labels in the order
		/// the builder received them.
		/// </summary>
		private IList<string> zHeaders;

		private TableIndexerTable(string role, string name, IList<string> zHeaders)
		{
			this.role = role ?? throw new ArgumentNullException(nameof(role));
			this.name = name ?? throw new ArgumentNullException(nameof(name));
			this.zHeaders = zHeaders;
		}

		public string Role => role;
		public string Name => name;
		/// <summary>
		/// Returns a copy, so callers cannot change the list that equality and hashing depend on.
		/// </summary>
		public IList<string> ZHeaders => zHeaders == null ? null : new List<string>(zHeaders);

		/// <summary>
		/// Equality uses the role and the Z-label sequence only, and the name is not compared; two
		/// entries that differ only in name count as one in a HashSet, which keeps the first one
		/// added.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as TableIndexerTable;
			return other != null &&
				   role == other.role &&
				   (zHeaders == null ? other.zHeaders == null : other.zHeaders != null && zHeaders.SequenceEqual(other.zHeaders));
		}

		public override int GetHashCode()
		{
			var hashCode = 5201074;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(role);
			// Folds the labels in order with 17 and 31, matching the order-sensitive
			// SequenceEqual; one label s gives 17*31 + hash(s), and a null list adds 0.
			hashCode = hashCode * -1521134295 + (zHeaders == null ? 0 : zHeaders.Aggregate(17, (h, s) => h * 31 + EqualityComparer<string>.Default.GetHashCode(s)));
			return hashCode;
		}

		/// <summary>
		/// The label list is created on the first AddZHeader, so a builder that gets no labels
		/// yields an entry whose ZHeaders is null.
		/// </summary>
		public class Builder
		{
			private string role;
			private string name;
			private List<string> zHeaders;

			private Builder(string role, string name)
			{
				this.role = role;
				this.name = name;
			}

			public static Builder Create(string role, string name)
			{
				return new Builder(role, name);
			}

			public Builder AddZHeader(string zHeader)
			{
				if (zHeaders == null)
					zHeaders = new List<string>();
				zHeaders.Add(zHeader);
				return this;
			}

			public TableIndexerTable Build()
			{
				// The builder's list is handed over without copying, so a later AddZHeader on the
				// same builder also changes the built entry.
				return new TableIndexerTable(role, name, zHeaders);
			}
		}

	}

	/// <summary>
	/// Indexes against the live instance taken from the data service; the mediator and cell sync
	/// service are dummy implementations, and the context takes its tuple instance creator from the
	/// data service's package.
	/// </summary>
	public class TableIndexer
	{

		private IList<TableModel> tableRoles;
		private IDataService _data;
		private ILogService _log;
		private IDialogService _dialog;
		private IMediatorService _mediator;
		private IDispatcherService _dispatcher;
		private ICellSyncService _cellSync;
		private InformationProvider sourceInformationProvider;
		public IXBRLConverterContext sourceContext;
		public Dictionary<TableIndexerXbrlValue, HashSet<TableIndexerTable>> index;
		
		public TableIndexer(IDataService data, ILogService log, IDialogService dialog, IDispatcherService dispatcher, IList<TableModel> tableRoles)
		{
			this.tableRoles = tableRoles;
			_data = data;
			_log = log;
			_dialog = dialog;
			_mediator = new DummyMediator();
			_dispatcher = dispatcher;
			_cellSync = new DummyCellSyncService();
			sourceContext = new XBRLConverterContext();
			sourceContext.TupleInstanceCreator = _data.Package.AspectTupleInstanceCreator;
		}
		/// <summary>
		/// Created on first access from the data service and SourceContext, unless a provider was
		/// assigned before that.
		/// </summary>
		public InformationProvider SourceInformationProvider { get => sourceInformationProvider ?? (sourceInformationProvider = new XBRLConvetrerInformationProviderCtx(_data, SourceContext)); set => sourceInformationProvider = value; }
		public IXBRLConverterContext SourceContext => sourceContext;

		public void IndexTables()
		{
			// Clears the existing dictionary in place, so references to Index held elsewhere see
			// the rebuilt contents.
			Index.Clear();
			foreach (var t in tableRoles)
			{
				IndexTable(t);
			}
		}

		public Dictionary<TableIndexerXbrlValue, HashSet<TableIndexerTable>> Index
		{
			get
			{
				if (index == null)
				{
					index = new Dictionary<TableIndexerXbrlValue, HashSet<TableIndexerTable>>();
				}
				return index;
			}
		}

		private void CreateOrRefreshIndex()
		{
			// Swaps in a new dictionary before reindexing, so earlier references to Index keep the
			// old contents.
			index = new Dictionary<TableIndexerXbrlValue, HashSet<TableIndexerTable>>();
			IndexTables();
		}

		public TableLinkbase GetFilledTable(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
		{
			return FillTable(ip, ctx, tableModel, zHeader);
		}

		/// <summary>
		/// Returns the cached combinations when the context already holds them for this role.
		/// Otherwise it builds the table with no Z selection, records how many Z headers it has and
		/// stores every combination in the context. When no combination is selected yet, the first
		/// one becomes the selection.
		/// </summary>
		public IList<AxisZHeaderCombination> GetZHeaders(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel)
		{
			if (ctx.AllZHeaderCombinatons != null &&
				ctx.SelectedTable.Role == tableModel.Role)
				return ctx.AllZHeaderCombinatons;
			else
			{
				TableLinkbase build = BuildTableInt(ip, ctx, tableModel);
				AxisZHeaders zHeaders = build.GetZHeaders();
				ctx.ZHeadersCount = zHeaders.ZHeaders.Count;
				List<AxisZHeaderCombination> ret = zHeaders.GetAllHeaderCombinatons();
				if (ctx.SelectedZHeaders == null)
					ctx.SelectedZHeaders = ret != null ? ret.FirstOrDefault() : null;
				ctx.AllZHeaderCombinatons = ret;
				return ret;
			}
		}

		/// <summary>
		/// Reuses the context's table when the role and the Z selection (compared with ==) match
		/// the last build. Otherwise it records the new selection, derives the table model from a
		/// new structure model and wraps it in a new TableLinkbase. Either way the result sits in
		/// ctx.TableLinkbaseModel, which FillTable reads.
		/// </summary>
		private TableLinkbase BuildTableInt(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader = null)
		{
			if (ctx.TableLinkbaseModel != null &&
				ctx.SelectedTable.Role == tableModel.Role &&
				ctx.SelectedZHeaders == zHeader)
				return ctx.TableLinkbaseModel;
			else
			{
				ctx.SelectedTable = tableModel;
				ctx.SelectedZHeaders = zHeader;
				SModel structureModel = new SModel(ip, tableModel.Role, null);
				ctx.StructuralTableModel = structureModel;
				ctx.TableModel = structureModel.GetTM();
				TableCellsFactory cellsFactory = new TableCellsFactory(ctx, _data, _dialog, _mediator, _dispatcher, _cellSync);
				ctx.TableLinkbaseModel = new TableLinkbase(ctx.TableModel, cellsFactory);
				return ctx.TableLinkbaseModel;
			}
		}

		private TableLinkbase FillTable(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
		{
			BuildTableInt(ip, ctx, tableModel, zHeader);
			// After BuildTableInt the context's selection equals zHeader in both branches, so the
			// table is filled for the requested combination.
			ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);

			return ctx.TableLinkbaseModel;
		}

		/// <summary>
		/// Copies parameter values from the data service's taxonomy into the source provider's
		/// taxonomy, matching by local name and skipping parameters the provider lacks. It then
		/// points the context at the current instance and the default entity and periods before
		/// walking the Z combinations.
		/// </summary>
		public void IndexTable(TableModel tableModel)
		{
			SourceInformationProvider.RefreshParameters();

			foreach (Parameter p in _data.TaxonomyInfo.Taxonomy.Parameters)
			{
				Parameter par = SourceInformationProvider.Taxonomy.Parameters.FirstOrDefault(pp => pp.Name.Name == p.Name.Name);
				par?.SetValue(p.GetValue(), SourceInformationProvider.InstanceDocument);
			}

			SourceContext.XBRLInstance = _data.Context.XBRLInstance;
			SourceContext.DefEntity = _data.Context.DefEntity;
			SourceContext.DefInstantPeriod = _data.Context.DefInstantPeriod;
			SourceContext.DefDurationPeriod = _data.Context.DefDurationPeriod;


			TableModel t = tableModel;
			if (t != null)
			{
				// The instance may have changed since the last run, so combinations are rebuilt.
				SourceContext.AllZHeaderCombinatons = null;
				IList<AxisZHeaderCombination> zHeaders = GetZHeaders(SourceInformationProvider, SourceContext, t);
				// ZHeadersCount was just recomputed, because the reset above forces GetZHeaders to
				// rebuild; with zero Z headers the table is indexed once with a null selection.
				if (SourceContext.ZHeadersCount > 0)
				{
					foreach (var zHeader in zHeaders)
					{
						IndexTable(t, zHeader);
					}
				}
				else
					IndexTable(t, null);
			}
		}

		private void IndexTable(TableModel tableModel, AxisZHeaderCombination zHeader)
		{
			TableLinkbase table = GetFilledTable(SourceInformationProvider, SourceContext, tableModel, zHeader);

			// Walks only the body cells, starting past the header depth on each axis.
			for (int y = table.HeaderYDepth; y < table.TableLengthX; y++)
			{
				for (int x = table.HeaderXDepth; x < table.TableLengthY; x++)
				{
					BaseTableCellValue bctv = table.Tab[y, x];
					if (bctv is ITableCellValue tcv && tcv.ConceptRef != null)
					{
						// Value appears in table
						// Accept only cells with non-empty values
						if (!string.IsNullOrEmpty(tcv.UiValue))
						{
							TableIndexerXbrlValue tixv = new TableIndexerXbrlValue(tcv.ConceptRef.Qname, tcv.ContextRef.Id, tcv.UnitRef?.Id);
							// Reading Index creates the dictionary if needed, so the direct use of
							// index on the next lines is not null.
							if (!Index.TryGetValue(tixv, out HashSet<TableIndexerTable> tableList))
							{
								tableList = new HashSet<TableIndexerTable>();
								index.Add(tixv, tableList);
							}

							// The entry is made from the table's role and label plus the labels of
							// the current Z combination; a duplicate entry is not added, because
							// the set compares role and labels.
							TableIndexerTable.Builder builder = TableIndexerTable.Builder.Create(tableModel.Role, tableModel.Label);
							if (zHeader != null)
							{
								foreach (AxisZ z in zHeader.AxisZHeaders)
								{
									builder.AddZHeader(z.Label);
								}
							}
							TableIndexerTable newTit = builder.Build();
							if (!tableList.Contains(newTit))
								tableList.Add(newTit);
						}
					}
				}
			}
		}
	}
}
