namespace XbrlConverter.App.UIDialogs.PackageFileDlg;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

/// <summary>
/// Окно выбора файлов для добавления в пакет.
/// </summary>
public class PackageFileControl : Window
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PackageFileControl"/> class.
    /// </summary>
    public PackageFileControl()
    {
        // Loads the markup into this window; without it the window shows no list, description box
        // or buttons. Bindings there are not compiled and resolve at runtime against the
        // DataContext.
        this.InitializeComponent();
    }

    /// <summary>
    /// Инициализация элементов управления окна.
    /// </summary>
    /// <param name="loadXaml">Начальная загрузка контроллера.</param>
    /// <param name="attachDevTools">Подключить инструментарий для разработчика.</param>
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
