/*
 * Code-behind for a control that shows a period-comparison log in a Telerik RadGridView and saves
 * it to Excel. While columns are generated, the tables column gets a cell template, and the label
 * and context columns get fixed widths with wrapping. For ExcelML export, ElementExporting turns
 * table lists into line-broken text and gives each cell a named style by column and value.
 * InitializingExcelMLStyles_1 registers those styles under the same ids. The export button asks
 * for a file and writes XLSX with a busy indicator shown; ElementExportingToDocument only flattens
 * table lists into plain newline text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace XBRLConverter.View {
    /// <summary>
    /// Логика взаимодействия для PeriodCompareLogControl.xaml
    /// </summary>
    public partial class PeriodCompareLogControl : UserControl {
        public PeriodCompareLogControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Columns are matched by the exact text of their header against the header names from
        /// LogTableHeaderManager, and any column matching none of the three keeps its default
        /// settings.
        /// </summary>
        private void PeriodCompareGridView_AutoGeneratingColumn(object sender, Telerik.Windows.Controls.GridViewAutoGeneratingColumnEventArgs e)
        {
            if (e.Column.Header.ToString() == Common.LogTableHeaderManager.TableHeader)
            {
                // The tables column holds a list, so it is drawn with the ListCellTemplate from
                // this control's resources rather than as plain text.
                DataTemplate dataTemplate = (DataTemplate)Resources["ListCellTemplate"];
                e.Column.CellTemplate = dataTemplate;

            }
            else if(e.Column.Header.ToString() == Common.LogTableHeaderManager.VariableLabelHeader)
            {
                // Label and context columns get fixed widths of 400 and 300 with wrapping, so long
                // text makes rows taller instead of making the grid wider.
                e.Column.Width = 400;
                e.Column.TextWrapping = TextWrapping.Wrap;
            }
            else if (e.Column.Header.ToString() == Common.LogTableHeaderManager.ContextDescriptionHeader)
            {
                e.Column.Width = 300;
                e.Column.TextWrapping = TextWrapping.Wrap;
            }

        }

        /// <summary>
        /// Only cells are changed. A table list is flattened first. Any other cell is styled by the
        /// UniqueName of the column passed in the export context.
        /// </summary>
        private void PeriodCompareGridView_ElementExporting(object sender, Telerik.Windows.Controls.GridViewElementExportingEventArgs arg)
        {
            if (arg.Element == Telerik.Windows.Controls.ExportElement.Cell)
            {
                // A list of tables is joined one name per line. For example, names A and B become
                // "A&#10;B", and an empty list gives an empty cell.
                if (arg.Value is System.Collections.Generic.List<Model.AssertionLogTable>)
                {
                    //Если колонка "Таблицы"
                    var list = (System.Collections.Generic.List<Model.AssertionLogTable>)arg.Value;
                    string value = "";
                    foreach (Model.AssertionLogTable assertionLogTable in list)
                    {
                        // Each name is followed by CRLF, and TrimEnd then drops the trailing break
                        // after the last name.
                        value += assertionLogTable.Name + "\r\n";
                    }
                    // Encoding is turned off so the "&#10;" line-break reference reaches the XML
                    // as is instead of being escaped into literal text.
                    arg.ShouldEncodeValue = false;
                    arg.Value = value.TrimEnd().Replace("\r\n", "&#10;");
                }
                else
                {
                    Telerik.Windows.Controls.GridViewDataColumn c = arg.Context as Telerik.Windows.Controls.GridViewDataColumn;

                    // Columns whose UniqueName starts with "Значение" are numeric, and they get a
                    // style only if the value parses with the invariant culture and
                    // NumberStyles.Number, so "1,234.5" parses as 1234.5.
                    if (c.UniqueName.StartsWith("Значение"))
                    {
                        double value;
                        if (double.TryParse(arg.Value.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            Telerik.Windows.Controls.GridViewExcelMLVisualExportParameters parameters = arg.VisualParameters as Telerik.Windows.Controls.GridViewExcelMLVisualExportParameters;

                            // A dot in the value picks the style: "12.50" gets DoubleStyle and
                            // "1250" gets NumericStyle. Both are exported as the ExcelML Number
                            // type.
                            bool isDouble = arg.Value.ToString().Contains(".");
                            if (isDouble)
                            {
                                parameters.StyleId = "DoubleStyle";
                                parameters.DataType = Telerik.Windows.Controls.GridView.ExcelMLDataType.Number;
                            }
                            else
                            {
                                parameters.StyleId = "NumericStyle";
                                parameters.DataType = Telerik.Windows.Controls.GridView.ExcelMLDataType.Number;
                            }
                        }
                    }
                    else if (new string[] { Common.LogTableHeaderManager.VariableLabelHeader, Common.LogTableHeaderManager.ContextDescriptionHeader}.Contains(c.UniqueName))
                    {
                        //Если не меняется формат значения ячейки
                    }
                    else
                    {
                        // Cells in all other columns get DateStyle and the DateTime type only when
                        // DateTime.TryParse succeeds with the current culture. Values that do not
                        // parse keep the default export.
                        DateTime dateValue;
                        if (DateTime.TryParse(arg.Value.ToString(), out dateValue))
                        {
                            Telerik.Windows.Controls.GridViewExcelMLVisualExportParameters parameters = arg.VisualParameters as Telerik.Windows.Controls.GridViewExcelMLVisualExportParameters;
                            parameters.StyleId = "DateStyle";
                            parameters.DataType = Telerik.Windows.Controls.GridView.ExcelMLDataType.DateTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each of the three styles is added only when no style with that id exists, so running
        /// this again does not add duplicates. The ids must match the strings that ElementExporting
        /// assigns.
        /// </summary>
        private void PeriodCompareGridView_InitializingExcelMLStyles_1(object sender, Telerik.Windows.Controls.GridView.ExcelMLStylesEventArgs e)
        {
            if (!e.Styles.Exists((Telerik.Windows.Controls.GridView.ExcelMLStyle s) => s.StyleId == "NumericStyle"))
            {
                Telerik.Windows.Controls.GridView.ExcelMLStyle newStyle2 = new Telerik.Windows.Controls.GridView.ExcelMLStyle("NumericStyle");
                // "0" shows whole numbers with no decimal places.
                newStyle2.NumberFormat.Format = "0";

                e.Styles.Add(newStyle2);
            }
            if (!e.Styles.Exists((Telerik.Windows.Controls.GridView.ExcelMLStyle s) => s.StyleId == "DoubleStyle"))
            {
                Telerik.Windows.Controls.GridView.ExcelMLStyle newStyle2 = new Telerik.Windows.Controls.GridView.ExcelMLStyle("DoubleStyle");
                // "0.######" shows at most six decimals and drops trailing zeros, so 12.5 stays
                // 12.5 and 1.23456789 becomes 1.234568.
                newStyle2.NumberFormat.Format = "0.######";

                e.Styles.Add(newStyle2);
            }
            if (!e.Styles.Exists((Telerik.Windows.Controls.GridView.ExcelMLStyle s) => s.StyleId == "DateStyle"))
            {
                Telerik.Windows.Controls.GridView.ExcelMLStyle newStyle2 = new Telerik.Windows.Controls.GridView.ExcelMLStyle("DateStyle");
                newStyle2.NumberFormat.Format = "Short Date"; ;

                e.Styles.Add(newStyle2);
            }
        }

        /// <summary>
        /// Selects the grid row that contains the clicked button. If the button is not inside a
        /// row, the selection does not change.
        /// </summary>
        private void RadButton_MoveClick(object sender, RoutedEventArgs e)
        {
            var parentRow = ((Telerik.Windows.Controls.RadButton)sender).ParentOfType<Telerik.Windows.Controls.GridView.GridViewRow>();
            if (parentRow != null)
                parentRow.IsSelected = true;
        }

        /// <summary>
        /// Выгрузка журнала сравнения в Excel
        /// </summary>
        private void ExportToExcelButton_Click(object sender, RoutedEventArgs e) {

            // With exp "xlsx", the filter becomes "Файлы Excel (*.xlsx)|*.xlsx|Все файлы
            // (*.*)|*.*".
            string exp = "xlsx";
            var dlg = new Microsoft.Win32.SaveFileDialog {
                DefaultExt = exp,
                Filter = string.Format("Файлы {1} (*.{0})|*.{0}|Все файлы (*.*)|*.*", exp, "Excel"),
                FilterIndex = 1
            };


            // ShowDialog returns a nullable bool, and only an explicit true goes on to export;
            // cancelling does nothing.
            bool? dialogResult = dlg.ShowDialog();
            if (dialogResult == true) {
                radBusyIndicator.IsBusy = true;
                radBusyIndicator.BusyContent = "Выгрузка в Excel...";
                // The exception is kept so that the message box appears only after the finally
                // block has cleared the busy indicator.
                Exception exception = null;
                try {
                    // The stream from OpenFile is closed by the using block whether or not the
                    // export throws. Headers, footers and auto-fitted widths are all included.
                    using (var ms = dlg.OpenFile())
                        this.PeriodCompareGridView
                        .ExportToXlsx(ms, new Telerik.Windows.Controls.GridViewDocumentExportOptions
                            {
                                ShowColumnFooters = true,
                                ShowColumnHeaders = true,
                                ShowGroupFooters = true,
                                AutoFitColumnsWidth = true
                            });
                }
                catch (Exception ex) {
                    Log.Logger.Log.Error("Ошибка при выгрузке журнала сравнения с предыдущим периодом: " + ex.Message);
                    exception = ex;
                }
                finally {
                    radBusyIndicator.IsBusy = false;
                }

                // Exactly one message box follows each confirmed export: either the error text or
                // the completion notice.
                if (exception != null)
                    MessageBox.Show(exception.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show("Выгрузка завершена", "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// For document export only table-list cells are changed: names A and B become "A\nB", with
        /// a plain newline and no encoding switch. All other cells are left as they are and get no
        /// styles here.
        /// </summary>
        private void PeriodCompareGridView_ElementExportingToDocument(object sender, Telerik.Windows.Controls.GridViewElementExportingToDocumentEventArgs arg)
        {
            if (arg.Element == Telerik.Windows.Controls.ExportElement.Cell)
            {
                if (arg.Value is System.Collections.Generic.List<Model.AssertionLogTable>)
                {
                    //Если колонка "Таблицы"
                    var list = (System.Collections.Generic.List<Model.AssertionLogTable>)arg.Value;
                    string value = "";
                    foreach (Model.AssertionLogTable assertionLogTable in list)
                    {
                        value += assertionLogTable.Name + "\r\n";
                    }
                    arg.Value = value.TrimEnd().Replace("\r\n", "\n");
                }
            }
        }

    }
}
