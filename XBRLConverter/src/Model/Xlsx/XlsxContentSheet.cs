/*
 * Builds the "TOC" worksheet of an NPOI workbook. The constructor creates the sheet at once, along
 * with its two cell styles and column widths. It writes the XSD path into A1 and draws a six-row
 * "Default Aspect" table from the information provider, the supplied currency and a fixed
 * language. A later DrawToc call adds a numbered table of contents below that table, one row per
 * report role. Each row links to the sheet whose name XlsxSheetNameGenerator derives from the role
 * label. The sheet and both styles are fields set during construction, so every drawing method
 * relies on the constructor having run first.
 */
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XBRLConverter.Model.Xlsx
{
    class XlsxContentSheet
    {

        /// <summary>
        /// Zero-based row of the "Default Aspect" title; its header row follows, and its values
        /// start two rows below it.
        /// </summary>
        public static int DEFAULT_ASPECT_OFFSET = 2;
        public static string DEFAULT_LANGUAGE = "ru";
        /// <summary>
        /// Matches the six entries drawDefaultAspect writes, and the table of contents start row is
        /// computed from it, so it must track the entry count. The +3 in DrawToc leaves a single
        /// blank row between the two tables.
        /// </summary>
        public static int DEFAULT_ASPECT_HEIGHT = 6;
        /// <summary>
        /// Column widths are in NPOI units of 1/256 of a character, so roughly 16, 32 and 96
        /// characters for the number, link and description columns.
        /// </summary>
        public static int LINK_N_WIDTH = 4080;
        public static int LINK_COLUMN_WIDTH = 8160;
        public static int LINK_DESCRIPTION_WIDTH = 24480;

        private XSSFWorkbook workbook;
        private string currency;
        private IXlsxInformationProvider informationProvider;
        /// <summary>
        /// Both styles are built in createSheet and are assigned to cells by both tables, so they
        /// must exist before any drawing happens.
        /// </summary>
        private ICellStyle CELL_STYLE_BORDERED;
        private ICellStyle CELL_STYLE_TABLE_HEADER;

        public XlsxContentSheet(IXlsxInformationProvider informationProvider, XSSFWorkbook workbook, string currency)
        {
            this.workbook = workbook;
            this.informationProvider = informationProvider;
            this.currency = currency;
            createSheet();
        }


        /// <summary>
        /// Order matters here. The styles are built from sheet.Workbook, so the sheet must exist
        /// before the two style methods run. Both styles must also exist before drawDefaultAspect
        /// assigns them.
        /// </summary>
        private void createSheet()
        {
            sheet = workbook.CreateSheet("TOC");

            createBoldStyle();
            createBorderedStyle();

            sheet.SetColumnWidth(0, LINK_N_WIDTH);
            sheet.SetColumnWidth(1, LINK_COLUMN_WIDTH);
            sheet.SetColumnWidth(2, LINK_DESCRIPTION_WIDTH); 

            var row0 = sheet.CreateRow(0);
            var cell00 = row0.CreateCell(0);
            // Row 0 holds only the XSD path text, and row 1 stays empty above the aspect table.
            cell00.SetCellValue(informationProvider.GetPathToXsd());

            drawDefaultAspect(DEFAULT_ASPECT_OFFSET);
        }


        // Draw table of contents
        public void DrawToc(List<XbrlReportRole> roles) {
            // The start row is 2 + 6 + 3 = 11. The aspect table ends at row 9 and row 10 stays
            // blank, so the title goes on row 11, the headers on row 12 and the entries from row
            // 13.
            DrawToc(DEFAULT_ASPECT_OFFSET + DEFAULT_ASPECT_HEIGHT + 3, roles);
        }

        private void draw(List<XbrlReportRole> roles)
        {
            createSheet();
            DrawToc(DEFAULT_ASPECT_OFFSET + DEFAULT_ASPECT_HEIGHT + 3, roles);
        }

        private ISheet sheet;

 
        /// <summary>
        /// Writes a title at offset, column headers at offset + 1 and one row per role from offset
        /// + 2. With roles null, the headers become Role and Primary item, and no entry rows follow
        /// because the label list is then empty.
        /// </summary>
        private void DrawToc(int offset, List<XbrlReportRole> roles)
        {
            IRow topHeader = sheet.CreateRow(offset);
            ICell headlingCell = topHeader.CreateCell(0);
            headlingCell.SetCellValue("Table of Contents");

            IRow legendHeader = sheet.CreateRow(offset + 1);

            ICell numberIdColumnCell = legendHeader.CreateCell(0);
            numberIdColumnCell.SetCellValue("No.");
            setComment(numberIdColumnCell, "The serial number");
            numberIdColumnCell.CellStyle = CELL_STYLE_TABLE_HEADER;

            if (roles != null)
            {

                ICell tableNameColumnCell = legendHeader.CreateCell(1);
                tableNameColumnCell.SetCellValue("table");
                setComment(tableNameColumnCell, "The name of the table. Clink on the link to go to that related sheet.");
                tableNameColumnCell.CellStyle = CELL_STYLE_TABLE_HEADER;

                ICell tableDescriptionColumnCell = legendHeader.CreateCell(2);
                tableDescriptionColumnCell.SetCellValue("description");
                setComment(tableDescriptionColumnCell, "The description of the table.");
                tableDescriptionColumnCell.CellStyle = CELL_STYLE_TABLE_HEADER;

            }
            else
            {
                ICell roleNameColumnCell = legendHeader.CreateCell(1);
                roleNameColumnCell.SetCellValue("Role");
                setComment(roleNameColumnCell, "The name of the role. Clink on the link to go to that related sheet.");
                roleNameColumnCell.CellStyle = CELL_STYLE_TABLE_HEADER;

                ICell primaryItemHeaderColumnCell = legendHeader.CreateCell(2);
                primaryItemHeaderColumnCell.SetCellValue("Primary item");
                setComment(primaryItemHeaderColumnCell, "The primary item of the role.");
                primaryItemHeaderColumnCell.CellStyle = CELL_STYLE_TABLE_HEADER;
            }
            

            List<string> labels = null;

            // A null roles list becomes an empty label list, so the loop below writes nothing.
            labels = roles?.Select(p => p.Label).ToList() ?? new List<string>();
            // names is read by index alongside labels, so it must hold at least one entry per
            // label. The visible text is labels[i], while the link targets names[i].
            var names = XlsxSheetNameGenerator.generateSheetNames(labels);

            for (int i = 0; i < labels.Count; i++)
            {
                String name = names[i];
                // Entry i goes two rows below the title; with offset 11, the first role lands on
                // row 13 and is numbered 1.
                IRow tableRow = sheet.CreateRow(offset + i + 2);

                ICell numbetIdColumnCell = tableRow.CreateCell(0);
                numbetIdColumnCell.SetCellValue(i + 1);
                numbetIdColumnCell.CellStyle = CELL_STYLE_BORDERED;

                ICell tableNameColumnCell = tableRow.CreateCell(1);
                tableNameColumnCell.SetCellValue(labels[i]);
                tableNameColumnCell.CellStyle = CELL_STYLE_BORDERED;

                XSSFHyperlink tableLink = (XSSFHyperlink)workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
                // The sheet name is wrapped in single quotes so names with spaces or punctuation
                // still form a valid reference to cell A1 of that sheet.
                tableLink.Address = ("'" + name + "'!A1");
                tableNameColumnCell.Hyperlink = tableLink;

                ICell tableDescriptionColumnCell = tableRow.CreateCell(2);
                tableDescriptionColumnCell.SetCellValue(labels[i]);
                tableDescriptionColumnCell.CellStyle = CELL_STYLE_BORDERED;

            }
            
        }

        /// <summary>
        /// Writes the title at offset, the headers at offset + 1 and one bordered row per aspect
        /// from offset + 2. With offset 2, the six entries fill rows 4 to 9.
        /// </summary>
        private void drawDefaultAspect(int offset)
        {

            IRow topHeader = sheet.CreateRow(offset);
            ICell topHeaderLabelCell = topHeader.CreateCell(0);
            topHeaderLabelCell.SetCellValue("Default Aspect");

            IRow defaultAspectTableHeader = sheet.CreateRow(offset + 1);


            ICell aspectColumnLabelCell = defaultAspectTableHeader.CreateCell(0);
            aspectColumnLabelCell.SetCellValue("category");
            setComment(aspectColumnLabelCell, "The category of the default aspect information.");
            aspectColumnLabelCell.CellStyle = CELL_STYLE_TABLE_HEADER;

            ICell valueColumnLabelCell = defaultAspectTableHeader.CreateCell(1);
            valueColumnLabelCell.SetCellValue("value");
            setComment(valueColumnLabelCell, "The value of the aspect.");
            valueColumnLabelCell.CellStyle = CELL_STYLE_TABLE_HEADER;

            // Each key is added once, and Dictionary.Add throws on a repeated key, so a new aspect
            // needs a distinct name. Period dates are written as year-month-day text.
            Dictionary<string, string> mapAspectValues = new Dictionary<string, string>();
            mapAspectValues.Add("Period Start", informationProvider.GetPeriod().PeriodStart.ToString("yyyy-MM-dd"));
            mapAspectValues.Add("Period End", informationProvider.GetPeriod().PeriodEnd.ToString("yyyy-MM-dd"));
            mapAspectValues.Add("Identifier", informationProvider.GetIdentifier());
            mapAspectValues.Add("Scheme", informationProvider.GetScheme());
            mapAspectValues.Add("Currency", currency);
            mapAspectValues.Add("Language", DEFAULT_LANGUAGE);

            int i = 0;
            foreach (var k in mapAspectValues.Keys)
            {
                var v = mapAspectValues[k];
                // offset + i + 2 puts the first entry (i = 0) directly under the header row.
                var tr = sheet.CreateRow(offset + i + 1 + 1);

                ICell aspectNameCell = tr.CreateCell(0);
                aspectNameCell.SetCellValue(k);

                aspectNameCell.CellStyle = CELL_STYLE_BORDERED;

                ICell valueCell = tr.CreateCell(1);
                valueCell.SetCellValue(v);
                valueCell.CellStyle = CELL_STYLE_BORDERED;
                i++;
            }
        }

        /// <summary>
        /// Attaches a note to the cell, using a fresh default client anchor from the sheet's
        /// drawing patriarch and a fixed author string.
        /// </summary>
        private void setComment(ICell cell, string commentText)
        {

            IClientAnchor anchor = sheet.Workbook.GetCreationHelper().CreateClientAnchor();
            IDrawing patr = sheet.CreateDrawingPatriarch();
            IComment comment = patr.CreateCellComment(anchor);
            IRichTextString str = sheet.Workbook.GetCreationHelper().CreateRichTextString(commentText);
            comment.String = (str);
            comment.Author = ("Apache POI");
            cell.CellComment = (comment);

        }


        /// <summary>
        /// Hair borders on all four sides, wrapped text and top alignment, used for every data cell
        /// in both tables.
        /// </summary>
        public void createBorderedStyle()
        {
            ICellStyle borderedCs = sheet.Workbook.CreateCellStyle();
            borderedCs.BorderBottom = BorderStyle.Hair;
            borderedCs.BorderTop = BorderStyle.Hair;
            borderedCs.BorderRight = BorderStyle.Hair;
            borderedCs.BorderLeft = BorderStyle.Hair;
            borderedCs.WrapText = true;
            borderedCs.VerticalAlignment = VerticalAlignment.Top;
            CELL_STYLE_BORDERED = borderedCs;
        }

        /// <summary>
        /// Builds the style stored as CELL_STYLE_TABLE_HEADER: the same bordered, wrapped,
        /// top-aligned look plus a solid 25% grey fill and a 10-point black Arial font.
        /// </summary>
        public void createBoldStyle()
        {
            ICellStyle borderedCs = sheet.Workbook.CreateCellStyle();
            borderedCs.BorderBottom = BorderStyle.Hair;
            borderedCs.BorderTop = BorderStyle.Hair;
            borderedCs.BorderRight = BorderStyle.Hair;
            borderedCs.BorderLeft = BorderStyle.Hair;
            borderedCs.WrapText = true;
            borderedCs.VerticalAlignment = VerticalAlignment.Top;
            borderedCs.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            borderedCs.FillPattern = FillPattern.SolidForeground;

            IFont font = sheet.Workbook.CreateFont();
            font.FontHeightInPoints = ((double)10);
            font.FontName = ("Arial");
            font.Color = IndexedColors.Black.Index;
            font.IsItalic = false;
            borderedCs.SetFont(font);

            CELL_STYLE_TABLE_HEADER = borderedCs;
        }


    }
}
