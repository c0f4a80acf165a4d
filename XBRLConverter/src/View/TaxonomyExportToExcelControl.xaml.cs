using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using XBRLConverter.Helpers;
using XBRLConverter.Common;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
	/// <summary>
	/// Логика взаимодействия для TaxonomyExportToExcelControl.xaml
	/// </summary>
	public partial class TaxonomyExportToExcelControl : UserControl
	{
		public TaxonomyExportToExcelControl(TaxonomyExportToExcelControlViewModel viewModel)
		{
			InitializeComponent();
			this.DataContext = viewModel;
			// The parent window can be found only after the control is in the visual tree, so the
			// lookup waits for Loaded.
			this.Loaded += TaxonomyExportToExcelControl_Loaded;
		}

		private void TaxonomyExportToExcelControl_Loaded(object sender, RoutedEventArgs e)
		{
			//Подписываемся на событие закрытия родительского окна
			var parentObj = ExVisualTreeHelper.FindVisualParent<WindowWithButtonHelp>(this);
			// If the host is not a WindowWithButtonHelp, there is no subscription and the grid
			// behaviors are not detached on close.
			if (parentObj != null)
			{
				var parentWindow = parentObj as WindowWithButtonHelp;
				if (parentWindow != null)
					parentWindow.Closed += parentWindow_Closed;
			}
		}

		/// <summary>
		/// This constructor sets no DataContext, so it must be inherited or set by the host.
		/// </summary>
		public TaxonomyExportToExcelControl()
		{
			InitializeComponent();
			this.Loaded += TaxonomyExportToExcelControl_Loaded;
		}

		#region Клиентские обработчики событий
		/// <summary>
		/// Обработчик события открытия подсказки для TextBox для хидера.
		/// Подсказка появляется только в тех случаях, когда текст записан в хидер.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBox_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			string value = ((FrameworkElement)sender).ToolTip.ToString();
			// Setting Handled to true suppresses the tooltip when its text is empty or whitespace.
			e.Handled = String.IsNullOrWhiteSpace(value);
		}
		#endregion

		/// <summary>
		/// Обработчик события закрытия родительского окна.
		/// Дтачим всех слушателей и отписываемся от события родительского окна.
		/// </summary>
		private void parentWindow_Closed(object sender, EventArgs e)
		{
			//Дтачим всех слушателей
			foreach (var behavior in System.Windows.Interactivity.Interaction.GetBehaviors(this.exportRolesGrid))
			{
				// The grid's behaviors are detached when the window closes.
				behavior.Detach();
			}
			//Отписываемся от событий родительского окна
			var parentWindow = sender as WindowWithButtonHelp;
			// Unsubscribing keeps the window from holding a reference to this control after it
			// closes.
			if (parentWindow != null)
				parentWindow.Closed -= parentWindow_Closed;
		}
	}
}
