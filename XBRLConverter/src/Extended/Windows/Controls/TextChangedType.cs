/*
 * Lists the kinds of text change and declares a handler delegate that receives
 * PreviewTextChangedEventArgs.
 */
namespace Extended.Windows.Controls
{
    public enum TextChangedType
    {
        Assign,
        Delete,
        Insert,
        Replace,
        Undo,
        Redo,
    }

    public delegate void PreviewTextChangedEventHandler(object sender, PreviewTextChangedEventArgs e);
}
