/*
 * Wraps a converter context for tree-based export. Most getters read through to the wrapped
 * context, and their setters throw NotSupportedException. XBRLInstance and ClosedDimMembersManager
 * also write through, so setting them changes the wrapped context. TreeHypercube is held only
 * here. ZHeadersCount always reads 0 and ignores writes.
 */
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Export
{
    public class TreeExcelXBRLConverterTreeSystemContext : IXBRLConverterContext
    {
        /// <summary>
        /// The wrapped context; forwarding members read it on each call and never cache its values.
        /// </summary>
        private IXBRLConverterContext ctx;
        /// <summary>
        /// Local to this wrapper; setting it does not reach the wrapped context.
        /// </summary>
        private TreeItemHypercube treeHypercube;

        public TreeExcelXBRLConverterTreeSystemContext(IXBRLConverterContext ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// Setters that throw make the selected role, headers, periods, unit, entity and models
        /// read-only through this context.
        /// </summary>
        public string SelectedTableRole { get => ctx.SelectedTableRole; set => throw new System.NotSupportedException(); }
        public AxisZHeaderCombination SelectedZHeaders { get => ctx.SelectedZHeaders; set => throw new System.NotSupportedException(); }
        public System.Collections.Generic.IList<AxisZHeaderCombination> AllZHeaderCombinatons { get => ctx.AllZHeaderCombinatons; set => throw new System.NotSupportedException(); }
        /// <summary>
        /// Always reports zero Z headers whatever the wrapped context holds; any assigned value is
        /// discarded.
        /// </summary>
        public int ZHeadersCount { get => 0; set { } }
        public AspectTupleInstanceCreator TupleInstanceCreator { get => ctx.TupleInstanceCreator; set => throw new System.NotSupportedException(); }
        public TableFilter Filter { get => ctx.Filter; set => throw new System.NotSupportedException(); }
        public SModel StructuralTableModel { get => ctx.StructuralTableModel; set => throw new System.NotSupportedException(); }
        public tableModel TableModel { get => ctx.TableModel; set => throw new System.NotSupportedException(); }
        public TableLinkbase TableLinkbaseModel { get => ctx.TableLinkbaseModel; set => throw new System.NotSupportedException(); }
        public Period DefInstantPeriod { get => ctx.DefInstantPeriod; set => throw new System.NotSupportedException(); }
        public Period DefDurationPeriod { get => ctx.DefDurationPeriod; set => throw new System.NotSupportedException(); }
        public Unit DefaultUnit { get => ctx.DefaultUnit; set => throw new System.NotSupportedException(); }
        public XbrlConverter.Instance.Entity DefEntity { get => ctx.DefEntity; set => throw new System.NotSupportedException(); }
        public string SchemaReferenceHref { get => ctx.SchemaReferenceHref; set => throw new System.NotSupportedException(); }
        /// <summary>
        /// Reads and writes go to the wrapped context, so an instance assigned here is visible to
        /// every holder of that context.
        /// </summary>
        public Instance.Instance XBRLInstance { get => ctx.XBRLInstance; set => ctx.XBRLInstance = value; }

        public TreeItemHypercube TreeHypercube { get => treeHypercube; set => treeHypercube = value; }

        /// <summary>
        /// Returns whatever the wrapped context returns, without copying.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<TableTuples>> TableTuples => ctx.TableTuples;

        public System.Collections.Generic.IDictionary<RoleHeadersCombination, bool> SliceEliminationCompleted => ctx.SliceEliminationCompleted;
        /// <summary>
        /// Write-through as well: assigning a manager replaces the one in the wrapped context.
        /// </summary>
        public ClosedDimMembersManager ClosedDimMembersManager { get => ctx.ClosedDimMembersManager; set => ctx.ClosedDimMembersManager = value; }

        /// <summary>
        /// Tuple lookup by key is delegated unchanged.
        /// </summary>
        public System.Collections.Generic.List<TableTuples> GetTuplesForTable(string key) => ctx.GetTuplesForTable(key);
    }
}
