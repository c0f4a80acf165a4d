/*
 * Builds XlsxSheet models for every sheet except the one named TOC. Only sheets that yielded a
 * role id and at least one table are kept, in workbook order.
 */
using NPOI.XSSF.UserModel;
using System.Collections.Generic;

namespace XbrlConverter.Model.Xlsx
{
    /// <summary>
    /// Представление формы отчета в виде набора sheets: листов с таблицами
    /// </summary>
    public class XlsxWorkbook
    {
        public IList<XlsxSheet> Sheets { get; set; } = new List<XlsxSheet>();

        public XlsxWorkbook(XSSFWorkbook workbook)
        {
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                XSSFSheet sheet = (XSSFSheet)workbook.GetSheetAt(i);
                // The name match is exact and case-sensitive.
                if("TOC".Equals(sheet.SheetName))
                {
                    continue;
                }
                XlsxSheet xlsSheet = new XlsxSheet(sheet);
                if (!string.IsNullOrEmpty(xlsSheet.Role) && xlsSheet.Tables.Count > 0)
                {
                    Sheets.Add(xlsSheet);
                }
            }
        }
    }
}
