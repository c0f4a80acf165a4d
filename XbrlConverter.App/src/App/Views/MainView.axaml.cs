using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using System.ComponentModel;
using XbrlConverter.App.UIDialogs;
using XbrlConverter.Model;

namespace XbrlConverter.App.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            BuildLayout();

            // Tunnel routing lets this view see key presses before the focused child control can
            // handle them.
            this.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        }
        #region data grid

        /// <summary>
        /// Part of the trick to do validation in DataGrid
        /// With help from https://stackoverflow.com/questions/42936673/wpf-datagrid-validation-in-edit-mode
        /// See also http://go.microsoft.com/fwlink/?LinkID=767900
        /// </summary>
        public void DataGrid_CellEditEnding(object source, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditingElement.DataContext is INotifyDataErrorInfo { HasErrors: true })
            {
                // Cancelling keeps the cell in edit mode while its data context reports errors, so
                // invalid input cannot be committed by leaving the cell.
                e.Cancel = true; // don't allow navigation from an editing cell
            }
        }
        #endregion data grid

        #region TreeDataGrid
        /// <summary>
        /// If cell has combo box with multiselect, call edit
        /// </summary>
        private void TreeDataGridDoubleTappedEvent(object? sender, TappedEventArgs e)
        {
            if (sender is TreeDataGrid)
            {
                // Only double-taps whose source is a cell presenter are handled. Taps on other
                // parts of the grid are ignored.
                if ((e.Source is ContentPresenter cp) && (cp.Content is ITableCell tableCell))
                {
                    // Multi-select values are edited through a command rather than in place.
                    if (tableCell.ItemType == TableCellItemTypeEnum.ComboBoxMultySelect)
                    {
                        if (tableCell is TableCellValue)
                        {
                            (tableCell as TableCellValue)?.EditEnum2SetValueCommand.Execute(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Events: https://docs.avaloniaui.net/data/datagrid/events
        /// </summary>
        public void DataGrid_LoadingRow(object source, DataGridRowEventArgs e)
        {
        }
        #endregion TreeDataGrid

        #region Edit box and TextBox value change

        public void EditControlLostFocus(object? sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On ENTER, keep the edit control from navigating away while it has validation errors
        /// </summary>
        public void EditControlKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var editElement = sender as Control;
                if (editElement is not null && DataValidationErrors.GetHasErrors(editElement))
                {
                    // Marking Enter handled stops the grid from moving to the next row while the
                    // control shows validation errors.
                    e.Handled = true; //no navigation
                }
            }
        }


        public void AutoCompleteBoxKeyDown(object source, KeyEventArgs e)
        {
        }
        public void AutoCompleteBoxGotFocus(object source, GotFocusEventArgs e)
        {
        }

        public void AutoCompleteBoxButtonOpenPressed(object source, RoutedEventArgs e)
        {
            if (source is Control c)
            {
                if (c.ParentOfType<AutoCompleteBox>() is AutoCompleteBox ac)
                {
                    if (!ac.IsDropDownOpen)
                    {
                        ac.Focus();
                        // Clearing the text before opening lets the drop-down list all entries
                        // instead of only matches for the current text.
                        ac.Text = string.Empty;
                        ac.IsDropDownOpen = true;
                    }
                    else
                    {
                        // A second press on the button closes an open drop-down.
                        ac.IsDropDownOpen = false;
                    }
                }
            }

        }

        /// <summary>
        /// Popping up text box and it gets focus. If clicked enough to move pointers away, focus set back down elswhere
        /// </summary>
        public void AutoCompleteBoxOnPointerPressed(object source, PointerPressedEventArgs e)
        {
            if (source is AutoCompleteBox tb) 
            { 
                // Focus is moved to the box itself even when the press lands on an inner part of
                // it.
                tb.Focus();
            }
            else if (source is Control c)
            {
                if (c.ParentOfType<AutoCompleteBox>() is AutoCompleteBox ac)
                {
                    ac.Focus();
                }
            }
        }
        #endregion Edit TextBox value change

        /// <summary>
        /// Clicking + selection on multiple rows in dataGrid triggers pointer pressed event to select all rows in selection.
        /// Here with keypress Control or Shift and pointer moved over a not selected cell, a pointer pressed event is raised on that cell
        /// so that previous selection is not lost.
        /// </summary>
        public void TreeDataGridPointerMoved(object? sender, PointerEventArgs e)
        {
            // Only an exact Shift or Control modifier qualifies. Combinations such as
            // Shift+Control are ignored.
            if (e.KeyModifiers == KeyModifiers.Shift || e.KeyModifiers == KeyModifiers.Control)
            {

                if (sender is Control c)
                {
                    // Only a cell that is not yet selected gets a press, so moving across cells
                    // already selected changes nothing.
                    if (c.ParentOfType<TreeDataGridTemplateCell>() is not { IsSelected: false } cell) return;

                    // The synthetic press always carries Shift, so the cell joins the existing
                    // selection instead of replacing it.
                    cell.RaiseEvent(new PointerPressedEventArgs(
                        sender!,
                        e.Pointer,
                        this,
                        e.GetCurrentPoint(this).Position,
                        e.Timestamp,
                        new PointerPointProperties(),
                        KeyModifiers.Shift,
                        1));
                }
            }
        }


        /// <summary>
        /// Tool is updating text with formatting on every key stroke. Need to push back caret.
        /// </summary>
        public void OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            if (sender is TextBox t && t.DataContext is ITableCellValue iTable)
            {
                if (iTable.IsTextBoxWithGroupNumberSeparators)
                {
                    var originalText = t.Text;
                    //workaround problem with offset from formatting while inputing
                    var textWithGroupSeparators = Utility.FormatAsNumberWithGroupSeparators(originalText);
                    // Compare lengths before and after formatting to find how many separator
                    // characters were inserted. A null Text counts as empty.
                    var offsetOnFormatting = textWithGroupSeparators.Length - (originalText ?? string.Empty).Length;
                    t.Text = textWithGroupSeparators;
                    // When formatting removes separators or leaves the length unchanged, the caret
                    // is not moved.
                    if (offsetOnFormatting > 0)
                    {
                        // Setting Text moves the caret, so shift it right by however many
                        // characters formatting added. If four typed characters become five, a
                        // caret at 4 moves to 5 and stays after the digit just typed.
                        t.CaretIndex = t.CaretIndex + t.Text.Length - (originalText ?? string.Empty).Length;
                    }
                }
            }
        }
    }
}
