/*
 * One search hit in the tree: the tree item, and optionally the table cell where the match was
 * found. Once activated, it registers for messages and disposes itself when the search is canceled
 * or the package is cleared. SetCurrent toggles the found-cell highlight on the cell when there is
 * one, otherwise on the tree item. Dispose unregisters, clears the highlight and found-cell
 * markers, and nulls every property, after which SetCurrent does nothing.
 */
using System;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using XbrlConverter.App.Messages;

namespace XbrlConverter.Model.Tree
{
    public class TreeSearchResult : ObservableRecipient, IDisposable, IRecipient<TableSearchCanceledMessage>, IRecipient<PackageSetNullMessage>
    {
        private bool isDisposed;
        private List<TreeItem> path;

        /// <summary>
        /// Built on first read and then cached, so it is not rebuilt after Item changes. It runs
        /// from the top node below the nearest hypercube ancestor down to Item itself, and it is
        /// empty when Item is null or is itself a hypercube. Item must have a hypercube ancestor,
        /// or the walk runs past the root.
        /// </summary>
        public List<TreeItem> Path
        {
            get
            {
                if (path == null)
                {
                    path = new List<TreeItem>();
                    if (Item != null)
                    {
                        List<TreeItem> pp = new List<TreeItem>();
                        for (TreeItem t = Item; !(t is TreeItemHypercube); t = t.Parent)
                        {
                            pp.Add(t);
                        }
                        // The walk collects nodes from Item upward, so they are added in reverse
                        // to get top-down order.
                        for (int ppi = pp.Count - 1; ppi >= 0; ppi--)
                        {
                            path.Add(pp[ppi]);
                        }
                    }
                }
                return path;
            }
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public TreeItem Item { get; set; }
        public ITableCell Value { get; set; }
        public string FoundCellId { get; set; }

        /// <summary>
        /// Runs when the recipient is activated; only after that do the two Receive handlers get
        /// messages.
        /// </summary>
        protected override void OnActivated()
        {
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        public void Receive(TableSearchCanceledMessage message)
        {
            Dispose();
        }

        public void Receive(PackageSetNullMessage message)
        {
            Dispose();
        }

        public void SetCurrent(bool isCurrent)
        {
            if (!isDisposed)
            {
                if (Value != null)
                {
                    Value.IsSelectedFoundCell = isCurrent;
                }
                else
                {
                    // With no cell, the highlight goes on the tree item, so Item must be set.
                    Item.IsSelectedFoundCell = isCurrent;
                }
            }
        }

        public void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
            // The highlight is cleared before isDisposed is set, since SetCurrent ignores calls
            // after disposal; a second Dispose call finds both Value and Item null and changes
            // nothing more.
            SetCurrent(false);
            if (Value != null)
            {
                Value.FoundCellId = null;
            }
            if (Item != null)
            {
                Item.FoundCellId = null;
                Item.FoundCellIdInBranch = false;
            }
            Name = null;
            Id = null;
            Item = null;
            Value = null;
            FoundCellId = null;
            isDisposed = true;
        }
    }
}
