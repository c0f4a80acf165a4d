/*
 * Code-behind for the decimals-and-units window: construction loads its XAML markup, then looks up
 * the tab control named RoleModePaneGroup, which stays null when the window has no name scope.
 */
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.App.UIDialogs.DecimalsUnitsDlg;

public class DecimalsUnitsControl : Window
{
    internal Avalonia.Controls.TabControl RoleModePaneGroup;

    public DecimalsUnitsControl()
    {
        InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        RoleModePaneGroup = this.FindNameScope()?.Find<TabControl>("RoleModePaneGroup");
    }
}
