/*
 * Small optional interfaces through which a dialog's content can supply the window title, the
 * size-to-content mode and a minimum, exact or maximum size.
 */
using System.Windows;

namespace XBRLConverter.UIDialogs
{
    public interface IWindowTitle
    {
        string WindowTitle { get; }
    }

    public interface IWindowSizeToContent
    {
        SizeToContent WindowSizeToContent { get; }
    }

    public interface IWindowMinSize
    {
        double WindowMinWidth { get; }
        double WindowMinHeight { get; }
    }

    public interface IWindowExactSize
    {
        double WindowWidth { get; }
        double WindowHeight { get; }
    }
    public interface IWindowMaxSize
    {
        double WindowMaxWidth { get; }
        double WindowMaxHeight { get; }
    }
}
