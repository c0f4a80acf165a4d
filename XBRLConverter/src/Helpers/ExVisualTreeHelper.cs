using System.Windows;
using System.Windows.Media;

namespace XBRLConverter.Helpers
{
    /// <summary>
    /// The sender itself is never returned, only an ancestor. The result is null once the root is
    /// passed without a match.
    /// </summary>
    public static class ExVisualTreeHelper
    {
        /// <summary>
        /// Поиск родителя по типу
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sender"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(DependencyObject sender) where T : DependencyObject
        {
            if (sender == null)
            {
                return null;
            }

            if (VisualTreeHelper.GetParent(sender) is T) // Если уже является таким как надо
            {
                return VisualTreeHelper.GetParent(sender) as T;
            }
            else // Лезем далее, если нет такого. Рекурсивый поиск.
            {
                var parent = VisualTreeHelper.GetParent(sender); // определяем родителя

                return FindVisualParent<T>(parent); // Вот и рекурсия .. 
            }
        }
    }
}
