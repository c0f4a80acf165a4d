/*
 * Keeps keyboard focus in the search box: whenever the control gets focus or becomes visible,
 * focus is passed on to TxtFindInTree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// TreeSearchControl.xaml 的交互逻辑
    /// </summary>
    public partial class TreeSearchControl
    {
        public TreeSearchControl()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
            this.GotFocus += UserControl_GotFocus;
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            TxtFindInTree?.Focus();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible triggers refocusing; hiding the control does nothing.
            if ((bool)e.NewValue)
            {
                // Focusing is deferred to ContextIdle priority so it runs after pending layout and
                // rendering; a control that has only just become visible may not yet be able to
                // take focus.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
                {
                    TxtFindInTree.Focus();
                }));
            }
        }
    }
}
