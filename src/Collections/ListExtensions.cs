using System;
using System.Collections.Generic;

namespace TelteRo.Collections
{
  public static class ListExtensions
  {
    public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
    {
      foreach (var item in items)
      {
        list.Add(item);
      }
    }

    /// <summary>
    /// Removes through RemoveAt, from the end, so a list that overrides it sees every removal.
    /// </summary>
    public static void RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
    {
      for (int i = list.Count - 1; i >= 0; --i)
      {
        if (predicate(list[i]))
        {
          list.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Sorts the list in place through its indexer.
    /// </summary>
    public static void Quicksort<T>(this IList<T> list, IComparer<T> comparer)
    {
      Quicksort(list, comparer, 0, list.Count - 1);
    }

    private static void Quicksort<T>(IList<T> list, IComparer<T> comparer, int low, int high)
    {
      while (low < high)
      {
        var pivot = list[low + ((high - low) / 2)];
        int i = low;
        int j = high;
        while (i <= j)
        {
          while (comparer.Compare(list[i], pivot) < 0)
          {
            i++;
          }

          while (comparer.Compare(list[j], pivot) > 0)
          {
            j--;
          }

          if (i <= j)
          {
            var tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
            i++;
            j--;
          }
        }

        // Recurse into the smaller part and loop on the larger one, so the stack stays shallow.
        if (j - low < high - i)
        {
          Quicksort(list, comparer, low, j);
          low = i;
        }
        else
        {
          Quicksort(list, comparer, i, high);
          high = j;
        }
      }
    }
  }
}
