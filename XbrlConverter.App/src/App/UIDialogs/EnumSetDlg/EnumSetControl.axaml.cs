/*
 * Avalonia window whose constructor only loads its compiled XAML layout through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.EnumSetDlg;

public partial class EnumSetControl : Window
{
    public EnumSetControl()
    {
        InitializeComponent();
    }
}
