/*
 * Builds a sheet named "TOC" in a given NPOI workbook. The constructor creates the sheet at once:
 * it builds the two cell styles, sets three column widths and writes the XSD path into A1. It then
 * draws the default aspect block, whose values come from the information provider and the currency
 * passed in. DrawToc is called afterwards with the report roles. It appends a numbered table of
 * contents below that block, and each name links to a sheet named by XlsxSheetNameGenerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using XbrlConverter.Model.Xlsx;

namespace XbrlConverter.Model.Forms.Xlsx;

/// <summary>
/// Workbook with form (table) population
/// </summary>
class FormXlsxContentSheet
{
    XSSFWorkbook workbook;
    String currency;
    IFormXlsxInformationProvider informationProvider;

    ISheet sheet;
    /// <summary>
    /// Set by createBorderedStyle and createBoldStyle. Both must run before any drawing method,
    /// since the drawing methods assign these styles to cells.
    /// </summary>
    ICellStyle CELL_STYLE_BORDERED;
    ICellStyle CELL_STYLE_TABLE_HEADER;

    /// <summary>
    /// Sets the row layout. The aspect block starts at row DEFAULT_ASPECT_OFFSET and holds
    /// DEFAULT_ASPECT_HEIGHT value rows, and the contents start three rows after that sum. These
    /// are mutable statics, so a change affects every instance created afterwards.
    /// </summary>
    public static int DEFAULT_ASPECT_OFFSET = 2;
    public static String DEFAULT_LANGUAGE = "ru";
    public static int DEFAULT_ASPECT_HEIGHT = 6;
    /// <summary>
    /// Column widths are in NPOI units of 1/256 of a character: about 16, 32 and 96 characters for
    /// the number, link and description columns.
    /// </summary>
    public static int LINK_N_WIDTH = 4080;
    public static int LINK_COLUMN_WIDTH = 8160;
    public static int LINK_DESCRIPTION_WIDTH = 24480;

    public FormXlsxContentSheet(IFormXlsxInformationProvider informationProvider, XSSFWorkbook workbook, string currency)
    {
        this.workbook = workbook;
        this.informationProvider = informationProvider;
        this.currency = currency;
        createSheet();
    }


    private void createSheet()
    {
        this.sheet = workbook.CreateSheet("TOC");
        // The styles are created first because drawDefaultAspect below applies them.
        createBoldStyle();
        createBorderedStyle();

        //ширина ячеек
        this.sheet.SetColumnWidth(0, LINK_N_WIDTH);
        this.sheet.SetColumnWidth(1, LINK_COLUMN_WIDTH);
        this.sheet.SetColumnWidth(2, LINK_DESCRIPTION_WIDTH);
        this.sheet.CreateRow(0).CreateCell(0).SetCellValue(informationProvider.GetPathToXsd());
        // With offset 2, this fills rows 2 to 9: a title row, a header row, then six value rows.
        drawDefaultAspect(DEFAULT_ASPECT_OFFSET);
    }


    public void DrawToc(List<XbrlReportRole> roles)
    {
        // The offset is 2 + 6 + 3 = 11, which leaves row 10 blank. The contents title goes to row
        // 11, its header to row 12, and the entries start at row 13.
        DrawToc(DEFAULT_ASPECT_OFFSET + DEFAULT_ASPECT_HEIGHT + 3, roles);
    }


    private void draw(List<XbrlReportRole> roles)
    {
        createSheet();
        DrawToc(DEFAULT_ASPECT_OFFSET + DEFAULT_ASPECT_HEIGHT + 3, roles);
    }


    /// <summary>
    /// Writes a title row at offset, a header row at offset + 1 and one row per role from offset +
    /// 2. The header wording depends on whether roles is null, and a null list produces no entry
    /// rows.
    /// </summary>
    private void DrawToc(int offset, List<XbrlReportRole> roles)
    {
        sheet.CreateRow(offset).CreateCell(0).SetCellValue("Table of Contents");
        IRow headerRow = sheet.CreateRow(offset + 1);
        ICell cell_n = headerRow.CreateCell(0);
        cell_n.SetCellValue("No.");
        setComment(cell_n, "The serial number");
        cell_n.CellStyle = CELL_STYLE_TABLE_HEADER;

        if (roles != null)
        {
            var cell_name = headerRow.CreateCell(1);
            cell_name.SetCellValue("table");
            setComment(cell_name, "The name of the table. Clink on the link to go to that related sheet.");
            cell_name.CellStyle = CELL_STYLE_TABLE_HEADER;

            ICell cell_description = headerRow.CreateCell(2);
            cell_description.SetCellValue("description");
            setComment(cell_description, "The description of the table.");
            cell_description.CellStyle = CELL_STYLE_TABLE_HEADER;
        }
        else
        {
            var cell_name = headerRow.CreateCell(1);
            cell_name.SetCellValue("Role");
            setComment(cell_name, "The name of the role. Clink on the link to go to that related sheet.");
            cell_name.CellStyle = CELL_STYLE_TABLE_HEADER;

            ICell cell_description = headerRow.CreateCell(2);
            cell_description.SetCellValue("Primary item");
            setComment(cell_description, "The primary item of the role.");
            cell_description.CellStyle = CELL_STYLE_TABLE_HEADER;
        }


        List<string> roleNames = null;
        // A null roles list becomes an empty list, so the loop below writes nothing.
        roleNames = roles?.Select(p => p.Label).ToList() ?? new List<string>();
        // The generated names are indexed in step with roleNames, so the list must hold at least
        // one name per role.
        List<string> sheetNames = XlsxSheetNameGenerator.generateSheetNames(roleNames);
        
        for (int i = 0; i < roleNames.Count; i++)
        {
            String sheetName = sheetNames[i];
            // Example: with offset 11 and two roles labelled "A" and "B", rows 13 and 14 get the
            // numbers 1 and 2. Each label is written into both the name column and the description
            // column.
            IRow row1 = sheet.CreateRow(offset + i + 2);
            ICell cell = row1.CreateCell(0);
            cell.SetCellValue(i + 1);
            cell.CellStyle = CELL_STYLE_BORDERED;
            var cell_name = row1.CreateCell(1);
            cell_name.SetCellValue(roleNames[i]);
            cell_name.CellStyle = CELL_STYLE_BORDERED;
            // A Document hyperlink jumps within the workbook, here to cell A1 of the target sheet.
            // The sheet name is quoted so that spaces in it do not break the reference.
            XSSFHyperlink link = (XSSFHyperlink)workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
            link.Address = "'" + sheetName + "'!A1";
            cell_name.Hyperlink = link;
            cell = row1.CreateCell(2);
            cell.SetCellValue(roleNames[i]);
            cell.CellStyle = CELL_STYLE_BORDERED;
        }
       
    }


    /// <summary>
    /// Writes a title row and a header row, then one bordered category/value row per entry from
    /// offset + 2. The count of entries must match DEFAULT_ASPECT_HEIGHT, or the table of contents
    /// would overlap this block or leave a gap.
    /// </summary>
    private void drawDefaultAspect(int offset)
    {
        sheet.CreateRow(offset).CreateCell(0).SetCellValue("Default Aspect");
        IRow headerRow = sheet.CreateRow(offset + 1);
        ICell cell_category = headerRow.CreateCell(0);
        cell_category.SetCellValue("category");
        setComment(cell_category, "The category of the default aspect information.");
        cell_category.CellStyle = CELL_STYLE_TABLE_HEADER;
        ICell cell_value = headerRow.CreateCell(1);
        cell_value.SetCellValue("value");
        setComment(cell_value, "The value of the aspect.");
        cell_value.CellStyle = CELL_STYLE_TABLE_HEADER;

        Dictionary<string, string> defVals = new Dictionary<string, string>();

        // The period dates are written as yyyy-MM-dd text rather than as Excel dates, and
        // GetPeriod is called once for each date.
        defVals.Add("Period Start", informationProvider.GetPeriod().PeriodStart.ToString("yyyy-MM-dd"));
        defVals.Add("Period End", informationProvider.GetPeriod().PeriodEnd.ToString("yyyy-MM-dd"));
        defVals.Add("Identifier", informationProvider.GetIdentifier());
        defVals.Add("Scheme", informationProvider.GetScheme());
        defVals.Add("Currency", currency);
        defVals.Add("Language", DEFAULT_LANGUAGE);

        int i = 0;
        foreach (string key in defVals.Keys)
        {
            String category = key;
            String val = defVals[key];
            IRow row1 = sheet.CreateRow(offset + i + 1 + 1);
            ICell cell = row1.CreateCell(0);
            cell.SetCellValue(category);
            cell.CellStyle = CELL_STYLE_BORDERED;
            var cell_category_value = row1.CreateCell(1);
            cell_category_value.SetCellValue(val);
            cell_category_value.CellStyle = CELL_STYLE_BORDERED;
            i++;
        }
    }


    /// <summary>
    /// Attaches a note with the given text to the cell, using a default client anchor and a fixed
    /// author string.
    /// </summary>
    private void setComment(ICell cell, string commentText)
    {
        var anchor = sheet.Workbook.GetCreationHelper().CreateClientAnchor();
        var comment = sheet.CreateDrawingPatriarch().CreateCellComment(anchor);
        IRichTextString str = sheet.Workbook.GetCreationHelper().CreateRichTextString(commentText);
        comment.String = str;
        comment.Author = "Apache POI";
        cell.CellComment = comment;
    }

    /// <summary>
    /// Body style: hair borders on all four sides, wrapped text aligned to the top, and 12-point
    /// black Times New Roman.
    /// </summary>
    public void createBorderedStyle()
    {
        ICellStyle style1 = sheet.Workbook.CreateCellStyle();

        style1.BorderBottom = BorderStyle.Hair;
        style1.BorderTop = BorderStyle.Hair;
        style1.BorderRight = BorderStyle.Hair;
        style1.BorderLeft = BorderStyle.Hair;
        style1.WrapText = true;
        style1.VerticalAlignment = VerticalAlignment.Top;

        IFont font1 = sheet.Workbook.CreateFont();
        font1.FontHeightInPoints = 12;
        font1.FontName = "Times New Roman";
        font1.Color = IndexedColors.Black.Index;
        font1.IsItalic = false;
        style1.SetFont(font1);

        CELL_STYLE_BORDERED = style1;
    }

    /// <summary>
    /// Header style: the same borders, wrapping, alignment and font as the body style, plus a solid
    /// 25% grey fill. The font is not made bold.
    /// </summary>
    public void createBoldStyle()
    {
        ICellStyle boldFormatStyle = sheet.Workbook.CreateCellStyle();
        boldFormatStyle.BorderBottom = BorderStyle.Hair;
        boldFormatStyle.BorderTop = BorderStyle.Hair;
        boldFormatStyle.BorderRight = BorderStyle.Hair;
        boldFormatStyle.BorderLeft = BorderStyle.Hair;
        boldFormatStyle.WrapText = true;
        boldFormatStyle.VerticalAlignment = VerticalAlignment.Top;
        boldFormatStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
        boldFormatStyle.FillPattern = FillPattern.SolidForeground;
        

        IFont font = sheet.Workbook.CreateFont();
        font.FontHeightInPoints = 12;
        font.FontName = "Times New Roman";
        font.Color = IndexedColors.Black.Index;
        font.IsItalic = false;
        boldFormatStyle.SetFont(font);

        CELL_STYLE_TABLE_HEADER = boldFormatStyle;
    }
}
