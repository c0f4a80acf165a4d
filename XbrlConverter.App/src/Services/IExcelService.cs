/*
 * Writes XLSX files either from a typed list or from string rows with explicit tab and column
 * attributes.
 */
using System.Collections.Generic;

namespace XbrlConverter.Services
{
    public interface IExcelService
    {
        void ExportToXlsx<T>(string fileName, List<T> data);

        void ExportToXlsx(string fileName, List<List<string>> data, ExcelTabAttribute tabAttr, List<ExcelColumnAttribute> fieldsAttrs);
    }
}
