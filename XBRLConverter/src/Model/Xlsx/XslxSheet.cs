/*
 * Lays out one XBRL report role as a worksheet in an NPOI XSSF workbook. Rows 0–2 hold a link back
 * to the TOC sheet, the role label and the role URI. DrawRoleSheet asks the information provider
 * for the period, the Z headers and one built table per Z header, and draws the tables side by
 * side with one blank column between them. Each table gets its own T/Z caption row, merged column
 * and row headers, optional open-axis label rows or columns, and the value cells. Open-axis
 * columns and rows that hold no data in any of the role's tables are left out, so the grid is
 * compacted. Value cells get a locked or editable style and, when the concept is an enumeration, a
 * dropdown list from the shared enumeration data sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.HPSF;
using NPOI.HSSF.Model;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System.Xml;
using XBRLConverter.Commands;
using XBRLConverter.FixHeadersModel;
using XBRLConverter.Taxonomy;
using ISheet = NPOI.SS.UserModel.ISheet;

namespace XBRLConverter.Model.Xlsx
{
    /// <summary>
    /// Each instance owns one sheet of the workbook, and its constructor writes the sheet's first
    /// three rows. Header and value cells go from row 4 down.
    /// </summary>
    class XslxSheet
    {
        public static string EMPTY_ROW_HEADER = "empty row header";
        /// <summary>
        /// One default ZLevel that stands for "no Z axis". DrawRoleSheet tests for it by reference,
        /// so it has to be this very list instance and not a copy.
        /// </summary>
        static IList<ZLevel> EMPTY_ZHEADER = new List<ZLevel> { new ZLevel() };
        IXlsxInformationProvider informationProvider;
        ISheet sheet;
        XbrlReportRole xbrlReportRole;
        /// <summary>
        /// The three cell styles are created once per instance by the constructor and shared by
        /// every cell this sheet draws.
        /// </summary>
        ICellStyle CELL_STYLE_BORDERED;
        ICellStyle CELL_STYLE_HEADER;
        ICellStyle CELL_STYLE_DISABLED;
        XlsxEnumerationDataSheet xlsxEnumerationDataSheet;
        /// <summary>
        /// When true, DrawRoleSheet skips any Z-level table that has no values.
        /// </summary>
        bool exportWithDataOnly;

        /// <summary>
        /// The sheet field has to be assigned before DrawRoleInfo and the create*Style calls,
        /// because they write to it and to its workbook.
        /// </summary>
        public XslxSheet(IXlsxInformationProvider informationProvider, XSSFWorkbook book, XbrlReportRole xbrlReportRole, String sheetTitle, XlsxEnumerationDataSheet xlsxEnumerationDataSheet, bool exportWithDataOnly)
        {
            this.informationProvider = informationProvider;
            this.xbrlReportRole = xbrlReportRole;
            sheet = book.CreateSheet(sheetTitle);
            DrawRoleInfo(book, xbrlReportRole);
            this.xlsxEnumerationDataSheet = xlsxEnumerationDataSheet;
            this.exportWithDataOnly = exportWithDataOnly;
            createDefaultStyle();
            createBoldStyle();
            createDisabledStyle();
        }

        /// <summary>
        /// Row 0 gets a "TOC" cell whose in-document hyperlink points to A1 of a sheet named TOC.
        /// Rows 1 and 2 get the role label and the role URI in column A.
        /// </summary>
        private void DrawRoleInfo(XSSFWorkbook workbook, XbrlReportRole xbrlReportRole)
        {
            ICell roleCell = sheet.CreateRow(0).CreateCell(0);
            roleCell.SetCellValue("TOC");
            XSSFHyperlink hyperlink = (XSSFHyperlink)workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
            hyperlink.Address = "'TOC'!A1";
            roleCell.Hyperlink = hyperlink;

            sheet.CreateRow(1).CreateCell(0).SetCellValue(xbrlReportRole.Label);

            sheet.CreateRow(2).CreateCell(0).SetCellValue(xbrlReportRole.Role);
        }

        /// <summary>
        /// Splits at the last colon. For example, "ns:Name" gives the local name "Name" and the
        /// namespace string "ns", and "a:b:c" gives "c" and "a:b". A string with no colon becomes a
        /// name with no namespace.
        /// </summary>
        private XmlQualifiedName GetQname(String aspectNameString)
        {
            XmlQualifiedName tmp = null;
            if (aspectNameString.Contains(":"))
            {
                String[] buf = aspectNameString.Split(':');
                String bufString = buf[buf.Length - 1];
                String nameSpaceString = aspectNameString.Substring(0, aspectNameString.Length - bufString.Length - 1);
                tmp = new XmlQualifiedName(bufString, nameSpaceString);
            }
            else
                tmp = new XmlQualifiedName(aspectNameString);
            return tmp;
        }

        /// <summary>
        /// Strips a leading open-axis label plus three following characters from a header value.
        /// For example, label "Axis" with value "Axis - X" returns "X". Values are returned
        /// unchanged when the label is blank or is the period label "Период", when the value
        /// doesn't start with the label, or when it is too short.
        /// </summary>
        private string GetHeaderUIValue(string openAxisLabel, string uiValue)
        {
            if(string.IsNullOrWhiteSpace(openAxisLabel) || "Период".Equals(openAxisLabel))
                return uiValue;
            else if((uiValue?.StartsWith(openAxisLabel) ?? false) && uiValue.Length >= openAxisLabel.Length + 3)
                return uiValue?.Substring(openAxisLabel.Length + 3);
            return uiValue;
        }

        /// <summary>
        /// Works in two passes. The first builds every Z-level table and collects the union of
        /// filled row and column indexes across all of them. The second draws the tables using that
        /// shared union, so all tables of the role compact the same rows and columns. Returns true
        /// if at least one table wrote a non-blank value.
        /// </summary>
        public bool DrawRoleSheet()
        {
            bool isDrawn = false;
            PeriodLevel periodLevel = informationProvider.GetPeriod();
            IList<ZLevel> zheader = informationProvider.GetZHeaders(xbrlReportRole.Role, true);
            if (zheader.Count == 0)
                zheader = EMPTY_ZHEADER;

            int tableLeftX = 0;
            int tableLengthX;
            List<XlsxZLevelTable> zLevelTables = new List<XlsxZLevelTable>();
            List<XlsxZLevelTable> zLevelTablesWithT = new List<XlsxZLevelTable>();
            HashSet<int> filledRowsIdxs = new HashSet<int>();
            HashSet<int> filledColsIdxs = new HashSet<int>();

            foreach (var z in zheader)
            {
                ZLevel zLevel = z;
                // With the sentinel list the table is requested with a null Z level. The default
                // ZLevel is still passed to GetZLevelTable for its title.
                if (zheader == EMPTY_ZHEADER)
                    zLevel = null;
                TLBUiModel tableUi = informationProvider.GetTable(xbrlReportRole.Role, zLevel, true);

                XlsxZLevelTable zLevelTable = GetZLevelTable(tableUi, periodLevel, z);
                if (zLevelTable == null)
                    continue;
                // RowsWithVals and ColsWithVals are merged across all Z tables, not kept per
                // table.
                filledRowsIdxs.UnionWith(zLevelTable.RowsWithVals);
                filledColsIdxs.UnionWith(zLevelTable.ColsWithVals);
                zLevelTables.Add(zLevelTable);
            }

            foreach (XlsxZLevelTable zt in zLevelTables)
            {
                // A table is drawn either when the data-only export is off or when it holds at
                // least one value.
                if (!exportWithDataOnly || zt.CheckValExists())
                {
                    int tableHeigth;
                    bool dramWasSuccessful = DrawZLevel(zt, tableLeftX, filledRowsIdxs, filledColsIdxs, out tableHeigth);
                    isDrawn |= dramWasSuccessful;
                    // The next table starts one column past this one. For example, a table 6
                    // columns wide starting at 0 puts the next one at column 7.
                    tableLeftX = tableLeftX + 1 + tableHeigth;
                }
            }
            return isDrawn;
        }

        /// <summary>
        /// Returns null when the table model isn't built; DrawRoleSheet skips those. Otherwise it
        /// pairs the table with the period label as T and the Z header title as Z.
        /// </summary>
        private XlsxZLevelTable GetZLevelTable(TLBUiModel t, PeriodLevel periodLevel, ZLevel zLevel)
        {
            var bufTab = t.Tab;
            XlsxZLevelTable zLevelTable = null;
            var tableExist = false;
            if (t.IsTableBuilt)
            {
                zLevelTable = new XlsxZLevelTable();
                zLevelTable.T = periodLevel.Label;
                zLevelTable.Z = zLevel.Title;
                zLevelTable.Tab = t;
                tableExist = zLevelTable.CheckValExists();
            }
            return zLevelTable;
        }

        /// <summary>
        /// Row layout: row 4 is the T/Z caption, rows 5 onward are the column-header levels, then
        /// an optional open-Y label row, then the data rows. Tab is indexed [column, row].
        /// tableLengthX comes back through the out parameter so the caller can place the next
        /// table.
        /// </summary>
        private bool DrawZLevel(XlsxZLevelTable zt, int leftX, ISet<int> filledRowsIdxs, ISet<int> filledColsIdxs, out int tableLengthX)
        {
            TLBUiModel tab = zt.Tab;
            bool isDrawn = false;
            tableLengthX = 0;
            if (tab.IsTableBuilt)
            {
                tableLengthX = tab.TableLengthX;
                int hederYdepth = tab.HeaderYDepth;
                // With open X axes the width is the row-header columns plus the filled data
                // columns, plus one column for the open-axis label. For example, HeaderYDepth 2
                // and filled columns {2,4,5} give 2+3+1 = 6.
                if (tab.HasOpenNodesX)
                {
                    tableLengthX = tab.HeaderYDepth + filledColsIdxs.Count(p => p > tab.HeaderYDepth - 1);
                    tableLengthX = tableLengthX + 1;
                    hederYdepth ++;
                }

                // Row 4 gets "T= period" in the first column and "Z= title" in the last. The other
                // cells are only styled, and a one-column table shows only the T caption.
                for (int i = 0; i < tableLengthX; i++)
                {
                    ICell headerCell = GetRow(4).CreateCell(i + leftX);
                    if (i == 0)
                    {
                        string t_label = !string.IsNullOrEmpty(zt.T) ? zt.T : "empty period label";
                        headerCell.SetCellValue("T= " + t_label);
                    }
                    else if (i == tableLengthX - 1)
                    {
                        headerCell.SetCellValue("Z= " + zt.Z);
                    }

                    headerCell.CellStyle = CELL_STYLE_HEADER;
                }

                // The first row of the row-header and data area, counted from HeaderXDepth. It
                // moves down by one when an open-Y label row is inserted.
                int openAxisHeaderRowNum = 5;
                string[] openAxisHeaders = new string[tab.HeaderXDepth];
                bool isNeedDrawOpenAxisHeader = false;
                // For each column-header level, finds the first data column whose header names an
                // open aspect and uses that aspect's label for the whole level. "period" maps to
                // "Период"; other aspects use the Russian standard label of the taxonomy concept.
                if(tab.HasOpenNodesX)
                {
                    for (int j = 0; j < tab.HeaderXDepth; j++)
                    {
                        for (int i = tab.HeaderYDepth; i < tab.TableLengthX; i++)
                        {
                            ITableCellHeader cell = tab.Tab[i, j] as ITableCellHeader;
                            if (!string.IsNullOrWhiteSpace(cell?.NodeOpenAspectName))
                            {
                                string openAxisLabel = "";
                                if(cell.NodeOpenAspectName == "period")
                                {
                                    openAxisLabel = "Период";
                                }
                                else
                                {
                                    var nameelement = informationProvider.Taxonomy.GetConceptByQname(GetQname(cell.NodeOpenAspectName));
                                    openAxisLabel = informationProvider.Taxonomy.GetConceptLabelByHref(nameelement.href, "ru", "http://www.xbrl.org/2003/role/label")?.FirstOrDefault();
                                }
                                openAxisHeaders[j] = openAxisLabel;
                                
                                isNeedDrawOpenAxisHeader = true;
                                break;
                            }
                        }
                        // A level with no open aspect, or an aspect with no label, gets an empty
                        // string. This lets GetHeaderUIValue return the value unchanged for that
                        // level.
                        if (openAxisHeaders[j] == null)
                            openAxisHeaders[j] = "";
                    }
                }

                // Run-merge state. past is the header object of the current run, past_mult its
                // first column, current_mult how many counted columns it spans, and shift the
                // one-column offset past the open-axis label column.
                ITableCellHeader past = null;
                int past_mult = 0;
                int current_mult = 0;
                int shift = 0;

                for (int i = 0; i < tab.HeaderXDepth; i++)
                {
                    past = null;
                    past_mult = 0;
                    current_mult = 0;
                    shift = 0;

                    for (int j = 0; j < tab.TableLengthX; j++)
                    {
                        // The open-axis label of this level goes into column HeaderYDepth of the
                        // table, the column that was added to tableLengthX.
                        if (isNeedDrawOpenAxisHeader && j == tab.HeaderYDepth - 1)
                        {
                            ICell tCell = GetRow(i + 5).CreateCell(tab.HeaderYDepth + leftX);
                            tCell.SetCellValue(openAxisHeaders[i]);
                            tCell.CellStyle = CELL_STYLE_HEADER;
                        }

                        ITableCellHeader present = tab.Tab[j, i] is ITableCellHeader ? tab.Tab[j, i] as ITableCellHeader : null;
                        // Adjacent columns sharing the same header object form one run. With open
                        // X axes only filled columns add to the run's width, so the merge matches
                        // the compacted columns.
                        if (past == present)
                        {
                            if(!tab.HasOpenNodesX || filledColsIdxs.Contains(j))
                                current_mult++;
                        }
                        else
                        {
                            if (current_mult > 0)
                            {
                                if (past != null)
                                {
                                    // Headers of data columns move one column right to clear the
                                    // open-axis label column. Once set, shift stays on for the
                                    // rest of this level's columns.
                                    if(isNeedDrawOpenAxisHeader && past_mult > tab.HeaderYDepth - 1)
                                        shift = 1;
                                    // The run's cell goes at its compacted column position, so
                                    // unfilled open columns leave no gaps.
                                    ICell nCell = GetRow(i + 5).CreateCell(CompactColumn(tab, filledColsIdxs, past_mult) + leftX + shift);
                                    ITableCellHeader th = tab.Tab[past_mult, i] as ITableCellHeader;
                                    // Data-entry headers whose UI value ends in "test" or
                                    // "0001-01-01" are written as empty cells. All other headers
                                    // go through GetHeaderUIValue.
                                    if ((th != null && th.ForDataEntry) && (th.UiValue.EndsWith("test") || th.UiValue.EndsWith("0001-01-01")))
                                        nCell.SetCellValue("");
                                    else
                                        nCell.SetCellValue(GetHeaderUIValue(openAxisHeaders[i], tab.Tab[past_mult, i]?.UiValue));
                                    nCell.CellStyle = CELL_STYLE_HEADER;

                                    
                                    // A run spanning several counted columns becomes one merged
                                    // cell with borders on all sides. A run of width 1 is a single
                                    // cell.
                                    if (current_mult > 1)
                                    {
                                        CellRangeAddress region = new CellRangeAddress(i + 5, i + 5,
                                            nCell.ColumnIndex, nCell.ColumnIndex + current_mult - 1);
                                        setRegionBorder(getCellStyleHeader().BorderBottom, region);
                                        sheet.AddMergedRegion(region);
                                    }
                                }
                            }
                            // A new run starts. With open X axes an unfilled first column starts
                            // it at width 0, so it is drawn only if a later filled column joins
                            // it.
                            past = present;
                            past_mult = j;
                            if (!tab.HasOpenNodesX || filledColsIdxs.Contains(j))
                                current_mult = 1;
                            else
                                current_mult = 0;
                        }
                        // The width is in 1/256ths of a character, so 5100 is about 20 characters.
                        sheet.SetColumnWidth(j + leftX, 5100);
                        if (isNeedDrawOpenAxisHeader && i == 0 && j == tab.TableLengthX - 1)
                        {
                            // Also widens the extra open-axis column past the table's last model
                            // column, once per table.
                            sheet.SetColumnWidth(tab.TableLengthX + leftX, 5100);
                        }
                    }
                    // The last run of the level ends with the row and never reaches the else
                    // branch, so it is written here with the same rules.
                    if (current_mult > 0)
                    {
                        if (past != null)
                        {
                            if (isNeedDrawOpenAxisHeader && past_mult > tab.HeaderYDepth - 1)
                                shift = 1;
                            ICell sCell = this.GetRow(i + 5).CreateCell(CompactColumn(tab, filledColsIdxs, past_mult) + leftX + shift);
                            ITableCellHeader th2 = tab.Tab[past_mult, i] as ITableCellHeader;
                            if ((th2 != null && th2.ForDataEntry) && (th2.UiValue.EndsWith("test") || th2.UiValue.EndsWith("0001-01-01")))
                                sCell.SetCellValue("");
                            else
                                sCell.SetCellValue(GetHeaderUIValue(openAxisHeaders[i], tab.Tab[past_mult, i]?.UiValue));
                            sCell.CellStyle = CELL_STYLE_HEADER;

                            if (current_mult > 1)
                            {
                                CellRangeAddress region = new CellRangeAddress(i + 5, i + 5,
                                    sCell.ColumnIndex, sCell.ColumnIndex + current_mult - 1);
                                setRegionBorder(getCellStyleHeader().BorderBottom, region);
                                sheet.AddMergedRegion(region);
                            }
                        }
                    }
                }

                // Fills the row-header corner for every column-header level. The caption goes in
                // the first level only, and each level is merged across the HeaderYDepth
                // row-header columns.
                for (int i = 0; i < tab.HeaderXDepth; i++)
                {
                    ICell hCell = GetRow(5 + i).CreateCell(leftX);
                    if(i == 0)
                        hCell.SetCellValue("Наименование показателя");
                    hCell.CellStyle = CELL_STYLE_HEADER;
                    if (tab.HeaderYDepth > 1)
                    {
                        CellRangeAddress region = new CellRangeAddress(5 + i, i + 5,
                            leftX, leftX + tab.HeaderYDepth - 1);
                        int regNum = sheet.AddMergedRegion(region);
                        setRegionBorder(getCellStyleHeader().BorderBottom, region);
                    }
                }

                // Same label search as for X, but per row-header column, scanning data rows for a
                // header that names an open aspect.
                string[] openAxisHeaders2 = new string[tab.HeaderYDepth];
                bool isNeedDrawOpenAxisHeader2 = false;
                if (tab.HasOpenNodesY)
                {
                    for (int j = 0; j < tab.HeaderYDepth; j++)
                    {
                        for (int i = tab.HeaderXDepth; i < tab.TableLengthY; i++)
                        {
                            ITableCellHeader cell = tab.Tab[j, i] as ITableCellHeader;
                            if (!string.IsNullOrWhiteSpace(cell?.NodeOpenAspectName))
                            {
                                string openAxisLabel = "";
                                if (cell.NodeOpenAspectName == "period")
                                {
                                    openAxisLabel = "Период";
                                }
                                else
                                {
                                    var nameelement = informationProvider.Taxonomy.GetConceptByQname(GetQname(cell.NodeOpenAspectName));
                                    openAxisLabel = informationProvider.Taxonomy.GetConceptLabelByHref(nameelement.href, "ru", "http://www.xbrl.org/2003/role/label")?.FirstOrDefault();
                                }
                                openAxisHeaders2[j] = openAxisLabel;
                                
                                isNeedDrawOpenAxisHeader2 = true;
                                break;
                            }
                        }
                        if (openAxisHeaders2[j] == null)
                            openAxisHeaders2[j] = "";
                    }
                    // When any open Y aspect is found, one extra header row right under the column
                    // headers holds the labels in the row-header columns. The rest of that row is
                    // styled blank up to tableLengthX.
                    if(isNeedDrawOpenAxisHeader2)
                    {
                        int len = tableLengthX;
                        for (int j = 0; j < len; j++)
                        {
                            ICell hCell = GetRow(5 + tab.HeaderXDepth).CreateCell(j + leftX);
                            if (j < tab.HeaderYDepth)
                            {
                                hCell.SetCellValue(openAxisHeaders2[j]);
                            }
                            hCell.CellStyle = CELL_STYLE_HEADER;
                        }
                        // Pushes every row header and value one row down, below the inserted label
                        // row.
                        openAxisHeaderRowNum++;
                    }
                    
                }
                

                // Row headers are merged vertically with the same run logic as the column headers.
                // current_count counts only filled rows when the Y axis is open.
                int current_count = 0;
                past_mult = 0;
                int first_level_number = 0;

                for (int i = 0; i < tab.HeaderYDepth; i++)
                {
                    past = null;
                    past_mult = 0;
                    // The compacted row position of the current run. It starts at the first data
                    // row and grows by each finished run's height. For example, runs of 2 and 3
                    // filled rows land at offsets HeaderXDepth and HeaderXDepth+2.
                    first_level_number = tab.HeaderXDepth;
                    current_count = 0;

                    for (int j = tab.HeaderXDepth; j < tab.TableLengthY; j++)
                    {
                        ITableCellHeader present = tab.Tab[i, j] is ITableCellHeader ? tab.Tab[i, j] as ITableCellHeader : null;
                        if (past == present)
                        {
                            // Rows sharing the same header object extend the run. Unfilled open
                            // rows are skipped so that no blank rows show.
                            if (!tab.HasOpenNodesY || filledRowsIdxs.Contains(j))
                            {
                                current_count++;
                            }
                        }
                        else
                        {
                            if (current_count > 0)
                            {
                                if (past != null)
                                {
                                    ICell nCell = GetRow(first_level_number + openAxisHeaderRowNum).CreateCell(i + leftX);
                                    ITableCellHeader th = tab.Tab[i, past_mult] as ITableCellHeader;
                                    if ((th != null && th.ForDataEntry) && (th.UiValue.EndsWith("test") || th.UiValue.EndsWith("0001-01-01")))
                                        nCell.SetCellValue("");
                                    else
                                        nCell.SetCellValue(GetHeaderUIValue(openAxisHeaders2[i], tab.Tab[i, past_mult]?.UiValue));
                                    nCell.CellStyle = CELL_STYLE_HEADER;
                                    if (current_count > 1)
                                    {
                                        CellRangeAddress region = new CellRangeAddress(first_level_number + openAxisHeaderRowNum,
                                            first_level_number + openAxisHeaderRowNum + current_count - 1, i + leftX,
                                            i + leftX);
                                        setRegionBorder(getCellStyleHeader().BorderBottom, region);
                                        sheet.AddMergedRegion(region);
                                    }
                                    // The compacted position grows only when a run is written, so
                                    // runs of width 0 take no rows.
                                    first_level_number += current_count;
                                }
                            }

                            past = present;
                            past_mult = j;
                            if (!tab.HasOpenNodesY || filledRowsIdxs.Contains(j))
                                current_count = 1;
                            else
                                current_count = 0;
                        }
                        // When the open-X label column exists, the cell beside the last row-header
                        // column is styled as a blank header at the row first_level_number
                        // currently points to.
                        if (isNeedDrawOpenAxisHeader && i == tab.HeaderYDepth - 1)
                        {
                            ICell tCell = GetRow(first_level_number + openAxisHeaderRowNum).CreateCell(i + 1 + leftX);
                            tCell.SetCellValue("");
                            tCell.CellStyle = CELL_STYLE_HEADER;
                        }
                    }
                    // Flushes the last row-header run of this header column, as in the loop above.
                    if (current_count > 0)
                    {
                        if (past != null)
                        {
                            ICell nCell = GetRow(first_level_number + openAxisHeaderRowNum).CreateCell(i + leftX);
                            ITableCellHeader th = tab.Tab[i, past_mult] as ITableCellHeader;
                            if ((th != null && th.ForDataEntry) && (th.UiValue.EndsWith("test") || th.UiValue.EndsWith("0001-01-01")))
                                nCell.SetCellValue("");
                            else
                                nCell.SetCellValue(GetHeaderUIValue(openAxisHeaders2[i], tab.Tab[i, past_mult]?.UiValue));
                            nCell.CellStyle = CELL_STYLE_HEADER;
                            if (current_count > 1)
                            {
                                CellRangeAddress region = new CellRangeAddress(first_level_number + openAxisHeaderRowNum,
                                    first_level_number + openAxisHeaderRowNum + current_count - 1, i + leftX,
                                    i + leftX);
                                setRegionBorder(getCellStyleHeader().BorderBottom, region);
                                sheet.AddMergedRegion(region);
                            }
                        }
                    }

                }
                // With the open-X label column present, all value cells move one column right to
                // line up with the shifted column headers.
                int enumDrawT = 0;
                if (isNeedDrawOpenAxisHeader)
                    enumDrawT = 1;

                int openAxisShiftY = 0;
                // Walks data columns, then data rows. With open axes, unfilled columns and rows
                // are skipped entirely, leaving no gaps.
                for (int j = tab.HeaderYDepth; j < tab.TableLengthX; j++)
                {
                    if (tab.HasOpenNodesX && !filledColsIdxs.Contains(j))
                        continue;
                    // Reset per column. It counts only the rows actually written, so the data rows
                    // match the compacted row headers.
                    openAxisShiftY = tab.HeaderXDepth;
                    for (int i = tab.HeaderXDepth; i < tab.TableLengthY; i++)
                    {
                        if (tab.HasOpenNodesY && !filledRowsIdxs.Contains(i))
                            continue;

                        ITableCell tabVal = tab.Tab[j, i];
                        string value = tabVal?.UiValue;

                        // The target column is the compacted column plus the table offset and the
                        // open-axis shift. Blank values still get a styled cell.
                        NPOI.SS.UserModel.ICell valueCell = GetRow(openAxisShiftY + openAxisHeaderRowNum).CreateCell(CompactColumn(tab, filledColsIdxs, j) + leftX + enumDrawT);
                        openAxisShiftY++;

                        isDrawn = isDrawn || !string.IsNullOrWhiteSpace(value);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            valueCell.SetCellValue(tab.Tab[j, i]?.UiValue);
                            isDrawn = true;
                            // Every non-blank value written is reported back to the information
                            // provider.
                            informationProvider.RegisterLoadedValue( tab.Tab[j, i]?.UiValue );
                        }


                        ITableCellValue tmpVal = tabVal as ITableCellValue;
                        // Enumerated concepts first register their items on the enumeration data
                        // sheet, keyed by the concept QName text, then get a list validation on
                        // this cell.
                        if (tmpVal != null && tmpVal.EnumItems != null && tmpVal.EnumItems.Count > 0)
                        {
                            xlsxEnumerationDataSheet.add(tmpVal.ConceptRef?.Qname.ToString(), tmpVal.EnumItems);
                            // The error box is turned off for concepts whose type is
                            // enumerationSetItemType, so Excel accepts entries outside the list
                            // for those.
                            AddEnumConstraintsToCell(valueCell, tmpVal.ConceptRef?.Qname.ToString(), !"enumerationSetItemType".Equals(tmpVal.ConceptRef?.Type.Name));
                        }


                        // Cells the model marks non-editable get the grey disabled style. Editable
                        // cells and cells with no model cell get the bordered style.
                        if (tabVal != null && !tabVal.Editable)
                        {
                            valueCell.CellStyle = CELL_STYLE_DISABLED;
                        }
                        else
                        {
                            valueCell.CellStyle = CELL_STYLE_BORDERED;
                        }

                        
                    }
                }
            }
            
            return isDrawn;
        }

        /// <summary>
        /// Maps a model column to its drawn column. Row-header columns and tables without open X
        /// axes are unchanged. Otherwise the result is HeaderYDepth plus the number of filled data
        /// columns before col. For example, HeaderYDepth 2, filled {2,4,5} and col 5 give 2 + 2 =
        /// 4.
        /// </summary>
        private int CompactColumn(TLBUiModel tab, ISet<int> filledColsIdxs, int col)
        {
            if (!tab.HasOpenNodesX || col < tab.HeaderYDepth)
                return col;
            return tab.HeaderYDepth + filledColsIdxs.Count(p => p >= tab.HeaderYDepth && p < col);
        }

        /// <summary>
        /// Returns the existing row or creates it. Several tables and header passes write into the
        /// same rows, and calling CreateRow again would start the row afresh and drop cells already
        /// written to it.
        /// </summary>
        public NPOI.SS.UserModel.IRow GetRow(int rowNum)
        {
            NPOI.SS.UserModel.IRow row = sheet.GetRow(rowNum);
            if (row == null)
            {
                return sheet.CreateRow(rowNum);
            }
            return row;
        }
        
        /// <summary>
        /// Adds a list validation limited to the one cell, using the range reference the
        /// enumeration data sheet returns for the concept. Nothing is added when the concept name
        /// is empty or no reference is known. Empty cells pass validation.
        /// </summary>
        public void AddEnumConstraintsToCell(NPOI.SS.UserModel.ICell cell, string conceptName, bool showErrorBox)
        {
            if (!string.IsNullOrEmpty(conceptName))
            {
                string buf = xlsxEnumerationDataSheet.getEnumReference(conceptName);
                if (buf != null)
                {
                    CellRangeAddressList addressList = new CellRangeAddressList(cell.Row.RowNum, cell.Row.RowNum, cell.ColumnIndex, cell.ColumnIndex);

                    XSSFDataValidationHelper dvHelper = new XSSFDataValidationHelper(sheet as XSSFSheet);
                    XSSFDataValidationConstraint constraint = (XSSFDataValidationConstraint)dvHelper.CreateFormulaListConstraint(xlsxEnumerationDataSheet.getEnumReference(conceptName));
                    XSSFDataValidation validation = (XSSFDataValidation)dvHelper.CreateValidation(constraint, addressList);

                    validation.EmptyCellAllowed = true;
                    validation.ShowErrorBox = showErrorBox;

                    sheet.AddValidationData(validation);
                }
            }
        }
        
        /// <summary>
        /// Style for editable value cells: thin borders on all sides, wrapped text, top alignment.
        /// </summary>
        public void createDefaultStyle()
        {
            ICellStyle style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            CELL_STYLE_BORDERED = style;
        }

        /// <summary>
        /// Header style: the bordered layout plus a solid 25% grey fill and a 10-point black Arial
        /// font.
        /// </summary>
        public void createBoldStyle()
        {
            ICellStyle style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            style.FillPattern = FillPattern.SolidForeground;
            IFont font = sheet.Workbook.CreateFont();
            font.FontHeightInPoints = 10;
            font.FontName = "Arial";
            font.Color = IndexedColors.Black.Index;
            font.IsItalic = false;
            style.SetFont(font);
            CELL_STYLE_HEADER = style;
        }

        /// <summary>
        /// Style for non-editable value cells: the same grey fill as headers but the workbook's
        /// default font.
        /// </summary>
        public void createDisabledStyle()
        {
            ICellStyle style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            style.FillPattern = FillPattern.SolidForeground;
            CELL_STYLE_DISABLED = style;
        }

        /// <summary>
        /// The getters hand out the shared style objects, so changing one changes every cell that
        /// uses it.
        /// </summary>
        public ICellStyle getCellStyleBordered()
        {
            return CELL_STYLE_BORDERED;
        }

        public ICellStyle getCellStyleHeader()
        {
            return CELL_STYLE_HEADER;
        }

        public ICellStyle getCellStyleDisabled()
        {
            return CELL_STYLE_DISABLED;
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
        /// Returns the enumeration data sheet shared with this sheet, which holds the list ranges
        /// the validations point to.
        /// </summary>
        public XlsxEnumerationDataSheet GetEnumeratorData()
        {
            return xlsxEnumerationDataSheet;
        }

        /// <summary>
        /// Merged regions show only the first cell's borders, so each edge of the region is set
        /// explicitly through RegionUtil.
        /// </summary>
        public void setRegionBorder(BorderStyle border, CellRangeAddress cra)
        {
            RegionUtil.SetBorderBottom((int) border, cra, sheet);
            RegionUtil.SetBorderTop((int) border, cra, sheet);
            RegionUtil.SetBorderLeft((int) border, cra, sheet);
            RegionUtil.SetBorderRight((int) border, cra, sheet);
        }
    }
}
