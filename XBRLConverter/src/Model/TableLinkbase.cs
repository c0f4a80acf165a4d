/*
 * Builds a two-dimensional grid of header and value cells from a table model's X, Y and Z header
 * definitions and serves it to a Telerik grid view. Init sizes the grid from the header sets.
 * FillTable then fills the left corner, the X headers, the Y headers and the value cells in that
 * order, and can insert an extra R/C code row and column, after which the size fields describe the
 * enlarged grid. GetXHeaders and GetTableRows turn the built grid into column definitions and row
 * objects whose Values index is the column index. Search, clearing and empty-slice elimination
 * walk the same grid and expect FillTable to have run first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using Telerik.Windows.Controls;
using XBRLConverter.Log;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.XML.mo_2014_COREF;
using XBRLConverter.XML.xbrl_org_2014_table;
using XBRLConverter.XML.xbrl_org_2014_table_model;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Cells are addressed tab[x, y] with x the column and y the row; columns 0..headerYDepth-1
    /// hold Y headers, rows 0..headerXDepth-1 hold X headers, and the remaining block is the body
    /// of value cells.
    /// </summary>
    public class TableLinkbase
    {
        /// <summary>
        /// Column count of tab (first index): Y-header columns plus the X-header span, plus one
        /// when an R/C column was inserted.
        /// </summary>
        private int tableLengthX = 0;
        /// <summary>
        /// Row count of tab (second index): X-header rows plus the Y-header span, plus one when an
        /// R/C row was inserted.
        /// </summary>
        private int tableLengthY = 0;

        /// <summary>
        /// Number of X-header rows; Init forces at least 1, and FillTable adds 1 when X R/C codes
        /// exist.
        /// </summary>
        private int headerXDepth = 0;
        /// <summary>
        /// Number of Y-header columns, with the same minimum of 1 and the same R/C increment as the
        /// X depth.
        /// </summary>
        private int headerYDepth = 0;
        /// <summary>
        /// Z depth has no minimum; 0 means the table has no Z header rows, which lets FillTable
        /// keep body cells editable without a Z selection.
        /// </summary>
        private int headerZDepth = 0;

        /// <summary>
        /// The span is summed over the first header row only, each cell counting its parsed span or
        /// 1.
        /// </summary>
        private int headerXSpan = 0;// колличество ячеек в заголовке
        private int headerYSpan = 0;
        private int headerZSpan = 0;

        /// <summary>
        /// Set at the end of FillTable and never cleared here; most readers return early, or return
        /// null, while it is false.
        /// </summary>
        private bool isTableBuilt = false;
        /// <summary>
        /// The open-node, eliminate and R/C flags are only ever set to true in this class, so after
        /// a rebuild they still reflect any earlier build.
        /// </summary>
        private bool hasOpenNodesX = false;
        private bool hasOpenNodesY = false;
        /// <summary>
        /// The eliminate flags mark open aspect nodes that are neither empty nodes nor for data
        /// entry; EliminateEmptySlices scans an axis only when its flag is set.
        /// </summary>
        private bool hasNodesToEliminateY = false;
        private bool hasNodesToEliminateX = false;
        /// <summary>
        /// Set only when a header's own labels carry an R/C code; codes inherited from a parent do
        /// not set it.
        /// </summary>
        private bool hasRcCodesX = false;
        private bool hasRcCodesY = false;

        private SModel sm;

        //tm: таблица, размер которой известен
        private tableModel tm;

        //Для фабрики элементов
        private ITableCellsFactory cellsFactory;


        //таблица
        private ITableCell[,] tab = null;

        #region PROPERTIES

        /// <summary>
        /// All size properties report the grid after R/C insertion once FillTable has run, and the
        /// raw header sizes before that.
        /// </summary>
        public int TableLengthX
        {
            get { return tableLengthX; }
        }

        public int TableLengthY
        {
            get { return tableLengthY; }
        }

        public int HeaderXDepth
        {
            get { return headerXDepth; }
        }

        public int HeaderYDepth
        {
            get { return headerYDepth; }
        }

        public int HeaderZDepth
        {
            get { return headerZDepth; }
        }

        public int HeaderXSpan
        {
            get { return headerXSpan; }
        }

        public int HeaderYSpan
        {
            get { return headerYSpan; }
        }

        public int HeaderZSpan
        {
            get { return headerZSpan; }
        }

        public bool IsTableBuilt
        {
            get { return isTableBuilt; }
        }

        public bool HasOpenNodesX
        {
            get { return hasOpenNodesX; }
        }

        public bool HasOpenNodesY
        {
            get { return hasOpenNodesY; }
        }

        public bool HasRcCodesX
        {
            get { return hasRcCodesX; }
        }

        public bool HasRcCodesY
        {
            get { return hasRcCodesY; }
        }



        #endregion


        #region CONSTRUCT, INIT


        /// <summary>
        /// Init runs here so the size properties are usable before FillTable; tab stays null until
        /// FillTable is called.
        /// </summary>
        public TableLinkbase(tableModel tmodel, ITableCellsFactory cellsFactory)
        {
            tm = tmodel;
            this.cellsFactory = cellsFactory;
            Init();

        }

        /// <summary>
        /// Recomputes every size from tm, which also undoes the R/C increments of a previous
        /// FillTable. Example: an X header with 2 rows whose first row has spans 2 and 1, and a Y
        /// header with one level of 4 cells, give headerXDepth 2, headerXSpan 3, headerYDepth 1 and
        /// headerYSpan 4. The grid is then 1 + 3 = 4 columns by 2 + 4 = 6 rows.
        /// </summary>
        private void Init()
        {
            GetAxisSize(axistype.x, out headerXDepth, out headerXSpan);
            // A missing X header still reserves one header row, so the leaf-row index headerXDepth
            // - 1 used throughout stays at least 0.
            if (headerXDepth == 0) headerXDepth = 1;

            GetAxisSize(axistype.y, out headerYDepth, out headerYSpan);
            if (headerYDepth == 0) headerYDepth = 1; //если у таблицы не определени header по y

            // The Z sizes do not enter the grid dimensions below.
            GetAxisSize(axistype.z, out headerZDepth, out headerZSpan);

            tableLengthX = headerYDepth + headerXSpan;
            tableLengthY = headerXDepth + headerYSpan; // +тело таблицы

        }

        /// <summary>
        /// Reads only tableSet[0].table[0] and the first group of each header set. Depth is the
        /// number of header rows in that group, and span is the sum of the first row's cell spans.
        /// With several header sets on the same axis, depth is taken from the last one while span
        /// keeps adding up across them.
        /// </summary>
        public void GetAxisSize(axistype axis, out int headerDepth, out int headerSpan)
        {
            headerDepth = 0;
            headerSpan = 0;

            foreach (var item in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
            {
                headerstype h = (headerstype)item;

                if (h.axis == axis)
                {
                    headerDepth = 0;
                    // A header set without header rows adds nothing to the span.
                    if (h.group[0].header != null)
                    {
                        headerDepth = h.group[0].header.Length;

                        foreach (var headerCelltype in h.group[0].header[0].cell)
                        {
                            int headerSpanInCell = 1;
                            if (!Int32.TryParse(headerCelltype.span, out headerSpanInCell)) //span может отсутствовать
                                headerSpanInCell = 1;

                            // Example: first-row cells with spans "2", none and an unparsable text
                            // add 2 + 1 + 1 = 4.
                            headerSpan = headerSpan + headerSpanInCell;
                        }
                    }
                }
            }
        }

        #endregion




        /// <summary>
        /// Таблица целиком
        /// </summary>
        public ITableCell[,] Tab
        {
            // Null before the first FillTable and right after DisposeCells; indexed [column, row].
            get { return tab; }
        }


        /// <summary>
        /// Построение таблицы
        /// </summary>
        public void FillTable(AxisZHeaderCombination selectedZ)
        {
            // DisposeCells is not awaited. It captures the old array and the current lengths and
            // sets tab to null before its first await, so it must run before Init changes the
            // lengths, and its background disposal never touches the new array.
            DisposeCells();
            // Init restores the raw sizes, since a previous build may have grown them for R/C
            // codes.
            Init();
            //Инициализация элементов массива
            tab = new ITableCell[tableLengthX, tableLengthY];
            // Left-corner block: columns 0..headerYDepth-1 by rows 0..headerXDepth-1, each cell
            // parented to the one above it.
            for (int x = 0; x < headerYDepth; x++)
            {
                for (int y = 0; y < headerXDepth; y++)
                {
                    ITableCellHeader tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderLeftCorner);
                    tabHeaderCell.Name = $"c_{x}_{y}"; //Указать Id для ячейки
                    //LeftCorner считать IsLeaf, так как в leftCorner хранятся атрибуты ChildNodeOpenAspectnameX и Y, которые определяют строку и столбец, где находятся плюсики
                    if (x == headerYDepth - 1 || y == headerXDepth - 1) tabHeaderCell.IsLeaf = true;


                    tab[x, y] = tabHeaderCell;

                    if (x == 0 && y == headerXDepth - 1)//ячейка находится в самом уровне LeftCorner
                    {
                        // Takes the first Y header set with a non-blank childNodeOpenAspectName,
                        // then the first such X set. The generic name falls back to the X value
                        // when Y has none. Only cell (0, headerXDepth - 1) carries these names.
                        var h = tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype && ((headerstype)p).axis == axistype.y && !string.IsNullOrWhiteSpace(((headerstype)p).childNodeOpenAspectName)).FirstOrDefault() as headerstype;
                        tabHeaderCell.ChildNodeOpenAspectName = h?.childNodeOpenAspectName;
                        tabHeaderCell.ChildNodeOpenAspectNameY = h?.childNodeOpenAspectName;

                        var h3 = tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype && ((headerstype)p).axis == axistype.x && !string.IsNullOrWhiteSpace(((headerstype)p).childNodeOpenAspectName)).FirstOrDefault() as headerstype;
                        tabHeaderCell.ChildNodeOpenAspectNameX = h3?.childNodeOpenAspectName;

                        if (string.IsNullOrEmpty(tabHeaderCell.ChildNodeOpenAspectName))
                        {
                            tabHeaderCell.ChildNodeOpenAspectName = h3?.childNodeOpenAspectName;
                        }


                    }

                    if (y > 0) tabHeaderCell.Parent = tab[x, y - 1] as ITableCellHeader;
                }
            }


            // X headers: header row num fills tab[i, num], starting at column headerYDepth and
            // moving right by each cell's span, so a cell with span 2 occupies two columns as the
            // same object. Example with headerYDepth 1: spans 2 and 1 put the first cell in
            // columns 1 and 2 and the second in column 3.
            foreach (var item in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
            {
                headerstype h = (headerstype)item;

                if (h.axis == axistype.x)
                {
                    for (int j = headerXDepth, num = 0; num < j; ++num)
                    {
                        int i = headerYDepth;
                        int cellsLength = 0;
                        // Without header rows the set places nothing, and those X-header slots
                        // stay null.
                        if (h.group[0].header != null)
                            cellsLength = h.group[0].header[num].cell.Length;
                        for (int numh = 0; numh < cellsLength; ++numh)
                        {
                            var bf = h.group[0].header[num].cell[numh];
                            ITableCellHeader tabHeaderCell = null as ITableCellHeader;
                            tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderX);
                            // Rollup cells get no label text; other cells join their role-less
                            // labels.
                            if (bf.rollup) tabHeaderCell.Rollup = true; else tabHeaderCell.Value = GetLabels(bf.label);
                            tabHeaderCell.Name = $"c_{i}_{num}"; //Указать Id для ячейки

                            // OpenNodeConstraints keeps only the cell's own constraints, copied
                            // before the inherited ones are merged in below.
                            tabHeaderCell.Constraints = bf.constraint?.ToList() ?? new List<constrainttype>();
                            tabHeaderCell.OpenNodeConstraints = new List<constrainttype>(tabHeaderCell.Constraints);
                            tabHeaderCell.ChildNodeOpenAspectName = bf.childNodeOpenAspectName;
                            tabHeaderCell.NodeOpenAspectName = bf.nodeOpenAspectName;
                            tabHeaderCell.IdOpenAspectNode = bf.idOpenAspectNode;
                            tabHeaderCell.EmptyNode = bf.emptyNode;
                            tabHeaderCell.ForDataEntry = bf.forDataEntry;
                            
                            hasOpenNodesX = hasOpenNodesX || tabHeaderCell.IsOpenAspectNode;

                            hasNodesToEliminateX = hasNodesToEliminateX || (tabHeaderCell.IsOpenAspectNode && !tabHeaderCell.EmptyNode && !tabHeaderCell.ForDataEntry);
                            // Merging with the cell above (same starting column, previous row)
                            // makes each cell's Constraints the union along its path from the top
                            // row, so the leaf row holds the full set that the body cells read.
                            if (num > 0 && tab[i, num - 1].Constraints != null)
                                if (tabHeaderCell.Constraints != null)
                                    tabHeaderCell.Constraints = tab[i, num - 1].Constraints.Union(tabHeaderCell.Constraints).ToList();
                                else
                                    tabHeaderCell.Constraints = tab[i, num - 1].Constraints;

                            //Заполнить RcCode
                            tabHeaderCell.RcCode = GetRcCodeLabels(bf.label);
                            if (!string.IsNullOrEmpty(tabHeaderCell.RcCode)) hasRcCodesX = true;
                            // A cell without its own R/C code inherits the one above, so leaves
                            // under a coded parent carry the parent's code.
                            if (num > 0 && string.IsNullOrEmpty(tabHeaderCell.RcCode))
                            {
                                ITableCellHeader p = tab[i, num - 1] as ITableCellHeader;
                                if ((p != null) && (!string.IsNullOrEmpty(p.RcCode)))
                                    tabHeaderCell.RcCode = p.RcCode;
                            }
                            //заполнить TagSelectors
                            if (num > 0 && tab[i, num - 1] is ITableCellHeader itch && itch.TagSelectors != null)
                                tabHeaderCell.TagSelectors = new List<string>(itch.TagSelectors);

                            // The inherited selector list is a copy, not the parent's list, and
                            // the cell's own selector is appended only once, so each leaf lists
                            // the distinct selectors along its path.
                            if (bf.tagSelector != null)
                            {
                                tabHeaderCell.TagSelector = bf.tagSelector;
                                if (tabHeaderCell.TagSelectors == null)
                                    tabHeaderCell.TagSelectors = new List<string>();

                                if (!tabHeaderCell.TagSelectors.Contains(bf.tagSelector))
                                    tabHeaderCell.TagSelectors.Add(bf.tagSelector);
                            }

                            // The parent is whatever occupies the slot above the cell's starting
                            // column.
                            if (num > 0) tabHeaderCell.Parent = tab[i, num - 1] as ITableCellHeader;

                            // Only the last header row is marked leaf; the value cells and the R/C
                            // row read that row.
                            if (num == j - 1) tabHeaderCell.IsLeaf = true;

                            // The span defaults to 1 when it is missing or unparsable; a span of 0
                            // or less places nothing and does not advance i.
                            int span = 1;
                            if (!Int32.TryParse(bf.span, out span)) span = 1;
                            for (int s = 0; s < span; s++)
                            {
                                tab[i, num] = tabHeaderCell;
                                i = i + 1;
                            }
                        }
                    }

                }
            }


            // The Y headers mirror the X pass with the axes swapped: header level num is a column,
            // rows start at headerXDepth and advance by span, and the parent is the cell to the
            // left, tab[num - 1, i].
            foreach (var item in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
            {
                headerstype h = (headerstype)item;

                if (h.axis == axistype.y)
                {
                    for (int j = headerYDepth, num = 0; num < j; ++num)
                    {
                        int i = headerXDepth;
                        int cellsLength = 0;
                        if (h.group[0].header != null)
                            cellsLength = h.group[0].header[num].cell.Length;
                        for (int numh = 0; numh < cellsLength; ++numh)
                        {
                            var bf = h.group[0].header[num].cell[numh];
                            ITableCellHeader tabHeaderCell = null as ITableCellHeader;
                            tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderY);
                            if (bf.rollup) tabHeaderCell.Rollup = true; else tabHeaderCell.Value = GetLabels(bf.label);
                            // Names keep the column-first order of the X pass, c_{column}_{row}.
                            tabHeaderCell.Name = $"c_{num}_{i}"; //Указать Id для ячейки

                            tabHeaderCell.Constraints = bf.constraint?.ToList() ?? new List<constrainttype>();
                            tabHeaderCell.OpenNodeConstraints = new List<constrainttype>(tabHeaderCell.Constraints);
                            tabHeaderCell.ChildNodeOpenAspectName = bf.childNodeOpenAspectName;
                            tabHeaderCell.NodeOpenAspectName = bf.nodeOpenAspectName;
                            tabHeaderCell.IdOpenAspectNode = bf.idOpenAspectNode;
                            tabHeaderCell.EmptyNode = bf.emptyNode;
                            tabHeaderCell.ForDataEntry = bf.forDataEntry;

                            hasOpenNodesY = hasOpenNodesY || tabHeaderCell.IsOpenAspectNode;

                            hasNodesToEliminateY = hasNodesToEliminateY || (tabHeaderCell.IsOpenAspectNode && !tabHeaderCell.EmptyNode && !tabHeaderCell.ForDataEntry);
                            if (num > 0 && tab[num - 1, i].Constraints != null)
                                if (tabHeaderCell.Constraints != null)
                                    tabHeaderCell.Constraints = tab[num - 1, i].Constraints.Union(tabHeaderCell.Constraints).ToList();
                                else
                                    tabHeaderCell.Constraints = tab[num - 1, i].Constraints;

                            //заполнить TagSelectors
                            if (num > 0 && tab[num - 1, i] is ITableCellHeader itch && itch.TagSelectors != null)
                                tabHeaderCell.TagSelectors = new List<string>(itch.TagSelectors);

                            //Заполнить RcCode
                            tabHeaderCell.RcCode = GetRcCodeLabels(bf.label);
                            if (!string.IsNullOrEmpty(tabHeaderCell.RcCode)) hasRcCodesY = true;
                            if (num > 0 && string.IsNullOrEmpty(tabHeaderCell.RcCode))
                            {
                                ITableCellHeader p = tab[num - 1, i] as ITableCellHeader;
                                if ((p != null) && (!string.IsNullOrEmpty(p.RcCode)))
                                    tabHeaderCell.RcCode = p.RcCode;
                            }

                            if (bf.tagSelector != null)
                            {
                                tabHeaderCell.TagSelector = bf.tagSelector;
                                if (tabHeaderCell.TagSelectors == null)
                                    tabHeaderCell.TagSelectors = new List<string>();

                                if (!tabHeaderCell.TagSelectors.Contains(bf.tagSelector))
                                    tabHeaderCell.TagSelectors.Add(bf.tagSelector);
                            }

                            if (num > 0) tabHeaderCell.Parent = tab[num - 1, i] as ITableCellHeader;

                            if (num == headerYDepth - 1) tabHeaderCell.IsLeaf = true;

                            int span = 1;
                            if (!Int32.TryParse(bf.span, out span)) span = 1;
                            for (int s = 0; s < span; s++)
                            {
                                tab[num, i] = tabHeaderCell;
                                i = i + 1;
                            }
                        }
                    }

                }
            }


            //Заполнить ячейки данными

            for (int x = headerYDepth; x < tableLengthX; x++)
            {
                // Each body cell takes its X leaf header from row headerXDepth - 1 of its column
                // and its Y leaf header from column headerYDepth - 1 of its row.
                for (int y = headerXDepth; y < tableLengthY; y++)
                {
                    ITableCellValue tabCell = cellsFactory.GetTableCellValue();
                    tabCell.TagSelectors = new List<string>();
                    // A null leaf slot yields null selectors, which the unions below skip.
                    List<string> tagXValues = ((ITableCellHeader)tab[x, headerXDepth - 1])?.TagSelectors;
                    List<string> tagYValues = ((ITableCellHeader)tab[headerYDepth - 1, y])?.TagSelectors;
                    List<string> tagZValues = selectedZ?.GetTagSelectors();
                    // The cell's selectors are the distinct union of the X, Y and Z selectors, in
                    // that order.
                    if (tagXValues != null)
                        tabCell.TagSelectors = tabCell.TagSelectors.Union(tagXValues).ToList();
                    if (tagYValues != null)
                        tabCell.TagSelectors = tabCell.TagSelectors.Union(tagYValues).ToList();
                    if (tagZValues != null)
                        tabCell.TagSelectors = tabCell.TagSelectors.Union(tagZValues).ToList();

                    // Constraints stay separate per axis; ConstraintsZ is null when no Z
                    // combination is selected.
                    tabCell.ConstraintsX = tab[x, headerXDepth - 1]?.Constraints;
                    tabCell.ConstraintsY = tab[headerYDepth - 1, y]?.Constraints;
                    tabCell.ConstraintsZ = selectedZ?.GetConstraints();

                    ITableCellHeader xHeader = tab[x, headerXDepth - 1] as ITableCellHeader;
                    ITableCellHeader yHeader = tab[headerYDepth - 1, y] as ITableCellHeader;
                    // A cell stays editable only when the Z axis is absent or a Z combination is
                    // selected, both leaf headers exist, neither has a childNodeOpenAspectName,
                    // and neither is an empty node. yHeader.EmptyNode is reached only when the
                    // first operand is false, which requires yHeader to be non-null.
                    if (!((headerZDepth <= 0 || selectedZ != null) && (xHeader != null && yHeader != null &&
                        string.IsNullOrEmpty(xHeader.ChildNodeOpenAspectName) && string.IsNullOrEmpty(yHeader.ChildNodeOpenAspectName) &&
                        !xHeader.EmptyNode)) || yHeader.EmptyNode)
                    {
                        tabCell.Editable = false;
                    }

                    tab[x, y] = tabCell;
                }
            }

            //вставить в таблицу заголовки для кодов R\C, если они есть
            if (hasRcCodesX || hasRcCodesY)
            {
                // The Prev variables hold the new sizes, while the fields keep the old ones until
                // the copy and fill below are done, because both steps index the old layout. An X
                // R/C row goes in at row headerXDepth and a Y R/C column at column headerYDepth.
                int headerYDepthPrev = headerYDepth;
                int headerXDepthPrev = headerXDepth;
                int tableLengthXPrev = tableLengthX;
                int tableLengthYPrev = tableLengthY;

                if (hasRcCodesX)
                {
                    tableLengthYPrev = tableLengthYPrev + 1;
                    headerXDepthPrev = headerXDepthPrev + 1;
                }

                if (hasRcCodesY)
                {
                    tableLengthXPrev = tableLengthXPrev + 1;
                    headerYDepthPrev = headerYDepthPrev + 1;
                }

                ITableCell[,] tabNew = new ITableCell[tableLengthXPrev, tableLengthYPrev];
                //Заполняем новый массив старыми значениями
                int newx = -1;
                int newy = -1;
                // Example with both flags, headerYDepth 1 and headerXDepth 2: the grid grows from
                // 4 by 6 to 5 by 7, old cell (1, 2) moves to (2, 3), and the new column 1 and new
                // row 2 stay empty for the fill below.
                for (int x = 0; x < tableLengthX; x++)
                {
                    if (hasRcCodesY)
                    {
                        if (x >= headerYDepth)
                            newx = x + 1;
                        else
                            newx = x;
                    }
                    else
                        newx = x;

                    for (int y = 0; y < tableLengthY; y++)
                    {
                        if (hasRcCodesX)
                        {
                            if (y >= headerXDepth)
                                newy = y + 1;
                            else
                                newy = y;
                        }
                        else
                            newy = y;

                        tabNew[newx, newy] = tab[x, y];
                    }
                }
                //Заполняем дополнительные столбцы таблицы
                if (hasRcCodesX) //Заполняем последнюю строку
                {
                    // In the new row at the old headerXDepth, the Y-header columns, plus the new
                    // R/C column's slot when it exists, get left-corner leaves. The body columns
                    // get HeaderRcCodeX cells that show their X leaf's R/C code.
                    for (int x = 0; x < tableLengthXPrev; x++)
                    {
                        if (x < headerYDepth || (x == headerYDepth && hasRcCodesY))
                        {
                            ITableCellHeader tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderLeftCorner);
                            tabHeaderCell.Name = $"c_{x}_{headerXDepth}_RC";
                            tabHeaderCell.IsLeaf = true;
                            tabHeaderCell.Parent = tabNew[x, headerXDepth - 1] as ITableCellHeader;
                            tabNew[x, headerXDepth] = tabHeaderCell;
                        }
                        else if (x > headerYDepth || (x == headerYDepth && !hasRcCodesY))
                        {
                            //Создаем ячейку X с кодом R\C
                            ITableCellHeader tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderRcCodeX);
                            tabHeaderCell.Name = $"c_{x}_{headerXDepth}_RC";
                            tabHeaderCell.IsLeaf = true;
                            tabHeaderCell.Parent = tabNew[x, headerXDepth - 1] as ITableCellHeader;
                            // The former X leaf stops being a leaf. GetXHeaders, which makes the
                            // last header row into grid columns, therefore uses these R/C cells as
                            // columns, and the old leaves become column groups without a bottom
                            // border.
                            tabHeaderCell.Parent.IsLeaf = false;
                            // A spanning X leaf is the same parent for each column it covers, so
                            // every one of those R/C cells shows its code.
                            tabHeaderCell.Value = tabHeaderCell.Parent.RcCode;
                            tabNew[x, headerXDepth] = tabHeaderCell;
                        }
                    }
                }

                if (hasRcCodesY)//Заполняем последний столбец
                {
                    // In the new column at the old headerYDepth, the header-area slots, including
                    // the one where it meets the new R/C row, get HeaderRcCodeY cells chained to
                    // the cell above. The body rows get HeaderRcCodeY cells that show their Y
                    // leaf's R/C code.
                    for (int y = 0; y < tableLengthYPrev; y++)
                    {
                        if (y < headerXDepth || (y == headerXDepth && hasRcCodesX))
                        {
                            ITableCellHeader tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderRcCodeY);
                            tabHeaderCell.Name = $"c_{headerYDepth}_{y}_RC";
                            tabHeaderCell.IsLeaf = true;
                            if (y > 0)
                                tabHeaderCell.Parent = tabNew[headerYDepth, y - 1] as ITableCellHeader; //Родитель - ячейка над нами
                            tabNew[headerYDepth, y] = tabHeaderCell;
                        }
                        else if (y > headerXDepth || (y == headerXDepth && !hasRcCodesX))
                        {
                            ITableCellHeader tabHeaderCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderRcCodeY);
                            tabHeaderCell.Name = $"c_{headerYDepth}_{y}_RC";
                            tabHeaderCell.IsLeaf = true;
                            tabHeaderCell.Parent = tabNew[headerYDepth - 1, y] as ITableCellHeader;
                            tabHeaderCell.Value = tabHeaderCell.Parent.RcCode;
                            tabNew[headerYDepth, y] = tabHeaderCell;
                        }
                    }
                }

                // Only now do the fields take the enlarged sizes, so every later reader treats the
                // R/C row and column as header area.
                headerYDepth = headerYDepthPrev;
                headerXDepth = headerXDepthPrev;

                tableLengthX = tableLengthXPrev;
                tableLengthY = tableLengthYPrev;
                tab = tabNew;
            }

            isTableBuilt = true;
        }

        /// <summary>
        /// Joins the values of labels whose Role is null or empty with ", ". Labels "A" and "B"
        /// give "A, B"; a null array or no matching label gives an empty string.
        /// </summary>
        private string GetLabels(labeltype[] labels)
        {
            string res = string.Empty;
            if (labels != null)
            {
                foreach (var l in labels.Where(p => string.IsNullOrEmpty(p.Role)))
                {
                    if (res == string.Empty)
                        res = l.Value;
                    else
                        res = res + ", " + l.Value;
                }
            }

            return res;
        }

        /// <summary>
        /// Joins the same way, but over labels whose Role equals the rc-code role string exactly,
        /// compared case-sensitively.
        /// </summary>
        private string GetRcCodeLabels(labeltype[] labels)
        {
            string res = string.Empty;
            if (labels != null)
            {
                foreach (var l in labels.Where(p => p.Role != null && p.Role.Equals("http://www.eurofiling.info/xbrl/role/rc-code")))
                {
                    if (res == string.Empty)
                        res = l.Value;
                    else
                        res = res + ", " + l.Value;
                }
            }

            return res;
        }

        /// <summary>
        /// Builds one AxisZHeader per row of each Z header set's first group. Cells that are
        /// neither rollups nor empty nodes become its choices, and the first is preselected when
        /// nothing is selected. A row's ChildNodeOpenAspectName ends up as that of its last listed
        /// cell. An extra blank AxisZHeader follows the last row when that row has such a name, or
        /// stands alone when the set has no rows but a set-level name. Sets with a null or empty
        /// group list are skipped.
        /// </summary>
        public AxisZHeaders GetZHeaders()
        {
            AxisZHeaders Z = cellsFactory.GetAxisZHeaders();

            foreach (var item in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
            {
                headerstype h = item as headerstype;

                if (h.axis == axistype.z && h.group != null && h.group.Any())
                {
                    Z.ChildNodeOpenAspectName = h.childNodeOpenAspectName;
                    if (h.group[0].header != null)
                    {
                        int hlen = h.group[0].header.Length;
                        for (int num = 0; num < hlen; ++num)
                        {
                            headertype header = h.group[0].header[num];
                            var aZ = cellsFactory.GetAxisZHeader();
                            int clen = header.cell.Length;
                            for (int numh = 0; numh < clen; ++numh)
                            {
                                var cell = header.cell[numh];
                                if (!cell.rollup && !cell.emptyNode)
                                {
                                    aZ.ChildNodeOpenAspectName = cell.childNodeOpenAspectName;
                                    aZ.ZHeaders.Add(new AxisZ(GetLabels(cell.label), cell, cell.idOpenAspectNode));
                                }
                            }
                            if (aZ.ZHeaders.Any() && aZ.SelectedZHeader == null)
                                aZ.SelectedZHeader = aZ.ZHeaders.FirstOrDefault();
                            Z.ZHeaders.Add(aZ);
                            if (num == hlen - 1 && !string.IsNullOrEmpty(aZ.ChildNodeOpenAspectName))
                            {
                                Z.ZHeaders.Add(cellsFactory.GetAxisZHeader());
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(Z.ChildNodeOpenAspectName))
                    {
                        Z.ZHeaders.Add(cellsFactory.GetAxisZHeader());
                    }
                }
            }

            return Z;
        }


        /// <summary>
        /// Walks the X-header rows of every column, including the corner and any R/C column, and
        /// sets borders on each cell. Cells of the last header row become grid columns in column
        /// order, so column x binds Values[x] of the rows from GetTableRows. Every other cell adds
        /// its ColumnGroup once, since a spanning cell repeats across columns as one object. Both
        /// collections stay empty when the table is not built.
        /// </summary>
        public void GetXHeaders(out ObservableCollection<GridViewColumn> columns, out ObservableCollection<GridViewColumnGroup> columnGroups)
        {
            columns = new ObservableCollection<GridViewColumn>();
            columnGroups = new ObservableCollection<GridViewColumnGroup>();
            if (!isTableBuilt)
                return;

            for (int x = 0; x < tableLengthX; x++)
            {
                for (int y = 0; y < headerXDepth; y++)
                {

                    ITableCellHeader tabHeaderCell = tab[x, y] as ITableCellHeader;

                    Thickness thikness = new Thickness(0, 0, 0, 0);//left, top, right, bottom
                    // Corner and R/C column cells get only a right border at the last Y-header
                    // column and a bottom border at the last header row.
                    if(tabHeaderCell.ItemType == TableCellItemTypeEnum.HeaderLeftCorner || tabHeaderCell.ItemType == TableCellItemTypeEnum.HeaderRcCodeY)
                    {
                        if (x == 0) thikness.Left = 0;
                        if (y == 0) thikness.Top = 0;
                        if (x == headerYDepth - 1) thikness.Right = 1;
                        if (y == headerXDepth - 1) thikness.Bottom = 1;
                    }
                    else
                    {                        
                        // Header cells end up with a right border, a top border except in the
                        // first row or on rollups, and a bottom border only on leaves.
                        thikness.Right = 1; //ячейки данных
                        if (y == 0)
                            thikness.Top = 0;
                        if (tabHeaderCell.Rollup)
                            thikness.Top = 0;
                        else
                            thikness.Top = 1;
                        if (y == 0)
                            thikness.Top = 0;
                        if (tabHeaderCell.IsLeaf)
                            thikness.Bottom = 1;
                    }
                        
                    tabHeaderCell.BorderThickness = thikness;


                    if (y == headerXDepth - 1) //Последняя строка заголовка - конечные элементы
                    {
                        // Column properties are set through the UI dispatcher because the column
                        // is a UI object; Invoke finishes this work before the column is added
                        // below.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            GridViewDataColumn column = tabHeaderCell.Column as GridViewDataColumn;

                            column.DataMemberBinding = new Binding($"Values[{x}]");
                            if (x == 0)
                                column.Width = 400;
                            else
                                column.Width = 200;

                            // Net widths: 400 for header columns, 50 for an R/C code column and
                            // 200 for body columns; only header columns enable cell merging.
                            if (x < headerYDepth)
                            {
                                if (tabHeaderCell.ItemType == TableCellItemTypeEnum.HeaderRcCodeY)
                                    column.Width = 50;
                                else
                                    column.Width = 400;
                                column.IsCellMergingEnabled = true; //Объединять ячейки в заголовке таблицы
                            }
                            else
                            {
                                column.Width = 200;
                                column.IsCellMergingEnabled = false;
                            }


                        });
                        columns.Add(tabHeaderCell.Column);
                    }
                    else
                    {
                        if (!columnGroups.Contains(tabHeaderCell.ColumnGroup))
                            columnGroups.Add(tabHeaderCell.ColumnGroup);
                    }

                }
            }
        }

        /// <summary>
        /// Удалние строки
        /// </summary>
        /// <param name="y"></param>
        /// <returns>Нужно ли еще раз запускать alrorithm2</returns>
        private bool RowDelTuple(int y, HashSet<ITableCellHeader> headersToDel, HashSet<ITableCellHeader> headersNotToDel)
        {
            // Looks for an open, non-empty aspect node in row y's Y-header columns, scanning from
            // the innermost column outward and stopping at the first one found. Returns false
            // without touching the sets when the row has no open node, when a scanned cell is for
            // data entry, or when only empty open nodes were found. Otherwise a body cell with
            // both a context id and a value protects the header in headersNotToDel. If no such
            // cell exists, the header joins headersToDel unless it is already protected, and true
            // is returned.
            ITableCellHeader xHeader = null; //Ячейка в Х-заголовке, соответствующая ячейке удаляемой строки
            //проверка: имеются ли в строке открытые узлы
            var hasOpenNode = false;
            bool forDataEntry = false;
            for (int xh = headerYDepth - 1; xh >= 0; xh--)
            {
                ITableCellHeader cell = tab[xh, y] as ITableCellHeader;
                if (cell != null)
                {
                    hasOpenNode = hasOpenNode || cell.IsOpenAspectNode;
                    forDataEntry = forDataEntry || cell.ForDataEntry; //Кортеж для записи данных, его не удаляем
                    if (cell.IsOpenAspectNode && !cell.EmptyNode)
                    {
                        xHeader = cell;
                        Logger.Log.Debug($"Проверка на удаление элемента кортежа по строке y={y} x={xh}");
                        break;
                    }
                }
            }
            if (!hasOpenNode || forDataEntry || xHeader == null)
                return false;

            //check: удаляем строку если в ней нет ячеек с данными
            for (int jcheck = headerYDepth; jcheck < tableLengthX; jcheck++)
            {
                var v = tab[jcheck, y];
                if (v is ITableCellValue tabCellVal)
                {
                    if (!string.IsNullOrEmpty(tabCellVal.ContextRef?.Id) && !string.IsNullOrEmpty(tabCellVal.Value))
                    {
                        // A header spanning several rows is checked once per row, so a later row
                        // with data pulls it back out of headersToDel after an earlier empty row
                        // queued it.
                        if (headersToDel.Contains(xHeader))
                            headersToDel.Remove(xHeader);
                        if (!headersNotToDel.Contains(xHeader))
                            headersNotToDel.Add(xHeader);
                        return false;
                    }
                }
            }

            if (!headersNotToDel.Contains(xHeader) && !headersToDel.Contains(xHeader))//свойства вещей и вещь обрабатываются в цикле
                headersToDel.Add(xHeader);
            return true;
        }

        /// <summary>
        /// Удалние колонки
        /// </summary>
        private bool ColDelTuple(int x, HashSet<ITableCellHeader> headersToDel, HashSet<ITableCellHeader> headersNotToDel)
        {
            // Column counterpart of RowDelTuple: scans column x's X-header rows from the leaf row
            // upward for the open node, then checks that column's body cells with the same
            // protect-or-queue rules.
            ITableCellHeader yHeader = null; //Ячейка в Y-заголовке, соответствующая ячейке удаляемой колонки
            //проверка: имеются ли в колонке открытые узлы
            var hasOpenNode = false;
            bool forDataEntry = false;
            for (int yh = headerXDepth - 1; yh >= 0; yh--)
            {
                ITableCellHeader cell = tab[x, yh] as ITableCellHeader;
                if (cell != null)
                {
                    hasOpenNode = hasOpenNode || cell.IsOpenAspectNode;
                    forDataEntry = forDataEntry || cell.ForDataEntry; //Кортеж для записи данных, его не удаляем
                    if (cell.IsOpenAspectNode && !cell.EmptyNode)
                    {
                        yHeader = cell;
                        Logger.Log.Debug($"Проверка на удаление элемента кортежа по колонке y={yh} x={x}");
                        break;
                    }
                }
            }
            if (!hasOpenNode || forDataEntry || yHeader == null)
                return false;

            //check: удаляем колонку если в ней нет ячеек с данными
            for (int jcheck = headerXDepth; jcheck < tableLengthY; jcheck++)
            {
                var v = tab[x, jcheck];
                if (v is ITableCellValue tabCellVal)
                {
                    if (!string.IsNullOrEmpty(tabCellVal.ContextRef?.Id) && !string.IsNullOrEmpty(tabCellVal.Value))
                    {
                        if (headersToDel.Contains(yHeader))
                            headersToDel.Remove(yHeader);
                        if (!headersNotToDel.Contains(yHeader))
                            headersNotToDel.Add(yHeader);
                        return false;
                    }
                }
            }

            if (!headersNotToDel.Contains(yHeader) && !headersToDel.Contains(yHeader))//свойства вещей и вещь обрабатываются в цикле
                headersToDel.Add(yHeader);
            return true;
        }

        /// <summary>
        /// Удаление пустых данных
        /// </summary>
        public bool EliminateEmptySlices()
        {
            // Returns false at once when the table is not built or neither axis has open nodes.
            // Rows are handled before columns, each axis with its own pair of sets. DelAspectValue
            // is called with false on every header left in headersToDel after the whole axis has
            // been scanned. The result is true only when DelAspectValue was called at least once;
            // tab itself is not changed here.
            bool needRebuild = false;
            if (!isTableBuilt || (!hasOpenNodesX && !hasOpenNodesY))
                return false;

            //Удаляем строки
            if (hasNodesToEliminateY)
            {
                HashSet<ITableCellHeader> headersToDel = new HashSet<ITableCellHeader>();
                HashSet<ITableCellHeader> headersNotToDel = new HashSet<ITableCellHeader>(); //Случай когда в ячейке есть данные и свойства вещи и вещи
                for (int j = headerXDepth; j < tableLengthY; ++j)
                {
                    RowDelTuple(j, headersToDel, headersNotToDel);
                }
                foreach (var header in headersToDel)
                {
                    header.DelAspectValue(Axis.Y, false);
                    needRebuild = true;
                }
            }


            //Удаляем колонки
            if (hasNodesToEliminateX)
            {
                HashSet<ITableCellHeader> headersToDel = new HashSet<ITableCellHeader>();
                HashSet<ITableCellHeader> headersNotToDel = new HashSet<ITableCellHeader>(); //Случай когда в ячейке есть данные и свойства вещи и вещи
                for (int x = headerYDepth; x < tableLengthX; ++x)
                {
                    ColDelTuple(x, headersToDel, headersNotToDel);
                }
                foreach (var header in headersToDel)
                {
                    header.DelAspectValue(Axis.X, false);
                    needRebuild = true;
                }
            }

            return needRebuild;
        }

        /// <summary>
        /// Для удобного отображения в UI преобразовать таблицу из ITableCell[plength, qlength] в TableRow[]
        /// </summary>
        public ObservableCollection<TableRow> GetTableRows()
        {
            // Returns null, not an empty collection, when the table is not built. Each body row
            // becomes a TableRow with one slot per column, so Values[i] is tab[i, j] and the
            // header columns come first, matching the Values[x] bindings from GetXHeaders.
            ObservableCollection<TableRow> ret = new ObservableCollection<TableRow>();
            if (!isTableBuilt)
                return null;

            for (int j = headerXDepth; j < tableLengthY; j++)
            {
                TableRow row = new TableRow();
                row.Values = new ITableCell[tableLengthX];
                for (int i = 0; i < tableLengthX; ++i)
                {
                    ITableCellHeader tabHeaderCell = tab[i, j] as ITableCellHeader;
                    if (tabHeaderCell != null)
                    {
                        // Row-header cells get a bottom border, a left border unless they are
                        // rollups (always in column 0), and a right border on the last Y-header
                        // column. A cell spanning several rows is one object, so it receives this
                        // same thickness once per row.
                        Thickness thikness = new Thickness(0, 0, 0, 0);//left, top, right, bottom
                        thikness.Bottom = 1;
                        if (tabHeaderCell.Rollup)
                            thikness.Left = 0;
                        else
                            thikness.Left = 1;
                        if (i == 0)
                            thikness.Left = 1;
                        if (i == headerYDepth - 1)
                            thikness.Right = 1;
                        tabHeaderCell.BorderThickness = thikness;
                    }
                    row.Values[i] = tab[i, j];
                }
                ret.Add(row);
            }
            return ret;
        }

        #region Search
        /// <summary>
        /// Scans every cell row by row. Header mode tests only header cells and Cell mode only
        /// value cells, matching UiValue case-insensitively as a whole (Exact) or as a substring
        /// (Partial). A null UiValue never matches, and a spanning header seen in several slots is
        /// added once.
        /// </summary>
        public List<TableSearchResult> FindCells(string searchString, CellTypeSearchModeEnum cellTypeSearchMode, SelectionSearchModeEnum selectionSearchMode)
        {
            List<TableSearchResult> res = new List<TableSearchResult>();
            for (int j = 0; j < tableLengthY; j++)
            {
                for (int i = 0; i < tableLengthX; i++)
                {
                    if (cellTypeSearchMode == CellTypeSearchModeEnum.Header && tab[i, j] is ITableCellHeader)
                    {
                        if (selectionSearchMode == SelectionSearchModeEnum.Exact && tab[i, j].UiValue?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            AddCellToSearchHeaders(tab[i, j], res);
                        }
                        else if (selectionSearchMode == SelectionSearchModeEnum.Partial && tab[i, j].UiValue?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            AddCellToSearchHeaders(tab[i, j], res);
                        }
                    }
                    else if (cellTypeSearchMode == CellTypeSearchModeEnum.Cell && tab[i, j] is ITableCellValue)
                    {
                        if (selectionSearchMode == SelectionSearchModeEnum.Exact && tab[i, j].UiValue?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            AddCellToSearchHeaders(tab[i, j], res);
                        }
                        else if (selectionSearchMode == SelectionSearchModeEnum.Partial && tab[i, j].UiValue?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            AddCellToSearchHeaders(tab[i, j], res);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Scans only the body for TableCellValue instances whose concept, context id, unit and
        /// displayed value all match. A null searchUnit matches only cells without a unit, and a
        /// null searchContextId matches only cells whose ContextRef or its Id is null. The unit
        /// measure and the value are compared case-insensitively.
        /// </summary>
        public List<TableSearchResult> FindCells(string searchValue, string searchContextId, XmlQualifiedName searchConcept, string searchUnit)
        {
            List<TableSearchResult> res = new List<TableSearchResult>();
            for (int y = headerXDepth; y < tableLengthY; y++)
            {
                for (int x = headerYDepth; x < tableLengthX; x++)
                {
                    if (tab[x, y] is TableCellValue tabCellValue)
                    {
                        if (tabCellValue.ConceptRef.Qname.Equals(searchConcept) &&
                            tabCellValue.ContextRef?.Id == searchContextId &&
                            ((tabCellValue.UnitRef == null && searchUnit == null) || (tabCellValue.UnitRef != null && tabCellValue.UnitRef.Measure.Equals(searchUnit, StringComparison.InvariantCultureIgnoreCase))) &&
                            tabCellValue.UiValue?.Equals(searchValue, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            AddCellToSearchHeaders(tab[x, y], res);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Skips a cell that is already the Header of a result. Otherwise it gives the cell a new
        /// Guid as FoundCellId, replacing any id from an earlier search, and adds a result named by
        /// its UiValue.
        /// </summary>
        static void AddCellToSearchHeaders(ITableCell val, List<TableSearchResult> list)
        {
            var traceability = list.Where(p => p.Header == val);
            if (!traceability.Any())
            {
                val.FoundCellId = Guid.NewGuid().ToString();
                list.Add(new TableSearchResult() { Name = val.UiValue, Id = val.FoundCellId, Header = val });
            }
        }
        #endregion

        /// <summary>
        /// Empties the value of every editable body cell; non-editable cells and header cells keep
        /// their values, and nothing happens before the table is built.
        /// </summary>
        public void ClearAllDatainTable()
        {
            if (!isTableBuilt)
                return;
            for (int x = headerYDepth; x < tableLengthX; x++)
            {
                for (int y = headerXDepth; y < tableLengthY; y++)
                {
                    ITableCell cell = tab[x, y];
                    if (cell != null && cell.Editable && !string.IsNullOrEmpty(cell.Value))
                    {
                        cell.Value = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first header row, top-down, that holds open aspect nodes with the given id,
        /// and clears the editable body cells in all of its matching columns. A spanning node
        /// matches each column it covers, for example columns 3 and 4 for span 2. Only when no X
        /// header matches are the Y-header columns searched, left to right, and the matching rows
        /// cleared. If neither axis matches, an Exception is thrown.
        /// </summary>
        public void ClearDataByOpenAspectNodeId(string idOpenAspectNode)
        {
            if (!isTableBuilt)
                return;

            List<int> xNumbers = new List<int>();
            for (int y = 0; y < headerXDepth; y++)
            {
                for (int x = 0; x < tableLengthX; x++)
                {
                    if (tab[x, y] is ITableCellHeader tabHeaderCell &&
                        tabHeaderCell.IsOpenAspectNode &&
                        tabHeaderCell.IdOpenAspectNode == idOpenAspectNode)
                    {
                        xNumbers.Add(x);
                    }
                }
                // Stopping at the first row with a match means matches in deeper header rows are
                // not added once an outer row has matched.
                if (xNumbers.Any())
                {
                    break;
                }
            }

            if (xNumbers.Any())
            {
                foreach (var xnumb in xNumbers)
                {
                    for (int y = headerXDepth; y < tableLengthY; y++)
                    {
                        ITableCell cell = tab[xnumb, y];
                        if (cell != null && cell.Editable && !string.IsNullOrEmpty(cell.Value))
                        {
                            cell.Value = string.Empty;
                        }
                    }
                }
            }
            else
            {
                List<int> yNumbers = new List<int>();
                for (int x = 0; x < headerYDepth; x++)
                {
                    for (int y = 0; y < tableLengthY; y++)
                    {
                        if (tab[x, y] is ITableCellHeader tabHeaderCell &&
                            tabHeaderCell.IsOpenAspectNode &&
                            tabHeaderCell.IdOpenAspectNode == idOpenAspectNode)
                        {
                            yNumbers.Add(y);
                        }
                    }
                    if (yNumbers.Any())
                    {
                        break;
                    }
                }

                if (yNumbers.Any())
                {
                    foreach (var ynumb in yNumbers)
                    {
                        for (int x = headerYDepth; x < tableLengthX; x++)
                        {
                            ITableCell cell = tab[x, ynumb];
                            if (cell != null && cell.Editable && !string.IsNullOrEmpty(cell.Value))
                            {
                                cell.Value = string.Empty;
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception($"Не найдена строка заголовка таблицы, соответствующая id AspectNode = {idOpenAspectNode}");
                }
            }
        }

        /// <summary>
        /// Takes the grid and its lengths and sets tab to null before the first await, so a caller
        /// that does not await, like FillTable, already sees tab cleared. The old cells are then
        /// disposed on a task from Task.Factory.StartNew. A header spanning several slots is the
        /// same object in each, so its Dispose is called once per slot.
        /// </summary>
        public async Task DisposeCells()
        {
            if (tab != null)
            {
                ITableCell[,] tabPrev = tab;
                int tableLengthXPrev = tableLengthX;
                int tableLengthYPrev = tableLengthY;
                tab = null;
                await Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < tableLengthXPrev; i++)
                    {
                        for (int j = 0; j < tableLengthYPrev; j++)
                        {
                            if (tabPrev[i, j] is IDisposable disp)
                                disp.Dispose();
                        }
                    }
                });
            }
        }
    }
}
