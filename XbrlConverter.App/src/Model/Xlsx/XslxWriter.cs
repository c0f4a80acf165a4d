/*
 * Exports report roles to Excel through NPOI, either as one workbook with a sheet per role or as
 * one .xlsx file per role in a folder. XlsxWriterBuilder collects the options, and Build passes
 * them to the private constructor. Draw then fetches and sorts the roles and generates sheet
 * names. It checks every target file up front, then draws and writes each role's sheet, reporting
 * progress and checking for cancellation before each role. In single-file mode it afterwards
 * renames the kept sheets and draws the table of contents and the enumerations page.
 */
using System;
using System.Collections.Generic;
using NPOI.XSSF.UserModel;
using System.Linq;
using System.IO;
using NPOI.SS.Formula;
using System.Threading;

namespace XbrlConverter.Model.Xlsx
{
    public class XslxWriter
    {
        public delegate void XslxWriterProgressDelegate(int total, int progress, string info);

        /// <summary>
        /// Fluent builder: each With method stores one option and returns the same builder. Unset
        /// options keep their defaults: currency "RUB", all flags false, no progress callback and
        /// no cancellation source.
        /// </summary>
        public class XlsxWriterBuilder
        {
            IXlsxInformationProvider informationProvider;
            List<XbrlReportRole> tableRoles;
            string path;
            string xslxFileName;
            string currency = "RUB";
            bool multipleFiles;
            bool exportWithDataOnly;
            bool overwriteFiles;
            XslxWriterProgressDelegate progressDelegate;
            CancellationTokenSource cancellationToken;

            private XlsxWriterBuilder(IXlsxInformationProvider informationProvider)
            {
                this.informationProvider = informationProvider;
            }

            public static XlsxWriterBuilder Create(IXlsxInformationProvider informationProvider)
            {
                return new XlsxWriterBuilder(informationProvider);
            }

            public XlsxWriterBuilder WithTableRoles(List<XbrlReportRole> tableRoles)
            {
                this.tableRoles = tableRoles;
                return this;
            }

            public XlsxWriterBuilder WithPath(string path)
            {
                this.path = path;
                return this;
            }

            public XlsxWriterBuilder WithXslxFileName(string xslxFileName)
            {
                this.xslxFileName = xslxFileName;
                return this;
            }

            public XlsxWriterBuilder WithCurrency(string currency)
            {
                this.currency = currency;
                return this;
            }

            public XlsxWriterBuilder WithMultipleFiles(bool multipleFiles)
            {
                this.multipleFiles = multipleFiles;
                return this;
            }

            public XlsxWriterBuilder WithExportWithDataOnly(bool exportWithDataOnly)
            {
                this.exportWithDataOnly = exportWithDataOnly;
                return this;
            }

            public XlsxWriterBuilder WithOverwriteFiles(bool overwriteFiles)
            {
                this.overwriteFiles = overwriteFiles;
                return this;
            }

            /// <summary>
            /// Despite its name, this overload stores the progress callback; the bool overload
            /// above sets the data-only flag.
            /// </summary>
            public XlsxWriterBuilder WithExportWithDataOnly(XslxWriterProgressDelegate progressDelegate)
            {
                this.progressDelegate = progressDelegate;
                return this;
            }

            public XlsxWriterBuilder WithCancellationToken(CancellationTokenSource cancellationToken)
            {
                this.cancellationToken = cancellationToken;
                return this;
            }

            public XslxWriter Build()
            {
                return new XslxWriter(informationProvider, path, xslxFileName, currency, multipleFiles, exportWithDataOnly, overwriteFiles, progressDelegate, cancellationToken);
            }
        }

        private CancellationTokenSource cancellationToken;

        /// <summary>
        /// Reading the property creates a source when none was supplied, so it never returns null.
        /// CheckIfCancelled reads the field instead, so with no supplied source and no earlier read
        /// of this property, cancellation is not checked.
        /// </summary>
        public CancellationTokenSource CancellationToken
        {
            get => cancellationToken ?? (cancellationToken = new CancellationTokenSource());
            set => cancellationToken = value;
        }

        private IList<XbrlReportRole> tableRoles;
        private IXlsxInformationProvider informationProvider;
        private string path;

        private Func<string, string> selector = str => str.ToUpper();
        private string xslxFileName;
        private string currency;
        private bool multipleFiles;
        /// <summary>
        /// Shared by every workbook Draw creates, including the per-role workbooks in multi-file
        /// mode, and built with the single-file name.
        /// </summary>
        private XlsxEnumerationDataSheet xlsxEnumerationDataSheet;
        private bool exportWithDataOnly;
        private bool overwriteFiles;
        public event XslxWriterProgressDelegate OnWriteProgressEvent;

        public void OnWriteProgress(int total, int progress, string info)
        {
            OnWriteProgressEvent?.Invoke(total, progress, info);
        }

        private XslxWriter(IXlsxInformationProvider informationProvider, string path, string xslxFileName, string currency, bool multipleFiles, bool exportWithDataOnly, bool overwriteFiles, XslxWriterProgressDelegate progressDelegate, CancellationTokenSource cancellationToken)
        {
            this.informationProvider = informationProvider;
            this.path = path;
            this.xslxFileName = xslxFileName;
            this.currency = currency;
            this.xlsxEnumerationDataSheet = new XlsxEnumerationDataSheet(this.xslxFileName);
            this.multipleFiles = multipleFiles;
            this.exportWithDataOnly = exportWithDataOnly;
            this.overwriteFiles = overwriteFiles;
            if (progressDelegate != null)
            {
                // The callback is subscribed as an ordinary handler, so more handlers can be added
                // to OnWriteProgressEvent next to it.
                this.OnWriteProgressEvent += progressDelegate;
            }
            if (cancellationToken != null)
            {
                this.CancellationToken = cancellationToken;
            }
        }

        /// <summary>
        /// Throws WriteOperationCancelledException to abort the export; Draw calls this before each
        /// role and the file check calls it before each file.
        /// </summary>
        private void CheckIfCancelled()
        {
            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                throw new WriteOperationCancelledException("Операция прервана пользователем");
        }

        /// <summary>
        /// Runs before any workbook is written. It throws when a target file exists and overwriting
        /// is off, or when the file can't be deleted. In single-file mode only xslxFileName is
        /// checked. In multi-file mode each role's path/sheetName.xlsx is checked, with
        /// sheetNames[i] belonging to sortedRoles[i].
        /// </summary>
        private void CheckAndDeleteIfFileExists(List<XbrlReportRole> sortedRoles, List<string> sheetNames)
        {
            if (!multipleFiles)
            {
                if (File.Exists(xslxFileName))
                {
                    if (overwriteFiles)
                    {
                        // Any IOException from Delete is reported as RewritableFileLockedException
                        // for that file, and an existing file without overwrite permission as
                        // RewritableFileOpenException.
                        try
                        {
                            File.Delete(xslxFileName);
                        }
                        catch (IOException)
                        {
                            throw new RewritableFileLockedException(xslxFileName);
                        }
                    }
                    else
                    {
                        throw new RewritableFileOpenException(xslxFileName);
                    }
                }
            }
            else
            {
                for (int i = 0; i < sortedRoles.Count; i++)
                {
                    CheckIfCancelled();
                    string sheetName = sheetNames[i];
                    string fullFileName = Path.Combine(path, sheetName + ".xlsx");
                    if (File.Exists(fullFileName))
                    {
                        if (overwriteFiles)
                        {
                            try
                            {
                                File.Delete(fullFileName);
                            }
                            catch (IOException)
                            {
                                throw new RewritableFileLockedException(fullFileName);
                            }
                        }
                        else
                        {
                            throw new RewritableFileOpenException(fullFileName);
                        }
                    }
                }
            }
        }

        public void Draw()
        {
            var workbook = new XSSFWorkbook();
            tableRoles = informationProvider.GetRoles();
            // Sorting by Label plus Role fixes the order of sheets and files. labels and
            // sheetNames are built from this sorted list, so index j means the same role in all
            // three.
            var tableRolesSorted = tableRoles.OrderBy(p => p.Label + " " + p.Role).ToList();

            XlsxContentSheet contentSheet = new XlsxContentSheet(informationProvider, workbook, currency);

            int count = tableRoles.Count;
            List<string> labels = tableRolesSorted.Select(p => p.Label).ToList();
            List<string> sheetNames = XlsxSheetNameGenerator.generateSheetNames(labels);

            List<XbrlReportRole> generatedRolesInXslx = new List<XbrlReportRole>();
            List<string> generatedSheetNamesInXslx = new List<string>();

            CheckAndDeleteIfFileExists(tableRolesSorted, sheetNames);

            for (int j = 0; j < tableRolesSorted.Count; j++)
            {
                CheckIfCancelled();

                var role = tableRolesSorted[j];
                var fileName = xslxFileName;
                var sheetName = sheetNames[j];
                // In multi-file mode each role gets a fresh workbook and its own file named after
                // its generated sheet name; otherwise every role accumulates in the one workbook.
                if (multipleFiles)
                {
                    workbook = new XSSFWorkbook();
                    fileName = Path.Combine(path, sheetName + ".xlsx");
                }
                // Progress is 1-based: with 5 roles the callback sees (5, 1, label) for the first
                // and (5, 5, label) for the last.
                int progress = j + 1;
                OnWriteProgress(count, progress, role.Label);

                // FileMode.Create truncates an existing file. In single-file mode this reopens the
                // same file on every pass, and each write stores the whole workbook built so far.
                var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                XslxSheet sheet = new XslxSheet(informationProvider, workbook, role, sheetName,
                  xlsxEnumerationDataSheet, exportWithDataOnly);
                var roleHasData = sheet.DrawRoleSheet();
                // In data-only export, a role that drew no data has the sheet named sheetName
                // removed, and the role then stays out of the table of contents and the later
                // renaming.
                if (!roleHasData && exportWithDataOnly)
                {
                    workbook.RemoveSheetAt(workbook.GetSheetIndex(sheetName));
                }
                else
                {
                    generatedRolesInXslx.Add(tableRolesSorted[j]);
                    // The label, not the generated sheet name, is kept, because the final names
                    // are generated again from these labels after the loop.
                    generatedSheetNamesInXslx.Add(labels[j]);
                }
                if (multipleFiles)
                {
                    // Each per-role file gets its own enumerations page, written with that file's
                    // stream; in single-file mode the page is drawn once after the loop.
                    xlsxEnumerationDataSheet.drawEnumerationsPage(workbook, fileStream);
                }

                if (roleHasData || !exportWithDataOnly)
                {
                    workbook.Write(fileStream, false);
                    fileStream.Close();
                }
                else
                {
                    // A per-role file with no data is closed and deleted, so no empty file is
                    // left; in single-file mode the stream is just closed without a write.
                    if (multipleFiles)
                    {
                        fileStream.Close();
                        File.Delete(fileName);
                    }
                    else
                    {
                        fileStream.Close();
                    }
                }
            }
            if (!multipleFiles)
            {
                // Names are generated from the kept labels only, so skipped roles leave no gaps,
                // and filteredSheetNames[i - 1] is the name for sheet index i.
                List<string> filteredSheetNames = XlsxSheetNameGenerator.generateSheetNames(generatedSheetNamesInXslx);

                // The loop starts at index 1, so sheet 0 keeps its name and sheet i holds the
                // (i-1)-th kept role; each sheet first gets its index as a name, then its final
                // name.
                for (int i = 1; i <= generatedSheetNamesInXslx.Count; i++)
                {
                    workbook.SetSheetName(i, i.ToString());
                    workbook.SetSheetName(i, filteredSheetNames[i - 1]);
                }

                // The table of contents lists only the roles whose sheets were kept.
                contentSheet.DrawToc(generatedRolesInXslx);

                xlsxEnumerationDataSheet.drawEnumerationsPage(workbook);
            }
        }
    }
}
