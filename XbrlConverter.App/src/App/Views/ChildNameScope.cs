using Avalonia.Controls;

namespace XbrlConverter.App.Views
{
    /// <summary>
    /// Name scope of a panel built in code after the view's own scope is complete: the panel registers its
    /// names here, and "#MainViewControl" (the view, from the parent scope) is found here too.
    /// </summary>
    public class ChildNameScope : NameScope
    {
        public ChildNameScope(INameScope parent)
        {
            var view = parent?.Find("MainViewControl");
            if (view != null)
            {
                Register("MainViewControl", view);
            }
        }
    }
}
