using System.Collections.Generic;

namespace Renlenor.Interfaces.Silverlight.Tools
{
  public static class EnumerableExtension
  {
    /// <summary>
    /// Номер элемента в перечислении, -1 если его нет
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> items, T item)
    {
      var index = 0;
      foreach (var x in items)
      {
        if (EqualityComparer<T>.Default.Equals(x, item))
          return index;
        index++;
      }
      return -1;
    }
  }
}
