/*
 * Code-behind for a user control that only loads its XAML content.
 */
namespace XBRLConverter.View
{
    using System.Windows.Controls;

    /// <summary>
    /// AddFootNote.xaml 的交互逻辑
    /// </summary>
    public partial class AddFootNote : UserControl
    {
        public AddFootNote()
        {
            InitializeComponent();
        }
    }
}
