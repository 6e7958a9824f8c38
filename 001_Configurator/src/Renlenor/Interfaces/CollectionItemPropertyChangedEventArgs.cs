/*
 * Event data that pairs a collection item with the name of its changed property; both are set in
 * the constructor and cannot be set from outside.
 */
using System;

namespace Renlenor.Interfaces
{
  public class CollectionItemPropertyChangedEventArgs<T> : EventArgs
  {
    public CollectionItemPropertyChangedEventArgs(T item, string propertyName)
    {
      CollectionItem = item;
      PropertyName = propertyName;
    }

    public T CollectionItem { get; private set; }

    public string PropertyName { get; private set; }
  }
}
