using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для TreeSearchControlOld.xaml
    /// </summary>
    public partial class TreeSearchControlOld : UserControl
    {
        public TreeSearchControlOld()
        {
            InitializeComponent();

            // Обрабатываем событие IsVisibleChanged, чтобы установить фокус
            this.IsVisibleChanged += UserControl_IsVisibleChanged;

            // Обрабатываем событие GotFocus, если контрол получает фокус
            this.GotFocus += UserControl_GotFocus;
        }

        // Обработчик события GotFocus
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Устанавливаем фокус на TextBox, когда контрол получает фокус
            TxtFindInTree?.Focus();
        }

        // Обработчик события IsVisibleChanged
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a bool for IsVisibleChanged; focus is moved only when the control
            // becomes visible.
            if ((bool)e.NewValue)
            {
                // Устанавливаем фокус после того, как контрол стал видимым
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(delegate
                {
                    // Deferred to ContextIdle so the text box is focused after layout and
                    // rendering finish, when it can actually take focus.
                    TxtFindInTree.Focus();
                }));
            }
        }
    }
}
