/*
 * Observable base holding one model, set only by the constructor and exposed read-only.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace XbrlConverter.App.Helpers
{
  public class ObjectWrapperBase<TModel> : ObservableObject
  {
    public ObjectWrapperBase(TModel model)
    {
      Model = model;
    }

    public TModel Model { get; private set; }

  }
}
