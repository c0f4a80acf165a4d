using XbrlConverter.Instance;

namespace XbrlConverter.App.UIDialogs.SelectItemsDlg
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Markup.Xaml;

    /// <summary>
    /// Окно выбора элементов
    /// </summary>
    public class SelectItemsControl : Window
    {
        /// <summary>
        /// Таблица отмеченных элементов
        /// </summary>
        internal DataGrid SelectItemsGrid;

        /// <summary>
        /// Выбор элементов
        /// </summary>
        public SelectItemsControl()
        {
            // Loads the markup and resolves the grid by name; the grid field stays null if no name
            // scope is found.
            this.InitializeComponent();
        }

        /// <summary>
        /// Загрузка элемента
        /// </summary>
        /// <param name="loadXaml">иначе нужно будет загружать отдельно</param>
        /// <param name="attachDevTools">не используется</param>
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            this.SelectItemsGrid = this.FindNameScope()?.Find<DataGrid>("SelectItemsGrid");
        }
    }
}
