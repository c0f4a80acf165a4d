/*
 * Code-behind for a load-log view that binds to a lazily created LogLoadControlViewModel and lets
 * the user save either of two grids as an xlsx file. Each export button passes its grid to
 * ExportToExcel, which asks for a target path, shows the selected tab's busy indicator, writes the
 * grid through AsyncExportToExcel and reports the outcome in one message box. Export errors are
 * gathered into one exception variable rather than thrown, so the busy indicator is reset before
 * the message is shown.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using XBRLConverter.UIDialogs.LoadLogControl;
using XBRLConverter.UIDialogs;
using Telerik.Windows.Controls.GridView;

namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для LoadLogControl.xaml
    /// </summary>
    public partial class LoadLogControl : UserControl
    {
        LogLoadControlViewModel _viewModel = null;

        public LoadLogControl()
        {
            InitializeComponent();
            // The ViewModel getter creates the view model on first access, so the DataContext and
            // any later read of ViewModel share one instance.
            this.DataContext = this.ViewModel;
        }

        public string WindowTitle { get => "Журнал загрузки"; }

        /// <summary>
        /// Получить модель представления для текущего диалогового окна
        /// </summary>
        public LogLoadControlViewModel ViewModel
        {
            get => _viewModel ?? (_viewModel = new LogLoadControlViewModel());
        }

        public SizeToContent WindowSizeToContent { get => SizeToContent.Manual; }
        /// <summary>
        /// Выгружает содержимое таблицы в поток в формате xlsx
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="grid"></param>
        void AsyncExportToExcel(Stream stream
            , RadGridView grid
            , out Exception internalException)
        {
            // Cleared first so the caller sees null on success; an exception from ExportToXlsx is
            // handed back through this out parameter instead of propagating.
            internalException = null;
            try
            {
                grid.ExportToXlsx(stream,
                   new GridViewDocumentExportOptions
                   {
                       ShowColumnFooters = false,
                       ShowColumnHeaders = true,
                       ShowGroupFooters = false,
                       AutoFitColumnsWidth = true,
                   }
                );
            }
            catch (Exception e)
            {
                internalException = e;
            }
        }

        private void ExportToExcel(RadGridView grid)
        {
            string extension = "xlsx";
            SaveFileDialog dlg = new SaveFileDialog
            {
                DefaultExt = extension,
                Filter = string.Format("Файлы {1} (*.{0})|*.{0}|Все файлы (*.*)|*.*", extension, "Excel"),
                FilterIndex = 1,
            };
            // ShowDialog returns a nullable bool; only an explicit true, meaning the user
            // confirmed a path, starts the export, while false or null does nothing.
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                Exception ex = null;
                var busyIndicator = GetCurrentBusyIndicator();
                if (busyIndicator != null)
                {
                    busyIndicator.IsBusy = true;
                    busyIndicator.BusyContent = "Выгрузка в Excel";
                }
                // This catch covers failures from opening the file, which AsyncExportToExcel does
                // not see; finally clears IsBusy whether the export succeeded or not.
                try
                {
                    using (var stream = dlg.OpenFile())
                    {
                        this.AsyncExportToExcel(stream, grid, out ex);
                    }
                }
                catch (Exception exToSet)
                {
                    ex = exToSet;
                }
                finally
                {
                    if (busyIndicator != null)
                        busyIndicator.IsBusy = false;
                }

                if (ex != null)
                {
                    XBRLConverter.Log.Logger.Log.Error("Ошибка при выгрузке журнала валидации" + ": "+ex.Message);

                    MessageBox.Show(ex.Message, "Ошибка"
                          , MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Выгрузка завершена", "Информация"
                           , MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void RadButtonCsv_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons produce xlsx; this one exports the CSV log grid.
            this.ExportToExcel(this.GridLogCsv);
        }

        private void RadButtonXls_Click(object sender, RoutedEventArgs e)
        {
            this.ExportToExcel(this.GridLogXlsx);
        }

        RadBusyIndicator GetCurrentBusyIndicator()
        {
            var activeTabItem = (TabItem)this.LoadPaneGroup.SelectedItem;
            // Returns null when the selected tab's content is not a RadBusyIndicator, and
            // ExportToExcel then skips the busy state.
            if (activeTabItem.Content is RadBusyIndicator busyIndicator) return busyIndicator;
            else return null;
        }
    }
}
