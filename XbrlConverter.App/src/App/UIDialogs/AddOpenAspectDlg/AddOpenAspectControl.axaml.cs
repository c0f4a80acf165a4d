/*
 * An Avalonia window whose constructor builds its content from the paired XAML markup.
 */
using Avalonia.Controls;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.App.UIDialogs.AddOpenAspectDlg;

public partial class AddOpenAspectControl : Window
{
    #region Constructors

    public AddOpenAspectControl()
    {
        // Loads the XAML layout; without this call the window would show no content.
        InitializeComponent();
    }

    #endregion

}
