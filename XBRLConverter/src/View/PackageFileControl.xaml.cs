/*
 * Code-behind that loads the control's XAML and sets the supplied package-files view model as the
 * data context its bindings resolve against.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using XBRLConverter.Messages;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for PackageFileControl.xaml
    /// </summary>
    public partial class PackageFileControl : UserControl
    {
        public PackageFileControl(PackageFilesControlViewModel mainVm)
        {
            InitializeComponent();
            DataContext = mainVm;
        }
    }
}
