/*
 * Code-behind for the add-unit dialog view; its DataContext is the ListUnitsViewModel instance
 * passed in, so choices made here land on that object.
 */
using System.Windows;
using System.Windows.Controls;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for AddUnitInList.xaml
    /// </summary>
    public partial class AddUnitInList : UserControl
    {
        public AddUnitInList(ListUnitsViewModel data)
        {
            this.InitializeComponent();

            this.DataContext = data;
        }
    }
}
