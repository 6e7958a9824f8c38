/*
 * Generic event and handler for property changes on items in a collection, with a typed argument.
 */
namespace Renlenor.Interfaces
{
  public delegate void CollectionItemPropertyChangedHandler<T>(object Sender, CollectionItemPropertyChangedEventArgs<T> args);
  public interface ICollectionItemPropertyChanged<T>
  {
    event CollectionItemPropertyChangedHandler<T> CollectionItemPropertyChanged;
  }
}
