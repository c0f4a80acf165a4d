/*
 * Avalonia window that loads its XAML and then finds the element named "treeView" for code access.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.OpenDimensionsDlg
{
    public class OpenDimensionsControl : Window
    {
        internal TreeView treeView;
        public OpenDimensionsControl()
        {
            this.InitializeComponent();
        }
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            treeView = this.FindNameScope()?.Find<TreeView>("treeView");
        }
    }
}
