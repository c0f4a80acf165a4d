/*
 * Declares a contract for exporting a typed list to an XLSX file.
 */
using System.Collections.Generic;

namespace XBRLConverter.Services
{
    public interface IExcelService
    {
        void ExportToXlsx<T>(string fileName, List<T> data);
        
    }
}
