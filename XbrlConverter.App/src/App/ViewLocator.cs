/*
 * Finds the view for a view model by rewriting the view model's full type name.
 */
using HanumanInstitute.MvvmDialogs.Avalonia;

namespace XbrlConverter.App
{
    public class ViewLocator : ViewLocatorBase
    {
        protected override string GetViewName(object viewModel)
        {
            // Order matters: X.ViewModels.AddFootNoteViewModel becomes X.Views.AddFootNote;
            // removing "ViewModel" first would turn "ViewModels" into "s".
            return viewModel.GetType().FullName!
                .Replace("ViewModels", "Views")
                .Replace("MainViewModel", "MainWindow")
                .Replace("ViewModel", "");
        }
    }
}
