/*
 * Code-behind for the unit list view; its DataContext is the ListUnitsViewModel passed to the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for ListUnits.xaml
    /// </summary>
    public partial class ListUnits : UserControl
    {
        public ListUnits(ListUnitsViewModel data)
        {
            this.InitializeComponent();

            this.DataContext = data;
        }
    }
}
