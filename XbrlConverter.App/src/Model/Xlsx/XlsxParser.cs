/*
 * Loads cell values from an XLSX workbook into the report tables exposed by an
 * IXlsxInformationProvider. Each sheet is matched to a report role, and each table on a sheet to
 * the package period and a Z slice. Instances come only from the nested builder, which hands the
 * file name, replace flag, progress handler and cancellation source to a private constructor. For
 * each table, Parse first calls RestoreZStruct, RestoreYStruct and RestoreXStruct to add missing
 * open-axis tuples to the tuple lists from the data service's package, then fetches the table
 * matrix again. It then pairs Excel header paths with table header paths through
 * CheckTableHeadersUnique and writes each data cell, registering every rejected or loaded value
 * with the provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using XbrlConverter.Services;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.Model;
using System.ComponentModel;
using TaxonomyReader;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace XbrlConverter.Model.Xlsx
{
    /// <summary>
    /// Класс для загрузки данных из XLSX файла
    /// </summary>
    public class XlsxParser
    {
        /// <summary>
        /// Both services are resolved from the CommunityToolkit Ioc container when the parser is
        /// created. _log receives every skip, warning and error message; _data supplies the package
        /// tuple lists and the taxonomy that the Restore methods use.
        /// </summary>
        protected ILogService _log = Ioc.Default.GetService<ILogService>();
        protected IDataService _data = Ioc.Default.GetService<IDataService>();
        
        /// <summary>
        /// Source of roles, the period, Z headers, table matrices and the taxonomy, and also the
        /// sink for loaded and rejected values. It is set once, by the single-argument constructor.
        /// </summary>
        private IXlsxInformationProvider informationProvider;
        private List<XbrlReportRole> tableRoles;
        private string xlsxFileName;
        private string currency = "RUB";
        /// <summary>
        /// When true, an empty Excel cell may clear an editable table cell and a filled cell may
        /// overwrite an existing value. When false, empty cells are ignored, and a filled cell that
        /// meets an already filled target is rejected.
        /// </summary>
        private bool replaceValues = false;

        /// <summary>
        /// Reading the property creates a new source on first access if none was set, so the getter
        /// never returns null. CheckIfCancelled reads the backing field instead and does nothing
        /// while that field is null.
        /// </summary>
        public CancellationTokenSource CancellationToken
        {
            get
            {
                return cancellationToken ?? (cancellationToken = new CancellationTokenSource());
            }
            set
            {
                this.cancellationToken = value;
            }
        }

        /// <summary>
        /// Progress callback: total steps, steps done and a text message.
        /// </summary>
        public delegate void XslxParserProgressDelegate(int total, int progress, string info);
        public event XslxParserProgressDelegate OnWriteProgressEvent;

        /// <summary>
        /// Raises OnWriteProgressEvent; with no subscribers the null-conditional call does nothing.
        /// </summary>
        public void OnWriteProgress(int total, int progress, string info)
        {
            OnWriteProgressEvent?.Invoke(total, progress, info);
        }

        private XslxParserProgressDelegate progressDelegate;
        /// <summary>
        /// Backing field shared by the CancellationToken property and CheckIfCancelled.
        /// </summary>
        private CancellationTokenSource cancellationToken;

        /// <summary>
        /// Класс используется вместо многочисленных конструкторов из-за сложности и разнородности вызываемой функции
        /// </summary>
        public class XlsxParserBuilder
        {
            /// <summary>
            /// Values collected by the With* calls. The defaults match the parser's own field
            /// defaults: currency "RUB" and no replacement of existing values.
            /// </summary>
            private IXlsxInformationProvider informationProvider;
            private List<XbrlReportRole> tableRoles;
            private string xslxFileName;
            private string currency = "RUB";
            private bool replaceValues = false;
            private XslxParserProgressDelegate progressDelegate;
            private CancellationTokenSource cancellationToken;

            /// <summary>
            /// Private, so Create is the entry point and the provider is the only argument every
            /// parser receives.
            /// </summary>
            private XlsxParserBuilder(IXlsxInformationProvider informationProvider)
            {
                this.informationProvider = informationProvider;
            }

            public static XlsxParserBuilder Create(IXlsxInformationProvider informationProvider)
            {
                return new XlsxParserBuilder(informationProvider);
            }

            public XlsxParserBuilder WithTableRoles(List<XbrlReportRole> tableRoles)
            {
                this.tableRoles = tableRoles;
                return this;
            }

            public XlsxParserBuilder WithXslxFileName(string xslxFileName)
            {
                this.xslxFileName = xslxFileName;
                return this;
            }

            public XlsxParserBuilder WithCurrency(string currency)
            {
                this.currency = currency;
                return this;
            }

            public XlsxParserBuilder WithReplaceValues(bool replaceValues)
            {
                this.replaceValues = replaceValues;
                return this;
            }

            public XlsxParserBuilder WithProgressDelegate(XslxParserProgressDelegate progressDelegate)
            {
                this.progressDelegate = progressDelegate;
                return this;
            }

            public XlsxParserBuilder WithCancellationToken(CancellationTokenSource cancellationToken)
            {
                this.cancellationToken = cancellationToken;
                return this;
            }

            /// <summary>
            /// Fields that were never set reach the parser as null. The constructor then leaves the
            /// event without a handler and the token source unassigned.
            /// </summary>
            public XlsxParser Build()
            {
                return new XlsxParser(informationProvider, xslxFileName, currency, replaceValues, progressDelegate,
                    cancellationToken);
            }
        }

        /// <summary>
        /// Chains to the single-argument constructor for the provider, then copies the remaining
        /// settings. A non-null progress delegate is subscribed to OnWriteProgressEvent, and a
        /// non-null source is stored through the property; otherwise the property creates a source
        /// on demand.
        /// </summary>
        private XlsxParser(IXlsxInformationProvider informationProvider, string xslxFileName, string currency,
            bool replaceValues, XslxParserProgressDelegate progressDelegate, CancellationTokenSource cancellationToken) : this(informationProvider)
        {
            this.xlsxFileName = xslxFileName;
            this.currency = currency;
            this.replaceValues = replaceValues;

            if (progressDelegate != null)
                OnWriteProgressEvent += progressDelegate;

            if (cancellationToken != null)
                CancellationToken = cancellationToken;
        }

        private XlsxParser(IXlsxInformationProvider informationProvider)
        {
            this.informationProvider = informationProvider;
        }

        /// <summary>
        /// Получение ID роли (системного имени) для указанной закладки Excel
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private string GetSheetRoleSystemId(ISheet sheet)
        {
            // Reads the first cell of the row at zero-based index 2. A missing row or cell yields
            // null instead of a role id.
            IRow row = sheet.GetRow(2);
            if (row == null)
                return null;
            ICell cell = row.GetCell(0);
            if (cell == null)
                return null;
            return XlsxUtils.GetCellStringValue(cell);
        }

        /// <summary>
        /// Перегон имени аспекта в QName объект, спец обработка аспектов с именем по умолчанию для faketables 
        /// т.е. node0, typeddim0
        /// </summary>
        /// <param name="aspectNameString"></param>
        /// <returns></returns>
        private XmlQualifiedName GetQname(string aspectNameString)
        {
            XmlQualifiedName xmlQualifiedName = null;
            if (aspectNameString.Contains(":")) //если локальное имя не содержит : считаем что это node0 из fakeaxis 
            {
                // Everything after the last colon becomes the local name, and everything before it
                // is passed as the namespace. For example, "a:b:c" gives local name "c" and
                // namespace "a:b". A name without a colon takes the else branch and gets an empty
                // namespace.
                var parts = aspectNameString.Split(':');
                var localName = parts[parts.Length - 1];
                var nameSpace = aspectNameString.Substring(0,aspectNameString.Length-localName.Length-1);
                xmlQualifiedName = new XmlQualifiedName(localName, nameSpace);
            }
            else
                xmlQualifiedName = new XmlQualifiedName(aspectNameString);
            return xmlQualifiedName;
        }

        /// <summary>
        /// Инстурменты парсинга заголовков таблиц и значений
        /// </summary>
        /// <param name="openAxisLabel"></param>
        /// <param name="uiValue"></param>
        /// <returns></returns>
        private string GetHeaderUIValue(string openAxisLabel, string uiValue)
        {
            // Example: with label "Sector" and value "Sector___Retail", the value is cut at 6 + 3
            // = 9 characters, giving "Retail". An empty label or the period label "Период" skips
            // stripping entirely, and a null value yields null on every path.
            if (string.IsNullOrWhiteSpace(openAxisLabel) || "Период".Equals(openAxisLabel))
                return uiValue?.Trim();
            else if ((uiValue?.StartsWith(openAxisLabel) ?? false) && uiValue.Length >= openAxisLabel.Length + 3)
            {
                // A value that starts with the label loses the label and the three separator
                // characters after it. A shorter value is only trimmed.
                return uiValue?.Substring(openAxisLabel.Length + 3)?.Trim();
            }
            else
                return uiValue?.Trim();
        }

        private void CheckIfCancelled()
        {
            // Checks the field, not the property, so a parser without a token source never reports
            // cancellation. Parse calls this outside its per-sheet try blocks, so the exception
            // ends the whole load rather than being logged.
            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
            {
                throw new LoadOperationCancelledException("Операция прервана пользователем");
            }
        }

        /// <summary>
        /// Стандартный парсер для Xlsx документов
        /// </summary>
        public void Parse()
        {
            // Roles are grouped by their Role string and the first of each group is kept.
            // Duplicate roles therefore map to their first occurrence, and ToDictionary cannot
            // meet a duplicate key.
            var API = informationProvider.GetRoles();
            Dictionary<string, XbrlReportRole> roleDict =
                API.GroupBy(p => p.Role).ToDictionary(p => p.Key, p => p.ToList().FirstOrDefault());

            XlsxWorkbook xl = null;
            // The file is opened read-only, and the XlsxWorkbook is built while the stream is
            // still open. All later reading goes through that XlsxWorkbook.
            using (Stream stream = new FileStream(xlsxFileName, FileMode.Open, FileAccess.Read))
            {
                XSSFWorkbook hssfwb = new XSSFWorkbook(stream);
                xl = new XlsxWorkbook(hssfwb); //создаем структуру данных из формата Excel
            }
            // Cancellation is checked here and once before each sheet, never inside the table or
            // cell loops, so a request takes effect only at a sheet boundary.
            CheckIfCancelled();
            #region Цикл по закладкам Excel, попробуем найти соотвествие роли и закладки excel по имени роли и имени закладки
            // A sheet is loaded only if its Role names a role returned by the provider. Other
            // sheets, including those without a role, are logged at Info level and skipped.
            foreach (XlsxSheet sh in xl.Sheets) //первый уровень цикла перебор всех закладок excel
            {
                //по очереди перебираем все закладки Excel и ищем соответсвие отчету которые есть в пакете
                //если нашли начинаем заполнение таблицы.

                CheckIfCancelled();
                // Any exception raised while loading a sheet is logged below, and the loop moves
                // on to the next sheet.
                try
                {
                    XbrlReportRole table = null;

                    //выбираем из тех что есть в пакете
                    //если имя роли не определено (закладка без A1 или не читающаяся) выходим из цикла
                    //если такой роли у нас нет выходим из цикла
                    if (sh.Role == null || !roleDict.TryGetValue(sh.Role, out table))
                    {
                        _log.Write($"Роль {sh.Role} не найдена в точке входа. Закладка пропущена.",
                            LogLevelEnum.Info);
                        continue;
                    }

                    #region Парсинг Шапки и боковика, создание матрицы значений для таблицы роли  
                    //Определим период для таблиц
                    PeriodLevel periodLevel = informationProvider.GetPeriod();
                    //получили шапку z-ось для таблиц по API

                    var zHeader = informationProvider.GetZHeaders(table.Role, true);
                    // When the provider reports no Z headers, the shared EMPTY_ZHEADER list with
                    // one empty ZLevel is used instead. RestoreZStruct then takes the whole Z
                    // title as a single value.
                    if (zHeader.Count == 0)
                        zHeader = EMPTY_ZHEADER;

                    // The flag-true zHeader list is what RestoreZStruct walks for open aspects.
                    // The flag-false zHeaders list is searched for the ZLevel whose trimmed Title
                    // equals the sheet table's Z title.
                    var zHeaders = informationProvider.GetZHeaders(table.Role, false);

                    //по очереди перебираем все таблицы в закладке
                    foreach (XlsxTable xtab in sh.Tables)
                    {
                        // Errors in one table are caught below and logged, so the remaining tables
                        // of the sheet still load.
                        try
                        {
                            // A table loads only if its T title equals the package period label or
                            // is the "EMPTY_AXIS" marker.
                            if (!periodLevel.Label.Equals(xtab.T) && !"EMPTY_AXIS".Equals(xtab.T))
                            {
                                _log.Write("Период " + periodLevel.Label + " не соответсвует периоду пакета. Таблица для роли " + table.Role + " Z=" + xtab.Z + " пропущена.", LogLevelEnum.Info);
                                continue;
                            }
                            ZLevel zLevel = null;
                            // With the "EMPTY_AXIS" marker, zLevel stays null and the table is
                            // fetched without a Z slice. Otherwise a missing ZLevel is first
                            // offered to RestoreZStruct, and the table is skipped if it still
                            // cannot be found.
                            if (!"EMPTY_AXIS".Equals(xtab.Z))
                            {
                                //выбираем заранее ранее определенную z-ось
                                zLevel = zHeaders.Where(p => p.Title.Trim().Equals(xtab.Z)).FirstOrDefault();
                                if (zLevel == null)
                                {
                                    try
                                    {
                                        // Only a true result, meaning at least one new Z tuple was
                                        // added, makes the Z headers worth fetching again.
                                        if (RestoreZStruct(table.Role, zHeader, xtab.Z))
                                        {
                                            zHeaders = informationProvider.GetZHeaders(table.Role, false);
                                            zLevel = zHeaders.Where(p => p.Title.Trim().Equals(xtab.Z)).FirstOrDefault();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _log.Write("Ошибка при создании кортежей для оси Z по таблице Excel роли " + table.Role + " : " + e.Message, LogLevelEnum.Error, e);
                                    }
                                    if (zLevel == null)
                                    {
                                        _log.Write("Не созданы кортежи для z оси роли " + table.Role +" "+ xtab.Z, LogLevelEnum.Debug);
                                        continue;
                                    }
                                }
                            }
                            // This first fetch of the table only supplies the header cells used to
                            // find open-aspect labels; the matrix is fetched again after the
                            // restorers.
                            var tab = informationProvider.GetTable(table.Role, zLevel, true);

                            ////////////////////////////////////
                            /// Restore missing tuples //
                            ////////////////////////////////
                            #region Restore Tuples
                            string[] aspectNodeHeadersX = new string[tab.HeaderXDepth];
                            // For each X header level, the first X position whose header cell
                            // names an open aspect supplies the label that is later stripped from
                            // header texts. That label is "Период" for the period aspect,
                            // otherwise the concept's standard Russian label. Levels without such
                            // a cell get an empty string. Without open X nodes the array stays all
                            // null, which GetHeaderUIValue treats as no label.
                            bool xPresent = tab.HasOpenNodesX;
                            bool periodXPresent = false;
                            
                            if (xPresent)
                            {
                                for (int j = 0; j < tab.HeaderXDepth; j++)
                                {
                                    for (int i = tab.HeaderYDepth; i < tab.TableLengthX; i++)
                                    {
                                        ITableCellHeader o = tab.Tab[i, j] as ITableCellHeader;
                                        if (!string.IsNullOrWhiteSpace(o?.NodeOpenAspectName))
                                        {
                                            aspectNodeHeadersX[j] = "period".Equals(o?.NodeOpenAspectName) ? "Период" : informationProvider.Taxonomy.GetConceptLabelByHref(
                                                informationProvider.Taxonomy.GetConceptByQname(GetQname(o.NodeOpenAspectName)).href, "ru", "http://www.xbrl.org/2003/role/label")
                                            ?.FirstOrDefault();
                                            // Set when any X level has an open aspect node,
                                            // whether or not it is the period. It later shifts the
                                            // Excel X positions by one through FakeYAxesOffset and
                                            // xOffset.
                                            periodXPresent = true;
                                            break;
                                        }
                                    }
                                    if (aspectNodeHeadersX[j] == null)
                                        aspectNodeHeadersX[j] = "";
                                }
                            }

                            string[] aspectNodeHeaders = new string[tab.HeaderYDepth];
                            // Same label search for the Y header levels, with the level as the
                            // first index and the Y position as the second.
                            bool yPresent = tab.HasOpenNodesY;
                            if (yPresent)
                            {
                                for (int j = 0; j < tab.HeaderYDepth; j++)
                                {
                                    for (int i = tab.HeaderXDepth; i < tab.TableLengthY; i++)
                                    {
                                        ITableCellHeader o = tab.Tab[j, i] as ITableCellHeader;
                                        if (!string.IsNullOrWhiteSpace(o?.NodeOpenAspectName))
                                        {
                                            aspectNodeHeaders[j] = "period".Equals(o?.NodeOpenAspectName) ? "Период" : informationProvider.Taxonomy.GetConceptLabelByHref(
                                                informationProvider.Taxonomy.GetConceptByQname(GetQname(o.NodeOpenAspectName)).href, "ru", "http://www.xbrl.org/2003/role/label")
                                                ?.FirstOrDefault();
                                            break;
                                        }
                                    }
                                    if (aspectNodeHeaders[j] == null)
                                        aspectNodeHeaders[j] = "";
                                }
                            }

                            // Y tuples are restored before X tuples. Each restorer has its own
                            // guard, so a failure on one axis is logged and the other axis and the
                            // value loading still run.
                            try {
                                tab = RestoreYStruct(table.Role, zLevel, xtab, aspectNodeHeaders);
                            }
                            catch (Exception e)
                            {
                                _log.Write("Ошибка при создании кортежей для оси Y по таблице Excel роли " + table.Role + " : " + e.Message, LogLevelEnum.Error, e);
                            }

                            try { 
                               tab = RestoreXStruct(table.Role, zLevel, xtab, aspectNodeHeadersX); 
                            }
                            catch (Exception e)
                            {
                                _log.Write("Ошибка при создании кортежей для оси X по таблице Excel роли " + table.Role + " : " + e.Message, LogLevelEnum.Error, e);
                            }

                            // The table is fetched again after both restorers, so the matrix
                            // includes header positions for any tuples they added.
                            tab = informationProvider.GetTable(table.Role, zLevel, true);
                            #endregion

                            #region Disk

                            // Each dictionary maps a header path (one text per level) to its
                            // position in the table matrix: wrtabHeadersIndex for Y positions,
                            // xtabHeadersIndex for X positions.
                            Dictionary<TableHeaders<string>, int> wrtabHeadersIndex = new Dictionary<TableHeaders<string>, int>();
                            Dictionary<TableHeaders<string>, int> xtabHeadersIndex = new Dictionary<TableHeaders<string>, int>();

                            // The RC-code level, when present, is excluded, so the table path has
                            // the same number of levels as the Y path read from Excel below.
                            int levY = tab.HeaderYDepth;
                            if (tab.HasRcCodesY) levY--;
                            string[] aspectYArray = new string[levY];
                            HashSet<TableHeaders<string>> actualWrtabHeaders = new HashSet<TableHeaders<string>>();

                            // Header texts are carried forward: a blank cell reuses the value held
                            // for its level, and a new value at level j first clears level j and
                            // all deeper levels. Example with two levels: (A, x), then a position
                            // with only "y" at level 1 gives (A, y), and a new "B" at level 0
                            // gives (B, null) until level 1 is filled again.
                            for (int i = tab.HeaderXDepth; i < tab.TableLengthY; i++)
                            {
                                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                                for (int j = 0; j < levY; j++)
                                {
                                    if (tab.Tab[j, i] != null)
                                    {
                                        //если AspectNodeHeaders[j] не помогает то в UiValue стоит все значение, разделенное ___
                                        var value = GetHeaderUIValue(aspectNodeHeaders[j], tab.Tab[j, i].UiValue);
                                        if (!string.IsNullOrWhiteSpace(value))
                                        {
                                            if (!string.IsNullOrEmpty(aspectYArray[j]))
                                            {
                                                for (int k = j; k < levY; k++)
                                                {
                                                    aspectYArray[k] = null;
                                                }
                                            }
                                            aspectYArray[j] = value;
                                        }
                                    }
                                    tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectYArray[j]);
                                }

                                // Repeated paths get numeric suffixes in order of appearance. The
                                // Excel side is suffixed the same way, so the n-th duplicate in
                                // Excel pairs with the n-th duplicate in the table.
                                TableHeaders<string> headers = CheckTableHeadersUnique(actualWrtabHeaders, tableHeadersBuilder.Build());
                                if (!wrtabHeadersIndex.ContainsKey(headers))
                                    wrtabHeadersIndex.Add(headers, i);
                            }

                            // Same path index for the X positions, with the RC-code level excluded
                            // in the same way.
                            int levX = tab.HeaderXDepth;
                            if (tab.HasRcCodesX) levX--;
                            HashSet<TableHeaders<string>> actualXTabHeaders = new HashSet<TableHeaders<string>>();
                            string[] aspectXArray = new string[levX];
                            for (int i = tab.HeaderYDepth; i < tab.TableLengthX; i++)
                            {
                                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                                for (int j = 0; j < levX; j++)
                                {
                                    if (tab.Tab[i, j] != null)
                                    {
                                        var value = GetHeaderUIValue(aspectNodeHeadersX[j], tab.Tab[i, j].UiValue);
                                        if (!string.IsNullOrWhiteSpace(value))
                                        {
                                            if (!string.IsNullOrEmpty(aspectXArray[j]))
                                            {
                                                for (int k = j; k < levX; k++)
                                                {
                                                    aspectXArray[k] = null;
                                                }
                                            }
                                            aspectXArray[j] = value;
                                        }
                                    }
                                    tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectXArray[j]);
                                }
                                var th = CheckTableHeadersUnique(actualXTabHeaders, tableHeadersBuilder.Build());
                                // CheckTableHeadersUnique has already made th unique within
                                // actualXTabHeaders, and the dictionary uses the same default
                                // equality, so Add cannot meet a duplicate key.
                                xtabHeadersIndex.Add(th, i);
                            }

                            //Заполняем структуру значений отчета (матрица в памяти)
                            Dictionary<int, TableHeaders<string>> wrtabHeaders = new Dictionary<int, TableHeaders<string>>();
                            // Excel-side paths are keyed by position minus the leading offset, so
                            // the keys line up with x - xOffset and y - yOffset in the data loop.
                            Dictionary<int, TableHeaders<string>> xtabHeaders = new Dictionary<int, TableHeaders<string>>();

                            // Excel X header texts are read from second index 1 onward (j + 1),
                            // skipping index 0.
                            int widthOffsetRc = 1;
                            int FakeYAxesOffset = 0;
                            // One extra leading X position is skipped when periodXPresent is set.
                            if (periodXPresent) FakeYAxesOffset = 1;

                            HashSet<TableHeaders<string>> actualWrtabHeaders2 = new HashSet<TableHeaders<string>>();
                            // aspectYArray is reused here with levX entries and holds the
                            // carried-forward X path read from Excel.
                            aspectYArray = new string[levX];
                            // Example: with HeaderYDepth 2 and periodXPresent set, reading starts
                            // at X position 3 and stores that path under key 2.
                            for (int i = tab.HeaderYDepth + FakeYAxesOffset; i < xtab.LengthX; i++)
                            {
                                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                                for (int j = 0; j < levX; j++)
                                {
                                    var value = XlsxUtils.GetCellStringValue(xtab.Cells[i, j + widthOffsetRc])?.Trim();
                                    if (xtab.Cells[i, j + widthOffsetRc] != null && !string.IsNullOrEmpty(value))
                                    {
                                        if (!string.IsNullOrEmpty(aspectYArray[j]))
                                        {
                                            for (int k = j; k < levX; k++)
                                            {
                                                aspectYArray[k] = null;
                                            }
                                        }
                                        aspectYArray[j] = value;
                                    }
                                    tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectYArray[j]);
                                }
                                xtabHeaders.Add(i - FakeYAxesOffset, CheckTableHeadersUnique(actualWrtabHeaders2, tableHeadersBuilder.Build()));
                            }

                            // Excel Y paths start after HeaderXDepth + 1 positions, or
                            // HeaderXDepth + 2 when the table has open Y nodes. Subtracting the
                            // same offset from the key keeps it aligned with yOffset in the data
                            // loop.
                            int FakeXAxesOffset = 1;
                            if (yPresent) FakeXAxesOffset = 2;

                            HashSet<TableHeaders<string>> actualXTabHeaders2 = new HashSet<TableHeaders<string>>();
                            // aspectXArray is reused with levY entries for the Y path. Its texts
                            // come from first indexes 0 through levY - 1.
                            aspectXArray = new string[levY];
                            for (int i = tab.HeaderXDepth + FakeXAxesOffset; i < xtab.LengthY; i++)
                            {
                                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                                for (int j = 0; j < levY; j++)
                                {
                                    var value = XlsxUtils.GetCellStringValue(xtab.Cells[j, i])?.Trim();
                                    if (xtab.Cells[j, i] != null && !string.IsNullOrEmpty(value))
                                    {
                                        if (!string.IsNullOrEmpty(aspectXArray[j]))
                                        {
                                            for (int k = j; k < levY; k++)
                                            {
                                                aspectXArray[k] = null;
                                            }
                                        }
                                        aspectXArray[j] = value;
                                    }
                                    tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectXArray[j]);
                                }
                                wrtabHeaders.Add(i - FakeXAxesOffset, CheckTableHeadersUnique(actualXTabHeaders2, tableHeadersBuilder.Build()));
                            }

                            // заполнение самих значений на основе Excel файла
                            // и повторного чтения сначала по Y затем по X для поиска соотвествия
                            int xOffset = 0;
                            // xOffset equals FakeYAxesOffset, and yOffset below equals
                            // FakeXAxesOffset. As a result, x - xOffset and y - yOffset are
                            // exactly the keys under which this cell's Excel header paths were
                            // stored.
                            if (periodXPresent)
                                xOffset = 1;

                            int yOffset = 1;
                            if (yPresent)
                                yOffset = 2;

                            //цикл по всем ячейкам Excel для таблицы
                            for (int x = tab.HeaderYDepth + xOffset; x < xtab.LengthX; x++)
                            {
                                // The X path is looked up once per X position. If it is missing,
                                // every non-skipped cell at that position is rejected with the "x
                                // header not found" reason.
                                bool xHTabPresent = xtabHeaders.TryGetValue(x - xOffset, out TableHeaders<string> xTableHeader);
                                //цикл по всем строкам Excel для таблицы
                                for (int y = tab.HeaderXDepth + yOffset; y < xtab.LengthY; y++)
                                {
                                    //если ячейка не пустая начинаем действия по заполнению матрицы значений
                                    if (xtab.Cells[x, y] != null)
                                    {
                                        string val = string.Empty;

                                        // A failure reading the cell registers a rejection with an
                                        // empty value, and the loop moves on to the next cell.
                                        try
                                        {
                                            val = XlsxUtils.GetCellStringValue(xtab.Cells[x, y])?.Trim();
                                        }
                                        catch (Exception e)
                                        {
                                            informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Ошибка получения значения ячейки: " + e.Message);
                                            continue;
                                        }

                                        // Empty cells are ignored unless replaceValues is set, in
                                        // which case they may clear the target cell.
                                        if (!string.IsNullOrEmpty(val) || replaceValues)
                                        {
                                            //Проверить получается ли точно текущая ячейка excel в матрице значений
                                            if (!xHTabPresent)
                                            {
                                                informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Не найден заголовок x");
                                                continue;
                                            }
                                            if (!wrtabHeaders.TryGetValue(y - yOffset, out TableHeaders<string> wrTableHeader))
                                            {
                                                informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Не найден заголовок y");
                                                continue;
                                            }

                                            int posx = -1, posy = -1;
                                            // xIndexFound and wrIndexFound hold the negated
                                            // TryGetValue results, so each is true when its path
                                            // is absent from the table index. Either one rejects
                                            // the cell with a message naming the missing path or
                                            // paths.
                                            bool xIndexFound = !xtabHeadersIndex.TryGetValue(xTableHeader, out posx);
                                            bool wrIndexFound = !wrtabHeadersIndex.TryGetValue(wrTableHeader, out posy);
                                            if (xIndexFound || wrIndexFound)
                                            {
                                                string msg = "Не найдена ячейка в структуре таблицы.";
                                                if (xIndexFound)
                                                    msg += " Не найден путь в шапке таблицы (ось X): (" + xTableHeader.ToString() + ").";
                                                if (wrIndexFound)
                                                    msg += " Не найден путь в боковике таблицы (ось Y): (" + wrTableHeader.ToString() + ").";
                                                informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), msg);
                                                continue;
                                            }
                                            // A read-only target rejects only non-empty values; an
                                            // empty value in replace mode is dropped without a
                                            // record.
                                            if (!tab.Tab[posx, posy].Editable)
                                            {
                                                if (!string.IsNullOrEmpty(val))
                                                {
                                                    informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Ввод значения запрещен");
                                                }
                                                continue;
                                            }

                                            ITableCell desttd = tab.Tab[posx, posy];
                                            var oldVal = desttd.Value;
                                            // Without replaceValues, a target that already has a
                                            // value is never overwritten, and the incoming value
                                            // is rejected instead.
                                            if (!replaceValues && !string.IsNullOrEmpty(oldVal))
                                            {
                                                informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Значение уже заполнено");
                                                continue;
                                            }

                                            // When the old and new values are both empty there is
                                            // nothing to write, so in replace mode such a cell is
                                            // neither changed nor counted.
                                            if (string.IsNullOrEmpty(oldVal) && string.IsNullOrEmpty(val))
                                            {
                                                continue;
                                            }

                                            //если ячейка перечислением введем проверку
                                            ITableCellValue destttd = desttd as ITableCellValue;
                                            // An enumeration cell takes the item whose Label
                                            // equals the Excel text, using ordinal, case-sensitive
                                            // string equality after the earlier Trim, and stores
                                            // that item's Qname. An unknown label keeps the old
                                            // value and is rejected.
                                            if (destttd != null && destttd.ConceptRef != null && destttd.ElType==XsdType.Enumeration) //enumerationItemType
                                            {
                                                if (string.IsNullOrEmpty(val))
                                                {
                                                    // Clearing a value in replace mode is registered as
                                                    // neither loaded nor rejected.
                                                    desttd.Value = "";
                                                }
                                                else
                                                {
                                                    var v = destttd.EnumItems.FirstOrDefault(p => p.Label.Equals(val));
                                                    if (v != null)
                                                        desttd.Value = v.Qname;
                                                    else
                                                    {
                                                        tab.Tab[posx, posy].Value = oldVal;
                                                        informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Ошибочное значение элемента перечисления");
                                                        continue;
                                                    }
                                                    informationProvider.RegisterLoadedValue(val);
                                                }
                                            }
                                            else
                                            {
                                                // Other cells receive the text through UiValue and
                                                // are then checked through IDataErrorInfo for
                                                // "UiValue". If an error is reported, Value is set
                                                // back to oldVal and the text is rejected with that
                                                // error.
                                                if (string.IsNullOrEmpty(val))
                                                {
                                                    desttd.Value = "";
                                                }
                                                else
                                                {
                                                    desttd.UiValue = val;
                                                    IDataErrorInfo edtd = tab.Tab[posx, posy] as IDataErrorInfo;
                                                    if (edtd != null)
                                                    {
                                                        string error = edtd["UiValue"];
                                                        if (!string.IsNullOrEmpty(error))
                                                        {
                                                            tab.Tab[posx, posy].Value = oldVal;
                                                            informationProvider.RegisterRejectedValue(val, xtab.Cells[x, y].Sheet.SheetName, xtab.Cells[x, y].Address.ToString(), "Ошибочное значение: " + error);
                                                            continue;
                                                        }
                                                    }
                                                    // Only a non-empty value that passed every check is
                                                    // registered as loaded.
                                                    informationProvider.RegisterLoadedValue(val);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        catch (Exception t)
                        {
                            // A table failure is logged at Info level and skips only this table.
                            _log.Write("Ошибка при загрузке таблицы для роли " + table.Role + " Z=" + xtab.Z + " : " + t.Message, LogLevelEnum.Info, t);
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // sh?.Role keeps the log call from failing on a null sheet.
                    _log.Write("Ошибка при загрузке закладки для роли " + sh?.Role + " : " + e.Message, LogLevelEnum.Info, e);
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns headers unchanged if the set does not yet hold that path. Otherwise it appends a
        /// counter to every level text until it finds an unused path, then adds the result to the
        /// set so later calls see it. Suffixes accumulate: if (A,B) and (A1,B1) are both taken, the
        /// next try is (A12,B12). A null level becomes just the digit, since null + "1" is "1".
        /// </summary>
        private TableHeaders<string> CheckTableHeadersUnique(HashSet<TableHeaders<string>> existingHeaders, TableHeaders<string> headers)
        {
            int i = 1;
            TableHeaders<string> freeHeaders = headers;
            while (existingHeaders.Contains(freeHeaders))
            {
                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = new TableHeaders<string>.TableHeadersBuilder();
                foreach (var item in freeHeaders.List)
                {
                    tableHeadersBuilder.AddTableHeader(item + i.ToString());
                }
                freeHeaders = tableHeadersBuilder.Build();
                i++;
            }
            existingHeaders.Add(freeHeaders);

            return freeHeaders;
        }

        /// <summary>
        /// One static list shared by all parsers, holding a single default ZLevel. It is used when
        /// the provider returns no Z headers.
        /// </summary>
        private static IList<ZLevel> EMPTY_ZHEADER = new List<ZLevel>() { new ZLevel() };

        /// <summary>
        /// Восстановить отсутствующие z размерности.
        /// </summary>
        private bool RestoreZStruct(string tableUri, IList<ZLevel> zLevels, string zLevelsTitle)
        {
            // With exactly one Z level, the whole title is one value. Otherwise it is split on
            // commas, one part per level in order, so "A,B" for two levels gives "A" and "B". A
            // level whose index has no part throws, and Parse catches and logs that error.
            IList<string> zLevelTitles = null;
            if (zLevels.Count == 1) zLevelTitles = new List<string>() { zLevelsTitle }; else zLevelTitles = new List<string>(zLevelsTitle.Split(','));
            if (zLevelTitles.Count == 0) zLevelTitles.Add(zLevelsTitle);
            return RestoreZStruct(tableUri, zLevels, zLevelTitles);
        }

        private bool RestoreZStruct(string tableUri, IList<ZLevel> zLevels, IList<string> zLevelTitles)
        {
            // The Z entry is taken from the tuple list returned by GetTuplesForTable; if it is
            // missing, a new entry with no AxisZ is created and added to that list.
            var axistype = XbrlTaxonomyNet.Table.Axis.z;
            var listZTuples = _data.Package.GetTuplesForTable(tableUri);
            var zTupl = listZTuples.FirstOrDefault(p => p.Axistype == axistype);
            if (zTupl == null)
            {
                zTupl = new TableTuples() { AxisZ = null, Axistype = axistype };
                listZTuples.Add(zTupl);
            }
            //Wasn't the Empty z axis, cause standard fills it itself
            var good = false;
            TupleMember upMemberz = TupleMember.RootTupleMember;
            int j = 0;
            // For each Z level, only the first header that names an open aspect is used, and it
            // takes the title part at the same index j.
            foreach (var item in zLevels)
            {
                foreach (var z in item.AxisZHeaders)
                {
                    if (!String.IsNullOrEmpty(z.Headercell.nodeOpenAspectName))
                    {
                        string openAspectValue = zLevelTitles[j];
                        TupleMember newMember = null;

                        string openAxisLabel = "";
                        // A period aspect turns the title into a period member directly. Other
                        // aspects first drop a leading concept label plus three separator
                        // characters, as GetHeaderUIValue does, and then resolve a dimension
                        // member through the data service and the context filter.
                        if ("period".Equals(z.Headercell.nodeOpenAspectName)) {
                            newMember = TupleMember.GetTupleMemberPeriod(openAspectValue,
                            null, false);
                            } else {
                            var aspectName = z.Headercell.nodeOpenAspectName;
                            var aspectConcept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(QnameExtension.GetQname(z.Headercell.nodeOpenAspectName));
                            openAxisLabel = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(aspectConcept.href, "ru", "http://www.xbrl.org/2003/role/label")
                                .FirstOrDefault() ?? "";
                            if (openAspectValue.StartsWith(openAxisLabel) && openAspectValue.Length >= openAxisLabel.Length + 3)
                            {
                                openAspectValue = openAspectValue.Substring(openAxisLabel.Length + 3);
                            }
                            newMember = TupleMember.GetTupleMemberDimension(_data, informationProvider.Context.Filter, aspectName, 
                                openAspectValue, null, false);
                            }
                        // An empty value, or one that is only the aspect label followed by spaces
                        // or hyphens, ends the whole call with false, even if earlier levels
                        // already added tuples. For the period aspect the label is empty, so a
                        // value made only of spaces and hyphens also ends it.
                        if (String.IsNullOrEmpty(openAspectValue) || 
                            openAspectValue.TrimEnd('\u0020', '\u002D') == openAxisLabel)
                        {
                            _log.Write("Не созданы кортежи для Z оси роли " + tableUri + ". Значение z оси пусто " + openAspectValue, LogLevelEnum.Debug);
                            return false;
                        }
                        var searchmem = default(TableTuple);
                        // A tuple is added under the root member only when no existing Z tuple has
                        // an equal Member2; good records that at least one tuple was added.
                        searchmem = zTupl.GetTuplesList().Where(p => p.Member2.Equals(newMember)).FirstOrDefault();
                        if (searchmem == null) {
                            zTupl.AddTuple(new TableTuple(upMemberz, newMember));
                            good = true;
                        }
                        break;
                    }
                }
                j++;
            }
            return good;
        }

        /// <summary>
        /// Восстановить отсутствующие y размерности.
        /// </summary>
        private ITableLinkbase RestoreYStruct(string tableUri, ZLevel axisZ, XlsxTable xtab, string[] aspectNodeHeaders)
        {
            // The Y tuples entry must match this Z slice: both AxisZ values null, or equal
            // ZLevels. If none matches, a new entry for this slice is added to the list.
            var axistype = XbrlTaxonomyNet.Table.Axis.y;
            var listYTuples = _data.Package.GetTuplesForTable(tableUri);
            var zTupl = listYTuples.FirstOrDefault(p => p.Axistype == axistype &&
                (p.Axistype == XbrlTaxonomyNet.Table.Axis.z ||
                 (p.AxisZ == null && axisZ == null) ||
                 (p.AxisZ != null && p.AxisZ.Equals(axisZ))));
            if (zTupl == null)
            {
                zTupl = new TableTuples() { AxisZ = axisZ, Axistype = axistype };
                listYTuples.Add(zTupl);
            }
            // wrTab (flag true) supplies the header depths and the open-aspect cell read at level
            // 0. The flag-false tab is the matrix whose existing headers are compared with Excel.
            var tab = informationProvider.GetTable(tableUri, axisZ, true);
            var wrTab = tab;
            if (tab.HasOpenNodesY)
            {
                int levY = tab.HeaderYDepth; 
                if (tab.HasRcCodesY) levY--;
                tab = informationProvider.GetTable(tableUri, axisZ, false);
                // Levels are restored from the outermost inward. After a level adds tuples, the
                // table is fetched again so the next level finds the new parent headers in
                // upHeaders.
                for (int lc = 0; lc < levY; lc++)
                    if (RestoreYStructInt(tab, lc, zTupl, wrTab, xtab, informationProvider.Context.Filter, aspectNodeHeaders))
                        tab = informationProvider.GetTable(tableUri, axisZ, false);
            }
            // Without open Y nodes, nothing is restored and the flag-true table is returned
            // unchanged.
            return tab;
        }

        /// <summary>
        /// Восстановить отсутствующие y размерности для указанного уровня.
        /// </summary>
        private bool RestoreYStructInt(ITableLinkbase tab, int level, TableTuples tups, ITableLinkbase auxTab, XlsxTable xtab, TableFilter filter, string[] aspectNodeHeaders)
        {
            // Works in two passes. The first collects the paths already present in the table; the
            // second reads Excel paths for the same levels and adds a tuple for each path the
            // table lacks.
            bool added = false;
            // upHeaders maps each parent path (the levels before level) to the table header cell
            // at level - 1, keeping the first one seen. thisHeaders holds every full path up to
            // level that already exists in the table.
            Dictionary<TableHeaders<string>, ITableCellHeader> upHeaders = new Dictionary<TableHeaders<string>, ITableCellHeader>();
            Dictionary<TableHeaders<string>, ITableCellHeader> thisHeaders = new Dictionary<TableHeaders<string>, ITableCellHeader>();
            TupleMember parentTupleMemeber = TupleMember.RootTupleMember;
            ITableCellHeader parentHeader = null;
            string nodeDimension = "";

            int heightnC = auxTab.HeaderXDepth;
            // Excel Y positions are read from heightnC + 1, which is HeaderXDepth + 2 and matches
            // the yOffset of 2 that Parse uses for tables with open Y nodes.
            heightnC = auxTab.HeaderXDepth + 1;
            string[] aspectArray = new string[level + 1];
            for (int i = tab.HeaderXDepth; i < tab.TableLengthY; i++)
            {
                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder2 = TableHeaders<string>.Builder;
                for (int j = 0; j < level + 1; j++)
                {
                    // The j < TableLengthX guard keeps the first index inside the matrix when
                    // level exceeds its width.
                    if (j < tab.TableLengthX && tab.Tab[j, i] != null)
                    {
                        //получим строку для j-того уровня
                        var value = GetHeaderUIValue(aspectNodeHeaders[j], tab.Tab[j, i].UiValue);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            if (!string.IsNullOrEmpty(aspectArray[j]))
                            {
                                for (int k = j; k < level + 1; k++)
                                {
                                    aspectArray[k] = null;
                                }
                            }
                            aspectArray[j] = value;
                        }
                    }
                    if (j < level) tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectArray[j]);
                    tableHeadersBuilder2 = tableHeadersBuilder2.AddTableHeader(aspectArray[j]);
                }
                TableHeaders<string> header = tableHeadersBuilder.Build();
                TableHeaders<string> sheader = tableHeadersBuilder2.Build();
                if (level > 0 && !upHeaders.ContainsKey(header))
                    upHeaders.Add(header, tab.Tab[level - 1, i] as ITableCellHeader);
                if (!thisHeaders.ContainsKey(sheader))
                    thisHeaders.Add(sheader, null);
            }

            aspectArray = new string[level + 1];
            for (int i = heightnC + 1; i < xtab.LengthY; i++)
            {
                bool thisRecursion = false;
                // At level 0 the parent is always the root member. The open dimension comes from
                // ChildNodeOpenAspectNameY of the header cell at first index 0 and second index
                // HeaderXDepth - 1, or HeaderXDepth - 2 when RC codes sit on X. parentHeader is
                // never set on this path, so it stays null for the whole call.
                if (level == 0)
                {
                    parentTupleMemeber = TupleMember.RootTupleMember;
                    int znOffset = auxTab.HeaderXDepth - 1;
                    if (auxTab.HasRcCodesX) znOffset--;
                    ITableCellHeader theaderCell = auxTab.Tab[0, znOffset] as ITableCellHeader;

                    nodeDimension = theaderCell.ChildNodeOpenAspectNameY;
                    // A blank Excel cell keeps the previous level-0 text, so the value is carried
                    // forward across Y positions.
                    var ddNumAsp = XlsxUtils.GetCellStringValue(xtab.Cells[0, i]);
                    if (xtab.Cells[0, i] != null && !string.IsNullOrEmpty(ddNumAsp))
                    {
                        aspectArray[0] = ddNumAsp;
                    }
                    TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                    TableHeaders<string> searcheader = tableHeadersBuilder.AddTableHeader(aspectArray[0]).Build();
                    if (thisHeaders.ContainsKey(searcheader))
                    {
                        thisRecursion = true;
                    }
                }
                else
                {
                    TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                    TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder2 = TableHeaders<string>.Builder;
                    for (int j = 0; j < level + 1; j++)
                    {
                        var val = XlsxUtils.GetCellStringValue(xtab.Cells[j, i]);
                        if (xtab.Cells[j, i] != null && !string.IsNullOrEmpty(val))
                        {
                            if (!string.IsNullOrEmpty(aspectArray[j]))
                            {
                                for (int k = j; k < level + 1; k++)
                                {
                                    aspectArray[k] = null;
                                }
                            }
                            aspectArray[j] = val?.Trim();
                        }
                        if (j < level) tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectArray[j]);
                        tableHeadersBuilder2 = tableHeadersBuilder2.AddTableHeader(aspectArray[j]);
                    }
                    TableHeaders<string> header = tableHeadersBuilder.Build();
                    TableHeaders<string> sheader = tableHeadersBuilder2.Build();
                    // An Excel path that already exists in the table needs no tuple. Otherwise its
                    // parent path must be in upHeaders, or the indexer throws and RestoreYStruct's
                    // caller logs the failure for the whole Y axis.
                    if (thisHeaders.ContainsKey(sheader))
                    {
                        thisRecursion = true;
                    }
                    else
                    {
                        parentHeader = upHeaders[header];
                        nodeDimension = parentHeader.ChildNodeOpenAspectName;
                        // An open-aspect parent is resolved to the tuple member already added with
                        // its IdOpenAspectNode. A fixed parent becomes the root member built from
                        // that id.
                        if (parentHeader.IsOpenAspectNode)
                        {
                            parentTupleMemeber = tups.GetTuplesList().FirstOrDefault(t => t.Member2.Id == parentHeader.IdOpenAspectNode)?.Member2;
                        }
                        else parentTupleMemeber = TupleMember.GetRootTupleMember(parentHeader.IdOpenAspectNode);
                    }
                }
                //get aspects to's values
                var cellValue = XlsxUtils.GetCellStringValue(xtab.Cells[level, i]);
                // Only a non-empty cell replaces the value carried for this level.
                if (!string.IsNullOrEmpty(cellValue)) aspectArray[level] = cellValue; 
                // A tuple is made only for an Excel path missing from the table, with a known open
                // dimension and a value at this level.
                if (!thisRecursion && !String.IsNullOrEmpty(nodeDimension) && !String.IsNullOrEmpty(aspectArray[level]))
                {
                    //Here we write y axis
                    TupleMember newMember = null;
                    // The "period" dimension yields a period member; any other name yields a
                    // dimension member resolved through the data service and the filter.
                    if ("period".Equals(nodeDimension))
                    {
                        newMember = TupleMember.GetTupleMemberPeriod(aspectArray[level],
                               null, false);
                    }
                    else
                    {
                        newMember = TupleMember.GetTupleMemberDimension(_data, filter, nodeDimension, 
                            aspectArray[level], null, false);
                    }
                    TableTuple mem = null;
                    // At level 0 the search looks only under the root member, because parentHeader
                    // is null; deeper levels search under the parent's Id. A match means the
                    // member already exists, and nothing is added.
                    if (level == 0)
                        mem = tups.GetTuplesList().Where(p =>
                                ((parentHeader == null && p.Member1.Equals(TupleMember.RootTupleMember)) ||
                                 (parentHeader != null && p.Member1.Id == parentTupleMemeber.Id)) &&
                                 p.Member2.Equals(newMember)
                    ).FirstOrDefault();
                    else
                        mem = tups.GetTuplesList().Where(p =>
                                p.Member1.Id == parentTupleMemeber.Id && p.Member2.Equals(newMember)).FirstOrDefault();
                    if (mem == null)
                    {
                        tups.AddTuple(new TableTuple(parentTupleMemeber, newMember));
                        added = true;
                    }
                }
            }
            // True when any tuple was added, which makes RestoreYStruct fetch the table again
            // before the next level.
            return added;
        }

        /// <summary>
        /// Восстановить отсутствующие x размерности.
        /// </summary>
        private ITableLinkbase RestoreXStruct(string tableUri, ZLevel axisZ, XlsxTable xtab, string[] aspectNodeHeadersX)
        {
            // The X counterpart of RestoreYStruct. It selects the tuples entry for the Z slice in
            // the same way, then restores X levels when HasOpenNodesX is set, leaving out the
            // RC-code level.
            var axistype = XbrlTaxonomyNet.Table.Axis.x;
            var listYTuples = _data.Package.GetTuplesForTable(tableUri);
            var zTupl = listYTuples.FirstOrDefault(p => p.Axistype == axistype &&
                (p.Axistype == XbrlTaxonomyNet.Table.Axis.z ||
                 (p.AxisZ == null && axisZ == null) ||
                 (p.AxisZ != null && p.AxisZ.Equals(axisZ))));
            if (zTupl == null)
            {
                zTupl = new TableTuples() { AxisZ = axisZ, Axistype = axistype };
                listYTuples.Add(zTupl);
            }
            var tab = informationProvider.GetTable(tableUri, axisZ, true);
            var wrTab = tab;
            if (tab.HasOpenNodesX)
            {
                int levX = tab.HeaderXDepth; 
                if (tab.HasRcCodesX) levX--;
                tab = informationProvider.GetTable(tableUri, axisZ, false);
                for (int lc = 0; lc < levX; lc++)
                    if (RestoreXStructInt(tab, lc, zTupl, wrTab, xtab, informationProvider.Context.Filter, aspectNodeHeadersX))
                        tab = informationProvider.GetTable(tableUri, axisZ, false);
            }
            return tab;
        }
        /// <summary>
        /// Восстановить отсутствующие x размерности для указанного уровня.
        /// </summary>
        private bool RestoreXStructInt(ITableLinkbase tab, int level, TableTuples tups, ITableLinkbase auxTab, XlsxTable xtab, TableFilter filter, string[] aspectNodeHeadersX)
        {
            // The X counterpart of RestoreYStructInt, with the matrix indexes swapped: the X
            // position is the first index and the level the second.
            bool added = false;
            Dictionary<TableHeaders<string>, ITableCellHeader> upHeaders = new Dictionary<TableHeaders<string>, ITableCellHeader>();
            Dictionary<TableHeaders<string>, ITableCellHeader> thisHeaders = new Dictionary<TableHeaders<string>, ITableCellHeader>();
            TupleMember parentTupleMemeber = TupleMember.RootTupleMember;
            ITableCellHeader parentHeader = null;
            string nodeDimension = "";

            int heightnC = auxTab.HeaderYDepth;
            // Excel X positions are read starting at HeaderYDepth + 1.
            heightnC = auxTab.HeaderYDepth + 1;
            string[] aspectArray = new string[level + 1];
            for (int i = tab.HeaderYDepth; i < tab.TableLengthX; i++)
            {
                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder2 = TableHeaders<string>.Builder;
                for (int j = 0; j < level + 1; j++)
                {
                    // The j < TableLengthY guard keeps the second index inside the matrix when
                    // level exceeds its height.
                    if (j < tab.TableLengthY && tab.Tab[i, j] != null)
                    {
                        //получим строку для j-того уровня
                        var value = GetHeaderUIValue(aspectNodeHeadersX[j], tab.Tab[i, j].UiValue);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            if (!string.IsNullOrEmpty(aspectArray[j]))
                            {
                                for (int k = j; k < level + 1; k++)
                                {
                                    aspectArray[k] = null;
                                }
                            }
                            aspectArray[j] = value;
                        }
                    }
                    if (j < level) tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectArray[j]);
                    tableHeadersBuilder2 = tableHeadersBuilder2.AddTableHeader(aspectArray[j]);
                }
                TableHeaders<string> header = tableHeadersBuilder.Build();
                TableHeaders<string> sheader = tableHeadersBuilder2.Build();
                if (level > 0 && !upHeaders.ContainsKey(header))
                    upHeaders.Add(header, tab.Tab[i, level - 1] as ITableCellHeader);
                // thisHeaders records every full path up to level that the table already has; only
                // its keys are checked against Excel.
                if (!thisHeaders.ContainsKey(sheader))
                    thisHeaders.Add(sheader, tab.Tab[i, level]  as ITableCellHeader);
            }

            // Excel X header texts sit one place further along the second index, as in Parse,
            // which reads them from index 1.
            int widthOffset = 1;


            aspectArray = new string[level + 1];
            for (int i = heightnC; i < xtab.LengthX; i++)
            {
                bool thisRecursion = false;
                if (level == 0)
                {
                    parentTupleMemeber = TupleMember.RootTupleMember;
                    int znOffset = auxTab.HeaderXDepth - 1;
                    if (auxTab.HasRcCodesX) znOffset--;
                    ITableCellHeader theaderCell = auxTab.Tab[0, znOffset] as ITableCellHeader;

                    // Level 0 reads ChildNodeOpenAspectNameX from the same header cell whose Y
                    // counterpart RestoreYStructInt reads, and takes the Excel text at second
                    // index 1.
                    nodeDimension = theaderCell.ChildNodeOpenAspectNameX;
                    var ddNumAsp = XlsxUtils.GetCellStringValue(xtab.Cells[i, widthOffset]);
                    if (xtab.Cells[i, widthOffset] != null && !string.IsNullOrEmpty(ddNumAsp))
                    {
                        aspectArray[0] = ddNumAsp;
                    }
                    TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                    TableHeaders<string> searcheader = tableHeadersBuilder.AddTableHeader(aspectArray[0]).Build();
                    if (thisHeaders.ContainsKey(searcheader))
                    {
                        thisRecursion = true;
                    }
                }
                else
                {
                    TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder = TableHeaders<string>.Builder;
                    TableHeaders<string>.TableHeadersBuilder tableHeadersBuilder2 = TableHeaders<string>.Builder;
                    for (int j = 0; j < level + 1; j++)
                    {
                        var val = XlsxUtils.GetCellStringValue(xtab.Cells[i, j + widthOffset]);
                        if (xtab.Cells[i, j + widthOffset] != null && !string.IsNullOrEmpty(val))
                        {
                            if (!string.IsNullOrEmpty(aspectArray[j]))
                            {
                                for (int k = j; k < level + 1; k++)
                                {
                                    aspectArray[k] = null;
                                }
                            }
                            aspectArray[j] = val?.Trim();
                        }
                        if (j < level) tableHeadersBuilder = tableHeadersBuilder.AddTableHeader(aspectArray[j]);
                        tableHeadersBuilder2 = tableHeadersBuilder2.AddTableHeader(aspectArray[j]);
                    }
                    TableHeaders<string> header = tableHeadersBuilder.Build();
                    TableHeaders<string> sheader = tableHeadersBuilder2.Build();
                    if (thisHeaders.ContainsKey(sheader))
                    {
                        thisRecursion = true;
                    }
                    else
                    {
                        // As on the Y axis, a parent path missing from upHeaders makes the indexer
                        // throw, which ends restoration for the whole X axis.
                        parentHeader = upHeaders[header];
                        nodeDimension = parentHeader.ChildNodeOpenAspectName;
                        if (parentHeader.IsOpenAspectNode)
                        {
                            parentTupleMemeber = tups.GetTuplesList().FirstOrDefault(t => t.Member2.Id == parentHeader.IdOpenAspectNode)?.Member2;
                        }
                        else parentTupleMemeber = TupleMember.GetRootTupleMember(parentHeader.IdOpenAspectNode);
                    }
                }
                //get aspects to's values
                var z = XlsxUtils.GetCellStringValue(xtab.Cells[i, level + widthOffset]);
                // Only a non-empty cell at second index level + 1 replaces the value carried for
                // this level.
                if (!string.IsNullOrEmpty(z)) aspectArray[level] = z; 
                if (!thisRecursion && !String.IsNullOrEmpty(nodeDimension) && !String.IsNullOrEmpty(aspectArray[level]))
                {
                    //Here we write x axis
                    TupleMember newMember = null;
                    if ("period".Equals(nodeDimension) )
                    {
                        newMember = TupleMember.GetTupleMemberPeriod(aspectArray[level],
                               null, false);
                    }
                    else
                    {
                        newMember = TupleMember.GetTupleMemberDimension(_data, filter, nodeDimension, 
                            aspectArray[level], null, false);
                    }
                    TableTuple mem = null;
                    // Same duplicate check as on the Y axis: under the root member at level 0,
                    // otherwise under the parent's Id.
                    if (level == 0)
                        mem = tups.GetTuplesList().Where(p =>
                                ((parentHeader == null && p.Member1.Equals(TupleMember.RootTupleMember)) ||
                                 (parentHeader != null && p.Member1.Id == parentTupleMemeber.Id)) &&
                                 p.Member2.Equals(newMember)
                    ).FirstOrDefault();
                    else
                        mem = tups.GetTuplesList().Where(p =>
                                p.Member1.Id == parentTupleMemeber.Id && p.Member2.Equals(newMember)).FirstOrDefault();
                    if (mem == null)
                    {
                        tups.AddTuple(new TableTuple(parentTupleMemeber, newMember));
                        added = true;
                    }
                }
            }
            // True when any tuple was added, which makes RestoreXStruct fetch the table again
            // before the next level.
            return added;
        }
    }

}
