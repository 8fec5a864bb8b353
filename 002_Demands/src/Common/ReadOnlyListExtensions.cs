/*
 * Gives read-only lists an IndexOf that returns the first matching position, or -1 when the item
 * is absent.
 */
using System.Collections.Generic;

namespace Demands.Common;

public static class ReadOnlyListExtensions
{
    public static int IndexOf<T>(this IReadOnlyList<T> self, T item)
    {
        if (self is List<T> listClass)
            return listClass.IndexOf(item);
        for (var i = 0; i < self.Count; i++)
            if (Equals(self[i], item))
                return i;
        return -1;
    }
}
