/*
 * Interface through which the spreadsheet code reads the taxonomy, report roles, period,
 * identifier, scheme and XSD path, builds tables per role, and records which values were loaded or
 * rejected.
 */
using System.Collections.Generic;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model.Xlsx
{
    /// <summary>
    /// Определяет, что экземпляр предоставляет информацию о таксономии
    /// </summary>
    public interface IXlsxInformationProvider
    {
        ITaxonomyXBRL Taxonomy { get; }

        IMediatorService Mediator { get; }

        IXBRLConverterContext Context { get; }

        IList<XbrlReportRole> GetRoles();

        PeriodLevel GetPeriod();

        IList<ZLevel> GetZHeaders(string role, bool addAuxElements = true);

        /// <summary>
        /// A Z header from GetZHeaders is passed here together with the same role; addAuxElements
        /// defaults to true in both methods.
        /// </summary>
        TLBUiModel GetTable(string role, ZLevel zHeader, bool addAuxElements = true);

        string GetIdentifier();

        string GetScheme();

        string GetPathToXsd();

        void RegisterLoadedValue(string value);

        /// <summary>
        /// Records a rejected value along with the sheet and cell address it came from and a
        /// comment.
        /// </summary>
        void RegisterRejectedValue(string value, string sheet, string cellAddress, string comments);
    }

}
