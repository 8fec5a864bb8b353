/*
 * Converts DateTime values to TimeOnly, DateOnly or a Guid, and finds the Monday that starts a
 * value's week.
 */
namespace Demands;

public static class DateTimeExtensions
{
	public static TimeOnly ToTimeOnly(this DateTime self) => TimeOnly.FromDateTime(self);

	/// <summary>
	/// A Monday gives its own midnight, and a Sunday steps back six days.
	/// </summary>
	public static DateTime GetPreviousMonday(this DateTime self)
	{
		var result = self.Date;

		while (result.DayOfWeek != DayOfWeek.Monday)
			result = result.AddDays(-1);

		return result;
	}

	public static Guid ToGuid(this DateTime dt)
	{
		var bytes = BitConverter.GetBytes(dt.Ticks);
		// The eight tick bytes stay at the front, and Resize zero-fills the other eight.
		Array.Resize(ref bytes, 16);
		return new Guid(bytes);
	}

	public static DateOnly ToDateOnly(this DateTime self) =>
		new(self.Year,
			self.Month,
			self.Day);
}
