/*
 * Builds a lookup from concept-plus-dimension keys to the tables and Z-header selections whose
 * cells carry them. TableIndexerLight works against a new Instance it creates itself, so entity,
 * period and unit play no part in the key. Only the concept and the set of dimension members form
 * the key, and typed members are rebuilt with a fixed name. For each table model it builds a
 * TableLinkbase through its own context, lists the Z-header combinations, fills the table for
 * each, and records every body cell that has a concept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Instance;
using XBRLConverter.Model;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Dimension;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
	/// <summary>
	/// Cell identifier
	/// </summary>
	public class TableIndexerXbrlCell
	{
		/// <summary>
		/// Key for one cell, made of a concept and a dimension context; the constructor requires
		/// both.
		/// </summary>
		private System.Xml.XmlQualifiedName conceptQname;
		private TableIndexerXbrlContext context;

		#region accessors

		public TableIndexerXbrlCell(System.Xml.XmlQualifiedName conceptQname, TableIndexerXbrlContext context)
		{
			this.conceptQname = conceptQname ?? throw new ArgumentNullException(nameof(conceptQname));
			this.context = context ?? throw new ArgumentNullException(nameof(context));
		}

		public System.Xml.XmlQualifiedName ConceptQname => conceptQname;
		public TableIndexerXbrlContext Context => context;

		#endregion


		/// <summary>
		/// Two cells are equal when their concepts match and their contexts are equal under
		/// TableIndexerXbrlContext.Equals, which ignores member order.
		/// </summary>
		public override bool Equals(object obj)
		{
			TableIndexerXbrlCell other = obj as TableIndexerXbrlCell;
			return other != null &&
				   System.Collections.Generic.EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(conceptQname, other.conceptQname) &&
				   context.Equals(other.context);
		}

		/// <summary>
		/// The context part is the context's precomputed hash, which does not depend on member
		/// order and so stays consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 2085579171;
			hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(conceptQname);
			hashCode = hashCode * -1521134295 + EqualityComparer<TableIndexerXbrlContext>.Default.GetHashCode(context);
			return hashCode;
		}

	}


	/// <summary>
	/// Context for indexes (without instance)
	/// </summary>
	public class TableIndexerXbrlContext
	{
		/// <summary>
		/// Null when no member was added, which stands for a context without dimensions.
		/// </summary>
		private List<DimensionMember> members = null;
		/// <summary>
		/// Computed once in the constructor and returned as is by GetHashCode.
		/// </summary>
		private int hashCode = 0;

		private TableIndexerXbrlContext(List<DimensionMember> members)
		{
			this.members = members;

			hashCode = 0;
			if (members != null)
			{
				// Members are sorted by the text of their dimension name before folding, so
				// members on dimensions B and A hash as A then B in either order. Explicit members
				// add their member qname and typed members add their name.
				foreach (var m in members.OrderBy(p => p.DimensionQname.ToString()))
				{
					hashCode = (31 * hashCode) + m.DimensionQname.GetHashCode();
					if (m is DimensionExplicitMember dem)
						hashCode = (31 * hashCode) + dem.Qname.GetHashCode();
					else if (m is DimensionTypedMember dtm)
						hashCode = (31 * hashCode) + dtm.Name.GetHashCode();
				}
			}
		}

		/// <summary>
		/// Two null member lists are equal. Otherwise the hashes, nullness and counts must agree,
		/// and then each member here must find, in the other list, a member of the same kind with
		/// the same dimension and the same member qname or typed name.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is TableIndexerXbrlContext other)
			{
				// True only when both lists are null; a null list here facing a non-null one falls
				// through to the checks below and returns false.
				if (other.members == null && other.members == members)
				{
					return true;
				}

				else if (other.hashCode != hashCode)
					return false;
				else if (other.members == null && members != null ||
						other.members != null && members == null ||
						other.members?.Count != members?.Count)
					return false;
				else
					return !members.Any(p =>
					{
						// The lambda returns true for a member that has no match, so Any reports a
						// mismatch and the negation gives false; a member that is neither explicit
						// nor typed never counts as a mismatch.
						if (p is DimensionExplicitMember pdem &&
							!other.members.Any(pp1 => pp1 is DimensionExplicitMember a && a.DimensionQname.Equals(p.DimensionQname) && a.Qname.Equals(pdem.Qname)))
							return true;
						else if (p is DimensionTypedMember pdtm &&
							!other.members.Any(pp2 => pp2 is DimensionTypedMember a && a.DimensionQname.Equals(pdtm.DimensionQname) && a.Name.Equals(pdtm.Name)))
							return true;
						return false;

					}
				  );
			}
			return false;
		}

		public override int GetHashCode()
		{
			return hashCode;
		}

		/// <summary>
		/// Collects members in call order; Build with no members gives a context with null members
		/// and hash 0.
		/// </summary>
		public class Builder
		{
			private List<DimensionMember> members;

			private Builder()
			{
			}

			public static Builder Create()
			{
				return new Builder();
			}

			public Builder AddDimensionMember(DimensionMember member)
			{
				if (members == null)
					members = new List<DimensionMember>();
				members.Add(member);
				return this;
			}

			public TableIndexerXbrlContext Build()
			{
				return new TableIndexerXbrlContext(members);
			}
		}

	}

	/// <summary>
	/// The index is keyed by concept and dimension members rather than by instance fact ids, so a
	/// cell is recorded without any fact in the instance.
	/// </summary>
	public class TableIndexerLight
	{
		/// <summary>
		/// Set only after IndexTables has walked every table, so it stays false until the first
		/// full pass ends.
		/// </summary>
		public bool TablesIndexed { get; private set; } = false;
		
		private IList<TableModel> tableRoles;
		private IDataService _data;
		private ILogService _log;
		private IDialogService _dialog;
		private IMediatorService _mediator;
		private IDispatcherService _dispatcher;
		private ICellSyncService _cellSync;
		private InformationProvider sourceInformationProvider;

		// Dummy instance
		private Instance.Instance instance;

		public IXBRLConverterContext sourceContext;
		public Dictionary<TableIndexerXbrlCell, HashSet<TableIndexerTable>> index;
		
		/// <summary>
		/// The context gets the new instance and a tuple instance creator bound to it. It copies
		/// the default entity and periods from the data service only here, in the constructor.
		/// </summary>
		public TableIndexerLight(IDataService data, ILogService log, IDialogService dialog, IDispatcherService dispatcher, IList<TableModel> tableRoles)
		{
			this.tableRoles = tableRoles;
			_data = data;
			_log = log;
			_dialog = dialog;
			_mediator = new DummyMediator();
			_cellSync = new DummyCellSyncService();
			_dispatcher = dispatcher;
			
			// Create dummy objects
			instance = new Instance.Instance();
			sourceContext = new XBRLConverterContext();
			sourceContext.TupleInstanceCreator = new AspectTupleInstanceCreator(instance);
			// Instance is permanent
			sourceContext.XBRLInstance = instance;

			sourceContext.DefEntity = _data.Context.DefEntity;
			sourceContext.DefInstantPeriod = _data.Context.DefInstantPeriod;
			sourceContext.DefDurationPeriod = _data.Context.DefDurationPeriod;
		}
		/// <summary>
		/// Created on first access from the data service and SourceContext, unless a provider was
		/// assigned before that.
		/// </summary>
		public InformationProvider SourceInformationProvider { get => sourceInformationProvider ?? (sourceInformationProvider = new XBRLConvetrerInformationProviderXlsx(_data, SourceContext, true)); set => sourceInformationProvider = value; }
		public IXBRLConverterContext SourceContext => sourceContext;

		// Index all tables...
		public void IndexTables()
		{
			// Clears the existing dictionary in place, so references to Index held elsewhere see
			// the rebuilt contents.
			Index.Clear();
			foreach (var t in tableRoles)
			{
				IndexTable(t);
			}
			TablesIndexed = true;
		}

		public Dictionary<TableIndexerXbrlCell, HashSet<TableIndexerTable>> Index
		{
			get
			{
				if (index == null)
				{
					index = new Dictionary<TableIndexerXbrlCell, HashSet<TableIndexerTable>>();
				}
				return index;
			}
		}

		private void CreateOrRefreshIndex()
		{
			// Swaps in a new dictionary before reindexing, so earlier references to Index keep the
			// old contents.
			index = new Dictionary<TableIndexerXbrlCell, HashSet<TableIndexerTable>>();
			IndexTables();
		}

		public TableLinkbase GetFilledTable(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
		{
			return FillTable(ip, ctx, tableModel, zHeader);
		}

		/// <summary>
		/// Returns the cached combinations when the context already holds them for this role;
		/// otherwise it builds the table with no Z selection, records the Z header count and stores
		/// all combinations, selecting the first if nothing is selected.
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
				{
					ctx.SelectedZHeaders = ret != null ? ret.FirstOrDefault() : null;
				}
				ctx.AllZHeaderCombinatons = ret;
				return ret;
			}
		}


		/// <summary>
		/// Reuses the context's table when the role and the Z selection (compared with ==) match
		/// the last build; otherwise it rebuilds the structure model, table model and TableLinkbase
		/// and stores them in the context for FillTable.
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
			// After BuildTableInt the context's selection equals zHeader, so the fill uses the
			// requested combination.
			ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);

			return ctx.TableLinkbaseModel;
		}

		public void IndexTable(TableModel tableModel)
		{
			// The cached combinations are not reset here, so a repeated call for the table built
			// last reuses the combinations found earlier.
			TableModel t = tableModel;
			if (t != null)
			{
				IList<AxisZHeaderCombination> zHeaders = GetZHeaders(SourceInformationProvider, SourceContext, t);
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
					// Every cell with a concept is recorded, whether or not it shows a value.
					if (bctv is ITableCellValue tcv && tcv.ConceptRef != null)
					{
						// The dimension members of the cell's context form the key; typed members
						// are rebuilt with the same dimension and a fixed name, so cells that
						// differ only in typed value share one key.
						List<DimensionMember> members = Utility.GetMembersFromContext(tcv.ContextRef);
						TableIndexerXbrlContext.Builder builder = TableIndexerXbrlContext.Builder.Create();
						foreach (DimensionMember m in members)
						{
							if (m is DimensionTypedMember dtm)
							{
								builder.AddDimensionMember(new DimensionTypedMember(dtm.DimensionQname, "test"));
							}
							else
								builder.AddDimensionMember(m);
						}
						TableIndexerXbrlContext tixctx = builder.Build();
						TableIndexerXbrlCell tixv = new TableIndexerXbrlCell(tcv.ConceptRef.Qname, tixctx);
						// Reading Index creates the dictionary if needed, so the direct use of
						// index on the next lines is not null.
						if (!Index.TryGetValue(tixv, out HashSet<TableIndexerTable> tableList))
						{
							tableList = new HashSet<TableIndexerTable>();
							index.Add(tixv, tableList);
						}

						// The entry is made from the table's role and label plus the current Z
						// labels; a duplicate entry is not added, because the set compares role
						// and labels.
						TableIndexerTable.Builder builder2 = TableIndexerTable.Builder.Create(tableModel.Role, tableModel.Label);
						if (zHeader != null)
						{
							foreach (AxisZ z in zHeader.AxisZHeaders)
							{
								builder2.AddZHeader(z.Label);
							}
						}
						TableIndexerTable newTit = builder2.Build();
						if (!tableList.Contains(newTit))
							tableList.Add(newTit);
					}
				}
			}
		}
	}
}
