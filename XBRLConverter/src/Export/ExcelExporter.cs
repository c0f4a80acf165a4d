/*
 * Exports the roles the user picked from the XBRL tree into Excel on a background task.
 * ProcessExportToExcel keeps each requested role that has facts in the instance, or every
 * requested role on a full export. It gives each hypercube of each kept role its own
 * ExportToExcelController and walks that hypercube depth-first through ProcessTreeForExport. The
 * walk hands one shared ExportToExcelRow to the controller for every editable, non-abstract
 * concept. The wrapping context lets the export switch the current hypercube without writing it
 * into the wrapped context, and the task reports Ok, Cancel or Error, except two file exceptions
 * that it rethrows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XBRLConverter.Helpers;
using XBRLConverter.Instance;
using XBRLConverter.Log;
using XBRLConverter.Model;
using XBRLConverter.Model.Tree;
using XBRLConverter.Services;

namespace XBRLConverter.Export
{
    /// <summary>
    /// Most properties read through to the wrapped context and throw NotSupportedException when
    /// set. XBRLInstance also writes through. TreeHypercube is stored only in this object, so
    /// ProcessExportToExcel can point it at each hypercube in turn. ZHeadersCount always reads 0
    /// and drops writes.
    /// </summary>
    public class TreeExcelXBRLConverterTreeSystemContext : IXBRLConverterContext
    {
        private IXBRLConverterContext ctx;
        private TreeItemHypercube treeHypercube;

        public TreeExcelXBRLConverterTreeSystemContext(IXBRLConverterContext ctx)
        {
            this.ctx = ctx;
        }

        public TableModel SelectedTable { get => ctx.SelectedTable; set => throw new NotSupportedException(); }
        public AxisZHeaderCombination SelectedZHeaders { get => ctx.SelectedZHeaders; set => throw new NotSupportedException(); }
        public IList<AxisZHeaderCombination> AllZHeaderCombinatons { get => ctx.AllZHeaderCombinatons; set => throw new NotSupportedException(); }
        public int ZHeadersCount { get => 0; set { } }
        public AspectTupleInstanceCreator TupleInstanceCreator { get => ctx.TupleInstanceCreator; set => throw new NotSupportedException(); }
        public TableFilter Filter { get => ctx.Filter; set => throw new NotSupportedException(); }
        public Taxonomy.Table.SModel StructuralTableModel { get => ctx.StructuralTableModel; set => throw new NotSupportedException(); }
        public XML.xbrl_org_2014_table_model.tableModel TableModel { get => ctx.TableModel; set => throw new NotSupportedException(); }
        public TableLinkbase TableLinkbaseModel { get => ctx.TableLinkbaseModel; set => throw new NotSupportedException(); }
        public Period DefInstantPeriod { get => ctx.DefInstantPeriod; set => throw new NotSupportedException(); }
        public Period DefDurationPeriod { get => ctx.DefDurationPeriod; set => throw new NotSupportedException(); }
        public Unit DefaultUnit { get => ctx.DefaultUnit; set => throw new NotSupportedException(); }
        public Entity DefEntity { get => ctx.DefEntity; set => throw new NotSupportedException(); }
        public string SchemaReferenceHref { get => ctx.SchemaReferenceHref; set => throw new NotSupportedException(); }

        public Instance.Instance XBRLInstance
        {
            get
            {
                return ctx.XBRLInstance;
            }
            set
            {
                ctx.XBRLInstance = value;
            }
        }

        public TreeItemHypercube TreeHypercube
        {
            get
            {
                return treeHypercube;
            }

            set
            {
                treeHypercube = value;
            }
        }
    }

    /// <summary>
    /// Starts as a passing check, with Result true and ResultDetails Ok, until a caller records
    /// otherwise.
    /// </summary>
    public class CheckCountOfLeafsRequest
    {
        public bool Result { get; set; }
        public CheckCountOfLeafsResult ResultDetails { get; set; }

        public CheckCountOfLeafsRequest()
        {
            Result = true;
            ResultDetails = CheckCountOfLeafsResult.Ok;
        }
    }

    /// <summary>
    /// Wraps one tree role for export, exposing its label, its role string and the hypercubes
    /// directly under it.
    /// </summary>
    public class ExcelPrDefRole
    {
        private TreeItemRole role;
        private List<TreeItemHypercube> hypercubes;

        public ExcelPrDefRole(TreeItemRole role)
        {
            this.role = role;
        }
        public string Label
        {
            get { return this.role.Label; }
        }
        public string Role
        {
            get { return this.role.Role; }
        }

        /// <summary>
        /// Built on first read from the role's direct children that are TreeItemHypercube, keeping
        /// their order, then cached, so children added to the role later do not appear here.
        /// </summary>
        public List<TreeItemHypercube> Hypercubes => hypercubes ?? (hypercubes = role.Children.Where(p => p is TreeItemHypercube).Select(p => p as TreeItemHypercube).ToList());
    }

    public class ExcelExporter
    {
        /// <summary>
        /// Returns the deepest level number reachable below item, where item itself sits at depth +
        /// 1. Concept nodes recurse into all their children, while any other node recurses only
        /// into its first child. Example: called with depth 1 on a hypercube whose first child is a
        /// concept with one leaf concept child, the hypercube gives 2, the concept 3 and the leaf
        /// 4, so 4 is returned. These numbers match the HierarchyLevels keys that
        /// ProcessTreeForExport uses, where the hypercube is level 2.
        /// </summary>
        private int GetMaxHierarchyDepth(TreeItem item, int depth = 0)
        {
            var result = depth + 1;
            
            List<TreeItem> children;

            if (item is TreeItemConcept)
            {
                children = item.Children;
            }
            else
            {
                children = new List<TreeItem>();

                if (item.Children.Count > 0)
                    children.Add(item.Children[0]);
            }

            foreach (var child in children)
            {
                var refDeph = GetMaxHierarchyDepth(child, depth + 1);
                if (refDeph > result)
                    result = refDeph;
            }

            return result;
        }

        /// <summary>
        /// Выгрузки в Excel
        /// </summary>
        public Task<ExportProcessResult> ProcessExportToExcel(IDataService _data, IDialogService _dialog, IDispatcherService _dispatcher, string exportFoledPath, List<ExcelPrDefRole> exportItemsIn, ExportToExcelMode exportMode, bool useFormat, int rowsMaxCount, bool IsFullExport, bool overwrite, CancellationToken token)
        {
            // Checked before the task is created, so a blank folder throws straight to the caller
            // instead of faulting the returned task.
            if (string.IsNullOrWhiteSpace(exportFoledPath))
                throw new ArgumentNullException("exportFoledPath");

            var result = new ExportProcessResult()
            {
                Result = ExportProcessResultType.Ok
            };

            // The export builds its own context wrapper, data service, tree model and tree, with
            // dummy mediator and cell sync services; exportContext is the object whose
            // TreeHypercube is switched for each hypercube below.
            var exportContext = new TreeExcelXBRLConverterTreeSystemContext(_data.Context);
            var exportDataService = new TreeExcelDataService(_data, exportContext);
            var exportMediator = new DummyMediator();
            var exportCellSyncService = new DummyCellSyncService();

            var exportTreeModel = new TreeExcelInformationProvider(new TreeInformationProvider(exportDataService, _dialog, exportMediator, _dispatcher, exportCellSyncService), exportDataService, _dialog, exportMediator, _dispatcher, exportCellSyncService);
            var exportTree = new Tree(exportTreeModel);

            // StartNew is not given the token, so the task always runs, and cancellation is seen
            // only through the checks inside it.
            return Task<ExportProcessResult>.Factory.StartNew(() =>
            {
                try
                {
                    if (!token.IsCancellationRequested)
                    {
                        var exportedReportsCount = 0;
                        Logger.Log.Info(string.Format("{0} {1} Начало выгрузки в MS Excel.", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString()));
                        var allTimer = Stopwatch.StartNew();

                        // Собираем все элементы, которые нужно выгрузить
                        var exportPrDefRoles = new List<ExcelPrDefRole>();
                        foreach (var role in exportTree.Roles)
                        {
                            // A role is kept when its Role string matches one in exportItemsIn
                            // and, unless IsFullExport is set, at least one of its hypercubes has
                            // facts in the loaded instance. Each kept role is rewrapped as a
                            // TreeItemRole of exportTreeModel.
                            if (exportItemsIn.Any(p => p.Role == role.Role) && (IsFullExport || role.Hypercubes.Any(p => Utility.GetFactsOfHypercube(_data.TaxonomyInfo.Taxonomy, _data.Package.XBRLInstance, p.Hypercube).Any())))
                            {
                                exportPrDefRoles.Add(new ExcelPrDefRole(new TreeItemRole(exportTreeModel, role)));
                            }
                        }
                        // Passed to every controller of this run, so file names taken by earlier
                        // reports are visible to later ones.
                        var allUsedFilenames = new HashSet<string>();
                        var exportPrDefRolesCount = exportPrDefRoles.Count;
                        for (int i = 0; i < exportPrDefRolesCount; i++)
                        {
                            var exportPrDefRole = exportPrDefRoles[i];
                            if (token.IsCancellationRequested) break;

                            for (int j = 0; j < exportPrDefRole.Hypercubes.Count; j++)
                            {
                                if (token.IsCancellationRequested) break;

                                // exportContext was handed to exportDataService at construction,
                                // and it is pointed at this hypercube before the depth is measured
                                // and the walk starts.
                                exportContext.TreeHypercube = exportPrDefRole.Hypercubes[j];

                                // Becomes HierarchyLevelsMaxCount, the highest level key the walk
                                // below can reach on the branches GetMaxHierarchyDepth follows.
                                var maxHierarchyDepth = GetMaxHierarchyDepth(exportPrDefRole.Hypercubes[j], 1);
                                // OtherContextPeriods skips the first one or two periods from
                                // GetPeriods: with periods [A, B, C, D] it gets [C, D] when an
                                // additional period is needed and [B, C, D] otherwise. In the
                                // second case CurrentAdditionalContextPeriod is null.
                                var exportSettings = new ExportToExcelSettings()
                                {
                                    ExportFolder = exportFoledPath,
                                    RowsMaxCount = rowsMaxCount,
                                    HierarchyLevelsMaxCount = maxHierarchyDepth,

                                    CurrentContextPeriod = _data.Package.CurrentContextPeriod,
                                    OtherContextPeriods = exportTreeModel.GetPeriods().Skip(_data.Package.IsAdditionalPeriodNeeded ? 2 : 1).Select(p => new ContextPeriod(p.StartDate, p.EndDate)).ToList(),
                                    CurrentAdditionalContextPeriod = _data.Package.IsAdditionalPeriodNeeded ? _data.Package.CurrentAdditionalContextPeriod : null,
                                    ExportRoleNameMaxLength = ExportToExcelController.GetExportRoleNameMaxLength(),
                                    UseFormat = useFormat,
                                    Overwrite = overwrite,
                                    OnReplaceForbiddenCharacters = XBRLConverter.Helpers.FileOperations.ReplaceForbiddenCharactersInFilename
                                };

                                Logger.Log.Info(string.Format("{0} {1} Начало запиcи в Excel отчета {2}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), exportPrDefRole.Label));
                                var reportTimer = Stopwatch.StartNew();

                                // Each hypercube gets its own controller. The using block disposes
                                // it after EndExport, and also when the loop breaks or an
                                // exception leaves the block.
                                using (var exportController = new ExportToExcelController(exportSettings, allUsedFilenames))
                                {
                                    // Открыть выгрузку 
                                    result = exportController.BeginExport(exportPrDefRole.Label, token);
                                    // A non-Ok BeginExport result skips the walk and, through the
                                    // check after the hypercube loop, stops the whole export with
                                    // that result.
                                    if (result.Result == ExportProcessResultType.Ok)
                                    {
                                        // Стартуем с корня
                                        var exportedRow = new ExportToExcelRow();
                                        // Level 1 is always the role label and level 2 the
                                        // hypercube; the tree walk adds the deeper levels.
                                        exportedRow.HierarchyLevels.Add(1, exportPrDefRole.Label); // Первый уровень — это имя роли
                                        exportedRow.HierarchyLevels.Add(2, exportPrDefRole.Hypercubes[j].Label);

                                        // Starts at levelCount 2, so the hypercube's children are
                                        // written as level 3.
                                        result = ProcessTreeForExport(_data.EnumFactory, exportPrDefRole.Hypercubes[j], exportController, exportedRow, 2, token);
                                        exportController.EndExport();

                                        // RowIndexChanged counts as success and is reset to Ok,
                                        // because the role loop below stops on anything other than
                                        // Ok.
                                        if (result.Result != ExportProcessResultType.Ok && result.Result != ExportProcessResultType.RowIndexChanged)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            result.Result = ExportProcessResultType.Ok;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                reportTimer.Stop();
                                Logger.Log.Info(string.Format("{0} {1} Окончание записи в Excel отчета {2}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), exportPrDefRole.Label));
                                Logger.Log.Info(string.Format("Длительность записи в Excel отчета {0}. {1} ", reportTimer.Elapsed.ToString(), exportPrDefRole.Label));

                                // Counted per hypercube written, not per role; a break above skips
                                // it.
                                exportedReportsCount++;   
                            }

                            // Stops further roles after a failed BeginExport or walk; a Cancel
                            // coming from the walk also ends the export here.
                            if (result.Result != ExportProcessResultType.Ok) break;
                        }

                        allTimer.Stop();
                        Logger.Log.Info(string.Format("{0} {1} Окончание выгрузки в MS Excel.", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString()));
                        Logger.Log.Info(string.Format("Полная длительность выгрузки в MS Excel: {0} ", allTimer.Elapsed.ToString()));

                        // Cancellation overrides whatever the last report returned. A result that
                        // is neither Ok nor cancelled keeps whatever message it already carries.
                        if (token.IsCancellationRequested)
                        {
                            result.Result = ExportProcessResultType.Cancel;
                            result.Message = "Выгрузка отменена.";
                        }
                        else if (result.Result == ExportProcessResultType.Ok)
                        {
                            // Ok with zero reports happens when no requested role passed the
                            // filter or when the kept roles had no hypercubes.
                            if (exportedReportsCount == 0)
                                result.Message = "Не выгружено ни одного отчета.";
                            else
                                result.Message = "Выгрузка завершена.";
                        }
                    }
                    else
                    {
                        result.Result = ExportProcessResultType.Cancel;
                        result.Message = "Отмена выгрузки";
                    }
                }
                catch (ExportToExcelErrorWhenDeletingFileException)
                {
                    // These two file exceptions are rethrown, so the returned task faults with
                    // them and the caller gets the file name they carry. Every other exception is
                    // logged and becomes an Error result.
                    throw;
                }
                catch (ExportToExcelFileExistsException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(string.Format("Ошибка в процессе выполнения выгрузки в Excel: {0} {1}", ex.Message, ex.Source));
                    result.Result = ExportProcessResultType.Error;
                    result.Message = string.Format("{0}_{1}", "Error", "Произошла ошибка в процессе выполнения выгрузки в Excel. Детали в файле лога.");
                }

                Logger.Log.Info(string.Format("RETURNING from ProcessExportToExcel"));
                return result;
            });
        }

        /// <summary>
        /// Depth-first walk that writes one row per exportable concept and returns the first
        /// non-success result, stopping the walk there. targetExportedRow is a single object shared
        /// by the whole walk: Index counts written rows, Fact is replaced for each row, and
        /// HierarchyLevels holds exactly the labels on the path from the role to the current node.
        /// Each visited node is disposed once its subtree is done.
        /// </summary>
        private ExportProcessResult ProcessTreeForExport(IEnumItemsFactory enumFactory, TreeItem node, ExportToExcelController exportController, ExportToExcelRow targetExportedRow, int levelCount, CancellationToken token)
        {
            var processResult = new ExportProcessResult() { Result = ExportProcessResultType.Ok };

            // A cancel seen on entry blocks both this node's row and its children, but the node is
            // still disposed in finally.
            if (token.IsCancellationRequested)
            {
                processResult.Result = ExportProcessResultType.Cancel;
            }

            try
            {
                var conceptItem = node as TreeItemConcept;
                if (conceptItem != null)
                {
                    // A row is written only for a non-abstract concept that has at least one value
                    // whose first value is editable, and only if no cancel was seen on entry.
                    if (!conceptItem.Concept.Abstract
                        && conceptItem.Values.Length > 0
                        && conceptItem.Values[0].Editable
                        && (processResult.Result == ExportProcessResultType.Ok || processResult.Result == ExportProcessResultType.RowIndexChanged))
                    {
                        // Теперь выгружаем item
                        if (exportController != null)
                        {
                            // Incremented before the call, so with Index starting at 0 on a new
                            // row, the first written row gets 1.
                            targetExportedRow.Index++;

                            targetExportedRow.Fact = new TreeItemExportAdapter(node, enumFactory);

                            var exportResult = exportController.ProcessExport(exportController.CurrentExportKey, targetExportedRow, token);
                            switch (exportResult.Result)
                            {
                                case ExportProcessResultType.RowIndexChanged:
                                    // When the controller reports RowIndexChanged, the walk adopts
                                    // its RowIndex, so the next row continues from that index plus
                                    // one, and the result is turned into Ok.
                                    targetExportedRow.Index = exportResult.RowIndex;
                                    exportResult.Result = ExportProcessResultType.Ok;
                                    break;
                                default:
                                    break;
                            }
                            processResult = exportResult;
                        }
                    }
                }

                // Children are visited only while the result is still a success; a failed or
                // cancelled row ends the walk at this node.
                if (node.Children != null && node.Children.Count > 0 && (processResult.Result == ExportProcessResultType.Ok || processResult.Result == ExportProcessResultType.RowIndexChanged))
                {
                    // The child count is read once, before the loop starts.
                    for (int count = node.Children.Count, ns = 0; ns < count; ns++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            processResult.Result = ExportProcessResultType.Cancel;
                            break;
                        }

                        var child = node.Children[ns];

                        // Рекурсивный вызов дочерних элементов
                        int currLevelIndex = levelCount + 1;
                        // Adding the child's label before the recursion and removing it afterwards
                        // keeps one entry per level. Dictionary.Add would throw if a sibling's key
                        // were still present.
                        targetExportedRow.HierarchyLevels.Add(currLevelIndex, child.Label);
                        processResult = ProcessTreeForExport(enumFactory, child, exportController, targetExportedRow, levelCount + 1, token);
                        targetExportedRow.HierarchyLevels.Remove(currLevelIndex);

                        if (processResult.Result != ExportProcessResultType.Ok && processResult.Result != ExportProcessResultType.RowIndexChanged)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including cancel, an early break or an exception, so each
                // node entered is disposed after its children.
                node.Dispose();
            }

            return processResult;
        }
    }
}
