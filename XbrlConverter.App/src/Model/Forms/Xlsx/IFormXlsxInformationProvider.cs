/*
 * Supplies form-based XLSX processing with the taxonomy, converter context, period, Z-axis headers
 * and concrete TableLinkbase tables per role, the entity identifier and scheme, the schema path,
 * the report date and the members of an open axis. It also records loaded, rejected and erroneous
 * values, the last two with their sheet and cell address.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using XbrlConverter.Model.Xlsx;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model.Forms.Xlsx
{
    public interface IFormXlsxInformationProvider
    {
        ITaxonomyXBRL Taxonomy { get; }
        IXBRLConverterContext Context { get; }

        PeriodLevel GetPeriod();

        /// <summary>
        /// Все заголовки по оси Z для данной роли
        /// </summary>
        /// <param name="addAuxElements">Добавлять вспомогательные элементы?</param>
        IList<ZLevel> GetZHeaders(string role, bool addAuxElements = true);

        /// <summary>
        /// Takes a ZLevel such as one that GetZHeaders returns for the same role; addAuxElements
        /// defaults to true, as it does there.
        /// </summary>
        TableLinkbase GetTable(string role, ZLevel zHeader, bool addAuxElements = true);

        string GetIdentifier();

        string GetScheme();

        string GetPathToXsd();

        DateTime GetReportDate();

        void RegisterLoadedValue(string value);

        void RegisterRejectedValue(string value, string sheet, string cellAddress, string comments);

        void RegisterErrorMessage(string value, string sheet, string cellAddress, string comments);

        IList<string> GetOpenAxisMembers(XmlQualifiedName openAxisQname);
    }

}
