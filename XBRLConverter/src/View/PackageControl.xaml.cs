/*
 * Code-behind that binds a package view model and, once the tree view has loaded, expands every
 * node unless the package is new.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for PackageControl.xaml
    /// </summary>
    public partial class PackageControl 
    {
        public PackageControl(PackageControlViewModel mainVm)
        {
            InitializeComponent();
            DataContext = mainVm;
        }

        private void RadTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null for any other data context type, and then the tree stays
            // collapsed.
            var dataContext = DataContext as PackageControlViewModel;
            if (dataContext != null)
                if(!dataContext.IsNew)
                    treeView.ExpandAll();
        }
    }
}
