/*
 * Avalonia window that loads its XAML markup, then looks up three named DataGrid controls in its
 * name scope and keeps them in fields.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.ExportToExcelDlg
{
    /// <summary>
    /// Окно для выгрузки в Excel.
    /// </summary>
    public class ExportToExcelControl : Window
    {
        internal DataGrid? exportRolesGridTableLinkbase;
        internal DataGrid? exportRolesGrid;
        internal DataGrid? exportFormRolesGrid;
        public ExportToExcelControl()
        {
            InitializeComponent(true);
        }

        /// <summary>
        /// Each field is null if the window has no name scope, so the fields are declared nullable.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            this.exportRolesGridTableLinkbase = this.FindNameScope()?.Find<DataGrid>("exportRolesGridTableLinkbase");
            this.exportRolesGrid = this.FindNameScope()?.Find<DataGrid>("exportRolesGrid");
            this.exportFormRolesGrid = this.FindNameScope()?.Find<DataGrid>("exportFormRolesGrid");
        }
    }
}
