using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace XbrlConverter.Model
{
    /// <summary>
    /// View models over a list of models: adding, removing or replacing a view model does the same
    /// to its model in the source list.
    /// </summary>
    public class SyncCollection<TViewModel, TModel> : ObservableCollection<TViewModel>
    {
        private readonly IList<TModel> _source;
        private readonly Func<TViewModel, TModel> _toModel;

        public SyncCollection(IList<TModel> source, Func<TModel, TViewModel> toViewModel, Func<TViewModel, TModel> toModel)
            : base(source.Select(toViewModel).ToList())
        {
            _source = source;
            _toModel = toModel;
        }

        protected override void InsertItem(int index, TViewModel item)
        {
            _source.Insert(index, _toModel(item));
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _source.RemoveAt(index);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, TViewModel item)
        {
            _source[index] = _toModel(item);
            base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            TModel model = _source[oldIndex];
            _source.RemoveAt(oldIndex);
            _source.Insert(newIndex, model);
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            _source.Clear();
            base.ClearItems();
        }
    }
}
