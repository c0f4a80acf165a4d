/*
 * Searches the item tree of one TreeItemHypercube for a string, either in item labels or in leaf
 * cell values, with exact or partial case-insensitive matching. FindCells starts a fresh result
 * list and walks each top-level child depth-first through CheckItem. CheckItem records hits
 * through AddToRes or AddToResVal. Each hit gets a new GUID written into the item's or cell's
 * FoundCellId, and the same id goes into the result.
 */
using XbrlTaxonomyNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Model.Tree
{
    /// <summary>
    /// Служебный класс для поиска по ячейкам
    /// </summary>
    public class TreeHypercubeSearch
    {

        private TreeItemHypercube hypercube;

        public TreeHypercubeSearch(TreeItemHypercube hypercube)
        {
            this.hypercube = hypercube;
        }

        /// <summary>
        /// Adds one result per item-and-cell pair, and a repeated pair is skipped without touching
        /// its id. A new pair gets a fresh GUID on the cell, and the owning item is flagged through
        /// FoundCellIdInBranch.
        /// </summary>
        private void AddToResVal(TreeItem itm, ITableCell val, List<TreeSearchResult> list)
        {
            if (!list.Where(p => p.Item == itm && p.Value == val).Any())
            {
                val.FoundCellId = Guid.NewGuid().ToString();
                itm.FoundCellIdInBranch = true;
                list.Add(new TreeSearchResult { Name = val.UiValue, Id = val.FoundCellId, Item = itm, Value = val });
            }
        }
        /// <summary>
        /// Works like AddToResVal but for a matched item label: one result per item, with the GUID
        /// stored on the item itself.
        /// </summary>
        private void AddToRes(TreeItem itm, List<TreeSearchResult> list)
        {
            if (!list.Where(p => p.Item == itm).Any())
            {
                itm.FoundCellId = Guid.NewGuid().ToString();
                list.Add(new TreeSearchResult { Name = itm.UiValue, Id = itm.FoundCellId, Item = itm });
            }
        }

        /// <summary>
        /// In All mode every item's label is tested, branches and leaves alike. In Cell mode only
        /// leaf items are examined, and only their values; items with children are just recursed
        /// into.
        /// </summary>
        public void CheckItem(TreeItem item, string searchString,
            CellTypeSearchModeEnum cellTypeSearchMode, SelectionSearchModeEnum selectionSearchMode, List<TreeSearchResult> list)
        {
            if (cellTypeSearchMode == CellTypeSearchModeEnum.All)
            {
                if (selectionSearchMode == SelectionSearchModeEnum.Exact)
                {
                    if (item.Label?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) ?? false)
                    {
                        AddToRes(item, list);
                    }
                }
                else
                if (selectionSearchMode == SelectionSearchModeEnum.Partial)
                {
                    // null?.IndexOf gives null, and null >= 0 is false, so unlabelled items never
                    // match. An empty searchString makes IndexOf return 0, so every labelled item
                    // matches.
                    if (item.Label?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        AddToRes(item, list);
                    }
                }
            }
            if (item.Children.Count > 0)
            {
                foreach (var child in item.Children)
                {
                    CheckItem(child, searchString, cellTypeSearchMode, selectionSearchMode, list);
                }
            }
            else
            {
                if (cellTypeSearchMode == CellTypeSearchModeEnum.Cell)
                {
                    foreach (var val in item.Values)
                    {
                        // Read-only cells and cells with no displayed text are skipped before any
                        // comparison.
                        if (val.Editable && !string.IsNullOrEmpty(val.UiValue))
                        {
                            if (selectionSearchMode == SelectionSearchModeEnum.Exact)
                            {
                                if (val.UiValue?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) ?? false)
                                {
                                    AddToResVal(item, val, list);
                                }
                            }
                            else
                            if (selectionSearchMode == SelectionSearchModeEnum.Partial)
                            {
                                // Example: a partial search for "12" matches a cell showing "5120"
                                // because IndexOf returns 1, while an exact search needs the whole
                                // text to be "12".
                                if (val.UiValue?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    AddToResVal(item, val, list);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Найти ячейки по значениям или Label
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="cellTypeSearchMode"></param>
        /// <param name="selectionSearchMode"></param>
        public List<TreeSearchResult> FindCells(string searchString, CellTypeSearchModeEnum cellTypeSearchMode, SelectionSearchModeEnum selectionSearchMode)
        {
            List<TreeSearchResult> list = new List<TreeSearchResult>();
            // The hypercube node itself is not tested; the walk begins at its direct children.
            foreach (var item in hypercube.Children)
            {
                CheckItem(item, searchString, cellTypeSearchMode, selectionSearchMode, list);
            }
            return list;
        }
    }
}
