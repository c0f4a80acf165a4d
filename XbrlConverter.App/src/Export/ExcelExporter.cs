/*
 * Exports the chosen report roles of the loaded package to Excel on a background task, with one
 * controller per hypercube. ProcessExportToExcel builds a tree around its own export context. It
 * keeps the requested roles, or only those with facts when the export is not full. For each
 * hypercube it sets the shared context, sizes the hierarchy with GetMaxHierarchyDepth, opens an
 * ExportToExcelController and walks the subtree with ProcessTreeForExport. That walk reuses one
 * ExportToExcelRow, pushing and popping level labels and advancing its Index for each exported
 * fact. Any result other than Ok stops the remaining hypercubes and roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using XbrlConverter.App.Helpers;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;

namespace XbrlConverter.Export
{
    /// <summary>
    /// Wraps a TreeItemRole, passing Label and Role through and listing the role's direct children
    /// that are hypercubes.
    /// </summary>
    public class ExcelPrDefRole
    {
        private TreeItemRole role;
        private List<TreeItemHypercube> hypercubes;

        public ExcelPrDefRole(TreeItemRole role)
        {
            this.role = role;
        }

        public string Label { get => role.Label; }

        public string Role { get => role.Role; }

        public List<TreeItemHypercube> Hypercubes
        {
            // Built on the first read and cached, so children added to the role afterwards do not
            // appear in this list.
            get => hypercubes ??= role.Children.Where(p => p is TreeItemHypercube).Select(p => p as TreeItemHypercube).ToList();
        }

    }

    public class ExcelExporter
    {
        /// <summary>
        /// Returns the deepest level below item, with item itself counting as depth + 1. Concept
        /// nodes are followed through all their children, any other node only through its first
        /// child. Called with a childless hypercube at depth 1 it returns 2, the level number the
        /// hypercube gets in HierarchyLevels. A hypercube whose first child is a concept holding
        /// leaf concepts returns 4, matching the levels 3 and 4 that the walk gives those nodes.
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
                {
                    children.Add(item.Children[0]);
                }
            }
            foreach (var child in children)
            {
                var maxIndexOfChildItem = GetMaxHierarchyDepth(child, depth + 1);
                if (maxIndexOfChildItem > result)
                {
                    result = maxIndexOfChildItem;
                }
            }

            return result;
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The folder check and the tree setup run on the calling thread, where a null, empty or
        /// whitespace folder throws at once. The export itself runs in the returned task. The
        /// task's result carries Ok, Cancel or Error with a message. The two file exceptions fault
        /// the task instead.
        /// </summary>
        public Task<ExportProcessResult> ProcessExportToExcel(IDataService _data, IDialogService _dialog, IDispatcherService _dispatcher,
            string exportFoledPath, List<ExcelPrDefRole> exportItemsIn, ExportToExcelMode exportMode, bool useFormat, int rowsMaxCount,
            bool IsFullExport, bool overwrite, CancellationToken token)
            {
            if (string.IsNullOrWhiteSpace(exportFoledPath))
                throw new ArgumentNullException(nameof(exportFoledPath));
            var result = new ExportProcessResult() { Result = ExportProcessResultType.Ok };
            // This exportContext object is the one handed to TreeExcelDataService, and its
            // TreeHypercube is set for each hypercube below.
            var exportContext = new TreeExcelXBRLConverterTreeSystemContext(_data.Context);
            var dataService = new TreeExcelDataService(_data, exportContext);
            var dummySync = new DummyCellSyncService();
            var tip = new TreeExcelInformationProvider(new TreeInformationProvider(dataService, _dialog, _dispatcher, dummySync), dataService, _dialog, dummySync);
            var exportTree = new Tree(tip);

            // The token is only polled inside the body and is not passed to StartNew, so even a
            // token cancelled early still starts the task, which then reports Cancel.
            return Task<ExportProcessResult>.Factory.StartNew(() =>
            {
                try
                {
                    if (!token.IsCancellationRequested)
                    {
                        // Counts the hypercubes whose export finished Ok, because a break inside
                        // the using block skips the increment. A count of zero yields the
                        // nothing-exported message.
                        int countRows = 0;
                        log.Info($"{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()} Начало выгрузки в MS Excel.");
                        var sw = System.Diagnostics.Stopwatch.StartNew();

                        List<ExcelPrDefRole> exportItems = new();
                        // выбираем пользовательские отчеты с типизированными размерными осями
                        foreach (var currentRole in exportTree.Roles)
                        {
                            // Roles are matched to the requested ones by their Role string alone.
                            // What gets exported is a new wrapper over the role from tip's tree,
                            // not the object that was passed in.
                            if (exportItemsIn.Any(p => p.Role == currentRole.Role))
                            {
                                // Unless the export is full, a role is kept only when
                                // GetFactsOfHypercube finds a fact in the instance for at least
                                // one of its hypercubes. A role with no hypercubes is then
                                // dropped.
                                if (IsFullExport || currentRole.Hypercubes.Any(p => _data.TaxonomyInfo.Taxonomy.
                                                         GetFactsOfHypercube(_data.Package.XBRLInstance, p.Hypercube).Any()))
                                    exportItems.Add(new ExcelPrDefRole(new TreeItemRole(tip, currentRole)));
                            }
                        }

                        // One set, handed to every controller created in this run.
                        HashSet<string> generatedSheets = new();

                        for (int i = 0; i < exportItems.Count; i++)
                        {
                            var exportItem = exportItems[i];

                            if (token.IsCancellationRequested)
                                break;

                            for (int j = 0; j < exportItem.Hypercubes.Count; j++)
                            {
                                if (token.IsCancellationRequested)
                                    break;

                                // Set before the controller and the walk run, since this is the
                                // context given to the tree's data service.
                                exportContext.TreeHypercube = exportItem.Hypercubes[j];

                                // The hypercube is the subtree that is measured here and walked
                                // below, one level under the section label.
                                var maxIndexOfChildItem = GetMaxHierarchyDepth(exportItem.Hypercubes[j], 1);
                                // OtherContextPeriods drops the first period from tip, or the
                                // first two when IsAdditionalPeriodNeeded. With periods P0..P3 it
                                // keeps P1..P3, or P2..P3. CurrentAdditionalContextPeriod is null
                                // when no additional period is needed.
                                var controllerParams = new ExportToExcelSettings()
                                {
                                    ExportFolder = exportFoledPath,
                                    RowsMaxCount = rowsMaxCount,
                                    HierarchyLevelsMaxCount = maxIndexOfChildItem,
                                    CurrentContextPeriod = _data.Package.CurrentContextPeriod,
                                    OtherContextPeriods = tip.GetPeriods().Skip(_data.Package.IsAdditionalPeriodNeeded ? 2 : 1).Select(p => new ContextPeriod(p.StartDate, p.EndDate)).ToList(),
                                    CurrentAdditionalContextPeriod = (_data.Package.IsAdditionalPeriodNeeded ? _data.Package.CurrentAdditionalContextPeriod : null),
                                    ExportRoleNameMaxLength = ExportToExcelController.GetExportRoleNameMaxLength(),
                                    UseFormat = useFormat,
                                    Overwrite = overwrite,
                                    OnReplaceForbiddenCharacters = FileOperations.ReplaceForbiddenCharactersInFilename
                                };

                                log.Info($"{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()} Начало запиcи в Excel отчета {exportItem.Label}");
                                var swInner = System.Diagnostics.Stopwatch.StartNew();

                                // A new controller is created and disposed for each hypercube, and
                                // all of them receive the same generatedSheets set.
                                using (var ctrl = new ExportToExcelController(controllerParams, generatedSheets))
                                {
                                    // A non-Ok result from BeginExport or the walk ends this
                                    // role's hypercube loop and then the role loop.
                                    result = ctrl.BeginExport(exportItem.Label, token);
                                    if (result.Result == ExportProcessResultType.Ok)
                                    {
                                        // One row object serves the whole hypercube, and
                                        // ProcessTreeForExport changes its Index, Fact and deeper
                                        // levels in place.
                                        ExportToExcelRow exportedRow = new ExportToExcelRow();
                                        // Level 1 is the section label and level 2 the hypercube.
                                        // The walk adds the deeper levels.
                                        exportedRow.HierarchyLevels.Add(1, exportItem.Label);
                                        exportedRow.HierarchyLevels.Add(2, exportItem.Hypercubes[j].Label);
                                        result = ProcessTreeForExport(_data.EnumFactory, exportItem.Hypercubes[j], ctrl,
                                                                            exportedRow, 2, token);
                                        // Runs whenever BeginExport succeeded, even if the walk
                                        // failed or was cancelled.
                                        ctrl.EndExport();
                                        // RowIndexChanged is folded into Ok, so the outer checks
                                        // treat it as success.
                                        if (result.Result == ExportProcessResultType.Ok || result.Result == ExportProcessResultType.RowIndexChanged)
                                        {
                                            result.Result = ExportProcessResultType.Ok;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                // A break above skips this, so a failed hypercube is neither
                                // logged as finished nor counted.
                                swInner.Stop();
                                log.Info($"{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()} Окончание записи в Excel отчета {exportItem.Label}");
                                log.Info($"Длительность записи в Excel отчета {swInner.Elapsed.ToString()}. {exportItem.Label} ");
                                countRows++;
                            }

                            if (result.Result != ExportProcessResultType.Ok) break;
                        }

                        sw.Stop();
                        log.Info($"{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()} Окончание выгрузки в MS Excel.");
                        log.Info($"Полная длительность выгрузки в MS Excel: {sw.Elapsed.ToString()} ");

                        // Cancellation overrides any earlier result, including Error, and replaces
                        // its message.
                        if (token.IsCancellationRequested)
                        {
                            result.Result = ExportProcessResultType.Cancel;
                            result.Message = "Выгрузка отменена.";
                        }
                        else
                        if (result.Result == ExportProcessResultType.Ok)
                        {
                            if (countRows == 0)
                            {
                                result.Message = "Не выгружено ни одного отчета.";
                            }
                            else
                            {
                                result.Message = "Выгрузка завершена.";
                            }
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
                    // Both file exceptions are rethrown so that they fault the returned task.
                    // Every other exception is logged and turned into an Error result whose
                    // message starts with the enum name followed by an underscore.
                    throw;
                }
                catch (ExportToExcelFileExistsException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    log.Error($"Ошибка в процессе выполнения выгрузки в Excel: {e.Message} {e.Source}");

                    result.Result = ExportProcessResultType.Error;
                    result.Message = $"{nameof(ExportProcessResultType.Error)}_" +
                                     $"Произошла ошибка в процессе выполнения выгрузки в Excel. Детали в файле лога.";
                }
                log.Info("RETURNING from ProcessExportToExcel");
                return result;
            }); // do in background
        }

        /// <summary>
        /// Обработка дерева для выгрузки, result = true, если результат обработки положительный
        /// </summary>
        private ExportProcessResult ProcessTreeForExport(IEnumItemsFactory enumFactory, TreeItem node, 
            ExportToExcelController exportController, ExportToExcelRow targetExportedRow, int levelCount, CancellationToken token)
        {
            // Walks depth first. A node first exports itself if it is a non-abstract concept whose
            // first value is editable. It then recurses into its children at levelCount + 1 while
            // the result stays Ok. The first non-Ok result from any descendant is passed back up
            // unchanged.
            ExportProcessResult result = new ExportProcessResult() { Result = ExportProcessResultType.Ok };
            // With a cancelled token the node exports nothing and skips its children, but it is
            // still disposed.
            if (token.IsCancellationRequested)
            {
                result.Result = ExportProcessResultType.Cancel;
            }
            try
            {
                // Abstract concepts and non-concept nodes produce no row, but their labels, added
                // by the parent, stay in HierarchyLevels while their descendants are exported.
                if (node is TreeItemConcept && !(node as TreeItemConcept).Concept.Abstract)
                {
                    // Only the first value's Editable flag decides, and a concept with no values
                    // is skipped.
                    if ((node as TreeItemConcept).Values.Length > 0 && (node as TreeItemConcept).Values[0].Editable)
                    {
                        if (result.Result == ExportProcessResultType.Ok || result.Result == ExportProcessResultType.RowIndexChanged)
                        {
                            if (exportController != null)
                            {
                                // Index is shared across the whole hypercube, so starting from 0
                                // three exported facts get 1, 2 and 3, whatever branches they sit
                                // in.
                                ++(targetExportedRow.Index);
                                targetExportedRow.Fact = new TreeItemExportAdapter(node, enumFactory);
                                var ceResult = exportController.ProcessExport(exportController.CurrentExportKey, targetExportedRow, token);
                                switch (ceResult.Result)
                                {
                                    case ExportProcessResultType.Ok:
                                        break;
                                    case ExportProcessResultType.RowIndexChanged:
                                        // The controller moved to another row, so its RowIndex
                                        // becomes the base for the next increment and the result
                                        // is reported as Ok.
                                        targetExportedRow.Index = ceResult.RowIndex;
                                        ceResult.Result = ExportProcessResultType.Ok;
                                        break;
                                    case ExportProcessResultType.Error:
                                        break;
                                    case ExportProcessResultType.Cancel:
                                        break;
                                    case ExportProcessResultType.NotInProgress:
                                        break;
                                    default:
                                        break;
                                }
                                // Error, Cancel, NotInProgress and any other value pass through
                                // unchanged and keep the children from being walked.
                                result = ceResult;
                            }
                        }
                    }
                }

                if (node.Children is not null && node.Children.Count > 0)
                {
                    if (result.Result == ExportProcessResultType.Ok || result.Result == ExportProcessResultType.RowIndexChanged)
                    {
                        var nChild = node.Children.Count;
                        for (int i = 0; i < nChild; i++)
                        {
                            if (token.IsCancellationRequested)
                            {
                                result.Result = ExportProcessResultType.Cancel;
                                break;
                            }

                            var child = node.Children[i];

                            var levelNumber = levelCount + 1;
                            // The key levelCount + 1 holds this child's label only while its
                            // subtree is walked. Removing it afterwards frees the key for the next
                            // sibling; with levelCount 2, each child in turn takes key 3.
                            targetExportedRow.HierarchyLevels.Add(levelNumber, child.Label);
                            result = ProcessTreeForExport(enumFactory, child, exportController, targetExportedRow, levelCount + 1, token);
                            targetExportedRow.HierarchyLevels.Remove(levelNumber);

                            if (result.Result != ExportProcessResultType.Ok && result.Result != ExportProcessResultType.RowIndexChanged)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Each visited node is disposed once its subtree is done, even when an exception
                // escapes. This includes the hypercube passed in from ProcessExportToExcel.
                node.Dispose();
            }
            return result;
        }

    }

}
