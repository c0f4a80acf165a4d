/*
 * Builds Excel (.xlsx) workbooks from XBRL taxonomy tables, using NPOI, with a table-of-contents
 * sheet and one sheet per table group. The nested builder collects the settings, and Draw then
 * writes either one workbook per open-axis member or a single workbook for the selected table
 * roles. For each role, GetZTables asks the information provider for the role's z-levels and their
 * tables, then passes each table through FilterTab, TransformTab and TransformTab2 before
 * FormXslxSheet draws it. Progress is reported through an event, and cancellation is checked
 * before each file and each role, surfacing as WriteOperationCancelledException.
 */
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.IO;
using System.Xml;
using XbrlConverter.App.Model.Forms;
using XbrlConverter.Model.Forms;
using XbrlConverter.Model.Forms.Xlsx;
using XbrlConverter.Model.Xlsx;
using System;
using System.Threading;

namespace XbrlConverter.Model.Form.Xlsx
{
    /// <summary>
    /// All settings are readonly and set once through FormXlsxWriterBuilder, so a writer instance
    /// always draws the same report configuration.
    /// </summary>
    public class FormXslxWriter
    {
        // Филлер для случаев, когда у нас есть только декларация без информации из формы
        private static IList<ZLevel> EMPTY_ZHEADER = new List<ZLevel>() { new ZLevel() };

        /** Провайдер информации из таксономии */
        private readonly IFormXlsxInformationProvider informationProvider;
        /** Путь к файлу или папке, где хранить результат */
        private readonly string path;
        /** Выбранная валюта представления */
        private readonly string currency;

        /// <summary>
        /// When true, Draw writes one workbook per open-axis member into the folder in path; when
        /// false, it writes a single workbook.
        /// </summary>
        private readonly bool multipleFiles;
        /// <summary>
        /// Decides whether an existing output file is deleted before writing or causes
        /// RewritableFileOpenException instead.
        /// </summary>
        private readonly bool overwriteFiles;
        /// <summary>
        /// Forms chosen for per-member output; only DisclosureFormOpenAxis and
        /// DisclosureFormSvedOtchOrg entries contribute roles in DrawMultipleFiles.
        /// </summary>
        private readonly IList<DisclosureForm> selectedDisclosureForms;
        /// <summary>
        /// Roles drawn by DrawToSingleFile; they are copied before sorting, so the caller's list
        /// keeps its order.
        /// </summary>
        private readonly IList<XbrlReportRole> selectedTableRoles;
        /// <summary>
        /// Member lists chosen per open axis; when an axis has no entry, DrawMultipleFiles falls
        /// back to all members reported by the information provider.
        /// </summary>
        private readonly IDictionary<XmlQualifiedName, IList<string>> selectedOpenAxisMembers;


        /// <summary>
        /// Stays null unless a source is supplied or the CancellationToken getter is read;
        /// CheckIfCancelled reads this field directly.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        public CancellationTokenSource CancellationToken
        {
            // Lazily creates a source on first read, so callers can always get a token to cancel,
            // and CheckIfCancelled will then see it.
            get => cancellationToken ?? (cancellationToken = new CancellationTokenSource());
            set => cancellationToken = value;
        }

        /// <summary>
        /// Fired once per role and member while drawing, with the arguments total steps, step
        /// reached and the role label.
        /// </summary>
        public event XslxWriterProgressDelegate OnWriteProgressEvent;
        /// <summary>
        /// Raises OnWriteProgressEvent; it does nothing when no handler is attached.
        /// </summary>
        public void OnWriteProgress(int total, int progress, string info)
        {
            OnWriteProgressEvent?.Invoke(total, progress, info);
        }
        private Func<string, string> selector = (str) => str.ToUpper();

        #region Конструктор и билдер

        /// <summary>
        /// Запрещенный для вызова конструктор
        /// </summary>
        private FormXslxWriter(
            IFormXlsxInformationProvider informationProvider,
            string path,
            string currency,
            bool multipleFiles,
            bool overwriteFiles,
            IList<DisclosureForm> selectedDisclosureForms,
            IList<XbrlReportRole> selectedTableRoles,
            IDictionary<XmlQualifiedName, IList<string>> selectedOpenAxisMembers,
            XslxWriterProgressDelegate progressDelegate,
            CancellationTokenSource cancellationToken)
        {
            this.informationProvider = informationProvider;
            this.path = path;
            this.currency = currency;
            this.multipleFiles = multipleFiles;
            this.overwriteFiles = overwriteFiles;
            this.selectedDisclosureForms = selectedDisclosureForms;
            this.selectedTableRoles = selectedTableRoles;
            this.selectedOpenAxisMembers = selectedOpenAxisMembers;
            // The builder may leave the delegate null, so it is subscribed only when present.
            if (progressDelegate != null)
            {
                this.OnWriteProgressEvent += progressDelegate;
            }
            // A null source is skipped so the lazy getter can still create one later.
            if (cancellationToken != null)
            {
                this.CancellationToken = cancellationToken;
            }
        }

        /// <summary>
        /// Because this reads the field rather than the property, it never creates a source; with
        /// none supplied, it never throws.
        /// </summary>
        private void CheckIfCancelled()
        {
            // Called at the start of each file and each role, so a cancel request takes effect
            // between sheets, not in the middle of drawing one.
            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
            {
                throw new WriteOperationCancelledException("Операция прервана пользователем");
            }
        }

        /// <summary>
        /// Runs before the output stream is opened with FileMode.Create, so a file that should not
        /// be overwritten is reported before anything is touched.
        /// </summary>
        private void CheckAndDeleteIfFileExists(string xslxFileName)
        {
            if (File.Exists(xslxFileName))
            {
                if (overwriteFiles)
                {
                    try
                    {
                        // An IOException here, as when another program holds the file open, is
                        // rethrown as RewritableFileLockedException carrying the file name.
                        File.Delete(xslxFileName);
                    }
                    catch (IOException)
                    {
                        throw new RewritableFileLockedException(xslxFileName);
                    }
                }
                else
                {
                    // The file exists and overwriting is off, so writing stops with the file name
                    // in the exception.
                    throw new RewritableFileOpenException(xslxFileName);
                }
            }
        }

        /// <summary>
        /// Билдер для создания (несоздания) объекта
        /// </summary>
        public class FormXlsxWriterBuilder
        {
            /// <summary>
            /// Default currency used when WithCurrency is never called; it is passed on to the
            /// contents sheet.
            /// </summary>
            private string currency = "RUB";

            /** Провайдер информации из таксономии */
            private IFormXlsxInformationProvider informationProvider;
            /** Роли, доступные в таксономии */
            private List<DisclosureForm> tableRoles;
            /** Путь к файлу или папке, где хранить результат */
            private string path;
            /** Флаг по формированию для всех выбранных или общих */
            private bool multipleFiles;
            /** Флаг по перезаписи файла, если он уже существует */
            private bool overwriteFiles;

            // Selected options
            private IList<DisclosureForm> selectedDisclosureForms;
            /// <summary>
            /// Left null unless set; Build replaces null selections with empty collections, so the
            /// writer never holds null lists.
            /// </summary>
            private IList<XbrlReportRole> selectedTableRoles;
            private IDictionary<XmlQualifiedName, IList<string>> selectedOpenAxisMembers;

            /// <summary>
            /// Set by WithExportWithDataOnly and subscribed to OnWriteProgressEvent in the writer's
            /// constructor.
            /// </summary>
            private XslxWriterProgressDelegate progressDelegate;
            /// <summary>
            /// Optional; when null, the writer creates its own source only if its CancellationToken
            /// property is read.
            /// </summary>
            private CancellationTokenSource cancellationToken;

            /// <param name="informationProvider">
            ///     Разрешена установка только в конструкторе
            /// </param>
            private FormXlsxWriterBuilder(IFormXlsxInformationProvider informationProvider)
            {
                // The provider can only be supplied here, through Create.
                this.informationProvider = informationProvider;
            }

            /**
            * Метод создания экземпляра билдера
            *
            * @return - {@link FormXlsxWriterBuilder}
            */
            public static FormXlsxWriterBuilder Create(IFormXlsxInformationProvider informationProvider)
            {
                // Entry point for configuration; each With method returns the same builder so
                // calls can be chained before Build.
                return new FormXlsxWriterBuilder(informationProvider);
            }

            /**
             * Установка всех ролей, упоминающихся в таксономии
             *
             * @param roles
             * 		Роли в таксономии, предназначенные для обработки и загрузки
             * @return - {@link FormXlsxWriterBuilder}
             */
            public FormXlsxWriterBuilder WithTableRoles(List<DisclosureForm> tableRoles)
            {
                this.tableRoles = tableRoles;
                return this;
            }

            /**
             * Установка пути формирования отчета (абсолютный путь к файлу или директории, в зависимости от других настроек)
             *
             * @param path
             * 		Путь к файлу или директории на диске
             * @return - {@link FormXlsxWriterBuilder}
             */
            public FormXlsxWriterBuilder WithPath(string path)
            {
                this.path = path;
                return this;
            }

            /**
         * Установка валюты для дальнейшего формирования
         *
         * @param currency
         * 		Валюта для преобразования, RUB по умолчанию
         * @return - {@link FormXlsxWriterBuilder}
         */
            public FormXlsxWriterBuilder WithCurrency(string currency)
            {
                this.currency = currency;
                return this;
            }

            /**
             * Установка флага по выгрузке всех файлов или одного, объединенного
             *
             * @param multipleFiles
             * 		Флаг true, если выгружать элементы в отдельные файлы, false если в единый
             * @return - {@link FormXlsxWriterBuilder}
             */
            public FormXlsxWriterBuilder WithMultipleFiles(bool multipleFiles)
            {
                this.multipleFiles = multipleFiles;
                return this;
            }

            /**
             * Установка выбранных форм
             *
             * @param selectedDisclosureForms
             * 		Формы, выбранные пользователем для выгрузки
             * @return - {@link FormXlsxWriterBuilder}
             */
            public FormXlsxWriterBuilder WithSelectedForms(IList<DisclosureForm> selectedDisclosureForms)
            {
                this.selectedDisclosureForms = selectedDisclosureForms;
                return this;
            }

            /**
             * Установка выбранных таблиц
             *
             * @param selectedTableRoles
             * 		Тилолицы, выбранные пользователем для выгрузки
             * @return - {@link FormXlsxWriterBuilder}
             */
            public FormXlsxWriterBuilder WithSelectedTableRoles(IList<XbrlReportRole> selectedTableRoles)
            {
                this.selectedTableRoles = selectedTableRoles;
                return this;
            }

            /**
            * Установка выбранных осей и их значений измерений
            *
            * @param selectedOpenAxisMembers
            * 		Оси, выбранные пользователем для выгрузки
            * @return - {@link FormXlsxWriterBuilder}
            */
            public FormXlsxWriterBuilder WithSelectedOpenAxisMembers(IDictionary<XmlQualifiedName, IList<string>> selectedOpenAxisMembers)
            {
                this.selectedOpenAxisMembers = selectedOpenAxisMembers;
                return this;
            }

            public FormXlsxWriterBuilder WithOverwriteFiles(bool overwriteFiles)
            {
                this.overwriteFiles = overwriteFiles;
                return this;
            }

            /**
             * Установка делегата для функции обратного вызова для реализации прогресс бара
             *
             * @param progressDelegate
             * 		Делегат для обратного вызова во внешний класс
             * @return - {@link FormXlsxWriterBuilder}
             */
            public FormXlsxWriterBuilder WithExportWithDataOnly(XslxWriterProgressDelegate progressDelegate)
            {
                // Despite the method name, this only stores the progress callback for the writer.
                this.progressDelegate = progressDelegate;
                return this;
            }

            public FormXlsxWriterBuilder WithCancellationToken(CancellationTokenSource cancellationToken)
            {
                this.cancellationToken = cancellationToken;
                return this;
            }

            /// <summary>
            /// Null form, role and axis-member selections become empty collections here; path and
            /// informationProvider are passed through as given.
            /// </summary>
            public FormXslxWriter Build()
            {
                return new FormXslxWriter(
                    informationProvider,
                    path,
                    currency,
                    multipleFiles, overwriteFiles,
                    selectedDisclosureForms ?? new List<DisclosureForm>(),
                    selectedTableRoles ?? new List<XbrlReportRole>(),
                    selectedOpenAxisMembers ?? new Dictionary<XmlQualifiedName, IList<string>>(),
                    progressDelegate,
                    cancellationToken
                );
            }
        }

        #endregion

        #region Методы, доступные клиенту

        /// <summary>
        /// Callback signature for progress: total steps, steps done so far, and the label of the
        /// role being drawn.
        /// </summary>
        public delegate void XslxWriterProgressDelegate(int total, int progress, string info);

        /// <summary>
        /// Сформировать отчет согласно настройкам, переданным в конструктор
        /// </summary>
        public void Draw()
        {
            // Chooses between one workbook per open-axis member and one workbook for all selected
            // roles.
            if (multipleFiles)
            {
                this.DrawMultipleFiles();
            }
            else
            {
                this.DrawToSingleFile();
            }
        }

        /// <summary>
        /// Writes one workbook per member of the single selected open axis, each containing every
        /// role of the selected forms. The form codes are joined with "_", so forms A and B give
        /// "A_B"; with no selected forms, LINQ Aggregate without a seed throws
        /// InvalidOperationException before any of the checks below.
        /// </summary>
        public void DrawMultipleFiles()
        {
            // Генерация имени выходного файла формы
            // Выбор осей
            string codes = selectedDisclosureForms.Select(p => p.Code).Aggregate((current, next) => current + "_" + next);
            // The file base name is "{xsd name}_{codes}_{yyyyMMdd}", built from the taxonomy
            // schema file name and the report date.
            string selectedTaxonomyFilename = Path.GetFileNameWithoutExtension(informationProvider.GetPathToXsd());
            string dateStr = this.informationProvider.GetReportDate().ToString("yyyyMMdd");
            string xbrlFileOutputName = $"{selectedTaxonomyFilename}_{codes}_{dateStr}";

            // Maps each selected open axis to the forms used for it. Every entry gets all
            // open-axis and DisclosureFormSvedOtchOrg forms, not only those of that axis; this is
            // sufficient because more than one axis is rejected below.
            Dictionary<XmlQualifiedName, List<DisclosureForm>> selectedAxis = new Dictionary<XmlQualifiedName, List<DisclosureForm>>();

            // Группировка форм по группам выгрузок
            List<XmlQualifiedName> selectedAxisQnames = selectedDisclosureForms
                .Where(p => p is DisclosureFormOpenAxis)
                .Select(p => p as DisclosureFormOpenAxis)
                .Select(p => p.AxisQname)
                .Distinct()
                .ToList();

            foreach (XmlQualifiedName axisQname in selectedAxisQnames)
            {
                selectedAxis.Add(
                    axisQname,
                    selectedDisclosureForms.Where(p => p is DisclosureFormOpenAxis || p is DisclosureFormSvedOtchOrg).ToList()
                );
            }

            // Non open axis included (Z) in axis
            List<DisclosureForm> formsNotOpenAxis = selectedDisclosureForms.Where(p => p is DisclosureFormSvedOtchOrg).ToList();

            // Forms of two different axes cannot share one file layout per member, so this is
            // rejected before any file is created.
            if (selectedAxisQnames.Count > 1)
            {
                throw new Exception("Выбраны формы для нескольких осей. Допустима только одна.");
            }

            // Получение параметров для формирования (хотя такая ситуация невозможна, но пусть будет)
            XmlQualifiedName selectedAxisQname = selectedAxisQnames.FirstOrDefault();

            // Reached when no DisclosureFormOpenAxis is among the selected forms, for example when
            // only DisclosureFormSvedOtchOrg forms are chosen.
            if (selectedAxisQname == null)
            {
                throw new Exception("Не выбрана ни одна ось");
            }

            IList<string> selectedAxisMems;
            // XmlQualifiedName overloads ==, so this compares name and namespace. The empty axis
            // yields a single pseudo-member, which gives exactly one output file without a member
            // prefix.
            if (selectedAxisQname == DisclosureFormOpenAxis.EmptyAxisQname)
            {
                selectedAxisMems = new List<string>() { DisclosureFormOpenAxis.EmptyAxisQname.ToString() };
            }
            else if (!selectedOpenAxisMembers.TryGetValue(selectedAxisQname, out selectedAxisMems))
            {
                // A user's explicit member choice wins; otherwise every member the provider knows
                // for the axis gets its own file.
                selectedAxisMems = informationProvider.GetOpenAxisMembers(selectedAxisQname);
            }

            List<DisclosureForm> selectedDisclosureForm = new List<DisclosureForm>();
            // The axis was added to selectedAxis above, so this lookup finds its forms.
            if (selectedAxis.TryGetValue(selectedAxisQname, out List<DisclosureForm> disclosureForm))
            {
                selectedDisclosureForm = disclosureForm;
            }
            else
            {
                selectedDisclosureForm = formsNotOpenAxis;
            }

            // Throws when the forms found for the axis list is empty, so no empty workbook is
            // produced.
            if (selectedDisclosureForm.Count == 0)
            {
                throw new Exception("Не выбрана ни одна форма");
            }

            List<XbrlReportRole> xbrlReportRoles = new List<XbrlReportRole>();
            // Roles from all chosen forms are pooled; a role listed by two forms is added twice.
            foreach (DisclosureForm disclosureFormAxis in selectedDisclosureForm)
            {
                xbrlReportRoles.AddRange(disclosureFormAxis.Roles);
            }

            // Сортировка ролей по наименованию ролей
            xbrlReportRoles.Sort(delegate (XbrlReportRole r1, XbrlReportRole r2) { return string.Compare(r1.Label + " " + r1.Role, r2.Label + " " + r2.Role); });

            // The roles were first sorted by "Label Role" with culture-aware string.Compare, so
            // labels order the sheets and the role URI breaks ties. The generated names are looked
            // up by role position in the loop below.
            List<string> roleSheetNames = XlsxSheetNameGenerator.generateSheetNames(xbrlReportRoles.Select(p => p.Label).ToList());

            // Формирование файлов
            int total = selectedAxisMems.Count * xbrlReportRoles.Count;
            // Progress counts one step per role per member; for example, 3 members and 4 roles
            // give total 12, and progress reaches 12 after the last role of the last file.
            int progress = 0;
            // Each member gets a fresh workbook and file, so a member "M1" produces
            // "M1_{base}.xlsx" in the folder given by path.
            foreach (string selectedAxisMem in selectedAxisMems)
            {
                CheckIfCancelled();
                // Формирование строки выгрузки - либо общая, либо конкретного значения оси (1 файл - 1 значение)
                string xslxFileName;
                if (selectedAxisQname == DisclosureFormOpenAxis.EmptyAxisQname)
                {
                    xslxFileName = Path.Combine(path, xbrlFileOutputName + ".xlsx");
                }
                else
                {
                    xslxFileName = Path.Combine(path, selectedAxisMem + "_" + xbrlFileOutputName + ".xlsx");
                }
                // Checked per file, because each member has its own name and only some may already
                // exist.
                CheckAndDeleteIfFileExists(xslxFileName);

                // Создание новой книги XSSFWorkbooks (xlsx)
                XSSFWorkbook wb = new XSSFWorkbook();
                // The contents sheet is created before the role sheets, which are later renamed
                // starting from workbook index 1.
                FormXlsxContentSheet contentSheet = new FormXlsxContentSheet(informationProvider, wb, currency);

                // These two lists grow together, one entry per drawn sheet; a role split into
                // several z groups appears once per sheet, which keeps the table of contents
                // aligned with the sheets.
                List<XbrlReportRole> finalRoles = new List<XbrlReportRole>();
                List<String> finalSheetNames = new List<string>();

                // Создание файла (буфера в памяти) для комплексного формирования
                using (System.IO.FileStream fileStream = new FileStream(xslxFileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // The file stream is opened with FileShare.Read before drawing starts, and the
                    // workbook is written to it only after all sheets and the contents exist.
                    for (int i = 0; i < xbrlReportRoles.Count; i++)
                    {
                        CheckIfCancelled();
                        XbrlReportRole role = xbrlReportRoles[i];
                        string actualRoleSheetName = roleSheetNames[i];
                        progress++;
                        OnWriteProgress(total, progress, role.Label);
                        // The empty axis is passed as null so GetZTables does no member filtering;
                        // otherwise only this file's member is passed. The result holds one list
                        // per sheet.
                        List<List<FormZLevelTable>> zTables = this.GetZTables(role, selectedAxisQname == DisclosureFormOpenAxis.EmptyAxisQname ? null : selectedAxisQname, new List<string> { selectedAxisMem });

                        foreach (List<FormZLevelTable> zTable in zTables)
                        {
                            // Провайдер роли, для которой выгружается таблица
                            string groupSheetName = zTable == zTables[0] ? actualRoleSheetName : "_" + finalSheetNames.Count;
                            // The first z group takes the role's generated name, and later groups
                            // get provisional names "_" plus the sheet count; every name is
                            // replaced after the loop.
                            FormXslxSheet roleSheet = new FormXslxSheet(informationProvider, wb, role, groupSheetName);

                            // Рисуем лист, таблицу и названия
                            roleSheet.DrawRoleSheet(zTable);

                            finalRoles.Add(role);

                            // Labels are collected per drawn sheet, so the final names are
                            // generated from the sheets that actually exist rather than from the
                            // role list.
                            finalSheetNames.Add(role.Label);
                        }
                    }
                    // Final names are generated from the per-sheet labels, and s[i - 1] is applied
                    // to workbook sheet i, which leaves index 0 unchanged.
                    List<string> s = XlsxSheetNameGenerator.generateSheetNames(finalSheetNames);
                    // Формирование содержания по сформированным выше листам
                    for (int i = 1; i <= finalSheetNames.Count; i++)
                    {
                        // Each sheet is first given its numeric index as a name and then its
                        // generated name.
                        wb.SetSheetName(i, i.ToString());
                        wb.SetSheetName(i, s[i - 1]);
                    }
                    // The table of contents is drawn after renaming and receives the roles in
                    // sheet order.
                    contentSheet.DrawToc(finalRoles);
                    wb.Write(fileStream, false);
                }
            }
        }

        /// <summary>
        /// Writes every selected table role into one workbook named "{xsd name}_{yyyyMMdd}.xlsx" in
        /// the folder given by path, with no open-axis filtering.
        /// </summary>
        public void DrawToSingleFile()
        {
            // Генерация имени выходного файла формы
            string selectedTaxonomyFilename = Path.GetFileNameWithoutExtension(informationProvider.GetPathToXsd());
            string dateStr = this.informationProvider.GetReportDate().ToString("yyyyMMdd");
            // No form codes or axis member go into this name, unlike in DrawMultipleFiles.
            string xbrlFileOutputName = selectedTaxonomyFilename + "_" + dateStr;

            // Left null on purpose: GetZTables reads the member list only when an axis is given,
            // so the members fetched below do not filter anything here.
            XmlQualifiedName selectedAxisQname = null;

            // Если поосевая генерация выключена - описываем стандартную пустую ось
            IList<string> selectedAxisMems = informationProvider.GetOpenAxisMembers(selectedAxisQname);

            // Роли в сформированной таксономии, проверка выбора пользователя
            List<XbrlReportRole> xbrlReportRoles = new List<XbrlReportRole>(this.selectedTableRoles);
            // Сортировка ролей по наименованию ролей
            xbrlReportRoles.Sort(delegate (XbrlReportRole r1, XbrlReportRole r2) { return string.Compare(r1.Label + " " + r1.Role, r2.Label + " " + r2.Role); });

            // The selected roles were copied and sorted by "Label Role" just above, so the
            // caller's list is not reordered; sheetNames and finalRoles then gain one entry per
            // drawn sheet.
            List<String> sheetNames = new List<String>();
            List<XbrlReportRole> finalRoles = new List<XbrlReportRole>();
            // One progress step per role, regardless of how many sheets a role produces.
            int total = xbrlReportRoles.Count;
            int progress = 0;

            CheckIfCancelled();
            // Формирование строки выгрузки - либо общая, либо конкретного значения оси (1 файл - 1 значение)
            string xslxFileName = Path.Combine(path, xbrlFileOutputName + ".xlsx");
            // Checked once, before the single output stream is created.
            CheckAndDeleteIfFileExists(xslxFileName);

            // Создание новой книги XSSFWorkbooks (xlsx)
            XSSFWorkbook wb = new XSSFWorkbook();
            // Created before any role sheet, so the role sheets follow it in the workbook and are
            // renamed from index 1.
            FormXlsxContentSheet contentSheet = new FormXlsxContentSheet(informationProvider, wb, currency);
            // Gives each sheet a unique provisional name "0", "1", and so on, so two sheets of the
            // same role never clash before the final renaming.
            int sheetCounter = 0;

            // Создание файла (буфера в памяти) для комплексного формирования
            using (System.IO.FileStream fileStream = new FileStream(xslxFileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // Создаем все роли (возможные измерения отчета)
                for (int i = 0; i < xbrlReportRoles.Count; i++)
                {
                    CheckIfCancelled();
                    XbrlReportRole role = xbrlReportRoles[i];
                    progress++;
                    OnWriteProgress(total, progress, role.Label);

                    // With a null axis, every z-level of the role is treated as explicit, so each
                    // role yields at most one sheet group, holding all its z-level tables.
                    List<List<FormZLevelTable>> zTables = this.GetZTables(role, selectedAxisQname, selectedAxisMems);

                    // В случае независимых меж... наименований, будет создано 2 листа таблицы с разным наименованием
                    foreach (List<FormZLevelTable> zTable in zTables)
                    {
                        String rName = sheetCounter.ToString();
                        FormXslxSheet roleSheet = new FormXslxSheet(informationProvider, wb, role, rName);
                        // Рисуем лист, таблицу и названия
                        roleSheet.DrawRoleSheet(zTable);
                        sheetCounter++;
                        finalRoles.Add(role);
                        sheetNames.Add(role.Label);
                    }
                }
                // Final names come from the labels of the drawn sheets; name i - 1 goes to
                // workbook sheet i, and sheet 0 keeps its name.
                List<String> actualNames = XlsxSheetNameGenerator.generateSheetNames(sheetNames);
                for (int i = 1; i <= actualNames.Count; i++)
                {
                    wb.SetSheetName(i, actualNames[i - 1]);
                }

                // Рисуем содержание
                contentSheet.DrawToc(finalRoles);

                // Записываем в файл
                wb.Write(fileStream, false);
            }
        }

        #endregion

        #region Внутреннее 

        /// <summary>
        /// Joins the z-header labels of a z-level with commas, skipping the header whose open
        /// aspect name equals openAxisQnameToExclude. A trailing "test" (4 characters) or
        /// "0001-01-01" (10 characters) is cut off; for example, labels "Region - X" and
        /// "Periodtest" give "Region - X,Period". A z-level without headers, such as the empty
        /// filler, returns "".
        /// </summary>
        public string GetZTitle(ZLevel zLevel, string openAxisQnameToExclude)
        {

            if (zLevel.AxisZHeaders.Count == 0)
            {
                return "";
            }

            string aTitle = "";

            foreach (AxisZ zzz in zLevel.AxisZHeaders)
            {

                // A null exclusion keeps all headers; DrawMultipleFiles passes the axis so the
                // member already in the file name is not repeated in the title.
                if (openAxisQnameToExclude == null || !openAxisQnameToExclude.Equals(zzz.Headercell.nodeOpenAspectName))
                {
                    // Получение лейбла заголовка для отображения фильтрации
                    string aLabel = zzz.Label.Trim();

                    // Проверка наименования Z Location
                    if (aLabel.EndsWith("test"))
                    {
                        aTitle += "," + aLabel.Substring(0, aLabel.Length - 4);
                        continue;
                    }
                    if (aLabel.EndsWith("0001-01-01"))
                    {
                        aTitle += "," + aLabel.Substring(0, aLabel.Length - 10);
                        continue;
                    }

                    aTitle += "," + aLabel;

                }

            }

            // Each label was prefixed with a comma, so only the leading one is trimmed here.
            return aTitle.TrimStart(',');

        }

        /// <summary>
        /// Returns a list of groups for one role, one group per sheet. Each z-level holding the
        /// open-axis header becomes its own group, and all other z-levels are gathered into one
        /// final group. For example, two matching member z-levels and three plain ones give three
        /// groups: two single tables followed by one group of three. With a null axis, every
        /// z-level lands in the single final group.
        /// </summary>
        public List<List<FormZLevelTable>> GetZTables(
            XbrlReportRole xbrlReportRole,
            XmlQualifiedName openAxisQname,
            IList<string> openAxisMems)
        {

            List<List<FormZLevelTable>> formZLevelTable = new List<List<FormZLevelTable>>();

            List<ZLevel> zLvlTypedDim = new List<ZLevel>();
            List<ZLevel> zLvlExplicitedDim = new List<ZLevel>();

            // A role without z-levels is given the shared EMPTY_ZHEADER filler, so it still yields
            // one table.
            IList<ZLevel> allZHeaders = informationProvider.GetZHeaders(xbrlReportRole.Role, true);

            if (allZHeaders.Count == 0)
            {
                allZHeaders = EMPTY_ZHEADER;
            }


            IList<ZLevel> computedZHeaders = null;

            // With an axis, z-levels whose open-axis label does not end in "- " plus one of the
            // chosen members are dropped; for member "M1", a label "Axis - M1" is kept and "Axis -
            // M2" is not.
            if (openAxisQname != null)
            {
                computedZHeaders = new List<ZLevel>();
                // Get only open member z location
                foreach (ZLevel zLevel in allZHeaders)
                {
                    // Header cells are matched to the axis by comparing its string form with
                    // nodeOpenAspectName.
                    AxisZ? axisZ = zLevel.AxisZHeaders.Where(p => openAxisQname.ToString().Equals(p.Headercell.nodeOpenAspectName)).FirstOrDefault();
                    if (axisZ != null)
                    {
                        var any = openAxisMems.Any(p => axisZ.Label.EndsWith("- " + p));
                        if (any)
                        {
                            computedZHeaders.Add(zLevel);
                        }

                    }
                    else
                    {
                        // Some z level do not contain open axis member
                        computedZHeaders.Add(zLevel);
                    }

                }
            }
            else
            {
                computedZHeaders = allZHeaders;
            }

            // Разбиваем все z на 2 подмножества typed и explicited
            foreach (var z in computedZHeaders)
            {
                // The same header lookup as above, now only to sort z-levels; without an axis it
                // stays null, so everything goes to the explicit list.
                AxisZ? axisZ = null;
                if (openAxisQname != null)
                {
                    axisZ = z.AxisZHeaders.Where(p => openAxisQname.ToString().Equals(p.Headercell.nodeOpenAspectName)).FirstOrDefault();
                }
                if (axisZ != null)
                {
                    zLvlTypedDim.Add(z);
                }
                else
                {
                    zLvlExplicitedDim.Add(z);
                }
            }


            // Сначала отбираем таблицы не из множества member-of-table and member-of-dimension и с оставлением множества фильтров z 
            foreach (var z in zLvlTypedDim)
            {
                // The filler is detected by reference; the provider is then asked for the table
                // with a null z-level rather than with the empty placeholder.
                ZLevel? zToUse = z;
                if (allZHeaders == EMPTY_ZHEADER)
                {
                    zToUse = null;
                }
                FormTableModel fullTab = new FormTableModel(informationProvider.GetTable(xbrlReportRole.Role, zToUse, true));

                // Find aspect columns to remove
                var aspectNodeXIndexes = GetFirstAspectNodeXIndexes(fullTab);

                FormTableModel filteredTab = null;
                if (openAxisQname != null)
                {
                    // Only rows of the chosen members are kept when an axis is given.
                    filteredTab = FilterTab(fullTab, openAxisQname, openAxisMems);
                }
                else
                {
                    filteredTab = fullTab;
                }

                FormTableModel transformedTab = TransformTab(filteredTab, xbrlReportRole.Role, aspectNodeXIndexes);
                // Role-specific reshaping runs after the generic one, on its result.
                transformedTab = TransformTab2(transformedTab, xbrlReportRole.Role);

                FormZLevelTable forZ = new FormZLevelTable
                {
                    Z = openAxisQname == null ? GetZTitle(z, null) : GetZTitle(z, openAxisQname.ToString()),
                    Tab = transformedTab
                };


                // Each such z-level is wrapped in its own one-element list, which becomes a
                // separate sheet.
                formZLevelTable.Add(new List<FormZLevelTable> { forZ });

            }


            // Создам 1 красивую (ну или не больно страшную) таблицу
            if (zLvlExplicitedDim.Any())
            {
                // All remaining z-levels are collected in order into one list, which becomes the
                // final group and so one sheet.
                List<FormZLevelTable> toConcatTabs = new List<FormZLevelTable>();
                // Начнем подготавливать все таблицы
                for (int i = 0; i < zLvlExplicitedDim.Count; i++)
                {
                    var z = zLvlExplicitedDim[i];
                    ZLevel? zToUse = z;
                    if (allZHeaders == EMPTY_ZHEADER)
                    {
                        zToUse = null;
                    }
                    FormTableModel fullTab = new FormTableModel(informationProvider.GetTable(xbrlReportRole.Role, zToUse, true));
                    var aspectNodeXIndexes = GetFirstAspectNodeXIndexes(fullTab);
                    FormTableModel filteredTab = null;

                    // Можно пересоздать и оставить только нужную ось и туплес
                    if (openAxisQname != null)
                    {
                        // The table is copied through the FormTableModel constructor before it is
                        // filtered, both here and in the else branch.
                        filteredTab = FilterTab(new FormTableModel(fullTab), openAxisQname, openAxisMems);
                    }
                    else
                    {
                        filteredTab = new FormTableModel(fullTab);
                    }

                    FormTableModel transformedTab = TransformTab(filteredTab, xbrlReportRole.Role, aspectNodeXIndexes);
                    transformedTab = TransformTab2(transformedTab, xbrlReportRole.Role);

                    FormZLevelTable forZ = new FormZLevelTable
                    {
                        Z = openAxisQname == null ? GetZTitle(z, null) : GetZTitle(z, openAxisQname.ToString()),
                        Tab = transformedTab
                    };
                    toConcatTabs.Add(forZ);

                }

                // Added only when at least one explicit z-level exists, so a role whose z-levels
                // all carry the axis yields no combined group.
                formZLevelTable.Add(toConcatTabs);

            }

            return formZLevelTable;
        }

        /// <summary>
        /// For each first-array index below HeaderYDepth, scans the second index from HeaderXDepth
        /// up to TableLengthY and records the first-array index as soon as any cell is an
        /// ITableCellHeader with a non-blank NodeOpenAspectName; the inner break stops at the first
        /// hit.
        /// </summary>
        private HashSet<int> GetFirstAspectNodeXIndexes(FormTableModel t)
        {
            HashSet<int> aspectNodeXIndexes = new HashSet<int>();
            for (int y = 0; y < t.HeaderYDepth; y++)
                for (int x = t.HeaderXDepth; x < t.TableLengthY; x++)
                {
                    if (!string.IsNullOrWhiteSpace((t.Tab[y, x] as ITableCellHeader)?.NodeOpenAspectName))
                    {
                        aspectNodeXIndexes.Add(y);
                        // Перейти к следующей строке
                        break;
                    }
                }


            return aspectNodeXIndexes;
        }

        /// <summary>
        /// Трансформация таблиц для упрощения однообразного вывода
        /// </summary>
        /// <param name="t"></param>
        /// <param name="role"></param>
        private FormTableModel TransformTab(FormTableModel tab, string role, HashSet<int> aspectNodeXIndexes)
        {
            // Runs only for tables with open nodes in Y, and not for three listed roles, of which
            // 0420505_R3 is reshaped by TransformTab2 instead. The given indexes name first-array
            // slices to remove, and their plain values are first moved one slice back.
            FormTableModel t = tab;
            // Трансформация для таблиц, где ось в оглавлении строк (а не колонок)
            if (t.HasOpenNodesY
                && !role.EndsWith("sr_0420503_R4")
                && !role.EndsWith("sr_0420503_R3_RasxSvayzSDUPoVidamRasx")
                && !role.EndsWith("sr_0420505_R3_RasxSvayzSDUPoVidamRasx"))
            {
                // For this role, slice 0 is always removed in addition to any slices found by the
                // scan.
                if (role.EndsWith("sr_0420514_PZ_AktivyPeredannyeVDU"))
                {
                    // не работает, тк вычищается во всех табах с диапазоном 5 - 9 (внутри и снаружи выбраного). Добавляем explicit ось 0
                    if (!aspectNodeXIndexes.Contains(0))
                    {
                        aspectNodeXIndexes.Add(0);
                    }
                }
                // Nothing was marked, so the table is returned unchanged.
                if (aspectNodeXIndexes.Count == 0)
                {
                    return t;
                }
                // Удаление колонки "открытых" списков, перенос списков в соседнюю
                foreach (var aspectNodeXIndex in aspectNodeXIndexes)
                {
                    // Для таблиц для x < открытой оси и y > ширины шапки
                    HashSet<int> yIndexesWithValues = new HashSet<int>();
                    // Cells with a label but no open aspect name are values to keep; they are
                    // collected before the slice is dropped.
                    for (int y = t.HeaderXDepth; y < t.TableLengthY; y++)
                    {
                        var hCell = t.Tab[aspectNodeXIndex, y] as ITableCellHeader;
                        if (string.IsNullOrWhiteSpace(hCell?.NodeOpenAspectName))
                        {
                            if (!string.IsNullOrEmpty(hCell?.UiValue))
                            {
                                yIndexesWithValues.Add(y);
                            }
                        }
                    }

                    // Slice 0 has no earlier neighbour, so its values are simply dropped with it.
                    if (yIndexesWithValues.Any() && aspectNodeXIndex > 0)
                    {
                        foreach (int y in yIndexesWithValues)
                        {
                            // Overwrites the neighbouring cell at the same second index, so that
                            // position shows the moved value after removal.
                            t.Tab[aspectNodeXIndex - 1, y] = t.Tab[aspectNodeXIndex, y];
                        }
                    }
                }

                // Формирование копии пересозданием
                int xl = t.TableLengthX - aspectNodeXIndexes.Count;
                // Each removed slice is assumed to be a header slice, so both the length and the
                // header depth shrink by the count; for example, TableLengthX 6 with indexes {2}
                // gives 5, copying slices 0, 1, 3, 4, 5 into 0 to 4.
                int hdl = t.HeaderYDepth - aspectNodeXIndexes.Count;

                ITableCell[,] tt = new ITableCell[xl, t.TableLengthY];
                int a = 0;
                for (int x = 0; x < t.TableLengthX; x++)
                {
                    if (!aspectNodeXIndexes.Contains(x))
                    {
                        for (int y = 0; y < t.TableLengthY; y++)
                        {
                            tt[a, y] = t.Tab[x, y];
                        }
                        a++;
                    }
                }
                // A new model is returned through the copy constructor, with only the array and
                // the two sizes replaced.
                return new FormTableModel(t)
                {
                    Tab = tt,
                    TableLengthX = xl,
                    HeaderYDepth = hdl
                };
            }

            return t;
        }

        /// <summary>
        /// Role-specific reshaping; the first matching suffix wins. For 0420505_R3 and 0420526,
        /// second-array index 0 is removed, shifting every later index down one and reducing
        /// TableLengthY and HeaderXDepth by 1. For 0420503_R2, first-array index 0 is removed,
        /// reducing TableLengthX and HeaderYDepth by 1.
        /// </summary>
        private FormTableModel TransformTab2(FormTableModel tab, string role)
        {
            // Скремливаем aspect заголовки по Y
            if (role.EndsWith("sr_0420505_R3_RasxSvayzSDUPoVidamRasx") || role.EndsWith("sr_0420526"))
            {
                // выравнивание заголовков по высоте и удаление крайней строки
                int tableLengthY = tab.TableLengthY - 1;
                // With TableLengthY 8 and HeaderXDepth 3, the result has 7 and 2, and old index i
                // lands at i - 1.
                int headerXDepth = tab.HeaderXDepth - 1;

                ITableCell[,] tt = new ITableCell[tab.TableLengthX, tableLengthY];
                for (int i = 0; i < tab.TableLengthY; i++)
                {
                    for (int j = 0; j < tab.TableLengthX; j++)
                    {
                        if (i > 0)
                        {
                            tt[j, i - 1] = tab.Tab[j, i];
                            if (i == 1 && j == 0 && role.EndsWith("sr_0420505_R3_RasxSvayzSDUPoVidamRasx"))
                            {
                                // For 0420505_R3 only, the original top-left cell replaces the one
                                // shifted down from index 1, so the corner keeps its caption.
                                tt[0, 0] = tab.Tab[0, 0];
                            }
                        }
                    }
                }
                return new FormTableModel(tab)
                {
                    Tab = tt,
                    TableLengthY = tableLengthY,
                    HeaderXDepth = headerXDepth
                };
            }

            // вырезаем ось по X
            if (role.EndsWith("sr_0420503_R2"))
            {
                // выравнивание заголовков по высоте
                int tableLengthX = tab.TableLengthX - 1;
                // With TableLengthX 5, the copy has 4 slices, and old index j lands at j - 1;
                // index 0 is not copied.
                int headerYDepth = tab.HeaderYDepth - 1;

                ITableCell[,] tt = new ITableCell[tableLengthX, tab.TableLengthY];
                for (int i = 0; i < tab.TableLengthY; i++)
                {
                    for (int j = 0; j < tab.TableLengthX; j++)
                    {
                        if (j > 0)
                        {
                            tt[j - 1, i] = tab.Tab[j, i];
                        }
                    }
                }
                return new FormTableModel(tab)
                {
                    Tab = tt,
                    TableLengthX = tableLengthX,
                    HeaderYDepth = headerYDepth
                };
            }

            return tab;
        }

        /// <summary>
        /// Removes data rows, meaning second-array indexes from HeaderXDepth upward, whose first
        /// constraint on the open axis names a member outside openAxisMems. A row whose first such
        /// constraint has the value "test" or a listed member is kept; a row with no constraint on
        /// the axis is also kept. Only built tables with open nodes in Y are filtered, and anything
        /// else is returned unchanged.
        /// </summary>
        private FormTableModel FilterTab(FormTableModel tab, XmlQualifiedName openAxisQname, IList<string> openAxisMems)
        {
            // Holds second-array indexes despite its name.
            HashSet<int> xIndexesToRemove = new HashSet<int>();
            // Table already built and not all parametrised
            if (tab.IsTableBuilt && tab.HasOpenNodesY)
            {
                for (int i = tab.HeaderXDepth; i < tab.TableLengthY; i++)
                {
                    for (int j = 0; j < tab.TableLengthX; j++)
                    {
                        // The axis is matched against the constraint's aspect by its string form.
                        var constraint = tab.Tab[j, i].Constraints.FirstOrDefault(p => openAxisQname.ToString().Equals(p.aspect));
                        if (constraint != null)
                        {
                            // Есть разные случаи, возможно, есть т.н. визуальная группировка членов в одной строке таблицы, но разных осей
                            if (constraint?.value?.Any[0]?.ChildNodes[0] != null)
                            {
                                // Reads the text of the first child of the first value element; a
                                // listed member keeps the row, and the break moves on to the next
                                // row.
                                if (openAxisMems.Contains(constraint?.value?.Any[0]?.ChildNodes[0]?.Value))
                                {
                                    break;
                                }
                                else if ("test".Equals(constraint?.value?.Any[0]?.ChildNodes[0]?.Value))
                                {
                                    break;
                                }
                            }
                            // Reached when the constraint has no readable value or names another
                            // member; the row is marked for removal.
                            xIndexesToRemove.Add(i);
                            // Прекратить обрабатывать строки и перейти к следующей строке
                            break;
                        }
                    }
                }
            }

            // Nothing was marked, so the same model is returned without copying.
            if (xIndexesToRemove.Count == 0)
            {
                return tab;
            }

            // Only rows at or beyond HeaderXDepth can be marked, so the header depth stays valid;
            // for example, TableLengthY 10 with rows {4, 7} removed gives 8, and rows 5, 6, 8, 9
            // move up.
            int tableLength = tab.TableLengthY - xIndexesToRemove.Count;

            ITableCell[,] tt = new ITableCell[tab.TableLengthX, tableLength];

            // Удаление строк (смещение оставшихся)
            int a = 0;
            // Remaining rows are copied in their original order, with a as the next free index.
            for (int y = 0; y < tab.TableLengthY; y++)
            {
                if (!xIndexesToRemove.Contains(y))
                {
                    for (int x = 0; x < tab.TableLengthX; x++)
                    {
                        tt[x, a] = tab.Tab[x, y];
                    }
                    a++;
                }
            }
            return new FormTableModel(tab)
            {
                Tab = tt,
                TableLengthY = tableLength
            };
        }

        #endregion
    }
}
