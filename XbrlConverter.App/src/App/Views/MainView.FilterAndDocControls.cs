/*
 * Builds the filter and document controls in code and links each one's DataContext to a child view
 * model of the DataContext of the element named MainViewControl. Both filter controls share one
 * grid, and each one's visibility follows its own flag on the main view's DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using System;
using XbrlConverter.App.UIDialogs;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        private Control BuildFilterControls(INameScope nameScope)
        {
            // With no rows or columns defined, both filter controls fill the same cell, so which
            // one shows depends only on their IsVisible bindings.
            var grid = new Grid();

            var treeFilterControl = CreateFilterControl(nameScope, "TreeFilterControl", "TreeFilterControlVM", "TreeIsActive");
            grid.Children.Add(treeFilterControl);

            var tableFilterControl = CreateFilterControl(nameScope, "TableFilterControl", "TableFilterControlVM", "TableIsActive");
            grid.Children.Add(tableFilterControl);

            return grid;
        }

        private Control BuildDocControl(INameScope nameScope)
        {
            var docControl = new DocControl();
            docControl.Bind(DataContextProperty, CreateMainViewBinding("DataContext.DocControlVM"));
            docControl.Name = "DocControl";
            // Registering the name makes the control findable by name in the view's name scope.
            nameScope.Register("DocControl", docControl);
            return docControl;
        }

        private FilterControl CreateFilterControl(INameScope nameScope, string name, string viewModelProperty, string activeProperty)
        {
            var filterControl = new FilterControl();
            filterControl.Bind(DataContextProperty, CreateMainViewBinding("DataContext." + viewModelProperty));
            filterControl.Name = name;
            nameScope.Register(name, filterControl);
            filterControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            filterControl.VerticalAlignment = VerticalAlignment.Stretch;
            // Visibility resolves through the nearest MainView ancestor rather than by element
            // name.
            filterControl.Bind(IsVisibleProperty, new Binding("DataContext." + activeProperty)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(MainView)
                }
            });
            return filterControl;
        }

        private Binding CreateMainViewBinding(string path)
        {
            // ElementName lookup needs a name scope, so this view's scope is supplied explicitly
            // and held only weakly.
            return new Binding(path)
            {
                ElementName = "MainViewControl",
                NameScope = new WeakReference<INameScope>(NameScope.GetNameScope(this))
            };
        }
    }
}
