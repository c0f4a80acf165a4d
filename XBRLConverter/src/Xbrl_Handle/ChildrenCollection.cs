using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaxonomyReaderApp;
namespace XBRLConverter.Xbrl_Handle
{
    /// <summary>
    /// Коллекция дочерних элементов
    /// </summary>
    public class ChildrenCollection : ObservableCollection<TreeViewItem>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ChildrenCollection() : base() { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="items">Коллекция дочерних элементов</param>
        public ChildrenCollection(IEnumerable<TreeViewItem> items) : base(items) { }

        /// <summary>
        /// NumberInTree becomes the 0-based position at append time. Because this hides rather than
        /// overrides Add, calls through a base-type reference or Insert don't set it.
        /// </summary>
        public new void Add(TreeViewItem item) 
        {
            item.NumberInTree = Count;
            base.Add(item); 
        }
    }
   


}
