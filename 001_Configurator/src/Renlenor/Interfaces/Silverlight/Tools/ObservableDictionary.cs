/*
 * Wraps a private Dictionary and raises CollectionChanged after each add, remove or clear that
 * actually changes it, while reads go straight to the inner dictionary. Add and Remove report the
 * affected key-value pair, and Clear reports a Reset. No public member writes to the dictionary
 * except Add, Remove and Clear, so every change through this class notifies observers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Configurator.Interfaces;

namespace Renlenor.Interfaces.Silverlight.Tools
{
  /// <summary>
  /// Словарь, извещающий о добавлении и удалении пар
  /// </summary>
  public class ObservableDictionary<TKey, TValue> : IReadonlyDictionary<TKey, TValue>
  {
    private readonly Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public void Add(TKey key, TValue value)
    {
      // Dictionary.Add throws on a duplicate key before the event line, so a rejected pair raises
      // no event.
      _dict.Add(key, value);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
    }

    public bool Remove(TKey key)
    {
      TValue value;
      // A missing key returns false with no event; the value is fetched first so the Remove
      // notification can carry the removed pair.
      if (!_dict.TryGetValue(key, out value))
        return false;
      _dict.Remove(key);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
      return true;
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
      return _dict.TryGetValue(key, out value);
    }

    public void Clear()
    {
      _dict.Clear();
      // Reset carries no items, so handlers have to re-read the whole dictionary.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public ICollection<TValue> Values { get { return _dict.Values; } }

    public int Count { get { return _dict.Count; } }

    public TValue this[TKey key] { get { return _dict[key]; } }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
      return _dict.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      // Copying the delegate to a local keeps the null check and the call on the same handler list
      // even if a handler unsubscribes in between.
      var handler = CollectionChanged;
      if (handler != null)
        handler(this, e);
    }
  }
}
