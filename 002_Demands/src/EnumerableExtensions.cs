/*
 * LINQ-style helpers over sequences: picking a lone element, set operations keyed by an identity,
 * batching, splitting by a predicate, and indexed or span-based iteration. Except, Union and
 * Replace build on the framework's set operators, so their results hold no duplicates. Fork and
 * FilterWithReason buffer the whole source through GroupBy before they return.
 */
using System.Collections.Concurrent;
using Demands.Common;

namespace Demands;

public static class EnumerableExtensions
{
	/// <summary>
	/// Returns default both for an empty source and for one with two or more elements; for a source
	/// that is not a list, at most two elements are read, so a long sequence is not walked to its
	/// end.
	/// </summary>
	public static T? SingleWhenOnly<T>(this IEnumerable<T> self)
	{
		if (self is IList<T> list)
			return list.Count == 1 ? list[0] : default;

		var materialized = self.Take(2)
		                       .ToArray();

		return materialized.Length == 1
				   ? materialized[0]
				   : default;
	}

	public static T? SingleWhenOnly<T>(this IEnumerable<T> self, Func<T, bool> predicate)
		=> self.Where(predicate).SingleWhenOnly();

	/// <summary>
	/// Each value starts a fresh scan of source, so source can be enumerated once per value.
	/// </summary>
	public static bool ContainsAny<T>(this IEnumerable<T> source, IEnumerable<T> values, IEqualityComparer<T>? comparer = default)
		=> values.Any(x => source.Contains(x, comparer));

	public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item)
		=> source.Except<T>(new[] { item });

	public static IEnumerable<T> Except<T>(this IEnumerable<T> source, params T[] items)
		=> source.Except<T>(items.AsEnumerable());

	public static IEnumerable<T> ExceptBy<T, TIdentity>(
		this IEnumerable<T> first,
		IEnumerable<T> second,
		Func<T, TIdentity> identitySelector)
		=> first.Except(second, Compare.By(identitySelector));

	/// <summary>
	/// The identities of second are collected eagerly into a hash set, while first is filtered
	/// lazily and keeps its duplicates, unlike the single-type overload built on Except.
	/// </summary>
	public static IEnumerable<T1> ExceptBy<T1, T2, TIdentity>(
		this IEnumerable<T1> first,
		IEnumerable<T2> second,
		Func<T1, TIdentity> identitySelector1,
		Func<T2, TIdentity> identitySelector2)
	{
		var identityHashSet = new HashSet<TIdentity>(second.Select(identitySelector2));
		return first.Where(x => !identityHashSet.Contains(identitySelector1(x)));
	}

	public static IEnumerable<T> IntersectBy<T, TIdentity>(
		this IEnumerable<T> first,
		IEnumerable<T> second,
		Func<T, TIdentity> identitySelector)
		=> first.Intersect(second, Compare.By(identitySelector));

	public static bool SequenceEqualBy<T, TIdentity>(
		this IEnumerable<T> source,
		IEnumerable<T> second,
		Func<T, TIdentity> identitySelector)
		=> source.SequenceEqual(second, Compare.By(identitySelector));

	public static bool SequenceEqual<T>(this IEnumerable<T> source, params T[] second)
		=> source.SequenceEqual(second.AsEnumerable());

	public static IEnumerable<T> Union<T>(this IEnumerable<T> source, T item)
		=> source.Union(new[] { item });

	public static IEnumerable<T> UnionIfNotNull<T>(this IEnumerable<T> source, T? item) where T : class
		=> item is not null
			   ? source.Union(new[] { item })
			   : source;

	/// <summary>
	/// Except and Union also drop duplicates, so replacing b with d in [a, b, a, c] gives [a, c,
	/// d].
	/// </summary>
	public static IEnumerable<T> Replace<T>(this IEnumerable<T> source, T toRemove, T toAdd)
		=> source.Except(toRemove)
					  .Union(toAdd);

	public static void ForEach<T>(this IEnumerable<T> self, Action<T> action)
	{
		if (self is List<T> list)
		{
			// The span covers the list's backing array as it is at this call, so the action must
			// not add items to or remove items from that same list.
			var span = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(list);
			for (var i = 0; i < span.Length; i++)
			{
				var item = span[i];
				action(item);
			}
		}
		else
		{
			foreach (var item in self)
			{
				action(item);
			}
		}
	}

	public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> self) =>
		self.Select((item, index) => (item, index));

	/// <summary>
	/// Enumerates the source up to three times; a skip at or past the end gives an empty list.
	/// </summary>
	public static List<T> GetRangeCustom<T>(this IEnumerable<T> list, int skip, int count)
	{
		var ecount = list.Count();
		if (skip >= ecount || ecount == 0)
			return new List<T>();

		if (skip + count >= ecount)
		{
			// With a single element only skip 0 reaches here, and that element is the range.
			if (ecount == 1)
				return list.ToList();

			return list.ToList().GetRange(skip, ecount - skip);
		}

		return list.ToList().GetRange(skip, count);
	}

	/// <summary>
	/// Each full bucket is a new array, so earlier batches stay intact; five items with size 2 give
	/// [1, 2], [3, 4] and a trailing Take view of [5].
	/// </summary>
	public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
	{
		T[]? bucket = null;
		var count = 0;

		foreach (var item in source)
		{
			bucket ??= new T[size];
			bucket[count++] = item;

			if (count != size)
				continue;

			yield return bucket;

			bucket = null;
			count = 0;
		}

		// Return the last bucket with all remaining elements
		if (bucket is not null && count > 0)
		{
			yield return bucket.Take(count);
		}
	}

	public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

	public static string ToCommaSeparatedString<T>(this IEnumerable<T> self) => string.Join(", ", self);

	public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> self) where TKey : notnull
		=> new(self);


	public static (IEnumerable<T> Positive, IEnumerable<T> Negative) Fork<T>(this IEnumerable<T> self, Func<T, bool> predicate)
	{
		IEnumerable<T>? positive = default;
		IEnumerable<T>? negative = default;
		
		// GroupBy yields at most one true group and one false group, and a side that never occurs
		// becomes an empty sequence.
		foreach (var group in self.GroupBy(predicate))
		{
			if (group.Key)
				positive = group;
			else
				negative = group;
		}

		return (positive ?? Enumerable.Empty<T>(),
				negative ?? Enumerable.Empty<T>());
	}

	public static IEnumerable<T> FilterWithReason<T>(this IEnumerable<T> self,
	                                                 Func<T, bool> predicate,
	                                                 List<string> errors,
	                                                 string errorMessage)
	{
		var (positive, negative) = self.Fork(predicate);

		// Only one message is added, however many items fail the predicate.
		if (negative.Any())
			errors.Add(errorMessage);

		return positive;
	}

	public static (List<T> Positive, List<T> Negative) ToList<T>(this (IEnumerable<T> Positive, IEnumerable<T> Negative) self) =>
		(self.Positive.ToList(),
		 self.Negative.ToList());
}
