/*
 * Picks one of three word forms for a count, and builds Guids from integers.
 */
namespace Demands;

public static class IntExtensions
{
	/// <summary>
	/// Gives 0 for numbers ending in 1 except 11, 1 for endings 2 to 4 except 12 to 14, and 2
	/// otherwise: 21 gives 0, 22 gives 1, and both 12 and 5 give 2.
	/// </summary>
	static int GetVariantsNumber(int n)
	{
		if (n % 10 == 1 && n % 100 != 11)
		{
			return 0;
		}

		if (n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 10 || n % 100 >= 20))
		{
			return 1;
		}

		return 2;
	}

	public static string ToQuantity(this int source, params string[] variants) => ToFormattedQuantity(source, null, variants);

	public static string ToFormattedQuantity(this int source, string? format, params string[] variants)
	{
		int variant = GetVariantsNumber(source);

		// When fewer variants are passed than the chosen index needs, only the formatted number is
		// returned.
		if (variant < variants.Length)
		{
			return $"{source.ToString(format)} {variants[variant]}";
		}

		return $"{source.ToString(format)}";
	}

	public static Guid ToGuid(this int self)
	{
		var bytes = new byte[16];
		BitConverter.GetBytes(self).CopyTo(bytes, 0);
		return new Guid(bytes);
	}
}
