/*
 * A window abstraction and a factory that returns one for each generic type argument.
 */
using System.Windows;

namespace XBRLConverter.Services
{
    public interface IUIWindow
    {
        Window Window { get; }

        bool? ShowDialog();
    }

    public interface IUIWindowFactory
    {
        IUIWindow GetWindow<T>();
    }

}
