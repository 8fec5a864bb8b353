/*
 * Compares lists element by element, and offers Deconstruct overloads that split a list into up to
 * four leading elements plus the remaining items, so a pattern like var (first, rest) = list
 * works.
 */
namespace Demands;

public static class ListExtensions
{
	public static bool ListEquals<T>(this IList<T> self, IList<T> other) where T : IEquatable<T>
	{
		// Lists of different length are unequal at once; otherwise the first position where Equals
		// fails decides the result.
		if (self.Count != other.Count) return false;

		for (int i = 0; i < self.Count; i++)
			if (!self[i].Equals(other[i])) return false;

		return true;
	}

	// Deconstruct() implementations providing safe element access.
	public static void Deconstruct<T>(this IList<T> self, out T? first, out IList<T> rest)
	{
		// Positions past the end come out as default, and rest is a new list that is empty when
		// the list is too short; a one-item list gives that item and an empty rest.
		first = self.Count > 0 ? self[0] : default;
		rest = self.Skip(1).ToList();
	}

	public static void Deconstruct<T>(this IList<T> self, out T? first, out T? second, out IList<T> rest)
	{
		first = self.Count > 0 ? self[0] : default;
		second = self.Count > 1 ? self[1] : default;
		rest = self.Skip(2).ToList();
	}

	public static void Deconstruct<T>(this IList<T> self, out T? first, out T? second, out T? third, out IList<T> rest)
	{
		first = self.Count > 0 ? self[0] : default;
		second = self.Count > 1 ? self[1] : default;
		third = self.Count > 2 ? self[2] : default;
		rest = self.Skip(3).ToList();
	}

	public static void Deconstruct<T>(this IList<T> self, out T? first, out T? second, out T? third, out T? fourth, out IList<T> rest)
	{
		first = self.Count > 0 ? self[0] : default;
		second = self.Count > 1 ? self[1] : default;
		third = self.Count > 2 ? self[2] : default;
		fourth = self.Count > 3 ? self[3] : default;
		rest = self.Skip(4).ToList();
	}
}
