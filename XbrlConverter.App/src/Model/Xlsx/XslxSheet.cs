/*
 * Lays out one XBRL report role as a worksheet of an NPOI XSSF workbook. The constructor creates
 * the sheet, writes a TOC link plus the role label and URI in rows 0–2, and builds the cell styles
 * that every later draw reads. DrawRoleSheet gets one table per Z header from the information
 * provider and unions the indices of filled rows and columns over all of them. It then calls
 * DrawZLevel for each table from left to right. DrawZLevel writes the T/Z caption row, merged X
 * and Y header spans and the data cells, uses CompactColumn to close gaps left by unfilled
 * columns, and registers enumeration lists and dropdown validations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using TaxonomyReader;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model.Xlsx
{
    /// <summary>
    /// Each instance creates and owns one worksheet for one role. The styles it builds are
    /// workbook-wide objects but are reached only through this instance's fields.
    /// </summary>
    internal class XslxSheet
    {
        public static string EMPTY_ROW_HEADER = "empty row header";

        /// <summary>
        /// Shared one-element list holding a default ZLevel, so a role that reports no Z headers
        /// still yields one table. DrawRoleSheet recognises it by reference, not by content.
        /// </summary>
        static IList<ZLevel> EMPTY_ZHEADER = new List<ZLevel>() { new ZLevel() };

        /// <summary>
        /// Source of the period, Z headers, tables and taxonomy labels. It is also told about every
        /// written value through RegisterLoadedValue.
        /// </summary>
        IXlsxInformationProvider informationProvider;
        ISheet sheet;
        XbrlReportRole xbrlReportRole;

        /// <summary>
        /// Base styles built in the constructor by createDefaultStyle, createBoldStyle and
        /// createDisabledStyle, so they exist before any drawing reads them. BORDERED is used for
        /// editable cells, DISABLED for non-editable ones and HEADER for every header cell.
        /// </summary>
        ICellStyle CELL_STYLE_BORDERED;
        ICellStyle CELL_STYLE_HEADER;
        ICellStyle CELL_STYLE_DISABLED;
        ICellStyle CELL_STYLE_BORDERED_INTEGER;
        /// <summary>
        /// Number-format variants cloned from the bordered base: an integer with thousands
        /// grouping, a decimal with optional places, and a quote-prefixed variant that keeps long
        /// numbers as text.
        /// </summary>
        ICellStyle CELL_STYLE_BORDERED_DECIMAL;
        ICellStyle CELL_STYLE_BORDERED_LONGNUMBER;
        ICellStyle CELL_STYLE_DISABLED_INTEGER;
        ICellStyle CELL_STYLE_DISABLED_DECIMAL;
        ICellStyle CELL_STYLE_DISABLED_LONGNUMBER;

        /// <summary>
        /// Cache for GetDecimalStyle, keyed first by base style and then by the count of decimal
        /// places. Cells that share a precision reuse one workbook style instead of each cell
        /// adding a new one.
        /// </summary>
        Dictionary<ICellStyle, Dictionary<int, ICellStyle>> decimalStylesDict = new Dictionary<ICellStyle, Dictionary<int, ICellStyle>>();

        /// <summary>
        /// Collects enumeration item lists per concept and supplies the list formulas used for
        /// dropdown validation.
        /// </summary>
        XlsxEnumerationDataSheet xlsxEnumerationDataSheet;

        /// <summary>
        /// When true, tables whose CheckValExists reports no values are not drawn and take up no
        /// columns.
        /// </summary>
        bool exportWithDataOnly;

        /// <summary>
        /// sheetTitle becomes the worksheet name. Styles are built on every construction, so each
        /// sheet adds its own set of styles to the workbook.
        /// </summary>
        public XslxSheet(IXlsxInformationProvider informationProvider, XSSFWorkbook book, XbrlReportRole xbrlReportRole, String sheetTitle, XlsxEnumerationDataSheet xlsxEnumerationDataSheet, bool exportWithDataOnly)
        {
            this.informationProvider = informationProvider;
            this.xbrlReportRole = xbrlReportRole;
            // The sheet is created first because DrawRoleInfo and the three style builders all
            // reach the workbook through this field.
            this.sheet = book.CreateSheet(sheetTitle);
            DrawRoleInfo(book, xbrlReportRole);
            this.xlsxEnumerationDataSheet = xlsxEnumerationDataSheet;
            this.exportWithDataOnly = exportWithDataOnly;
            createDefaultStyle();
            createBoldStyle();
            createDisabledStyle();
        }

        /// <summary>
        /// Column A of rows 0–2 holds, in order, a hyperlink, the role label and the role URI. Row
        /// 3 stays empty, and DrawZLevel starts at row 4.
        /// </summary>
        private void DrawRoleInfo(XSSFWorkbook workbook, XbrlReportRole xbrlReportRole)
        {
            var cell = sheet.CreateRow(0).CreateCell(0);
            cell.SetCellValue("TOC");
            // A document-type link points to a location inside this workbook, here cell A1 of the
            // sheet named TOC, and resolves only if such a sheet exists.
            var link = (XSSFHyperlink)(workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document));
            link.Address = "'TOC'!A1";
            cell.Hyperlink = link;
            sheet.CreateRow(1).CreateCell(0).SetCellValue(xbrlReportRole.Label);
            sheet.CreateRow(2).CreateCell(0).SetCellValue(xbrlReportRole.Role);
        }

        /// <summary>
        /// Splits the text at its last colon. For "a:b:Name" the local name is "Name", and
        /// everything before the final colon, "a:b", goes into the namespace slot of the
        /// XmlQualifiedName. Text without a colon becomes a name with an empty namespace. The
        /// result is passed to the taxonomy's GetConceptByQname.
        /// </summary>
        XmlQualifiedName GetQname(string aspectNameString)
        {
            XmlQualifiedName qname = null;
            if(aspectNameString.Contains(":"))
            {
                string[] parts = aspectNameString.Split(':');
                string localname = parts[parts.Length - 1];
                // Taking the substring by length, rather than using parts[0], keeps any earlier
                // colons in the prefix.
                string prefix = aspectNameString.Substring(0, aspectNameString.Length - localname.Length - 1);
                qname = new XmlQualifiedName(localname, prefix);
            }
            else
            {
                qname = new XmlQualifiedName(aspectNameString);
            }
            return qname;
        }

        /// <summary>
        /// Removes a repeated axis label from a header's display text. A blank label or the period
        /// label "Период" returns the text unchanged. Otherwise text that starts with the label
        /// loses the label plus three more characters: label "Axis" with "Axis - Member" gives
        /// "Member", skipping 4 + 3 = 7 characters. The length check keeps Substring in range, and
        /// text exactly three characters longer than the label yields an empty string.
        /// </summary>
        private string GetHeaderUIValue(string openAxisLabel, string uiValue)
        {
            if (string.IsNullOrWhiteSpace(openAxisLabel) || "Период".Equals(openAxisLabel))
            {
                return uiValue;
            }
            if (uiValue?.StartsWith(openAxisLabel) == true && uiValue.Length >= openAxisLabel.Length + 3)
            {
                return uiValue?.Substring(openAxisLabel.Length + 3);
            }
            return uiValue;
        }

        /// <summary>
        /// Returns true when at least one drawn table wrote a non-blank value. It works in two
        /// passes. All tables are built first, so the filled row and column sets cover every Z
        /// table of the role. Then the tables are drawn left to right, each compacting against the
        /// same shared sets.
        /// </summary>
        public Boolean DrawRoleSheet()
        {
            bool hasValue = false;

            int leftX = 0;

            PeriodLevel periodLevel = informationProvider.GetPeriod();

            // Если по какой-то причине у роли нет Z-заголовков, будем считать, что 1 таблица с пустым заголовком
            IList<ZLevel> zLevels = informationProvider.GetZHeaders(xbrlReportRole.Role, true);
            // A role without Z headers is drawn as a single table through EMPTY_ZHEADER.
            if(zLevels.Count == 0)
            {
                zLevels = EMPTY_ZHEADER;
            }

            // Список объектов ITableLinkbase (одна или несколько таблиц у одной роли)
            List<XlsxZLevelTable> zLevelTables = new List<XlsxZLevelTable>();

            HashSet<int> rowsWithVals = new HashSet<int>();
            HashSet<int> colsWithVals = new HashSet<int>();

            foreach (ZLevel zLevel in zLevels)
            {
                ZLevel curZLevel = zLevel;
                // A reference comparison detects the fallback list. GetTable then receives null,
                // while GetZLevelTable still gets the default ZLevel for its Title.
                if (zLevels == EMPTY_ZHEADER)
                {
                    curZLevel = null;
                }
                ITableLinkbase table = informationProvider.GetTable(xbrlReportRole.Role, curZLevel, true);

                XlsxZLevelTable zt = GetZLevelTable(table, periodLevel, zLevel);

                // Filled indices from every table are merged, so a column filled in one Z table
                // stays visible in all of them.
                rowsWithVals.UnionWith(zt.RowsWithVals);
                colsWithVals.UnionWith(zt.ColsWithVals);

                zLevelTables.Add(zt);
            }

            foreach (XlsxZLevelTable zt in zLevelTables)
            {
                // Skipped tables do not move leftX, but their filled indices were already merged
                // in the first pass.
                if (exportWithDataOnly == false || zt.CheckValExists() == true)
                {
                    // tableLengthX returns the drawn width, and the next table starts one blank
                    // column further right. For example, a width of 6 at leftX 0 puts the next
                    // table at column 7.
                    bool hasValueInTable = DrawZLevel(zt, leftX, rowsWithVals, colsWithVals, out int tableLengthX);
                    hasValue |= hasValueInTable;
                    // Горизонтальное смещение следующей таблицы
                    leftX = leftX + 1 + tableLengthX;
                }
            }

            return hasValue;
        }

        /// <summary>
        /// Wraps a built table with its period label as T and the Z header title as Z. For a table
        /// that is not built it returns null.
        /// </summary>
        XlsxZLevelTable GetZLevelTable(ITableLinkbase t, PeriodLevel periodLevel, ZLevel zLevel)
        {
            var tab = t.Tab;
            XlsxZLevelTable xlsxLevelTable = null;
            if (t.IsTableBuilt)
            {
                xlsxLevelTable = new XlsxZLevelTable();
                xlsxLevelTable.T = periodLevel.Label;
                xlsxLevelTable.Z = zLevel.Title;
                xlsxLevelTable.Tab = t;
                xlsxLevelTable.CheckValExists();
            }
            return xlsxLevelTable;
        }

        /// <summary>
        /// Draws one Z table starting at column leftX and returns whether any non-blank value was
        /// written. Row 4 holds the T and Z captions. Rows from 5 hold the X header levels, then an
        /// optional row names the open Y axes, then one row per Y header entry with its data.
        /// table.Tab is indexed [column, row]: the first HeaderYDepth columns and the first
        /// HeaderXDepth rows are headers. In open-axis tables, unfilled columns and rows are
        /// dropped using the sets shared by every table of the role.
        /// </summary>
        private bool DrawZLevel(XlsxZLevelTable zt, int leftX, ISet<int> filledRowsIdxs, ISet<int> filledColsIdxs, out int tableLengthX)
        {
            var table = zt.Tab;
            bool hasValue = false;
            tableLengthX = 0;
            if (table.IsTableBuilt)
            {
                tableLengthX = table.TableLengthX;

                if (table.HasOpenNodesX)
                {
                    // With open X nodes the width is recomputed from the shared filled set: Y
                    // header columns, plus filled data columns, plus one column that names the
                    // open axes. Example: HeaderYDepth 2 and filled columns {1, 2, 4, 7} count 2,
                    // 4 and 7, giving 2 + 3 + 1 = 6.
                    tableLengthX = table.HeaderYDepth + filledColsIdxs.Count(p => p > table.HeaderYDepth - 1);

                    tableLengthX += 1;
                    // At least: [empty cell (abstract)]|[open node header]
                }

                // Заголовок (верхняя строка)
                for (int i = 0; i < tableLengthX; i++)
                {
                    // Every caption cell gets the header style. The first shows T= and the last
                    // shows Z=. A one-column table shows only T=, because the i == 0 branch is
                    // checked first.
                    ICell cell = GetRow(4).CreateCell(i + leftX);
                    if (i == 0)
                    {
                        string tableLabel = !string.IsNullOrEmpty(zt.T) ? zt.T : "empty period label";
                        cell.SetCellValue("T= " + tableLabel);
                    }
                    else if (i == tableLengthX - 1)
                    {
                        cell.SetCellValue("Z= " + zt.Z);
                    }

                    cell.CellStyle = CELL_STYLE_HEADER;
                }

                // First X header row. The open-Y label row further down can move rowNum down by
                // one.
                var rowNum = 5;

                // Построение Х-заголовков
                string[] xOpenAxisLabels = new string[table.HeaderXDepth];

                bool hasOpenNodesX = false;
                if (table.HasOpenNodesX)
                {
                    // For each X header level, finds the first data column whose header names an
                    // open aspect. Its label is "Период" for the period aspect, otherwise the
                    // concept's first Russian label for this role. Levels without an open aspect
                    // get an empty string, so the array holds no nulls.
                    for (int headXDepthIdx = 0; headXDepthIdx < table.HeaderXDepth; headXDepthIdx++)
                    {
                        for (int headYDepthIdx = table.HeaderYDepth; headYDepthIdx < table.TableLengthX; headYDepthIdx++)
                        {
                            var cellHeader = table.Tab[headYDepthIdx, headXDepthIdx] as ITableCellHeader;
                            if (!string.IsNullOrWhiteSpace(cellHeader?.NodeOpenAspectName))
                            {
                                string aspectUiValue = "";
                                if (cellHeader.NodeOpenAspectName == "period")
                                {
                                    aspectUiValue = "Период";
                                }
                                else
                                {
                                    // GetQname turns the aspect name into the qualified name that
                                    // the taxonomy lookup takes.
                                    IConcept concept = informationProvider.Taxonomy.GetConceptByQname(GetQname(cellHeader.NodeOpenAspectName));
                                    aspectUiValue = informationProvider.Taxonomy.GetConceptLabelByHrefForRole(concept.href, xbrlReportRole.Role, "ru")?.FirstOrDefault();
                                }
                                xOpenAxisLabels[headXDepthIdx] = aspectUiValue;
                                hasOpenNodesX = true;
                                break;
                            }
                        }
                        if(xOpenAxisLabels[headXDepthIdx] == null)
                        {
                            xOpenAxisLabels[headXDepthIdx] = "";
                        }
                    }
                }

                // Run-length state for merging. Adjacent columns holding the very same header
                // object, compared by reference, form one span, recorded by its start column and
                // its count of visible columns. All four values are reset for each header level.
                ITableCellHeader prevCellHeader = null;
                int prevCellHeaderStartIdx = 0;
                int prevCellHeaderCount = 0;

                int additionalOffset = 0; //Для случая,когда есть открытая ось по Х
                for (int headerDepthIdx = 0; headerDepthIdx < table.HeaderXDepth; headerDepthIdx++)
                {
                    prevCellHeader = null;
                    prevCellHeaderStartIdx = 0;
                    prevCellHeaderCount = 0;
                    additionalOffset = 0;

                    for (int headerWidthIdx = 0; headerWidthIdx < table.TableLengthX; headerWidthIdx++)
                    {
                        // Заполнение колонки заголовков с наименованиями размерностей
                        if (hasOpenNodesX && headerWidthIdx == table.HeaderYDepth - 1)
                        {
                            // Once per header level, the open-axis name goes into the extra column
                            // at HeaderYDepth, between the Y headers and the data.
                            ICell cell = GetRow(headerDepthIdx + rowNum).CreateCell(table.HeaderYDepth + leftX);
                            cell.SetCellValue(xOpenAxisLabels[headerDepthIdx]);
                            cell.CellStyle = CELL_STYLE_HEADER;
                        }

                        var cellHeader = table.Tab[headerWidthIdx, headerDepthIdx] as ITableCellHeader;
                        if (prevCellHeader == cellHeader)
                        {
                            // In open-X tables an unfilled column lengthens the span's reach but
                            // not its width, so the merged width matches the compacted columns.
                            if (table.HasOpenNodesX == false || filledColsIdxs.Contains(headerWidthIdx))
                            {
                                prevCellHeaderCount++;
                            }
                        }
                        else
                        {
                            // A new header object ends the previous span, which is written only if
                            // it covers at least one visible column.
                            if (prevCellHeaderCount > 0 && prevCellHeader != null)
                            {
                                // В таблице с открытыми осями шапка по X сдвигается на 1 колонку вправо после шапки по y
                                if (hasOpenNodesX && prevCellHeaderStartIdx > table.HeaderYDepth - 1)
                                {
                                    // Spans that start in the data area shift one column right,
                                    // past the axis-name column, while spans inside the Y header
                                    // area do not. Once set, the offset stays 1 for the rest of
                                    // this level, because spans arrive left to right.
                                    additionalOffset = 1;
                                }

                                // The column is compacted from the span's start index. If the
                                // start column is unfilled, CompactColumn still lands on the
                                // span's first filled column, because no filled column lies
                                // between the two.
                                ICell cell = GetRow(headerDepthIdx + rowNum).CreateCell(CompactColumn(table, filledColsIdxs, prevCellHeaderStartIdx) + leftX + additionalOffset);

                                var cellHeaderAlter = table.Tab[prevCellHeaderStartIdx, headerDepthIdx] as ITableCellHeader;
                                // Data-entry headers whose text ends in "test" or "0001-01-01" are
                                // written as blank cells.
                                if (cellHeaderAlter?.ForDataEntry == true
                                    && (cellHeaderAlter.UiValue.EndsWith("test")
                                    || cellHeaderAlter.UiValue.EndsWith("0001-01-01")))
                                {
                                    cell.SetCellValue("");
                                }
                                else
                                {
                                    cell.SetCellValue(GetHeaderUIValue(xOpenAxisLabels[headerDepthIdx], table.Tab[prevCellHeaderStartIdx, headerDepthIdx]?.UiValue));
                                }
                                cell.CellStyle = CELL_STYLE_HEADER;

                                // A span of two or more visible columns is merged across them and
                                // outlined. For example, a cell at column 3 with a count of 3
                                // merges columns 3 to 5 of that row.
                                if (prevCellHeaderCount > 1)
                                {
                                    CellRangeAddress cra = new CellRangeAddress(
                                        headerDepthIdx + rowNum,
                                        headerDepthIdx + rowNum,
                                        cell.ColumnIndex,
                                        cell.ColumnIndex + prevCellHeaderCount - 1);
                                    setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cra);
                                    sheet.AddMergedRegion(cra);
                                }
                            }
                            // The current header opens a new span. Its count starts at 0 when its
                            // column is hidden, so a span made only of hidden columns is never
                            // written.
                            prevCellHeader = cellHeader;
                            prevCellHeaderStartIdx = headerWidthIdx;
                            if (table.HasOpenNodesX == false || filledColsIdxs.Contains(headerWidthIdx))
                            {
                                prevCellHeaderCount = 1;
                            }
                            else
                            {
                                prevCellHeaderCount = 0;
                            }
                        }

                        // Ширина столбцов
                        sheet.SetColumnWidth(headerWidthIdx + leftX, SheetModel.COLUMN_WIDTH_DEFAULT);

                        // Ширина столбца заголовков с наименованиями размерностей
                        if (hasOpenNodesX && headerDepthIdx == 0 && headerWidthIdx == table.TableLengthX - 1)
                        {
                            // Each table column's width is set just above by its uncompacted index
                            // from leftX. The column at TableLengthX + leftX also gets the default
                            // width, set once on the first level.
                            sheet.SetColumnWidth(table.TableLengthX + leftX, SheetModel.COLUMN_WIDTH_DEFAULT);
                        }
                    }

                    // Запись последней ячейки X-заголовка
                    if (prevCellHeaderCount > 0 && prevCellHeader != null)
                    {
                        // В таблице с открытыми осями шапка по X сдвигается на 1 колонку вправо после шапки по y
                        if (hasOpenNodesX && prevCellHeaderStartIdx > table.HeaderYDepth - 1)
                        {
                            additionalOffset = 1;
                        }

                        // After the loop the last span of the level is still pending, and it is
                        // written here with the same offset, blanking and merge rules.
                        ICell cell = GetRow(headerDepthIdx + rowNum).CreateCell(CompactColumn(table, filledColsIdxs, prevCellHeaderStartIdx) + leftX + additionalOffset);

                        var cellHeaderAlter = table.Tab[prevCellHeaderStartIdx, headerDepthIdx] as ITableCellHeader;
                        if (cellHeaderAlter?.ForDataEntry == true
                            && (cellHeaderAlter.UiValue.EndsWith("test")
                            || cellHeaderAlter.UiValue.EndsWith("0001-01-01")))
                        {
                            cell.SetCellValue("");
                        }
                        else
                        {
                            cell.SetCellValue(GetHeaderUIValue(xOpenAxisLabels[headerDepthIdx], table.Tab[prevCellHeaderStartIdx, headerDepthIdx]?.UiValue));
                        }
                        cell.CellStyle = CELL_STYLE_HEADER;

                        if (prevCellHeaderCount > 1)
                        {
                            CellRangeAddress cra = new CellRangeAddress(
                                            headerDepthIdx + rowNum,
                                            headerDepthIdx + rowNum,
                                            cell.ColumnIndex,
                                            cell.ColumnIndex + prevCellHeaderCount - 1);
                            setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cra);
                            sheet.AddMergedRegion(cra);
                        }
                    }
                }

                // Заголовки и содержимое ячеек
                for (int headerXDepthIdx = 0; headerXDepthIdx < table.HeaderXDepth; headerXDepthIdx++)
                {
                    // Gives every X header row header-styled cells in the Y header columns, with
                    // caption text only in the top row. With several Y header levels each row is
                    // merged across all of them, so the caption covers the whole Y header block.
                    ICell cell = GetRow(rowNum + headerXDepthIdx).CreateCell(leftX);
                    if (headerXDepthIdx == 0)
                    {
                        cell.SetCellValue("Наименование показателя");
                    }
                    cell.CellStyle = CELL_STYLE_HEADER;

                    //Объединение в случае разных заголовков в соседних ячейках, чтобы занимало несколько строк в высоту
                    if (table.HeaderYDepth > 1)
                    {
                        CellRangeAddress cellRangeAddress =
                                new CellRangeAddress(rowNum + headerXDepthIdx,
                                headerXDepthIdx + rowNum,
                                leftX,
                                leftX + table.HeaderYDepth - 1);
                        sheet.AddMergedRegion(cellRangeAddress);
                        setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cellRangeAddress);
                    }
                }

                // Построение Y-заголовков
                string[] YOpenAxisLabels = new string[table.HeaderYDepth];

                // Mirrors the X-axis scan: for each Y header level, the first body row whose
                // header names an open aspect supplies the label.
                bool hasOpenNodesY = false;
                if (table.HasOpenNodesY)
                {
                    for (int headYDepthIdx = 0; headYDepthIdx < table.HeaderYDepth; headYDepthIdx++)
                    {
                        for (int headerXDepthIdx = table.HeaderXDepth; headerXDepthIdx < table.TableLengthY; headerXDepthIdx++)
                        {
                            var cellHeader = table.Tab[headYDepthIdx, headerXDepthIdx] as ITableCellHeader;
                            if (!string.IsNullOrWhiteSpace(cellHeader?.NodeOpenAspectName))
                            {
                                string aspectUiValue = "";
                                if (cellHeader.NodeOpenAspectName == "period")
                                {
                                    aspectUiValue = "Период";
                                }
                                else
                                {
                                    IConcept concept = informationProvider.Taxonomy.GetConceptByQname(GetQname(cellHeader.NodeOpenAspectName));
                                    aspectUiValue = informationProvider.Taxonomy.GetConceptLabelByHrefForRole(concept.href, xbrlReportRole.Role, "ru")?.FirstOrDefault();
                                }
                                YOpenAxisLabels[headYDepthIdx] = aspectUiValue;
                                hasOpenNodesY = true;
                                break;
                            }
                        }
                        if (YOpenAxisLabels[headYDepthIdx] == null)
                        {
                            YOpenAxisLabels[headYDepthIdx] = "";
                        }
                    }

                    // When any Y level is open, one extra row right below the X headers shows
                    // these labels under the Y header columns and is styled across the table
                    // width. rowNum then moves down by one, so every Y header and data row below
                    // shifts with it.
                    if (hasOpenNodesY)
                    {
                        // Заполнение строки заголовков с наименованиями размерностей
                        for (int headerWidthIdx = 0, headerWidthCount = tableLengthX; headerWidthIdx < headerWidthCount; headerWidthIdx++)
                        {
                            ICell cell = GetRow(rowNum + table.HeaderXDepth).CreateCell(headerWidthIdx + leftX);

                            if (headerWidthIdx < table.HeaderYDepth)
                            {
                                cell.SetCellValue(YOpenAxisLabels[headerWidthIdx]);
                            }
                            cell.CellStyle = CELL_STYLE_HEADER;
                        }
                        rowNum++;
                    }
                }

                // Y headers merge vertically with the same run-length rule as X headers.
                // rowNumWithData starts at HeaderXDepth relative to rowNum and grows only by the
                // rows of written spans, so hidden rows of open-Y tables leave no gaps.
                int headerVStartIdx = 0;
                int headerVCount = 0;
                int rowNumWithData = 0;
                for (int headerVDepthIdx = 0; headerVDepthIdx < table.HeaderYDepth; headerVDepthIdx++)
                {
                    prevCellHeader = null;
                    rowNumWithData = table.HeaderXDepth;
                    headerVStartIdx = 0;
                    headerVCount = 0;

                    for (int headerHDepthIdx = table.HeaderXDepth; headerHDepthIdx < table.TableLengthY; headerHDepthIdx++)
                    {
                        var cellHeader = table.Tab[headerVDepthIdx, headerHDepthIdx] as ITableCellHeader;

                        if (prevCellHeader == cellHeader)
                        {
                            // A hidden row lengthens the span's reach but adds no height.
                            if (table.HasOpenNodesY == false || filledRowsIdxs.Contains(headerHDepthIdx))
                            {
                                headerVCount++;
                            }
                        }
                        else
                        {
                            //Запись объединенных ячеек заголовка в предыдущей строке
                            if (headerVCount > 0 && prevCellHeader != null)
                            {
                                // The finished span is written at its compacted row, in the column
                                // of this Y level.
                                ICell cell = GetRow(rowNumWithData + rowNum).CreateCell(headerVDepthIdx + leftX);

                                var cellHeaderAlter = table.Tab[headerVDepthIdx, headerVStartIdx] as ITableCellHeader;
                                if (cellHeaderAlter?.ForDataEntry == true
                                    && (cellHeaderAlter.UiValue.EndsWith("test")
                                    || cellHeaderAlter.UiValue.EndsWith("0001-01-01")))
                                {
                                    cell.SetCellValue("");
                                }
                                else
                                {
                                    cell.SetCellValue(GetHeaderUIValue(YOpenAxisLabels[headerVDepthIdx], table.Tab[headerVDepthIdx, headerVStartIdx]?.UiValue));
                                }
                                cell.CellStyle = CELL_STYLE_HEADER;

                                // Example: a span of 4 visible rows written at rowNumWithData 3
                                // with rowNum 5 merges rows 8 to 11 in one column.
                                if (headerVCount > 1)
                                {
                                    CellRangeAddress cra = new CellRangeAddress(
                                        rowNumWithData + rowNum, rowNumWithData + rowNum + headerVCount - 1,
                                        headerVDepthIdx + leftX, headerVDepthIdx + leftX);

                                    setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cra);
                                    sheet.AddMergedRegion(cra);
                                }
                                // The next span starts directly below this one.
                                rowNumWithData += headerVCount;
                            }
                            prevCellHeader = cellHeader;
                            headerVStartIdx = headerHDepthIdx;
                            if (table.HasOpenNodesY == false || filledRowsIdxs.Contains(headerHDepthIdx))
                            {
                                headerVCount = 1;
                            }
                            else
                            {
                                headerVCount = 0;
                            }
                        }

                        // Пустая ячейка в заголовке, в которую нельзя занести значения
                        if (hasOpenNodesX && headerVDepthIdx == table.HeaderYDepth - 1)
                        {
                            // With open X nodes, the axis-name column beside the innermost Y level
                            // gets a blank header-styled cell on the row of the span being
                            // collected.
                            ICell cell = GetRow(rowNumWithData + rowNum).CreateCell(headerVDepthIdx + 1 + leftX);
                            cell.SetCellValue("");
                            cell.CellStyle = CELL_STYLE_HEADER;
                        }
                    }

                    // Запись последней ячейки Y-заголовка
                    if (headerVCount > 0 && prevCellHeader != null)
                    {
                        // The last span of each Y level is still pending after the loop and is
                        // written with the same rules.
                        ICell cell = GetRow(rowNumWithData + rowNum).CreateCell(headerVDepthIdx + leftX);

                        var cellHeaderAlter = table.Tab[headerVDepthIdx, headerVStartIdx] as ITableCellHeader;
                        if (cellHeaderAlter?.ForDataEntry == true
                            && (cellHeaderAlter.UiValue.EndsWith("test")
                            || cellHeaderAlter.UiValue.EndsWith("0001-01-01")))
                        {
                            cell.SetCellValue("");
                        }
                        else
                        {
                            cell.SetCellValue(GetHeaderUIValue(YOpenAxisLabels[headerVDepthIdx], table.Tab[headerVDepthIdx, headerVStartIdx]?.UiValue));
                        }
                        cell.CellStyle = CELL_STYLE_HEADER;

                        if (headerVCount > 1)
                        {
                            CellRangeAddress cra = new CellRangeAddress(
                                rowNumWithData + rowNum, rowNumWithData + rowNum + headerVCount - 1,
                                headerVDepthIdx + leftX, headerVDepthIdx + leftX);

                            setRegionBorder(CELL_STYLE_HEADER.BorderBottom, cra);
                            sheet.AddMergedRegion(cra);
                        }
                    }
                }

                // Содержимое ячеек
                int additionalXOffset = 0;
                // Data cells shift one column right when the axis-name column exists.
                if (hasOpenNodesX)
                {
                    additionalXOffset = 1;
                }

                // Uncompacted count of body rows. It is used below only to decide whether dropdown
                // validations are added.
                int rowsNumber = table.TableLengthY - table.HeaderXDepth;
                int rowOffset = 0;

                // Walks the body column by column. rowOffset restarts at HeaderXDepth for each
                // visible column and advances only for visible rows, which matches the rows the Y
                // header pass wrote.
                for (int colIdx = table.HeaderYDepth; colIdx < table.TableLengthX; colIdx++)
                {
                    if (table.HasOpenNodesX == false || filledColsIdxs.Contains(colIdx))
                    {
                        rowOffset = table.HeaderXDepth;
                        for (int rowIdx = table.HeaderXDepth; rowIdx < table.TableLengthY; rowIdx++)
                        {
                            if (table.HasOpenNodesY == false || filledRowsIdxs.Contains(rowIdx))
                            {
                                var cellContent = table.Tab[colIdx, rowIdx];
                                string val = cellContent?.UiValue;

                                // Defaults for non-numeric values and for numeric values that stay
                                // as text.
                                ICellStyle cssStyleDisabled = CELL_STYLE_DISABLED;
                                ICellStyle cssStyle = CELL_STYLE_BORDERED;

                                double? numVal = null;

                                // Only TableCellValue cells with a numeric XSD type go through
                                // number handling. All other cells keep their UI text.
                                if (cellContent is TableCellValue tableCellValue)
                                {
                                    XsdType elType = tableCellValue.ElType;
                                    if (elType == XsdType.XsdDecimal ||
                                        elType == XsdType.XsdMonetary ||
                                        elType == XsdType.XsdDouble ||
                                        elType == XsdType.XsdInteger ||
                                        elType == XsdType.XsdFloat)
                                    {
                                        // Если значение является числом, конвертируем из UI в xml формат для корректной работы NumericConverter
                                        // в XlsxExportTable.BuildXmlTable
                                        // Проверка на кол-во символов (т.е. xml значение НЕ должно быть слишком длинным) модет быть устранена после
                                        // исправления расчета NumericConverter для длинных чисел

                                        if (!string.IsNullOrEmpty(cellContent?.Value))
                                        {
                                            // Normalises the raw XML value to count its digits.
                                            // Example: "-1234.5000" is negative with 4 places
                                            // after the dot, trims to "-1234.5", and counts 7 - 1
                                            // for the dot - 1 for the sign = 5 digits.
                                            string curStr = cellContent?.Value.Trim();

                                            bool isNegative = curStr?.StartsWith('-') ?? false;
                                            bool hasDecimals = cellContent?.Value.Contains(".") ?? false;

                                            int decimalsCount = 0;
                                            // The place count is taken before trimming, so
                                            // trailing zeros still decide how many decimals are
                                            // displayed.
                                            if (hasDecimals)
                                            {
                                                // Кол-во цифр после запятой
                                                decimalsCount = (curStr.Split(new[] { '.' }).LastOrDefault() ?? "").Length;

                                                // Отсекание конечных нулей
                                                curStr = curStr?.TrimEnd('0');
                                                // Zeros are trimmed only when a dot is present, so
                                                // "1000" keeps its zeros. "100.00" trims to "100."
                                                // and then "100", and it loses its decimal flag, so
                                                // it is shown with the integer style.
                                                curStr = curStr?.TrimEnd('.');
                                                // На случай, если в десятичном дроби только нули - не убираем 1 ноль перед точкой
                                                hasDecimals = curStr?.Contains(".") ?? false;
                                            }

                                            // A value such as ".000" trims to nothing and is
                                            // counted as "0".
                                            if (string.IsNullOrEmpty(curStr))
                                            {
                                                curStr = "0";
                                            }
                                            int strlen = curStr?.Length ?? 0;
                                            // Если есть символ - разделитель, то он не входит в длину числа
                                            if (hasDecimals)
                                            { strlen--; }
                                            // Символ "-" не входит в длину числа
                                            if (isNegative)
                                            { strlen--; }

                                            // Up to 15 digits the value becomes a number cell. A
                                            // double keeps only about 15 significant decimal
                                            // digits, so longer values are written as text with
                                            // the quote-prefixed long-number style.
                                            if(strlen <= 15)
                                            {
                                                val = cellContent?.Value;
                                                // Parsing uses the trimmed text with the invariant
                                                // culture, so the dot is always the decimal
                                                // separator. val keeps the raw XML value for
                                                // RegisterLoadedValue.
                                                if (double.TryParse(curStr, NumberStyles.Number, CultureInfo.InvariantCulture, out double doubleVal))
                                                {
                                                    numVal = doubleVal;
                                                    if (hasDecimals)
                                                    {
                                                        // The decimal style has decimalsCount fixed places,
                                                        // so "-1234.5000" is shown as -1,234.5000.
                                                        cssStyleDisabled = GetDecimalStyle(CELL_STYLE_DISABLED, decimalsCount);
                                                        cssStyle = GetDecimalStyle(CELL_STYLE_BORDERED, decimalsCount);
                                                    }
                                                    else
                                                    {
                                                        cssStyleDisabled = CELL_STYLE_DISABLED_INTEGER;
                                                        cssStyle = CELL_STYLE_BORDERED_INTEGER;
                                                    }
                                                }
                                                else
                                                {
                                                    // Numeric text that does not parse is written as a
                                                    // string, with the current culture's decimal
                                                    // separator in place of the dot.
                                                    val = cellContent?.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                                    cssStyleDisabled = CELL_STYLE_DISABLED;
                                                    cssStyle = CELL_STYLE_BORDERED;
                                                }
                                            }
                                            else
                                            {
                                                val = cellContent?.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                                cssStyleDisabled = CELL_STYLE_DISABLED_LONGNUMBER;
                                                cssStyle = CELL_STYLE_BORDERED_LONGNUMBER;
                                            }
                                        }
                                        
                                    }
                                }

                                hasValue |= string.IsNullOrWhiteSpace(val) == false;

                                // The column is compacted like the X headers and shifted past the
                                // axis-name column. rowOffset advances after every visible cell,
                                // even an empty one, which keeps the rows aligned with the Y
                                // headers.
                                ICell cell = GetRow(rowOffset + rowNum).CreateCell(CompactColumn(table, filledColsIdxs, colIdx) + leftX + additionalXOffset);
                                rowOffset++;
                                // Numeric cells and non-blank text are both reported to the
                                // information provider. Blank cells are created and styled but
                                // hold no value.
                                if (numVal.HasValue)
                                {
                                    cell.SetCellValue(numVal.Value);
                                    cell.SetCellType(CellType.Numeric);
                                    hasValue = true;
                                    informationProvider.RegisterLoadedValue(val);
                                }
                                else if (!string.IsNullOrWhiteSpace(val))
                                {
                                    cell.SetCellValue(val);
                                    cell.SetCellType(CellType.String);
                                    hasValue = true;
                                    informationProvider.RegisterLoadedValue(val);
                                }

                                // Enumeration items are registered on the enumeration sheet for
                                // every such cell, keyed by the concept's qualified name. The
                                // dropdown is added only when the table has at most 1000 body
                                // rows. For the enumerationSetItemType type the error box is
                                // turned off.
                                if (cellContent is ITableCellValue cellValue && cellValue.EnumItems != null && cellValue.EnumItems.Count > 0)
                                {
                                    xlsxEnumerationDataSheet.add(cellValue?.ConceptRef?.Qname.ToString(), cellValue.EnumItems);
                                    if (rowsNumber <= 1000)
                                    {
                                        AddEnumConstraintsToCell(cell, cellValue?.ConceptRef?.Qname.ToString(), !"enumerationSetItemType".Equals(cellValue?.ConceptRef?.Type.Name));
                                    }
                                }

                                // Non-editable cells get the grey disabled variant. Editable cells
                                // and cells with no content get the bordered variant, each with
                                // the numeric format chosen above.
                                if (cellContent != null && cellContent.Editable == false)
                                {
                                    cell.CellStyle = cssStyleDisabled;
                                }
                                else
                                {
                                    cell.CellStyle = cssStyle;
                                }
                            }
                        }
                    }
                }
            }
            return hasValue;
        }

        /// <summary>
        /// With open X nodes, a data column is placed after the filled data columns before it, so
        /// unfilled columns leave no gaps and the columns fit the table's width.
        /// </summary>
        private static int CompactColumn(ITableLinkbase table, ISet<int> filledColsIdxs, int col)
        {
            // Header columns keep their index. Example: with HeaderYDepth 2 and filled columns {2,
            // 4, 7}, column 7 maps to 2 + 2 = 4, since columns 2 and 4 lie before it. Column 4
            // maps to 3, and unfilled column 5 maps to 4, the same slot as the next filled column.
            if (!table.HasOpenNodesX || col < table.HeaderYDepth)
                return col;
            return table.HeaderYDepth + filledColsIdxs.Count(p => p >= table.HeaderYDepth && p < col);
        }

        /// <summary>
        /// Returns the existing row or creates it. Several tables and both header passes write into
        /// the same rows, and CreateRow on an existing index would replace that row with an empty
        /// one.
        /// </summary>
        public IRow GetRow(int rowNum)
        {
            var row = sheet.GetRow(rowNum);
            if (row == null)
            {
                return sheet.CreateRow(rowNum);
            }
            else
            {
                return row;
            }
        }

        /**
         * Adds enumeration constraints to a cell, if the concept has an enum reference
         * 
         * @param conceptName the cell concept name
         */
        public void AddEnumConstraintsToCell(ICell cell, String conceptName, bool showErrorBox)
        {
            // Does nothing when the concept name is empty or the enumeration sheet has no list
            // formula for it. Otherwise it adds a list validation covering only this one cell, and
            // blank entries are allowed.
            if (!string.IsNullOrEmpty(conceptName))
            {

                String formula = xlsxEnumerationDataSheet.getEnumReference(conceptName);
                if (formula != null)
                {

                    CellRangeAddressList addressList = new CellRangeAddressList(
                            cell.Row.RowNum,
                            cell.Row.RowNum,
                            cell.ColumnIndex,
                            cell.ColumnIndex);

                    // Ограничение списка допустимых значений
                    XSSFDataValidationHelper dvHelper =
                            new XSSFDataValidationHelper(sheet as XSSFSheet);
                    XSSFDataValidationConstraint dvConstraint =
                            (XSSFDataValidationConstraint)dvHelper.CreateFormulaListConstraint(formula);
                    XSSFDataValidation dataValidation = (XSSFDataValidation)dvHelper.CreateValidation(dvConstraint, addressList);
                    dataValidation.EmptyCellAllowed = true; // пустые значения разрешены
                    dataValidation.ShowErrorBox = showErrorBox; // отображать в случае ошибки
                    sheet.AddValidationData(dataValidation);
                }

            }
        }

        /// <summary>
        /// Builds the editable-cell styles: hair borders, wrapped text and top alignment. The
        /// integer variant shows thousands grouping with no decimals. The decimal variant shows up
        /// to 14 optional places. The long-number variant sets the quote prefix, so Excel keeps the
        /// content as text.
        /// </summary>
        public void createDefaultStyle()
        {
            var style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            CELL_STYLE_BORDERED = style;

            var styleInt = sheet.Workbook.CreateCellStyle();
            styleInt.CloneStyleFrom(CELL_STYLE_BORDERED);
            var formatInt = sheet.Workbook.CreateDataFormat();
            styleInt.DataFormat = formatInt.GetFormat("#,##0");
            CELL_STYLE_BORDERED_INTEGER = styleInt;

            var styleDec = sheet.Workbook.CreateCellStyle();
            styleDec.CloneStyleFrom(CELL_STYLE_BORDERED);
            var formatDec = sheet.Workbook.CreateDataFormat();
            styleDec.DataFormat = formatDec.GetFormat("#,##0.##############");
            CELL_STYLE_BORDERED_DECIMAL = styleDec;

            CELL_STYLE_BORDERED_LONGNUMBER = sheet.Workbook.CreateCellStyle();
            CELL_STYLE_BORDERED_LONGNUMBER.CloneStyleFrom(CELL_STYLE_BORDERED);
            ((XSSFCellStyle)CELL_STYLE_BORDERED_LONGNUMBER).GetCoreXf().quotePrefix = true;
        }

        /// <summary>
        /// Header style: the same borders and alignment, plus a solid 25% grey fill and a black
        /// 10-point Arial font.
        /// </summary>
        public void createBoldStyle()
        {
            var style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            //cell background
            style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            style.FillPattern = FillPattern.SolidForeground;

            var font = sheet.Workbook.CreateFont();
            font.FontHeightInPoints = 10;
            font.FontName = "Arial";
            font.Color = IndexedColors.Black.Index;
            font.IsItalic = false;
            style.SetFont(font);

            
            CELL_STYLE_HEADER = style;
        }

        /// <summary>
        /// Non-editable styles use the bordered layout with the same grey fill as the headers but
        /// the default font. Their integer, decimal and long-number variants mirror those of
        /// createDefaultStyle.
        /// </summary>
        public void createDisabledStyle()
        {
            var style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            //cell background
            style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            style.FillPattern = FillPattern.SolidForeground;
            CELL_STYLE_DISABLED = style;

            var styleInt = sheet.Workbook.CreateCellStyle();
            styleInt.CloneStyleFrom(CELL_STYLE_DISABLED);
            var formatInt = sheet.Workbook.CreateDataFormat();
            styleInt.DataFormat = formatInt.GetFormat("#,##0");
            CELL_STYLE_DISABLED_INTEGER = styleInt;

            var styleDec = sheet.Workbook.CreateCellStyle();
            styleDec.CloneStyleFrom(CELL_STYLE_DISABLED);
            var formatDec = sheet.Workbook.CreateDataFormat();
            styleDec.DataFormat = formatDec.GetFormat("#,##0.##############");
            CELL_STYLE_DISABLED_DECIMAL = styleDec;

            CELL_STYLE_DISABLED_LONGNUMBER = sheet.Workbook.CreateCellStyle();
            CELL_STYLE_DISABLED_LONGNUMBER.CloneStyleFrom(CELL_STYLE_DISABLED);
            ((XSSFCellStyle)CELL_STYLE_DISABLED_LONGNUMBER).GetCoreXf().quotePrefix = true;
        }

        /// <summary>
        /// Returns a style cloned from baseStyle with exactly the given number of fixed decimal
        /// places. It is created once per pair and reused afterwards. Example: decimals 3 gives the
        /// format "#,##0.000", so 2.5 is shown as 2.500.
        /// </summary>
        private ICellStyle GetDecimalStyle(ICellStyle baseStyle, int decimals)
        {
            Dictionary<int, ICellStyle> subDict;
            if (!decimalStylesDict.TryGetValue(baseStyle, out subDict))
            {
                subDict = new Dictionary<int, ICellStyle>();
                decimalStylesDict.Add(baseStyle, subDict);
            }

            ICellStyle retStyle;
            if (subDict.TryGetValue(decimals, out retStyle))
            {
                return retStyle;
            }

            retStyle = sheet.Workbook.CreateCellStyle();
            retStyle.CloneStyleFrom(baseStyle);
            var format = sheet.Workbook.CreateDataFormat();
            retStyle.DataFormat = format.GetFormat("#,##0." + "".PadRight(decimals, '0'));

            subDict.Add(decimals, retStyle);

            return retStyle;
        }

        public void AddMergedRegion(CellRangeAddress region)
        {
            sheet.AddMergedRegion(region);
        }

        public void SetColumnWidth(int colNumber, int width)
        {
            sheet.SetColumnWidth(colNumber, width);
        }

        /// <summary>
        /// Gives access to the enumeration collector, which holds every list registered while
        /// drawing.
        /// </summary>
        public XlsxEnumerationDataSheet GetEnumeratorData()
        {
            return xlsxEnumerationDataSheet;
        }

        // Рисуется граница по периметру ячеек
        public void setRegionBorder(BorderStyle border, CellRangeAddress cra)
        {
            // RegionUtil applies the border to the cells along each edge of the range, so a merged
            // region shows one outline. BorderStyle is cast to its numeric value for these
            // overloads.
            RegionUtil.SetBorderBottom((int)border, cra, sheet);
            RegionUtil.SetBorderTop((int)border, cra, sheet);
            RegionUtil.SetBorderLeft((int)border, cra, sheet);
            RegionUtil.SetBorderRight((int)border, cra, sheet);
        }
    }
}
