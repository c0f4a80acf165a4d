/*
 * Loss-data selection view bound to the SelectLossDataViewModel given to its only constructor, so
 * a view model must be supplied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using XBRLConverter.ViewModel;
using XBRLConverter.UIDialogs;
using XBRLTaxonomy;

namespace XBRLConverter.View
{
	/// <summary>
	/// Логика взаимодействия для SelectLossData.xaml
	/// </summary>
	public partial class SelectLossData : UserControl
	{
		public SelectLossData(SelectLossDataViewModel _obj)
		{
			InitializeComponent();
            this.DataContext = _obj;
		}


	}
}
