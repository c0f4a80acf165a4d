/*
 * Avalonia user control that loads its XAML layout and keeps a reference to the DataGrid named
 * PeriodCompareGridView.
 */
using XbrlConverter.App.Model.PeriodCompare;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs;

public class PeriodCompareLogControl : UserControl
{
    internal DataGrid PeriodCompareGridView;

    public PeriodCompareLogControl()
    {
        InitializeComponent();
    }
    /// <summary>
    /// With loadXaml false the XAML load is skipped, but the grid lookup still runs; it yields null
    /// when no name scope is found.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        PeriodCompareGridView = this.FindNameScope()?.Find<DataGrid>("PeriodCompareGridView");
    }
}
