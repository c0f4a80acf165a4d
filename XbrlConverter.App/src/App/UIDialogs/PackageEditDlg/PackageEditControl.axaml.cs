/*
 * Edits a package in a window: the package name is applied through the view model command, grid
 * cell edits that leave validation errors are rolled back, and some keys in masked text boxes are
 * adjusted. The three grid handlers share oldUiValue. BeginningEdit saves the row's UiValue,
 * CellEditEnding cancels the commit while the row has errors, and CellEditEnded puts the saved
 * value back. The key handler runs in the tunnel phase, so it sees each key before the masked text
 * box does.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using XbrlConverter.App.Converters;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs.PackageEditDlg
{

    public partial class PackageEditControl : Window
    {
        /// <summary>
        /// UiValue of the row being edited, saved when its edit begins and restored if that edit
        /// ends with errors.
        /// </summary>
        string oldUiValue;
        public PackageEditControl()
        {
            InitializeComponent();
            // Tunnel routing lets this handler change or swallow a key before the focused
            // MaskedTextBox handles it.
            AddHandler(KeyDownEvent, OgrnKeyDown, RoutingStrategies.Tunnel, false);
        }
        private void ApplyPackageButton_Click(object sender, RoutedEventArgs e)
        {
            // Commits any open cell edit first, so the command sees the latest grid values.
            PeriodsGrid.CommitEdit();
            var vm = this.DataContext as PackageEditControlViewModel;
            if (vm is not null && vm.ApplyPackageNameCommand.CanExecute(null))
            {
                vm.ApplyPackageNameCommand.Execute(null);
            }
        }

        private void DataGrid_BeginningEdit(object? sender, Avalonia.Controls.DataGridBeginningEditEventArgs e)
        {
            if (e.Row.DataContext is IParameterValue vm)
            {
                oldUiValue = vm.UiValue;
            }
            else
            {
                // Rows that are not IParameterValue cannot be edited.
                e.Cancel = true;
            }
        }
        private void DataGrid_CellEditEnded(object sender, Avalonia.Controls.DataGridCellEditEndedEventArgs e)
        {
            if (e.Row.DataContext is INotifyDataErrorInfo cell && cell.HasErrors)
            {
                if (e.Row.DataContext is IParameterValue vm)
                {
                    // The edit ended with validation errors, so the value from before the edit
                    // comes back.
                    vm.UiValue = oldUiValue;
                }
            }
        }

        private void DataGrid_CellEditEnding(object sender, Avalonia.Controls.DataGridCellEditEndingEventArgs e)
        {
            if(e.Row.DataContext is INotifyDataErrorInfo cell && cell.HasErrors)
            {
                // Keeps the cell in edit mode while the row reports errors.
                e.Cancel = true;
            }
        }

        private void RemoveSelectedText(MaskedTextBox tb)
        {
            if (!String.IsNullOrEmpty(tb.SelectedText))
            {
                int selectionStart = tb.SelectionStart;
                int selectionEnd = tb.SelectionEnd;
                if (selectionStart != selectionEnd)
                {
                    string txt = tb.Text;
                    if (txt?.Length > 0)
                    {
                        // Min and Abs allow a selection made right to left. Example: text "12345"
                        // with start 3 and end 1 removes 2 characters from index 1, giving "145"
                        // with the caret at 1.
                        tb.Text = txt.Remove(Math.Min(selectionStart, selectionEnd), Math.Abs(selectionEnd - selectionStart));
                        tb.ClearSelection();
                        tb.CaretIndex = Math.Min(selectionStart, selectionEnd);
                    }
                }
            }
        }

        public void OgrnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Source is MaskedTextBox tb)
            {
                if (e.Key == Key.Back)
                {
                    // Checked before RemoveSelectedText, because that call clears the selection.
                    bool hadSelection = !String.IsNullOrEmpty(tb.SelectedText) && tb.SelectionStart != tb.SelectionEnd;
                    RemoveSelectedText(tb);
                    if (hadSelection)
                    {
                        // The key is swallowed only when text was removed, so a plain backspace
                        // still reaches the box.
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Space)
                {
                    e.Handled = true;
                }
                else if (e.Key == Key.FnRightArrow || e.Key == Key.Right)
                {
                    if (!String.IsNullOrEmpty(tb.Text))
                    {
                        // Trailing '_' are unfilled mask slots. With "12__" the entered length is
                        // 2, so the caret stops at 2 and cannot move into the empty slots.
                        string txt = tb.Text.TrimEnd('_');
                        if (tb.CaretIndex >= txt.Length || tb.SelectionEnd >= txt.Length || tb.SelectionStart >= txt.Length)
                        {
                                tb.CaretIndex = txt.Length;
                            tb.ClearSelection();
                            e.Handled = true;
                        }
                    }
                }
                else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.Divide))
                {
                    // A typed digit first replaces the selected text, and the key is then passed
                    // on to the box.
                    RemoveSelectedText(tb);
                    if (!String.IsNullOrEmpty(tb.Text))
                    {
                        string txt = tb.Text.TrimEnd('_');
                        if (tb.CaretIndex >= txt.Length || tb.SelectionEnd >= txt.Length || tb.SelectionStart >= txt.Length)
                        {
                            // Moves the caret back to the end of the entered text so the new digit
                            // follows it.
                            tb.CaretIndex = txt.Length;
                        }
                    }
                }
            }
        }
    }
}
