/*
 * Makes the selected report cell follow the pointer. Pointer-move events from cell containers
 * hit-test the view's tree data grid and climb to the row under the pointer. If that row's data is
 * a table cell value, it becomes the selected taxonomy report's cell. This happens only while
 * focus is inside the grid and the grid's source is a taxonomy report view model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.VisualTree;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;

namespace XbrlConverter.App.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public MainView()
        {
            XbrlConverter.InitializeComponent.InitMainView(this);
        }

        /// <summary>
        /// Updates the selected cell of the report when the pointer moves over a cell
        /// </summary>
        public void TreeDataGridPointerMoved(object sender, PointerEventArgs e)
        {
            if (this.DataContext is not MainViewModel mainViewModel)
            {
                return;
            }

            if (Content is not TreeDataGrid resulttreeDataGrid)
            {
                return;
            }

            // Hovering alone never moves the selection of an unfocused grid; the pointer is
            // tracked only while focus lies within it.
            if (
                resulttreeDataGrid
                is { FocusManager: not null, DataContext: MainViewModel viewModel }
                && resulttreeDataGrid.FocusManager.IsFocusWithin
            )
            {
                if (resulttreeDataGrid.Source is not TaxonomyReportViewModel)
                {
                    return;
                }

                var pt = e.GetCurrentPoint(resulttreeDataGrid).Position;
                // Hit testing returns the innermost visual at the point, so the row is found by
                // walking up its ancestors.
                var hitTestedControl = resulttreeDataGrid.InputHitTest(pt) as Control;

                var row = hitTestedControl.FindAncestorOfType<TreeDataGridRow>();

                if (row?.DataContext is not ObservableObject dataItem)
                {
                    return;
                }

                if (dataItem is TableCellValue modelCell)
                {
                    // The previously selected cell receives the new one before the property is
                    // reassigned; feedback column visibility is then re-evaluated.
                    mainViewModel.SelectedTaxonomyReport?.SelectedCell?.ReplaceImplForTree(
                        modelCell
                    );
                    mainViewModel.SelectedTaxonomyReport.SelectedCell = modelCell;
                    mainViewModel.Next.CheckForFeedbackColumnVisibility(
                        mainViewModel.Next.ColumnState
                    );
                }
            }
        }
    }
}
