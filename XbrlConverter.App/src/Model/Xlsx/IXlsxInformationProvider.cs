/*
 * Supplies XLSX processing with the taxonomy, converter context, report roles, period, Z-axis
 * headers and tables per role, and the entity identifier, scheme and schema path. It also records
 * loaded values, and skipped, rejected and erroneous values with their sheet and cell address.
 */
using System.Collections.Generic;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model.Xlsx
{
    public interface IXlsxInformationProvider
    {
        ITaxonomyXBRL Taxonomy { get; }
        IXBRLConverterContext Context { get; }

        IList<XbrlReportRole> GetRoles();

        PeriodLevel GetPeriod();

        /// <summary>
        /// Все заголовки по оси Z для данной роли
        /// </summary>
        /// <param name="addAuxElements">Добавлять вспомогательные элементы?</param>
        IList<ZLevel> GetZHeaders(string role, bool addAuxElements = true);

        /// <summary>
        /// Returns the ITableLinkbase interface and takes a ZLevel such as one that GetZHeaders
        /// yields for the same role.
        /// </summary>
        ITableLinkbase GetTable(string role, ZLevel zHeader, bool addAuxElements = true);

        string GetIdentifier();

        string GetScheme();

        string GetPathToXsd();

        void RegisterLoadedValue(string value);

        void RegisterSkippedValue(string value, string sheet, string cellAddress, string comments);

        void RegisterRejectedValue(string value, string sheet, string cellAddress, string comments);

        void RegisterErrorMessage(string value, string sheet, string cellAddress, string comments);
    }
}
