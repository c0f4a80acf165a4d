namespace XbrlConverter.App.Views {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Input;
    using Avalonia.Layout;

    public partial class MainView {

        private Grid BuildFactValueEditor() {
            Grid grid = new Grid();

            TextBox textBox = new TextBox();
            textBox.KeyDown += EditControlKeyDown;
            textBox.LostFocus += EditControlLostFocus;
            textBox.Bind(InputElement.FocusableProperty, new Binding("IsTextBox"));
            textBox.Bind(Visual.IsVisibleProperty, new Binding("IsTextBox"));
            textBox.Bind(TextBox.TextProperty, new Binding("UiValue") { Mode = BindingMode.TwoWay });
            textBox.Bind(TextBox.TextAlignmentProperty, new Binding("TextAlignment"));
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.AcceptsReturn = true;
            textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            textBox.VerticalAlignment = VerticalAlignment.Stretch;
            grid.Children.Add(textBox);

            TextBox groupedTextBox = new TextBox();
            groupedTextBox.KeyDown += EditControlKeyDown;
            groupedTextBox.LostFocus += EditControlLostFocus;
            groupedTextBox.Bind(InputElement.FocusableProperty, new Binding("IsTextBoxWithGroupNumberSeparators"));
            groupedTextBox.Bind(Visual.IsVisibleProperty, new Binding("IsTextBoxWithGroupNumberSeparators"));
            groupedTextBox.Bind(TextBox.TextProperty, new Binding("UiEditValue") { Mode = BindingMode.TwoWay });
            groupedTextBox.TextChanged += OnTextChanged;
            groupedTextBox.Bind(TextBox.TextAlignmentProperty, new Binding("TextAlignment"));
            groupedTextBox.VerticalContentAlignment = VerticalAlignment.Center;
            groupedTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            groupedTextBox.VerticalAlignment = VerticalAlignment.Stretch;
            grid.Children.Add(groupedTextBox);

            ComboBox comboBox = new ComboBox();
            comboBox.Bind(InputElement.FocusableProperty, new Binding("IsComboBox"));
            comboBox.Bind(Visual.IsVisibleProperty, new Binding("IsComboBox"));
            comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("EnumItem"));
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("EnumItems"));
            comboBox.DisplayMemberBinding = new Binding("Label");
            comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            comboBox.VerticalAlignment = VerticalAlignment.Stretch;
            grid.Children.Add(comboBox);

            CalendarDatePicker datePicker = new CalendarDatePicker();
            datePicker.Bind(InputElement.FocusableProperty, new Binding("IsDatePicker"));
            datePicker.Bind(Visual.IsVisibleProperty, new Binding("IsDatePicker"));
            Binding dateBinding = new Binding("UiDateEditValue");
            dateBinding.Mode = BindingMode.TwoWay;
            dateBinding.Converter = (IValueConverter)this.FindResource("StringToDateConverter");
            datePicker.Bind(CalendarDatePicker.SelectedDateProperty, dateBinding);
            datePicker.Watermark = "ГГГГ-ММ-ДД";
            datePicker.SelectedDateFormat = CalendarDatePickerFormat.Custom;
            datePicker.CustomDateFormatString = "yyyy-MM-dd";
            datePicker.Bind(ToolTip.TipProperty, new Binding { Path = "ToolTip" });
            datePicker.HorizontalAlignment = HorizontalAlignment.Stretch;
            datePicker.VerticalAlignment = VerticalAlignment.Stretch;
            grid.Children.Add(datePicker);

            return grid;
        }

        private TextBlock BuildIdTextBlock() {
            TextBlock textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Id"));
            return textBlock;
        }
    }
}
