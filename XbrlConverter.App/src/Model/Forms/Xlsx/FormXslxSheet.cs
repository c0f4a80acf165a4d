/*
 * Writes one XBRL report role into a new worksheet of an XSSF workbook. The top rows hold a link
 * to a sheet named TOC and the role label, and below them each Z-level table is drawn side by side
 * from left to right. The constructor creates the sheet and all cell styles, which DrawRoleSheet
 * and its helpers then share. Each table comes from a FormTableModel matrix and is drawn in this
 * order: an optional Z caption row, X header rows with runs of one header merged across columns, Y
 * header columns with runs merged down rows, and then the data body. When the Y axis has open
 * nodes, rows listed as empty are dropped, and the Y header and body skip them the same way so
 * they stay aligned. Numeric values of up to 15 digits become Excel numbers, longer ones become
 * quote-prefixed text, and every body value written is reported to the information provider.
 */
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TaxonomyReader;
using XbrlConverter.Model.Xlsx;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model.Forms.Xlsx
{
    /// <summary>
    /// Owns one worksheet and the styles built for it in the constructor; all Z-level tables drawn
    /// onto this sheet share those styles and the decimal style cache.
    /// </summary>
    internal class FormXslxSheet
    {
        /// <summary>
        /// Gives access to the taxonomy used for open-axis labels and receives, through
        /// RegisterLoadedValue, each body value written to the sheet.
        /// </summary>
        private IFormXlsxInformationProvider informationProvider;
        /// <summary>
        /// The target sheet: row 0 holds the TOC link, row 1 the role label, and tables start at
        /// row 3.
        /// </summary>
        private ISheet sheet;
        /// <summary>
        /// Centred, wrapped header style with thin borders on all sides; its BorderBottom value is
        /// also the border that setRegionBorder draws around merged ranges.
        /// </summary>
        private ICellStyle CELL_STYLE_HEADER;
        private ICellStyle CELL_STYLE_HEADER_ALIGN_LEFT_TOP;
        /// <summary>
        /// Used for the first cell of the Z caption row: a clone of the header style with the right
        /// border removed.
        /// </summary>
        private ICellStyle CELL_STYLE_HEADER_LEFT_TOP_BORDER;
        /// <summary>
        /// Used for the middle cells of the Z caption row: the header style without left and right
        /// borders, so the row looks like one band.
        /// </summary>
        private ICellStyle CELL_STYLE_HEADER_TOP_BORDER;
        private ICellStyle CELL_STYLE_BORDERED;
        /// <summary>
        /// Grey, solid-filled style for body cells whose Editable flag is false; the disabled
        /// numeric variants are cloned from it.
        /// </summary>
        private ICellStyle CELL_STYLE_DISABLED;
        private ICellStyle CELL_STYLE_BORDERED_INTEGER;
        private ICellStyle CELL_STYLE_BORDERED_DECIMAL;
        /// <summary>
        /// Quote-prefixed clone of the bordered style, so Excel keeps the content as text and does
        /// not turn it into a number.
        /// </summary>
        private ICellStyle CELL_STYLE_BORDERED_LONGNUMBER;
        private ICellStyle CELL_STYLE_DISABLED_INTEGER;
        private ICellStyle CELL_STYLE_DISABLED_DECIMAL;
        private ICellStyle CELL_STYLE_DISABLED_LONGNUMBER;
        // тот же стиль с указанным количеством знаков после запятой
        private Dictionary<ICellStyle, Dictionary<int, ICellStyle>> decimalStylesDict = new ();
        public static string EMPTY_ROW_HEADER = "empty row header";
        private static IList<ZLevel> EMPTY_ZHEADER = new List<ZLevel> { new ZLevel() };
        private XbrlReportRole xbrlReportRole;

        /// <summary>
        /// The sheet must be assigned first, because DrawRoleInfo and all three style builders work
        /// through this.sheet and its Workbook.
        /// </summary>
        public FormXslxSheet(IFormXlsxInformationProvider informationProvider, XSSFWorkbook book, XbrlReportRole xbrlReportRole, string sheetTitle)
        {
            this.informationProvider = informationProvider;
            this.xbrlReportRole = xbrlReportRole;
            this.sheet = book.CreateSheet(sheetTitle);
            this.DrawRoleInfo(book, xbrlReportRole);
            this.createDefaultStyle();
            this.createBoldStyle();
            this.createDisabledStyle();
        }

        /// <summary>
        /// Fills the top two rows: A1 gets the text TOC and a document link to cell A1 of the sheet
        /// named TOC, and A2 gets the role label.
        /// </summary>
        private void DrawRoleInfo(XSSFWorkbook workbook, XbrlReportRole xbrlReportRole)
        {
            // Xml dei - для ссылки на ТОС
            var row = this.sheet.CreateRow(0).CreateCell(0);
            row.SetCellValue("TOC");
            // A Document-type hyperlink points inside the workbook, so its address is a
            // sheet-qualified cell reference, not a URL.
            XSSFHyperlink link = (XSSFHyperlink)workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
            link.Address = "'TOC'!A1";
            row.Hyperlink = link;

            this.sheet.CreateRow(1).CreateCell(0).SetCellValue(xbrlReportRole.Label);
        }

        /// <summary>
        /// Splits at the last colon: "a:b:c" gives local name "c" and namespace string "a:b", and
        /// "x:Item" gives ("Item", "x"). A name with no colon gets no namespace.
        /// </summary>
        private XmlQualifiedName GetQname(string aspectNameString)
        {
            XmlQualifiedName name = null;
            if (aspectNameString.Contains(":"))
            {
                string[] s = aspectNameString.Split(':');
                var localName = s[s.Length - 1];
                var ns = aspectNameString.Substring(0, aspectNameString.Length - localName.Length - 1);
                name = new XmlQualifiedName(localName, ns);
            }
            else
            {
                name = new XmlQualifiedName(aspectNameString);
            }
            return name;
        }

        // метод отрезает повторение названия оси б6 в узле
        private string GetHeaderUIValue(string? openAxisLabel, string? uiValue)
        {
            // A blank axis label, or the period label "Период", leaves the header text unchanged.
            if (string.IsNullOrWhiteSpace(openAxisLabel) || "Период".Equals(openAxisLabel))
            {
                return uiValue;
            }
            else if (uiValue?.StartsWith(openAxisLabel) == true && uiValue.Length >= openAxisLabel.Length + 3)
            {
                // Drops the label plus the three characters after it: with label "Axis" (4
                // characters), "Axis - Item" becomes the text from index 7, "Item". The length
                // check keeps Substring inside the string.
                return uiValue?.Substring(openAxisLabel.Length + 3);
            }
            else
            {
                return uiValue;
            }
        }

        /// <summary>
        /// Places tables left to right with one blank column between them. A first table 5 columns
        /// wide fills columns 0–4 and the next starts at column 6. The result is true if any table
        /// wrote a non-blank value.
        /// </summary>
        public bool DrawRoleSheet(List<FormZLevelTable> zTables )
        { 
            /* Выводим последовательные таблицы по z-координатам.
             *  */
           int leftX = 0;
           bool hasData = false;

           foreach (var zt in zTables)
           {
               int tableLengthX;
               // The result is OR-ed in, so every table is still drawn after one has reported
               // data.
               var res = this.DrawZLevel(zt, leftX, out tableLengthX);
               hasData |= res;
               // An unbuilt table reports width 0, so the next table still moves right by the one
               // spacer column.
               leftX = leftX + 1 + tableLengthX; //отступ от левого края текущей таблицы
           }

           return hasData;
        }

        /// <summary>
        /// Draws one Z-level table starting at column leftX. It reports the matrix width through
        /// tableLengthX and returns whether any non-blank body value was written. Tab is indexed
        /// [column, row].
        /// </summary>
        private bool DrawZLevel(FormZLevelTable zt, int leftX, out int tableLengthX)
        {

            FormTableModel table = zt.Tab;
            HashSet<int> emptyRows = zt.EmptyRowsIndexes;
            bool hasData = false;
            tableLengthX = 0;

            // A table that is not built draws nothing and returns false with width 0.
            if (table.IsTableBuilt)
            {
                tableLengthX = table.TableLengthX; //ширина матрицы отдельной z-таблицы

                // When the X axis has open nodes, repeated X header cells are not merged (see the
                // run counting below).
                bool hasOpenAxisInXHeader = table.HasOpenNodesX;
 
                // Узел 3 в первой строке всегда z
                int r = 3;

                // ZHeader строка
                if (!string.IsNullOrEmpty(zt.Z))
                {
                        // The caption spans the table width. The first cell has no right border,
                        // the middle cells have only top and bottom borders, and the last cell
                        // holds the Z text with full borders. r then moves to row 4 for the
                        // headers.
                        for (int i = 0; i < tableLengthX; i++)
                        {
                            ICell cell = this.GetRow(r).CreateCell(i + leftX);
                            if (i == 0)
                            {
                                cell.CellStyle = this.CELL_STYLE_HEADER_LEFT_TOP_BORDER;
                            }
                            else if (i == tableLengthX - 1)
                            {
                                cell.SetCellValue(zt.Z);
                                cell.CellStyle = this.CELL_STYLE_HEADER;
                            }
                            else
                            {
                              cell.CellStyle = this.CELL_STYLE_HEADER_TOP_BORDER;                              
                            }
                            
                        }
                        r = r + 1;                    
                }

                // X head
                string[] xAxisNames = new string[table.HeaderXDepth];
                bool hasXAxisOpenLabels = false;
                // For each X header row, finds the first header cell in the data columns that has
                // an open aspect. Its label becomes the axis name for that row; rows with no such
                // cell get an empty string.
                if (table.HasOpenNodesX)
                {
                    for (int j = 0; j < table.HeaderXDepth; j++)
                    {
                        for (int i = table.HeaderYDepth; i < table.TableLengthX; i++)
                        {
                            var cell = table.Tab[i, j] as ITableCellHeader;
                            if (!string.IsNullOrWhiteSpace(cell?.NodeOpenAspectName))
                            {
                                // "period" maps to "Период"; any other aspect name is turned into
                                // a QName and looked up as the Russian label of its concept for
                                // this role. A null label list gives null, which becomes "" below.
                                xAxisNames[j] = cell.NodeOpenAspectName == "period" ? "Период" : this.informationProvider.Taxonomy.GetConceptLabelByHrefForRole(this.informationProvider.Taxonomy.GetConceptByQname(this.GetQname(cell.NodeOpenAspectName)).href, this.xbrlReportRole.Role, "ru")?.FirstOrDefault();
                                hasXAxisOpenLabels = true;
                                break;
                            }
                        }
                        if (xAxisNames[j] == null)
                            xAxisNames[j] = "";
                    }
                }

                // Xml head
                ITableCellHeader? prevCell;
                int cellsCount;
                int prevCellI;
                int padding;

                    prevCell = null;
                    prevCellI = 0;
                    cellsCount = 0;
                    padding = 0;

                // Ось X, xml заполнение
                for (int j = 0; j < table.HeaderXDepth; j++)
                    {
                    // The counters are reset for each header row, so a merged run never crosses
                    // into another row.
                    prevCell = null;
                    prevCellI = 0;
                    cellsCount = 0;
                    padding = 0;

                    for (int i = 0; i < table.TableLengthX; i++)
                        {

                        // When any X row has an open-axis label, that label is written into the
                        // first data column (HeaderYDepth), and header cells from there on shift
                        // one column right through padding. With HeaderYDepth 2 and leftX 0, the
                        // label goes in column 2 and table column 2 lands in column 3.
                        if (hasXAxisOpenLabels && i == table.HeaderYDepth - 1)
                        {
                            ICell cell = this.GetRow(j + r).CreateCell(table.HeaderYDepth + leftX);
                            cell.SetCellValue(xAxisNames[j]);
                            cell.CellStyle = this.CELL_STYLE_HEADER;
                        }

                            // Cells that are not headers become null here. A run of nulls is never
                            // written, because the flush below requires prevCell to be non-null.
                            ITableCellHeader? cXml = table.Tab[i, j] as ITableCellHeader;
                            // Runs are found by reference equality: a header that spans several
                            // columns is detected only when the matrix holds the same object in
                            // each of them.
                            if (prevCell == cXml)
                            {
                                // With open nodes on X, a repeated cell leaves cellsCount at 1.
                                // Only the run's first column is written and nothing is merged.
                                if (!hasOpenAxisInXHeader) cellsCount++;
                            }
                            else
                            {
                                // A new cell ends the previous run, which is written at the column
                                // where that run started.
                                if (cellsCount > 0 && prevCell != null)
                                {
                                    // Once padding is set it stays at 1 for the rest of this row,
                                    // so every later run is shifted too.
                                    if (hasXAxisOpenLabels && prevCellI > table.HeaderYDepth - 1)
                                    {
                                        padding = 1;
                                    }
                                    ICell cell = this.GetRow(j + r).CreateCell(prevCellI + leftX + padding);
                                    ITableCellHeader? cXmlPrev = table.Tab[prevCellI, j] as ITableCellHeader;
                                    // A data-entry header whose UiValue ends with "test" or
                                    // "0001-01-01" is written as empty text instead of its value.
                                    if (cXmlPrev != null && cXmlPrev.ForDataEntry && (cXmlPrev.UiValue.EndsWith("test") || cXmlPrev.UiValue.EndsWith("0001-01-01")))
                                    {
                                    cell.SetCellValue("");
                                    }
                                    else
                                    {
                                        // The row's open-axis label is stripped from the front of
                                        // the header text.
                                        cell.SetCellValue(GetHeaderUIValue(xAxisNames[j], table.Tab[prevCellI, j]?.UiValue));
                                    }
                                    cell.CellStyle = this.CELL_STYLE_HEADER;
                                    if (cellsCount > 1)
                                    {
                                        // Merges cellsCount columns from the shifted start column.
                                        // A run beginning at table column 3, two columns wide,
                                        // with leftX 0 and padding 1, covers columns 4–5.
                                        CellRangeAddress cellRangeAddress = new (j + r, j + r, prevCellI + leftX + padding, prevCellI + leftX + padding + cellsCount - 1);
                                        this.setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cellRangeAddress);
                                        this.sheet.AddMergedRegion(cellRangeAddress);
                                    }
                                }
                                prevCell = cXml;
                                prevCellI = i;
                                cellsCount = 1;
                            }
                            // Every column of the table gets the default width while the header
                            // rows are drawn.
                            this.sheet.SetColumnWidth(i + leftX, FormSheetModel.COLUMN_WIDTH_DEFAULT);
                       // The padding shift pushes the last header one column past the matrix, so
                       // that extra column's width is set once, on the first header row.
                       if (hasXAxisOpenLabels && j == 0 && i == table.TableLengthX -1)
                       { 
                            this.sheet.SetColumnWidth(table.TableLengthX + leftX, FormSheetModel.COLUMN_WIDTH_DEFAULT);
                       }                            
                        }
                        // The loop only writes a run when a different cell follows, so the final
                        // run of each row is written here.
                        if (cellsCount > 0 && prevCell != null)
                    {
                        if (hasXAxisOpenLabels && prevCellI > table.HeaderYDepth - 1)
                        {
                            padding = 1;
                        }
                        ICell cell = this.GetRow(j + r).CreateCell(prevCellI + leftX + padding);
                        ITableCellHeader? cXml = table.Tab[prevCellI, j] as ITableCellHeader;
                        if (cXml != null && cXml.ForDataEntry && (cXml.UiValue.EndsWith("test") || cXml.UiValue.EndsWith("0001-01-01")))
                        {
                            cell.SetCellValue("");
                        }
                        else
                        {
                            cell.SetCellValue(GetHeaderUIValue(xAxisNames[j], table.Tab[prevCellI, j]?.UiValue));
                        }
                            cell.CellStyle = this.CELL_STYLE_HEADER;
                        if (cellsCount > 1)
                        {
                            CellRangeAddress cellRangeAddress = new (j + r, j + r, prevCellI + leftX + padding, prevCellI + leftX + padding + cellsCount - 1);
                            this.setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cellRangeAddress);
                            this.sheet.AddMergedRegion(cellRangeAddress);
                        }
                    }
                }

                    // The corner caption covers the Y header columns on every X header row, with
                    // the text only on the first row. Each row is merged across HeaderYDepth
                    // columns, and the rows are not merged with each other.
                    if (table.HeaderYDepth > 0)
                    {
                        for (int k = 0; k < table.HeaderXDepth; k++)
                    {
                        ICell f = this.GetRow(k + r).CreateCell(leftX);
                        if (k == 0) f.SetCellValue("Наименование показателя");
                        f.CellStyle = this.CELL_STYLE_HEADER;
                        if (table.HeaderYDepth > 1)
                        {
                            CellRangeAddress cellRangeAddress = new (k + r, k + r, leftX, leftX + table.HeaderYDepth - 1);
                            this.sheet.AddMergedRegion(cellRangeAddress);
                            this.setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cellRangeAddress);
                        }
                    }
                    }

                // Open Axis Y Labels
                string[] yAxisNames = new string[table.HeaderYDepth];
                bool hasYAxisOpenLabels = false;
                // Collects Y axis names down each Y header column in the same way as for X: the
                // first open aspect found below the X header, "Период" for period, and "" when
                // there is none.
                if (table.HasOpenNodesY)
                {
                    for (int j = 0; j < table.HeaderYDepth; j++)
                    {
                        for (int i = table.HeaderXDepth; i < table.TableLengthY; i++)
                        {
                            var cell = table.Tab[j, i] as ITableCellHeader;
                            if (!string.IsNullOrWhiteSpace(cell?.NodeOpenAspectName))
                            {
                                yAxisNames[j] = cell.NodeOpenAspectName == "period" ? "Период" : this.informationProvider.Taxonomy.GetConceptLabelByHrefForRole(this.informationProvider.Taxonomy.GetConceptByQname(this.GetQname(cell.NodeOpenAspectName)).href, this.xbrlReportRole.Role, "ru")?.FirstOrDefault();
                                hasYAxisOpenLabels = true;
                                break;
                            }
                        }
                        if (yAxisNames[j] == null)
                            yAxisNames[j] = "";
                    }

                    if (hasYAxisOpenLabels)
                    {
                        // Only for roles ending with these two suffixes, a separate row of Y axis
                        // names is added directly under the X header. r++ then moves the Y header
                        // and body down one row.
                        if (xbrlReportRole.Role.EndsWith("sr_0420503_R3_RasxSvayzSDUPoVidamRasx") ||
                            xbrlReportRole.Role.EndsWith("sr_0420505_R3_RasxSvayzSDUPoVidamRasx"))
                        {
                            // The added row is header-styled across the whole table width, with
                            // names only in the first HeaderYDepth columns.
                            for (int i = 0, c = tableLengthX; i < c; i++)
                            {
                                ICell cell = this.GetRow(r + table.HeaderXDepth).CreateCell(i + leftX);
                                if (i < table.HeaderYDepth) cell.SetCellValue(yAxisNames[i]);
                                cell.CellStyle = this.CELL_STYLE_HEADER;
                            }
                            r++;
                        }
                    }
                }

                // левая сторона head
                prevCell = null;
                prevCellI = 0;
                cellsCount = 0;
                int startOffset = 0;

                // Walks each Y header column top to bottom. startOffset is the output row relative
                // to r and starts just below the X header rows.
                for (int j = 0; j < table.HeaderYDepth; j++)
                {
                    prevCell = null;
                    prevCellI = 0;
                    cellsCount = 0;
                    startOffset = table.HeaderXDepth;
                    for (int i = table.HeaderXDepth; i < table.TableLengthY; i++)
                    {
                        // Empty rows are skipped only when the Y axis has open nodes. Skipped rows
                        // do not move startOffset, so the rows that remain are packed together.
                        if (!table.HasOpenNodesY || !emptyRows.Contains(i))
                        {
                            var cXml = table.Tab[j, i] as ITableCellHeader;
                            // Unlike the X axis, identical Y header cells are always merged, even
                            // when open nodes exist.
                            if (prevCell == cXml) cellsCount++;
                            else
                            {
                                if (cellsCount > 0 && prevCell != null)
                                {
                                    ICell cell = this.GetRow(startOffset + r).CreateCell(j + leftX);
                                    ITableCellHeader? cXmlPrev = table.Tab[j, prevCellI] as ITableCellHeader;
                                    if (cXmlPrev != null && cXmlPrev.ForDataEntry && (cXmlPrev.UiValue.EndsWith("test") || cXmlPrev.UiValue.EndsWith("0001-01-01")))
                                    {
                                        cell.SetCellValue("");
                                    }
                                    else
                                    {
                                        cell.SetCellValue(GetHeaderUIValue(yAxisNames[j], table.Tab[j, prevCellI]?.UiValue));
                                    }
                                    // Row-code headers (HeaderRcCodeY) are centred; all other Y
                                    // headers are aligned to the top left.
                                    cell.CellStyle = table.Tab[j, prevCellI]?.ItemType == TableCellItemTypeEnum.HeaderRcCodeY ? this.CELL_STYLE_HEADER : this.CELL_STYLE_HEADER_ALIGN_LEFT_TOP;
                                    if (cellsCount > 1)
                                    {
                                        // Vertical merge: a run at startOffset 4 that is 3 rows
                                        // long, with r = 4, covers sheet rows 8–10.
                                        CellRangeAddress cellRangeAddress = new (startOffset + r, startOffset + r + cellsCount - 1, j + leftX, j + leftX);
                                        this.setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cellRangeAddress);
                                        this.sheet.AddMergedRegion(cellRangeAddress);
                                    }
                                    // Moves the output row past the run just written, so the next
                                    // run starts directly below it.
                                    startOffset = startOffset + cellsCount;
                                }
                                prevCell = cXml;
                                prevCellI = i;
                                cellsCount = 1;

                            }
                        }
                    }
                    // Writes the last run of the column, which the loop itself never reaches.
                    if (cellsCount > 0 && prevCell != null)
                    {
                        ICell cell = this.GetRow(startOffset + r).CreateCell(j + leftX);
                        ITableCellHeader? cXml = table.Tab[j, prevCellI] as ITableCellHeader;
                        if (cXml != null && cXml.ForDataEntry && (cXml.UiValue.EndsWith("test") || cXml.UiValue.EndsWith("0001-01-01")))
                        {
                            cell.SetCellValue("");
                        }
                        else
                        {
                            cell.SetCellValue(GetHeaderUIValue(yAxisNames[j], table.Tab[j, prevCellI]?.UiValue));
                        }
                        cell.CellStyle = table.Tab[j, prevCellI]?.ItemType == TableCellItemTypeEnum.HeaderRcCodeY ? this.CELL_STYLE_HEADER : this.CELL_STYLE_HEADER_ALIGN_LEFT_TOP;
                        if (cellsCount > 1)
                        {
                            CellRangeAddress cellRangeAddress = new (startOffset + r, startOffset + r + cellsCount - 1, j + leftX, j + leftX);
                            this.setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cellRangeAddress);
                            this.sheet.AddMergedRegion(cellRangeAddress);
                        }
                    }
                }

                // тело таблицы

                int dataAreaOffset = 0;
                int dataAreaOffsetY = 0;
                // Fills the body column by column. dataAreaOffsetY restarts at HeaderXDepth for
                // each column and grows only for rows that are kept, so values line up with the
                // packed Y header rows.
                for (int i = table.HeaderYDepth; i < table.TableLengthX; i++)
                {
                    dataAreaOffsetY = table.HeaderXDepth;
                    for (int j = table.HeaderXDepth; j < table.TableLengthY; j++)
                    {
                        if (!table.HasOpenNodesY || !emptyRows.Contains(j))
                        {
                            var c = table.Tab[i, j];
                            string? val = c?.UiValue;
                            // Non-numeric cells keep their UiValue as text, with the disabled
                            // style for read-only cells and the bordered style for editable ones.
                            var cs = this.CELL_STYLE_DISABLED;
                            var csEditable = this.CELL_STYLE_BORDERED;
                            double? valueNumber = null;
                            if (c is TableCellValue cv)
                            {
                                // Only these numeric XSD types go through number handling; every
                                // other type is written as text.
                                if (
                                    cv.ElType == XsdType.Decimal
                                    || cv.ElType == XsdType.Integer
                                    || cv.ElType == XsdType.Long
                                    || cv.ElType == XsdType.Double
                                    || cv.ElType == XsdType.Float
                                    || cv.ElType == XsdType.NonNegativeInteger
                                    )
                                {
                                    string? valWork = c?.Value?.Trim();
                                    // Leading minus and a decimal point are noted before trimming,
                                    // because each removes one character from the digit count.
                                    bool isNegative = valWork?.StartsWith('-') ?? false;
                                    bool isDecimal = c?.Value?.Contains(".") ?? false;
                                    int decimals = 0;
                                    if (isDecimal)
                                    {
                                        // The fractional digits are counted before trailing zeros
                                        // are removed. "1.50" gives decimals 2 and valWork "1.5",
                                        // which still counts as decimal. "100.00" trims to "100",
                                        // so isDecimal becomes false and the integer style is
                                        // used.
                                        decimals = (valWork.Split('.').LastOrDefault() ?? "").Length;
                                        valWork = valWork?.TrimEnd('0');
                                        valWork = valWork?.TrimEnd('.');
                                        isDecimal = valWork?.Contains(".") ?? false;
                                    }
                                    // A value such as ".000" trims down to an empty string and is
                                    // treated as "0".
                                    if (string.IsNullOrEmpty(valWork))
                                    {
                                        valWork = "0";
                                    }

                                    // Counts digits only: "-1234.5" has 7 characters, minus one
                                    // for the point and one for the sign, which gives 5.
                                    int digits = valWork?.Length ?? 0;
                                    if (isDecimal) digits -= 1;
                                    if (isNegative) digits -= 1;
                                    // A value with 16 digits, for example "1234567890123456",
                                    // takes the else branch and is written as text.
                                    if (digits <= 15)
                                    {
                                        // Числовые значения могут потерять точность при выводе на форму, т.к. Excel округляет значения до 15 знаков, выводим как текст 
                                        val = c?.Value;
                                        // используем примитивную проверку на число, т.к. числа по условиям taxonomyValidation Parser.TryParse не соответствует значениям по условиям Excel
                                        if (double.TryParse(valWork, NumberStyles.Number, CultureInfo.InvariantCulture, out double valueDouble))
                                        {
                                            // The number is parsed from the trimmed valWork, while
                                            // val keeps the raw Value, which is what gets
                                            // registered.
                                            valueNumber = valueDouble;
                                            if (isDecimal)
                                            {
                                                // The decimal style shows exactly the original
                                                // number of fractional digits, so "1.50" appears
                                                // with two decimals.
                                                cs = this.GetDecimalStyle(CELL_STYLE_DISABLED, decimals);
                                                csEditable = this.GetDecimalStyle(CELL_STYLE_BORDERED, decimals);
                                            }
                                            else
                                            {
                                                cs = CELL_STYLE_DISABLED_INTEGER;
                                                csEditable = CELL_STYLE_BORDERED_INTEGER;
                                            }
                                        }
                                        else
                                        {
                                            // Parsing failed, so the raw value is written as
                                            // quote-prefixed text with '.' replaced by the current
                                            // culture's decimal separator.
                                            val = c?.Value?.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator); // значения time и date
                                            cs = CELL_STYLE_DISABLED_LONGNUMBER;
                                            csEditable = CELL_STYLE_BORDERED_LONGNUMBER;
                                        }
                                    }
                                    else
                                    {
                                        // число знаков больше 15-ти                                       
                                        val = c?.Value?.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                        // Values too long for Excel precision get the same text
                                        // treatment, so every digit is kept.
                                        cs = CELL_STYLE_DISABLED_LONGNUMBER;
                                        csEditable = CELL_STYLE_BORDERED_LONGNUMBER;
                                    }
                                }
                            }

                            // Sheet column is the table column plus leftX, because dataAreaOffset
                            // stays 0. The row comes from the packed offset.
                            ICell cell = this.GetRow(dataAreaOffsetY + r).CreateCell(i + leftX + dataAreaOffset);
                            dataAreaOffsetY++;
                            hasData = hasData || !string.IsNullOrWhiteSpace(val);
                            // A parsed number is written as a double with Numeric type, but
                            // RegisterLoadedValue receives the original text.
                            if (valueNumber != null)
                            {
                                cell.SetCellValue((double)valueNumber);
                                cell.SetCellType(CellType.Numeric);
                                hasData = true;
                                informationProvider.RegisterLoadedValue(val);
                            }
                            else if (!string.IsNullOrWhiteSpace(val))
                            {
                                cell.SetCellValue(val);
                                cell.SetCellType(CellType.String);
                                hasData = true;
                                informationProvider.RegisterLoadedValue(val);
                            }
                            // Only an explicit Editable == false gives the grey style. Null cells
                            // and editable cells get the bordered style, so empty body cells still
                            // show borders.
                            if (c != null && c.Editable == false)
                            {
                                cell.CellStyle = cs;
                            }
                            else
                            {
                                cell.CellStyle = csEditable;
                            }
                        }
                    }
                }
            }
            // True only when at least one non-blank body value was written into this table.
            return hasData;
        }

        /// <summary>
        /// Returns the existing row if there is one, so tables placed side by side and the separate
        /// header passes all write into the same rows.
        /// </summary>
        public IRow GetRow(int rowNum)
        {
            IRow row = this.sheet.GetRow(rowNum);
            if (row == null)
            {
                return this.sheet.CreateRow(rowNum);
            }
            else
            {
                return row;
            }
        }

        /// <summary>
        /// Builds the bordered base style for editable body cells and its integer, decimal and
        /// quote-prefixed text variants, each cloned from the base.
        /// </summary>
        public void createDefaultStyle()
        {
            ICellStyle cellStyle = this.sheet.Workbook.CreateCellStyle();
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;
            cellStyle.Alignment = HorizontalAlignment.Center;
            IFont cellFont = this.sheet.Workbook.CreateFont();
            cellFont.FontHeightInPoints = 12;
            cellFont.FontName = "Times New Roman";
            cellFont.Color = IndexedColors.Black.Index;
            cellFont.IsItalic = false;
            cellStyle.SetFont(cellFont);
            this.CELL_STYLE_BORDERED = cellStyle;

            ICellStyle cellStyleInteger = this.sheet.Workbook.CreateCellStyle();
            cellStyleInteger.CloneStyleFrom(this.CELL_STYLE_BORDERED);
            var intFmt = this.sheet.Workbook.CreateDataFormat();
            // "#,##0" groups thousands and shows no fractional part.
            cellStyleInteger.DataFormat = intFmt.GetFormat("#,##0");
            this.CELL_STYLE_BORDERED_INTEGER = cellStyleInteger;

            ICellStyle cellStyleDecimal = this.sheet.Workbook.CreateCellStyle();
            cellStyleDecimal.CloneStyleFrom(this.CELL_STYLE_BORDERED);
            var decFmt = this.sheet.Workbook.CreateDataFormat();
            // Shows up to 14 optional fractional digits; a digit only appears when it is not zero.
            cellStyleDecimal.DataFormat = decFmt.GetFormat("#,##0.##############");
            this.CELL_STYLE_BORDERED_DECIMAL = cellStyleDecimal;

            // quotePrefix is set on the underlying XSSF xf record, which marks the cell content as
            // text for Excel.
            this.CELL_STYLE_BORDERED_LONGNUMBER = this.sheet.Workbook.CreateCellStyle();
            this.CELL_STYLE_BORDERED_LONGNUMBER.CloneStyleFrom(this.CELL_STYLE_BORDERED);
            ((XSSFCellStyle)this.CELL_STYLE_BORDERED_LONGNUMBER).GetCoreXf().quotePrefix = true;
        }

        /// <summary>
        /// Builds the header style and its three variants. The font is set up the same way as in
        /// createDefaultStyle.
        /// </summary>
        public void createBoldStyle()
        {
            ICellStyle cellStyle = this.sheet.Workbook.CreateCellStyle();
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.WrapText = true;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;
            IFont cellFont = this.sheet.Workbook.CreateFont();
            cellFont.FontHeightInPoints = 12;
            cellFont.FontName = "Times New Roman";
            cellFont.Color = IndexedColors.Black.Index;
            cellFont.IsItalic = false;
            cellStyle.SetFont(cellFont);
            this.CELL_STYLE_HEADER = cellStyle;

            // Used for Y header cells that are not row codes.
            this.CELL_STYLE_HEADER_ALIGN_LEFT_TOP = this.sheet.Workbook.CreateCellStyle();
            this.CELL_STYLE_HEADER_ALIGN_LEFT_TOP.CloneStyleFrom(cellStyle);
            this.CELL_STYLE_HEADER_ALIGN_LEFT_TOP.Alignment = HorizontalAlignment.Left;
            this.CELL_STYLE_HEADER_ALIGN_LEFT_TOP.VerticalAlignment = VerticalAlignment.Top;

            this.CELL_STYLE_HEADER_LEFT_TOP_BORDER = this.sheet.Workbook.CreateCellStyle();
            this.CELL_STYLE_HEADER_LEFT_TOP_BORDER.CloneStyleFrom(cellStyle);
            this.CELL_STYLE_HEADER_LEFT_TOP_BORDER.BorderRight = BorderStyle.None;

            this.CELL_STYLE_HEADER_TOP_BORDER = this.sheet.Workbook.CreateCellStyle();
            this.CELL_STYLE_HEADER_TOP_BORDER.CloneStyleFrom(cellStyle);
            this.CELL_STYLE_HEADER_TOP_BORDER.BorderRight = BorderStyle.None;
            this.CELL_STYLE_HEADER_TOP_BORDER.BorderLeft = BorderStyle.None;
        }

        /// <summary>
        /// Builds the grey-filled read-only styles. No font is assigned here, unlike the bordered
        /// and header styles.
        /// </summary>
        public void createDisabledStyle()
        {
            ICellStyle cellStyle = this.sheet.Workbook.CreateCellStyle();
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            cellStyle.FillPattern = FillPattern.SolidForeground;
            this.CELL_STYLE_DISABLED = cellStyle;

            ICellStyle cellStyleInteger = this.sheet.Workbook.CreateCellStyle();
            cellStyleInteger.CloneStyleFrom(this.CELL_STYLE_DISABLED);
            var intFmt = this.sheet.Workbook.CreateDataFormat();
            cellStyleInteger.DataFormat = intFmt.GetFormat("#,##0");
            this.CELL_STYLE_DISABLED_INTEGER = cellStyleInteger;

            ICellStyle cellStyleDecimal = this.sheet.Workbook.CreateCellStyle();
            cellStyleDecimal.CloneStyleFrom(this.CELL_STYLE_DISABLED);
            var decFmt = this.sheet.Workbook.CreateDataFormat();
            cellStyleDecimal.DataFormat = decFmt.GetFormat("#,##0.##############");
            this.CELL_STYLE_DISABLED_DECIMAL = cellStyleDecimal;

            this.CELL_STYLE_DISABLED_LONGNUMBER = this.sheet.Workbook.CreateCellStyle();
            this.CELL_STYLE_DISABLED_LONGNUMBER.CloneStyleFrom(this.CELL_STYLE_DISABLED);
            ((XSSFCellStyle)this.CELL_STYLE_DISABLED_LONGNUMBER).GetCoreXf().quotePrefix = true;

        }

        /// <summary>
        /// Returns a clone of baseStyle with a fixed number of fractional digits, cached per base
        /// style and per count, so the workbook does not get a new style for every cell. Three
        /// decimals on the disabled style gives format "#,##0.000".
        /// </summary>
        private ICellStyle GetDecimalStyle(ICellStyle baseStyle, int decimals)
        {
            Dictionary<int, ICellStyle>? decimalStylesDictByBase;
            if (!this.decimalStylesDict.TryGetValue(baseStyle, out decimalStylesDictByBase))
            {
                decimalStylesDictByBase = new();
                this.decimalStylesDict.Add(baseStyle, decimalStylesDictByBase);
            }

            ICellStyle? decimalStyle;
            if (decimalStylesDictByBase.TryGetValue(decimals, out decimalStyle))
            {
                return decimalStyle;
            }
            else
            {
                decimalStyle = this.sheet.Workbook.CreateCellStyle();
                decimalStyle.CloneStyleFrom(baseStyle);
                var decFmt = this.sheet.Workbook.CreateDataFormat();
                // PadRight on an empty string gives `decimals` zeros, for example "000" for 3.
                decimalStyle.DataFormat = decFmt.GetFormat("#,##0." + "".PadRight(decimals, '0'));
                decimalStylesDictByBase.Add(decimals, decimalStyle);
                return decimalStyle;
            }
        }

        /// <summary>
        /// Public pass-through to the sheet, for callers outside this class.
        /// </summary>
        public void AddMergedRegion(CellRangeAddress region)
        {
            this.sheet.AddMergedRegion(region);
        }

        public void SetColumnWidth(int colNumber, int width)
        {
            this.sheet.SetColumnWidth(colNumber, width);
        }

        /// <summary>
        /// Applies one border style to all four edges of a range through RegionUtil, so a merged
        /// region shows borders along its whole outline and not just around its top-left cell.
        /// </summary>
        public void setRegionBorder(BorderStyle border, CellRangeAddress cra)
        {
            RegionUtil.SetBorderBottom((int)border, cra, this.sheet);
            RegionUtil.SetBorderTop((int)border, cra, this.sheet);
            RegionUtil.SetBorderLeft((int)border, cra, this.sheet);
            RegionUtil.SetBorderRight((int)border, cra, this.sheet);
        }
    }
}
