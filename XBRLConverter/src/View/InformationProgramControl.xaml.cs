/*
 * Code-behind that loads the control's XAML and sets the supplied view model as its data context;
 * it holds no other logic.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// InformationProgramControl.xaml 的交互逻辑
    /// </summary>
    public partial class InformationProgramControl : UserControl
    {
        public InformationProgramControl(InformationProgramControlViewModel mainVm)
        {
            InitializeComponent();
            DataContext = mainVm;
        }
    }
}
