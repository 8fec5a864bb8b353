/*
 * Runs an action on each element, walking a List through a span over its storage and any other
 * sequence with foreach.
 */
using System.Runtime.InteropServices;

namespace Solo.Toolbox.Extensions;

internal static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> self, Action<T> action)
    {
        if (self is List<T> list)
        {
            var span = CollectionsMarshal.AsSpan(list);

            for (var i = 0; i < span.Length; i++)
            {
                action(span[i]);
            }

            return;
        }

        foreach (var x in self)
        {
            action(x);
        }
    }
}
