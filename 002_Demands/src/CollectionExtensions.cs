/*
 * Extension helpers that add or remove each item of a sequence on any ICollection by calling that
 * collection's own Add or Remove once per item.
 */
namespace Demands;

public static class CollectionExtensions
{
	public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
	{
		foreach (var item in items)
		{
			collection.Add(item);
		}
	}

	public static void AddRange<T>(this ICollection<T> collection, params T[] items)
	{
		collection.AddRange(items.AsEnumerable());
	}

	public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
	{
		foreach (var item in items)
		{
			collection.Remove(item);
		}
	}
}
