/*
 * Read-only keyed collection with change notifications: lookup by key, a count and its values, but
 * no members to add or remove.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Configurator.Interfaces
{
  public interface IReadonlyDictionary<TKey, TValue>
    : INotifyCollectionChanged, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable
  {
    ICollection<TValue> Values { get; }
    int Count { get; }
    TValue this[TKey key] { get; }
  }
}
