/*
 * Builds the value editing cell for the main view's rows and pushes edits back into the model.
 * Four editors are stacked in one Grid: a plain text box, a text box for values shown with group
 * separators, an enum combo box and a date picker. Each editor's visibility and focusability are
 * bound to a flag on the row, so the row's data decides which editor is shown. Edits travel
 * through two-way bindings. The text boxes' key, lost-focus and text-changed handlers then commit
 * the edit by running the view model's EditModelValueCommand with a null parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.XbrlCsv;

namespace XbrlConverter.App.Views;

/// <summary>
/// 主视图 View
/// </summary>
public partial class MainView : UserControl
{
    /// <summary>
    /// 子属性类型编辑文本框鼠标失去焦点事件句柄 (Eidt*, Note:添加和删除命令需要的属性值是模型数据)
    /// </summary>
    private void EditControlLostFocus(object? sender, RoutedEventArgs? e)
    {
        // The handler can fire before a view model is attached; in that case nothing is committed.
        if (null == this.ViewModel)
        {
            return;
        }
        
        this.ViewModel.EditModelValueCommand.Execute(null);
    }

    /// <summary>
    /// 子属性类型编辑文本框键盘事件句柄 (Eidt*, Note:添加和删除命令需要的属性值是模型数据)
    /// </summary>
    private void EditControlKeyDown(object? sender, KeyEventArgs e)
    {
        if (e is null)
        {
            return;
        }
        
        switch (e.Key)
        {
            // Enter commits the edited value without waiting for focus to leave the box.
            case Key.Enter:
                // 编辑控件的值更新到模型 
                this.ViewModel!.EditModelValueCommand.Execute(null);
                break;
            // Backspace also commits on every press, so deleted characters reach the model at
            // once.
            case Key.Back:
                this.ViewModel!.EditModelValueCommand.Execute(null);
                break;
        }
    }

    /// <summary>
    /// 编辑控件内容改变 (配合资源的更新轮询功能)
    /// Note: 针对例如下列情况
    /// 1. 切换显示日期格式
    /// 2. 注册机构的连续上下选中
    /// 3. 最后输入包含自动补全的场合
    /// 没有失去焦点情况下，应该把Id控件的值传到编辑控件
    /// </summary>
    /// <param name="sender">事件源</param>
    /// <param name="e">事件参数</param>
    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (null == sender)
        {
            return;
        }

        // The cast assumes a TextBox sender; in this file only the separator text box subscribes.
        TextBox editeControl = (TextBox)sender;
        // A text change while unfocused came from the bound UiEditValue rather than from typing,
        // so it is committed here. Typed changes are committed by Enter, Backspace or loss of
        // focus instead.
        if (!editeControl.IsFocused)
        {
            this.ViewModel!.EditModelValueCommand.Execute(null);
        }
    }

    /// <summary>
    /// 子属性值编辑单元格 (文本框、带千位分隔符的文本框、下拉框、日期选择)
    /// </summary>
    /// <returns>单元格内容</returns>
    private Control BuildValueEditCell()
    {
        var cellGrid = new Grid();

        // 普通文本框
        var textBox = new TextBox();
        textBox.KeyDown += this.EditControlKeyDown;
        textBox.LostFocus += this.EditControlLostFocus;
        // Focusable is bound to the same flag as IsVisible, which keeps hidden editors from taking
        // keyboard focus. Each binding path resolves against the row's DataContext.
        textBox.Bind(InputElement.FocusableProperty, new Binding("IsTextBox"));
        textBox.Bind(Visual.IsVisibleProperty, new Binding("IsTextBox"));
        textBox.Bind(TextBox.TextProperty, new Binding("UiValue") { Mode = BindingMode.TwoWay });
        textBox.Bind(TextBox.TextAlignmentProperty, new Binding("TextAlignment"));
        textBox.VerticalContentAlignment = VerticalAlignment.Center;
        // Only the plain text box accepts line breaks; the separator box does not set this.
        textBox.AcceptsReturn = true;
        textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        textBox.VerticalAlignment = VerticalAlignment.Stretch;
        cellGrid.Children.Add(textBox);

        // 带千位分隔符的文本框
        var separatorTextBox = new TextBox();
        separatorTextBox.KeyDown += this.EditControlKeyDown;
        separatorTextBox.LostFocus += this.EditControlLostFocus;
        separatorTextBox.Bind(InputElement.FocusableProperty, new Binding("IsTextBoxWithGroupNumberSeparators"));
        separatorTextBox.Bind(Visual.IsVisibleProperty, new Binding("IsTextBoxWithGroupNumberSeparators"));
        // This box edits UiEditValue rather than UiValue, and it is the only editor that handles
        // TextChanged.
        separatorTextBox.Bind(TextBox.TextProperty, new Binding("UiEditValue") { Mode = BindingMode.TwoWay });
        separatorTextBox.TextChanged += this.OnTextChanged;
        separatorTextBox.Bind(TextBox.TextAlignmentProperty, new Binding("TextAlignment"));
        separatorTextBox.VerticalContentAlignment = VerticalAlignment.Center;
        separatorTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        separatorTextBox.VerticalAlignment = VerticalAlignment.Stretch;
        cellGrid.Children.Add(separatorTextBox);

        // 枚举下拉框
        var comboBox = new ComboBox();
        comboBox.Bind(InputElement.FocusableProperty, new Binding("IsComboBox"));
        comboBox.Bind(Visual.IsVisibleProperty, new Binding("IsComboBox"));
        comboBox.Bind(ComboBox.SelectedItemProperty, new Binding("EnumItem"));
        comboBox.Bind(ComboBox.ItemsSourceProperty, new Binding("EnumItems"));
        // Each enum item is displayed by its Label, while SelectedItem holds the item object
        // itself.
        comboBox.DisplayMemberBinding = new Binding("Label");
        comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        comboBox.VerticalAlignment = VerticalAlignment.Stretch;
        cellGrid.Children.Add(comboBox);

        // 日期选择
        var datePicker = new CalendarDatePicker();
        datePicker.Bind(InputElement.FocusableProperty, new Binding("IsDatePicker"));
        datePicker.Bind(Visual.IsVisibleProperty, new Binding("IsDatePicker"));
        // SelectedDate is a date, but UiDateEditValue is bound through the StringToDateConverter
        // resource, which is looked up from this control's resources.
        datePicker.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("UiDateEditValue")
        {
            Mode = BindingMode.TwoWay,
            Converter = (IValueConverter?)this.FindResource("StringToDateConverter"),
        });
        datePicker.Watermark = "ГГГГ-ММ-ДД";
        datePicker.SelectedDateFormat = CalendarDatePickerFormat.Custom;
        // With the Custom format, dates appear as a four-digit year, then a two-digit month and a
        // two-digit day, joined by hyphens.
        datePicker.CustomDateFormatString = "yyyy-MM-dd";
        datePicker.Bind(ToolTip.TipProperty, new Binding("ToolTip"));
        datePicker.HorizontalAlignment = HorizontalAlignment.Stretch;
        datePicker.VerticalAlignment = VerticalAlignment.Stretch;
        cellGrid.Children.Add(datePicker);

        // All four editors share the grid's single cell and overlap, so the visibility bindings
        // decide which one the user sees.
        return cellGrid;
    }

    /// <summary>
    /// Id 显示单元格
    /// </summary>
    /// <returns>单元格内容</returns>
    private Control BuildIdCell()
    {
        // The Id cell is read-only: a text block bound one way to the row's Id.
        var idTextBlock = new TextBlock();
        idTextBlock.Bind(TextBlock.TextProperty, new Binding("Id"));
        return idTextBlock;
    }
}
