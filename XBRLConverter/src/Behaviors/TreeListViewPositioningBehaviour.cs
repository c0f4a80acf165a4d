/*
 * Scrolls a RadTreeListView to a search result given as a TreeSearchResult through the attached
 * TreeSearchId property. The result's Path lists tree items from the top level down to the found
 * row. Every item before the last is expanded in turn, each step waiting for the previous
 * asynchronous scroll to finish. When the result has a Value, the view also scrolls to the
 * matching cell's column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using XBRLConverter.Model.Tree;

namespace XBRLConverter.Behaviors
{
    public class TreeListViewPositioningBehaviour
    {
        public static readonly DependencyProperty SearchIdPropery = DependencyProperty.RegisterAttached("TreeSearchId", typeof(TreeSearchResult), typeof(TreeListViewPositioningBehaviour), new PropertyMetadata(OnPropertyChanged));

        public static void SetTreeSearchId(DependencyObject dependencyObject, string searchId)
        {
            dependencyObject.SetValue(SearchIdPropery, searchId);
        }

        public static string GetTreeSearchId(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(SearchIdPropery);
        }

        /// <summary>
        /// A target that is not a RadTreeListView, or a new value that is not a TreeSearchResult,
        /// is ignored.
        /// </summary>
        public static void OnPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var grid = dependencyObject as RadTreeListView;
            var searchId = e.NewValue as TreeSearchResult;
            if (grid != null && searchId != null)
            {
                PositionGrid(grid, searchId);
            }
        }

        /// <summary>
        /// Handles one level per callback: the item is scrolled to, then expanded in the completion
        /// callback and removed from the pending list. The next first item is handled after that,
        /// so deeper rows are only sought once their parent has been expanded.
        /// </summary>
        private static void ExpandAndScrollRecursive(RadTreeListView treeListView, object item, IList<object> itemsToExpand)
        {
            treeListView.ScrollIntoViewAsync(item, f =>
            {
                treeListView.ExpandHierarchyItem(item);
                itemsToExpand.Remove(item);
                ExpandAndScrollRecursive(treeListView, itemsToExpand.FirstOrDefault(), itemsToExpand);
            });
        }

        /// <summary>
        /// A path of one item scrolls to it directly. A longer path hands its first Count - 1 items
        /// to ExpandAndScrollRecursive, so [root, section, row] expands root and then section. An
        /// empty path scrolls nothing. The list is copied so that removing items does not change
        /// searchId.Path.
        /// </summary>
        public static void PositionGrid(RadTreeListView grid, TreeSearchResult searchId)
        {
            if (searchId.Path.Count == 1)
                grid.ScrollIntoView(searchId.Path[0]);
            else if (searchId.Path.Count > 1)
                ExpandAndScrollRecursive(grid, searchId.Path[0], new List<object>(searchId.Path.GetRange(0, searchId.Path.Count - 1)));

            if (searchId.Value != null)
            {
                var row = searchId.Path.LastOrDefault() as TreeItem;
                // Every cell of the last path item whose FoundCellId equals searchId.Id gets a
                // scroll. The grid column index is one more than the value index, so a match at
                // Values[2] scrolls to Columns[3].
                for (int j = 0; row != null && j < row.Values.Length; j++)
                {
                    var cell = row.Values[j];
                    if (cell.FoundCellId == searchId.Id)
                    {
                        grid.ScrollIntoViewAsync(row, grid.Columns[j + 1], null);
                    }
                }
            }
        }
    }
}
