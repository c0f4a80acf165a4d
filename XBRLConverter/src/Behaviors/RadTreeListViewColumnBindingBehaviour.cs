/*
 * Keeps a RadTreeListView's Columns in step with a column collection supplied through the attached
 * Columns property. Setting that property on a RadTreeListView creates a helper instance, which
 * copies the supplied collection into grid.Columns and listens for changes to the supplied
 * collection. Once a change on the bound side has been handled, changes on either side are
 * mirrored. Each mirror step replaces the other list's whole contents, and both handlers are
 * detached during the copy so the copy does not echo back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Telerik.Windows.Controls;

namespace XBRLConverter.Behaviors
{
    public class RadTreeListViewColumnBindingBehaviour
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns", typeof(INotifyCollectionChanged), typeof(RadTreeListViewColumnBindingBehaviour), new PropertyMetadata(OnColumnsPropertyChanged));

        public static void SetColumns(DependencyObject dependencyObject, INotifyCollectionChanged columns)
        {
            dependencyObject.SetValue(ColumnsProperty, columns);
        }

        public static INotifyCollectionChanged GetColumns(DependencyObject dependencyObject)
        {
            return (INotifyCollectionChanged)dependencyObject.GetValue(ColumnsProperty);
        }

        /// <summary>
        /// Runs whenever the attached value changes. A target that is not a RadTreeListView, or a
        /// null new value, does nothing. Each accepted value gets its own helper instance, which
        /// stays reachable through the event handlers it subscribes.
        /// </summary>
        private static void OnColumnsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var grid = dependencyObject as RadTreeListView;
            var columns = e.NewValue as INotifyCollectionChanged;
            if (grid != null && columns != null)
            {
                var helper = new RadTreeListViewColumnBindingBehaviour(grid, columns);
                helper.Attach();
            }
        }

        /// <summary>
        /// These are the grid and collection this helper was created for. The event handlers reread
        /// the current attached value through GetColumns(grid) and do not use the columns field.
        /// </summary>
        readonly RadTreeListView grid = null;
        readonly INotifyCollectionChanged columns = null;

        public RadTreeListViewColumnBindingBehaviour(RadTreeListView grid, INotifyCollectionChanged columns)
        {
            this.grid = grid;
            this.columns = columns;
        }

        /// <summary>
        /// Copies the bound collection into grid.Columns once, then watches only the bound
        /// collection. grid.Columns gets its handler from SubscribeToEvents, which first runs after
        /// the bound collection changes.
        /// </summary>
        private void Attach()
        {
            if (grid != null && columns != null)
            {
                //first transfer the col defs to the columns
                Transfer(GetColumns(grid) as IList, grid.Columns);

                //then observe changes to those col defs

                //if we support notification for changes to th collection, then watch for changes
                columns.CollectionChanged -= ContextColumns_CollectionChanged;
                // Removing the handler first keeps this instance from being subscribed twice to
                // the same collection.
                columns.CollectionChanged += ContextColumns_CollectionChanged;
            }
        }

        /// <summary>
        /// The change details in e are ignored, and the grid's columns are rebuilt in full from the
        /// current attached collection. If that value is not an IList, the cast gives null and
        /// Transfer leaves the grid untouched.
        /// </summary>
        private void ContextColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //unsubscribe from the grids collectionchanged events so we dont invoke a loop
            UnsubscribeFromEvents();

            Transfer(GetColumns(grid) as IList, grid.Columns);

            //resubscribe after updating
            SubscribeToEvents();
        }

        /// <summary>
        /// Works in the reverse direction of the bound-side handler: the attached collection is
        /// rebuilt from grid.Columns, again regardless of which item changed.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Need to update")]
        private void GridColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //unsubscribe from the grids collectionchanged events so we dont invoke a loop
            UnsubscribeFromEvents();

            Transfer(grid.Columns, GetColumns(grid) as IList);

            //resubscribe after updating
            SubscribeToEvents();
        }

        /// <summary>
        /// The bound-side handler goes onto whatever collection the property holds now, read
        /// through GetColumns. So this pairs with UnsubscribeFromEvents only while that value stays
        /// the same.
        /// </summary>
        private void SubscribeToEvents()
        {
            grid.Columns.CollectionChanged += GridColumns_CollectionChanged;

            if (GetColumns(grid) != null)
            {
                GetColumns(grid).CollectionChanged += ContextColumns_CollectionChanged;
            }
        }

        private void UnsubscribeFromEvents()
        {
            grid.Columns.CollectionChanged -= GridColumns_CollectionChanged;

            if (GetColumns(grid) != null)
            {
                GetColumns(grid).CollectionChanged -= ContextColumns_CollectionChanged;
            }
        }

        /// <summary>
        /// Replaces target's contents with source's items in source order. For example, source [A,
        /// B] and target [X] leave target as [A, B]. If either list is null, nothing changes.
        /// Clearing and adding raise target's change notifications, which is why callers
        /// unsubscribe around this call.
        /// </summary>
        public static void Transfer(IList source, IList target)
        {
            if (source == null || target == null)
                return;
            target.Clear();
            foreach (var item in source)
            {
                target.Add(item);
            }
        }        
    }
}
