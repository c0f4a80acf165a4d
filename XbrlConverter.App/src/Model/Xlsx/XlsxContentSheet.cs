using XbrlConverter.Model;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace XbrlConverter.Model.Xlsx
{

    /// <summary>
    /// Представляет лист таблицы содержания (ToC)
    /// </summary>
    /// <SummaryRU>Представляет лист таблицы содержания (ToC)</SummaryRU>
    /// <SummaryEN>Represents a sheet of the table of contents (ToC)</SummaryEN>
    internal class XlsxContentSheet
    {
        #region Fields

        /// <summary>
        /// Лист
        /// </summary>
        /// <SummaryRU>Лист</SummaryRU>
        /// <SummaryEN>The sheet</SummaryEN>
        private ISheet? sheet;

        /// <summary>
        /// Рабочая книга
        /// </summary>
        /// <SummaryRU>Рабочая книга</SummaryRU>
        /// <SummaryEN>The workbook</SummaryEN>
        private XSSFWorkbook workbook;

        /// <summary>
        /// Режим валюты
        /// </summary>
        /// <SummaryRU>Режим валюты</SummaryRU>
        /// <SummaryEN>The currency mode</SummaryEN>
        private string? currency;

        /// <summary>
        /// Провайдер информации
        /// </summary>
        /// <SummaryRU>Провайдер информации</SummaryRU>
        /// <SummaryEN>The information provider</SummaryEN>
        private IXlsxInformationProvider informationProvider;

        /// <summary>
        /// Стиль ячейки с границей
        /// </summary>
        /// <SummaryRU>Стиль ячейки с границей</SummaryRU>
        /// <SummaryEN>The bordered cell style</SummaryEN>
        private ICellStyle? CELL_STYLE_BORDERED;

        /// <summary>
        /// Стиль заголовка таблицы
        /// </summary>
        /// <SummaryRU>Стиль заголовка таблицы</SummaryRU>
        /// <SummaryEN>The table header style</SummaryEN>
        private ICellStyle? CELL_STYLE_TABLE_HEADER;

        /// <summary>
        /// Смещение по умолчанию для аспекта
        /// </summary>
        /// <SummaryRU>Смещение по умолчанию для аспекта</SummaryRU>
        /// <SummaryEN>The default offset for the aspect</SummaryEN>
        public static int DEFAULT_ASPECT_OFFSET = 2;

        /// <summary>
        /// Язык по умолчанию
        /// </summary>
        /// <SummaryRU>Язык по умолчанию</SummaryRU>
        /// <SummaryEN>The default language</SummaryEN>
        public static string DEFAULT_LANGUAGE = "ru";

        /// <summary>
        /// Высота аспекта по умолчанию
        /// </summary>
        /// <SummaryRU>Высота аспекта по умолчанию</SummaryRU>
        /// <SummaryEN>The default aspect height</SummaryEN>
        public static int DEFAULT_ASPECT_HEIGHT = 6;

        /// <summary>
        /// Ширина столбца "№" по умолчанию
        /// </summary>
        /// <SummaryRU>Ширина столбца "№" по умолчанию</SummaryRU>
        /// <SummaryEN>The default "N" column width</SummaryEN>
        public static int LINK_N_WIDTH = 4080;

        /// <summary>
        /// Ширина столбца "По справочникам" по умолчанию
        /// </summary>
        /// <SummaryRU>Ширина столбца "По справочникам" по умолчанию</SummaryRU>
        /// <SummaryEN>The default "According to reference books" column width</SummaryEN>
        public static int LINK_COLUMN_WIDTH = 8160;

        /// <summary>
        /// Ширина столбца "Описание" по умолчанию
        /// </summary>
        /// <SummaryRU>Ширина столбца "Описание" по умолчанию</SummaryRU>
        /// <SummaryEN>The default "Description" column width</SummaryEN>
        public static int LINK_DESCRIPTION_WIDTH = 24480;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает экземпляр класса `XlsxContentSheet`
        /// </summary>
        /// <SummaryRU>Создает экземпляр класса `XlsxContentSheet`</SummaryRU>
        /// <SummaryEN>Creates an instance of the `XlsxContentSheet` class</SummaryEN>
        /// <param Name="informationProvider">Провайдер информации</param>
        /// <param Name="workbook">Рабочая книга Excel</param>
        /// <param Name="currency">Режим валюты</param>
        public XlsxContentSheet(IXlsxInformationProvider informationProvider, XSSFWorkbook workbook, string currency)
        {
            this.workbook = workbook;
            this.informationProvider = informationProvider;
            this.currency = currency;
            // The sheet, its styles, the path row and the default aspect are all built in the
            // constructor. The roles list is drawn later through DrawToc.
            createSheet();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Создает лист
        /// </summary>
        /// <SummaryRU>Создает лист</SummaryRU>
        /// <SummaryEN>Creates the sheet</SummaryEN>
        private void createSheet()
        {
            // XlsxWorkbook skips a sheet named "TOC" when reading, so this sheet is never parsed
            // as a report table. CreateSheet throws if the name already exists, so createSheet can
            // run only once per workbook.
            sheet = workbook.CreateSheet("TOC");
            // The styles must exist before drawDefaultAspect assigns them to cells.
            createBoldStyle();
            createBorderedStyle();
            sheet.SetColumnWidth(0, LINK_N_WIDTH);
            sheet.SetColumnWidth(1, LINK_COLUMN_WIDTH);
            sheet.SetColumnWidth(2, LINK_DESCRIPTION_WIDTH);
            // Row 1, A1 holds the XSD path taken from the information provider.
            IRow pathRow = sheet.CreateRow(0); // 1st row
            ICell pathCell = pathRow.CreateCell(0, CellType.String); // 1st cell
            pathCell.SetCellValue(informationProvider.GetPathToXsd());
            drawDefaultAspect(DEFAULT_ASPECT_OFFSET);
        }

        /// <summary>
        /// Рисует таблицу содержания
        /// </summary>
        /// <SummaryRU>Рисует таблицу содержания</SummaryRU>
        /// <SummaryEN>Draws the table of contents</SummaryEN>
        /// <param Name="roles">Список ролей отчета</param>
        public void DrawToc(List<XbrlReportRole> roles)
        {
            // The contents table starts below the aspect block: 2 + 6 rows, plus spacing, gives
            // zero-based row 11.
            drawToc(DEFAULT_ASPECT_OFFSET + DEFAULT_ASPECT_HEIGHT + 1 + 1 + 1, roles);
        }


        /// <summary>
        /// Рисует таблицу
        /// </summary>
        /// <SummaryRU>Рисует таблицу</SummaryRU>
        /// <SummaryEN>Draws the table</SummaryEN>
        /// <param Name="roles">Список ролей</param>
        private void draw(List<XbrlReportRole> roles)
        {
            createSheet();
            drawToc(DEFAULT_ASPECT_OFFSET + DEFAULT_ASPECT_HEIGHT + 1 + 1 + 1, roles);
        }

        /// <summary>
        /// Рисует таблицу содержания
        /// </summary>
        /// <SummaryRU>Рисует таблицу содержания</SummaryRU>
        /// <SummaryEN>Draws the table of contents</SummaryEN>
        /// <param Name="offset">Смещение</param>
        /// <param Name="roles">Список ролей отчета</param>
        private void drawToc(int offset, List<XbrlReportRole>? roles)
        {
            #region Содержание

            IRow headerRow = sheet.CreateRow(offset); // 1st row
            ICell headerCell = headerRow.CreateCell(0, CellType.String); // 1st cell
            headerCell.SetCellValue("Table of Contents");
            IRow row4 = sheet.CreateRow(offset + 1); // 2nd row

            // Первый столбец - номер
            ICell cell4A = row4.CreateCell(0, CellType.String);
            cell4A.SetCellValue("No.");
            setComment(cell4A, "The serial number");
            cell4A.CellStyle = CELL_STYLE_TABLE_HEADER;

            // With no roles the headers change to Role and Primary item, and no role rows follow.
            if (roles != null)
            {
                // Второй столбец - заголовок
                ICell cell4B = row4.CreateCell(1, CellType.String);
                cell4B.SetCellValue("table");
                setComment(cell4B, "The name of the table. Clink on the link to go to that related sheet.");
                cell4B.CellStyle = CELL_STYLE_TABLE_HEADER;

                // Третий столбец - описание
                ICell cell4C = row4.CreateCell(2, CellType.String);
                cell4C.SetCellValue("description");
                setComment(cell4C, "The description of the table.");
                cell4C.CellStyle = CELL_STYLE_TABLE_HEADER;
            }
            else
            {
                // Второй столбец - заголовок
                ICell cell4B = row4.CreateCell(1, CellType.String);
                cell4B.SetCellValue("Role");
                setComment(cell4B, "The name of the role. Clink on the link to go to that related sheet.");
                cell4B.CellStyle = CELL_STYLE_TABLE_HEADER;

                // Третий столбец - описание
                ICell cell4C = row4.CreateCell(2, CellType.String);
                cell4C.SetCellValue("Primary item");
                setComment(cell4C, "The primary item of the role.");
                cell4C.CellStyle = CELL_STYLE_TABLE_HEADER;
            }

            List<string> labels = null;
            labels = roles?.Select(p => p.Label).ToList() ?? new List<string>();
            // The generated names must match the names of the report sheets, or the hyperlinks
            // below point to sheets that do not exist.
            List<string> sheetNames = XlsxSheetNameGenerator.generateSheetNames(labels);
            for (int i = 0; i < labels.Count; i++)
            {
                string name = sheetNames[i];
                IRow row5 = sheet.CreateRow(offset + i + 2);

                // Первый столбец - номер
                ICell cell5A = row5.CreateCell(0, CellType.Numeric);
                cell5A.SetCellValue((double)(i + 1));
                cell5A.CellStyle = CELL_STYLE_BORDERED;

                // Второй столбец - заголовок + ссылка на лист
                ICell cell5B = row5.CreateCell(1, CellType.String);
                cell5B.SetCellValue(labels[i]);
                cell5B.CellStyle = CELL_STYLE_BORDERED;
                XSSFHyperlink link = (XSSFHyperlink)workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
                // The name is quoted so that sheet names with spaces or punctuation still work in
                // the reference.
                link.Address = "'" + name + "'" + "!A1";
                cell5B.Hyperlink = link;

                // Третий столбец - описание
                ICell cell5C = row5.CreateCell(2, CellType.String);
                // The description column repeats the label.
                cell5C.SetCellValue(labels[i]);
                cell5C.CellStyle = CELL_STYLE_BORDERED;
            }

            #endregion
        }

        /// <summary>
        /// Рисует аспект по умолчанию
        /// </summary>
        /// <SummaryRU>Рисует аспект по умолчанию</SummaryRU>
        /// <SummaryEN>Draws the default aspect</SummaryEN>
        /// <param Name="offset">Смещение</param>
        private void drawDefaultAspect(int offset)
        {
            IRow headerRow = sheet.CreateRow(offset); // 1st row
            ICell headerCell = headerRow.CreateCell(0, CellType.String); // 1st cell
            headerCell.SetCellValue("Default Aspect");
            IRow defaultSectionRow1 = sheet.CreateRow(offset + 1); // 2nd row
            ICell defaultSectionCell1A = defaultSectionRow1.CreateCell(0, CellType.String); // 1th cell
            defaultSectionCell1A.SetCellValue("category");
            setComment(defaultSectionCell1A, "The category of the default aspect information.");
            defaultSectionCell1A.CellStyle = CELL_STYLE_TABLE_HEADER;
            ICell defaultSectionCell1B = defaultSectionRow1.CreateCell(1, CellType.String); // 2th cell
            defaultSectionCell1B.SetCellValue("value");
            setComment(defaultSectionCell1B, "The value of the aspect.");
            defaultSectionCell1B.CellStyle = CELL_STYLE_TABLE_HEADER;

            // Dictionary keeps insertion order here, which sets the row order. Add throws on a
            // duplicate key.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Period Start", informationProvider.GetPeriod().PeriodStart.ToString("yyyy-MM-dd"));
            dict.Add("Period End", informationProvider.GetPeriod().PeriodEnd.ToString("yyyy-MM-dd"));
            dict.Add("Identifier", informationProvider.GetIdentifier());
            dict.Add("Scheme", informationProvider.GetScheme());
            dict.Add("Currency", currency);
            dict.Add("Language", DEFAULT_LANGUAGE);

            int i = 0;
            foreach (string key in dict.Keys)
            {
                string category = key;
                string value = dict[key];
                // Data rows start two below the block header, after the category/value header row.
                IRow row = sheet.CreateRow(offset + i + 1 + 1);
                ICell cellA = row.CreateCell(0, CellType.String);
                cellA.SetCellValue(category);
                cellA.CellStyle = CELL_STYLE_BORDERED;
                ICell cellB = row.CreateCell(1, CellType.String);
                cellB.SetCellValue(value);
                cellB.CellStyle = CELL_STYLE_BORDERED;
                i++;
            }
        }

        /// <summary>
        /// Устанавливает комментарий к ячейке
        /// </summary>
        /// <SummaryRU>Устанавливает комментарий к ячейке</SummaryRU>
        /// <SummaryEN>Sets the comment for the cell</SummaryEN>
        /// <param Name="cell">Ячейка</param>
        /// <param Name="commentText">Текст комментария</param>
        private void setComment(ICell cell, string commentText)
        {
            IClientAnchor anchor = sheet.Workbook.GetCreationHelper().CreateClientAnchor();
            // Create the comment and set the text+author
            IComment comment = sheet.CreateDrawingPatriarch().CreateCellComment(anchor);
            IRichTextString str = sheet.Workbook.GetCreationHelper().CreateRichTextString(commentText);
            comment.String = str;
            comment.Author = "Apache POI";
            // Assign the comment to the cell
            cell.CellComment = comment;
        }

        /// <summary>
        /// Создает стиль ячейки с границей
        /// </summary>
        /// <SummaryRU>Создает стиль ячейки с границей</SummaryRU>
        /// <SummaryEN>Creates a bordered cell style</SummaryEN>
        public void createBorderedStyle()
        {
            ICellStyle style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;
            style.WrapText = true;
            style.VerticalAlignment = VerticalAlignment.Top;
            CELL_STYLE_BORDERED = style;
        }

        /// <summary>
        /// Создает стиль заголовка таблицы
        /// </summary>
        /// <SummaryRU>Создает стиль заголовка таблицы</SummaryRU>
        /// <SummaryEN>Creates a table header style</SummaryEN>
        public void createBoldStyle()
        {
            ICellStyle style = sheet.Workbook.CreateCellStyle();
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;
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
            CELL_STYLE_TABLE_HEADER = style;
        }

        #endregion
    }
}
#nullable restore
