using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using XBRLConverter.Infrastructure;

namespace XBRLConverter.ViewModel
{
    public static class RadTreeListViewExtensions
    {
        #region Public Methods

        /// <summary>
        /// Walks items pairwise: each target items[k] is expanded relative to items[k+1], and the
        /// next pair starts only after the previous target is selected. With fewer than two items
        /// there is no pair, so nothing happens.
        /// </summary>
        public static void ExpandItemIntoView(this RadTreeListView treeListView, List<TaxonomyReaderApp.TreeViewItem> items)
        {
            if (items.Count < 2)
                return;

            //первые две строки открываем малой кровью
            ExpandItemIntoView(treeListView, items[0], items[1], items, 0);
        }

        /// <summary>
        /// A null items list means no further pair is processed after this one target is selected.
        /// </summary>
        public static void ExpandItemIntoView(this RadTreeListView treeListView, TaxonomyReaderApp.TreeViewItem item, TaxonomyReaderApp.TreeViewItem currentItem)
        {
            ExpandItemIntoView(treeListView, item, currentItem, null, 0);
        }

        /// <summary>
        /// Uses the variant that unfolds every collapsed ancestor instead of comparing root paths.
        /// </summary>
        public static void ExpandItemIntoViewForSearch(this RadTreeListView treeListView, TaxonomyReaderApp.TreeViewItem item, TaxonomyReaderApp.TreeViewItem currentItem)
        {
            ExpandItemIntoView(treeListView, item);
        }

        /// <summary>
        /// Only the part of item's root path that differs from currentItem's root path gets
        /// expanded.
        /// </summary>
        public static void ExpandItemIntoView(this RadTreeListView treeListView, TaxonomyReaderApp.TreeViewItem item, TaxonomyReaderApp.TreeViewItem currentItem, List<TaxonomyReaderApp.TreeViewItem> items, int indexInItems)
        {
            var columns = new List<object> { item };

            var itemParent = item;
            while (itemParent.Parent != null)
            {
                columns.Insert(0, itemParent.Parent);
                itemParent = itemParent.Parent;
            }



            var currentColumns = new List<object> { currentItem };
            // currentItem may be null; then this list is [null], nothing matches, and i stays 0.
            while (currentItem?.Parent != null)
            {
                currentColumns.Insert(0, currentItem.Parent);
                currentItem = currentItem.Parent;
            }

            //в этом списке будут находиться элементы (объекты типа TaxonomyReaderApp.TreeViewItem), которые соответствуют элементу, а также его родителям.
            int i = 0;
            // Both lists hold object, so this is a reference comparison.
            while (i < columns.Count && i < currentColumns.Count && columns[i] == currentColumns[i])
                i++;//пропускаем одинаковые

            int j = 1;
            //чтобы не скроллить из-за того, что скроллим на раскрытую строку, а она уже раскрыта
            if (i > 0 && ((TaxonomyReaderApp.TreeViewItem)columns[i-j]).IsExpanded)
                j = 0;

            // Example: item path [A,B,C,D] and current path [A,B,X] give i = 2, so the range is
            // [B,C,D], or [C,D] if B is already expanded. If item lies on current's path and the
            // last shared row is expanded, the range is empty.
            columns = columns.GetRange(i > 0 ? i - j : i, columns.Count - (i > 0 ? i - j : i));//определили какие элементы нужно раскрыть или проскроллить

            // With nothing left to expand, the row is only scrolled to and selected.
            if (columns.Count > 0)
                ExpandAndScrollRecursive(treeListView, columns.FirstOrDefault(), columns, items, indexInItems); //Рекурсивный вход в функцию раскрытия
            else
                treeListView.ScrollIntoViewAsync(item, f => ((MainViewModel)treeListView.DataContext).CurrentTreeViewItem = item, () => { });
        }


        #region Основное раскрытие (НЕ для начала обучения)

        public static void ExpandItemIntoView(this RadTreeListView treeListView, TaxonomyReaderApp.TreeViewItem item)
        {
            //блокируем некоторые обновления в IsCurrentChanged
            ((MainViewModel)treeListView.DataContext).IsProgrammExpand = true;


            //Раскрываем все родительские элементы
            List<TaxonomyReaderApp.TreeViewItem> foldedItems = new List<TaxonomyReaderApp.TreeViewItem>();

            var parentItem = item.Parent;
            // The loop stops at the nearest expanded ancestor. Insert(0) keeps the outermost row
            // first, so each row is unfolded after its parent.
            while (parentItem != null && !parentItem.IsExpanded)
            {
                foldedItems.Insert(0, parentItem);
                parentItem = parentItem.Parent;
            }

            //раскрываем
            foreach (var actualItem in foldedItems)
            {
                // The model flag and the control are both set so they agree.
                actualItem.IsExpanded = true;//раскрыли
                treeListView.ExpandHierarchyItem(actualItem, true);
                //раскрываем элемент, чтобы произошло перепозиционирование с последующей подсветкой перед задокументированным элементом
                ((MainViewModel)treeListView.DataContext).CurrentTreeViewItem = null;
                ((MainViewModel)treeListView.DataContext).CurrentTreeViewItem = actualItem;
            }
            //разрешаем обработку выбора строки в IsCurrentChanged
            ((MainViewModel)treeListView.DataContext).IsProgrammExpand = false;


            //Перевыбираем нужный элемент
            ((MainViewModel)treeListView.DataContext).CurrentTreeViewItem = null;
            ((MainViewModel)treeListView.DataContext).CurrentTreeViewItem = item;

            //Подсвечиваем его и позиционируем для корректного отображения
            treeListView.ScrollIntoViewAsync(item, f => { });
        }
        #endregion


        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Each step runs in the scroll callback, so a row is expanded only after the previous one
        /// is in view. itemsToExpand is consumed from the front; its last entry is the target and
        /// is selected, not expanded.
        /// </summary>
        private static void ExpandAndScrollRecursive(RadTreeListView treeListView, object item, IList<object> itemsToExpand, List<TaxonomyReaderApp.TreeViewItem> items, int indexInItems)
        {
            if (item == null)
                return;

            //при следующем отображении уже элемента вниз, присваивается он
            treeListView.ScrollIntoViewAsync(item, delegate (FrameworkElement f)
            {
                if (item == itemsToExpand.Last())
                {
                    //после позиционирования, выделяем последний элемент, чтобы он подсветился
                    ((MainViewModel)treeListView.DataContext).CurrentTreeViewItem = (TaxonomyReaderApp.TreeViewItem)item;
                    var ooo = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
                    if (ooo != null)
                        ooo.FocusedElement = null;

                    // This moves to the next pair while one remains after it; with Count = 3 it
                    // runs once, for items[1] and items[2].
                    if (items != null && indexInItems + 1 < items.Count - 1)
                    {
                        indexInItems++;
                        ExpandItemIntoView(treeListView, items[indexInItems], items[indexInItems + 1], items, indexInItems);
                    }

                    return;
                }

                //пока элемент не последний в списке, раскрываем его и повторяем алгоритм для следующего элемента в списке
                treeListView.ExpandHierarchyItem(item);
                // item is always the first entry here, so this removes the front.
                itemsToExpand.Remove(item);
                ExpandAndScrollRecursive(treeListView, itemsToExpand.FirstOrDefault(), itemsToExpand,
                    items, indexInItems);
            }, () => { });
        }

        #endregion Private Methods
    }
}
