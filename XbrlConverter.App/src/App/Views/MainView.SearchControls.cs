/*
 * Builds the main view's search area: a grid holding one tree search control and one table search
 * control. Each control takes its view model from a property of the element named MainViewControl.
 * Each is shown or hidden by a flag on the DataContext of the enclosing MainView. Each is named
 * and registered in the given name scope so other code can look it up by name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Avalonia.Controls;
using Dock.Model;
using Dock.Model.Controls;
using XbrlConverter.App.Converters;
using XbrlConverter.App.UIDialogs;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {

        // Grid holding the tree and table search panels; each is shown only while its area is active.
        private static Avalonia.Controls.Grid BuildSearchControlsGrid(INameScope nameScope)
        {
            // Neither control gets a row or column, so both sit in the grid's first cell and
            // overlap, and their visibility bindings decide what is seen.
            var grid = new Grid();

            grid.Children.Add(CreateSearchControl(
                nameScope,
                "TreeSearchControl",
                "#MainViewControl.DataContext.TreeSearchControlVM",
                "DataContext.TreeIsActive"));

            grid.Children.Add(CreateSearchControl(
                nameScope,
                "TableSearchControl",
                "#MainViewControl.DataContext.TableSearchControlVM",
                "DataContext.TableIsActive"));

            return grid;
        }

        /// <summary>
        /// Returns a control whose DataContext and visibility come only from bindings, so its view
        /// model is assigned when those bindings resolve and not here.
        /// </summary>
        private static SearchControl CreateSearchControl(INameScope nameScope, string name, string dataContextPath, string isVisiblePath)
        {
            var searchControl = new SearchControl();

            // The leading "#" resolves the path from the element named MainViewControl, not from
            // this control's own DataContext; it is found in the panel's name scope.
            searchControl.Bind(StyledElement.DataContextProperty, new Binding(dataContextPath) { NameScope = new WeakReference<INameScope>(nameScope) });
            searchControl.Name = name;
            // When nameScope is null, registration is skipped and the control can't be found by
            // name.
            nameScope?.Register(name, searchControl);

            // This path starts at the nearest MainView ancestor, so it resolves only after the
            // control is attached beneath one; for example "DataContext.TreeIsActive" reads
            // TreeIsActive from that view's DataContext.
            searchControl.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(MainView)
                }
            });

            return searchControl;
        }
    }
}
