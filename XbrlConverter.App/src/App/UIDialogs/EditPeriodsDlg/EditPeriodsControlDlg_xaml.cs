/*
 * Code-behind for a window that edits parameter values in a data grid and confirms them through
 * the view model's OK command. The grid's edit events share one saved value. BeginningEdit records
 * the row's UiValue, CellEditEnding keeps a cell open when a commit would leave the row with
 * errors, and CellEditEnded writes the saved value back if errors remain.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using System;

namespace XbrlConverter.App.UIDialogs.EditPeriodsDlg
{
    public partial class EditPeriodsControlDlg : global::Avalonia.Controls.Window
    {
        /// <summary>
        /// The row's UiValue as it was when the latest edit began. Only one value is held, so it
        /// always belongs to the most recent edit.
        /// </summary>
        private global::System.String oldUiValue;

        public EditPeriodsControlDlg()
        {
            InitializeComponent();
        }

        private void Button_Click(global::System.Object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Commits any open cell first, so the value still being typed reaches the row before
            // OK runs.
            this.PeriodsGrid.CommitEdit();
            global::XbrlConverter.App.UIDialogs.EditPeriodsDlg.EditPeriodsControlDlgViewModel context = this.DataContext as XbrlConverter.App.UIDialogs.EditPeriodsDlg.EditPeriodsControlDlgViewModel;
            if (context == null)
            {
                return;
            }
            // The OK command is skipped when the view model reports it cannot run.
            if (!context.OKCommand.CanExecute(null))
            {
                return;
            }
            context.OKCommand.Execute(null);
        }
        private void DataGrid_BeginningEdit(global::System.Object sender, global::Avalonia.Controls.DataGridBeginningEditEventArgs e)
        {
            XbrlConverter.Model.IParameterValue paramValue = e.Row.DataContext as XbrlConverter.Model.IParameterValue;
            if (paramValue == null)
            {
                // Rows that are not IParameterValue are not editable, since there would be no
                // UiValue to save and restore.
                e.Cancel = true;
                return;
            }
            this.oldUiValue = paramValue.UiValue;
        }
        private void DataGrid_CellEditEnded(global::System.Object sender, global::Avalonia.Controls.DataGridCellEditEndedEventArgs e)
        {
            global::System.ComponentModel.INotifyDataErrorInfo notify = e.Row.DataContext as global::System.ComponentModel.INotifyDataErrorInfo;
            if (notify == null)
            {
                return;
            }
            // If the edit ended with the row still invalid, for example after a cancel, the value
            // saved in BeginningEdit is restored.
            if (notify.HasErrors)
            {
                XbrlConverter.Model.IParameterValue paramValue = e.Row.DataContext as XbrlConverter.Model.IParameterValue;
                if (paramValue == null)
                {
                    return;
                }
                paramValue.UiValue = this.oldUiValue;
            }
        }
        private void DataGrid_CellEditEnding(global::System.Object sender, global::Avalonia.Controls.DataGridCellEditEndingEventArgs e)
        {
            global::System.ComponentModel.INotifyDataErrorInfo notify = e.Row.DataContext as global::System.ComponentModel.INotifyDataErrorInfo;
            if (notify == null)
            {
                return;
            }
            if (notify.HasErrors && e.EditAction == global::Avalonia.Controls.DataGridEditAction.Commit)
            {
                // Keeps the cell in edit mode while a commit is attempted and the row reports errors.
                e.Cancel = true;
            }
        }
    }
}
