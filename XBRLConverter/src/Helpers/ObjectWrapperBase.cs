/*
 * Observable base for view-model wrappers whose model object is fixed at construction.
 */
using GalaSoft.MvvmLight;

namespace XBRLConverter.Helpers
{
    public class ObjectWrapperBase<TModel> : ObservableObject
    {
        public ObjectWrapperBase(TModel model)
        {
            this.Model = model;
        }

        public TModel Model { get; private set; }
    }
}
