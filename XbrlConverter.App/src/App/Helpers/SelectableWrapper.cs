using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace XbrlConverter.App.Helpers
{
  /// <summary>
  /// Checkbox view over membership. Selection lives in the shared collection, so wrappers over the
  /// same value and collection agree.
  /// </summary>
  public class SelectableWrapper<T> : ObservableObject
  {
    ICollection<T> collection;
    bool isEnabled = true;
    /// <summary>
    /// Оболочка для чекбокса
    /// </summary>
    public SelectableWrapper(T value, ICollection<T> collection)
    {
      this.collection = collection;
      this.Value = value;
    }

    /// <summary>
    /// Выбранное значение. При его выборе добавляет Value в переданную коллекцию, а при удалении - удаляет
    /// </summary>
    public bool IsSelected
    {
      // Only the wrapper that was set raises PropertyChanged; others over the same collection are
      // not notified.
      get { return collection.Contains(Value); }
      set
      {
        if (value)
        {
          // Prevents duplicates when the collection is list-like.
          if (!collection.Contains(Value)) collection.Add(Value);
        }
        else { collection.Remove(Value); }

        // Raised on every set, even when the state did not change.
        OnPropertyChanged(nameof(IsSelected));
      }
    }

    /// <summary>
    /// Флаг, доступен ли выбор данного элемента
    /// </summary>
    public bool IsEnabled
    {
      get { return isEnabled; }
      set { isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
    }

    /// <summary>
    /// Выбираемый элемент
    /// </summary>
    public T Value { get; private set; }

    /// <summary>
    /// Equality and hash use only Value, ignoring the collection and IsEnabled.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is SelectableWrapper<T> wrapper &&
             EqualityComparer<T>.Default.Equals(Value, wrapper.Value);
    }

    public override int GetHashCode()
    {
      return System.HashCode.Combine(Value);
    }
  }
}
