/*
 * Adds DistinctBy, which keeps the first item for each key in source order and returns an empty
 * sequence for a null source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.DAL.Extensions.IEnumerableExtensions
{
  public static class IEnumerableExtensions
  {
    public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> property)
    {
      if (items == null)
        return Enumerable.Empty<T>();
      return items.GroupBy(property).Select(x => x.First());
    }
  }
}
