/*
 * Reads the Display attribute name of an enum member by reflection, and tests an enum value
 * against a list of values.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Demands;

public static class EnumExtension
{
	public static string? GetDisplayName<T>(this T self) where T : Enum
	{
		// A combined flags value such as "A, B" matches no member, so the result is null, as it
		// also is when the member has no Display attribute.
		var memInfo = self.GetType().GetMember(self.ToString()).SingleOrDefault();
		if (memInfo == default(MemberInfo))
			return null;

		return memInfo.GetCustomAttribute<DisplayAttribute>()?.Name;
	}

	public static string? GetDisplayNameOrDefault<T>(this T? self) where T : Enum
		=> self is not null ? GetDisplayName(self) : null;

	public static bool In<T>(this T self, params T[] values) where T : Enum => values.Contains(self);
	public static bool In<T>(this T? self, params T[] values) where T : struct, Enum => self.HasValue && values.Contains(self.Value);
}
