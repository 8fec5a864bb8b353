/*
 * Formats a duration as an hour part and then a minute part, each passed to ToFormattedQuantity
 * with "D2" and three noun forms. Seconds are dropped.
 */
using System;
using System.Text;

namespace Demands;

public static class TimeSpanExtensions
{
    public static string ToHoursMinutesString(this TimeSpan self, bool addZeroHours = true,
        bool addZeroMinutes = true)
    {
        var stringBuilder = new StringBuilder();
        // Days fold into hours, so 1 day 2 hours 5 minutes gives 26 and 5. Zero or negative hours
        // print only when addZeroHours is true.
        var hoursNumeric = self.Days * 24 + self.Hours;
        if (hoursNumeric > 0 || addZeroHours)
        {
            var hours = hoursNumeric.ToFormattedQuantity("D2", ["час", "часа", "часов"]);
            stringBuilder.Append(hours);
        }

        if (self.Minutes > 0 || addZeroMinutes)
        {
            // The space is added only after a written hour part. With both flags false, a zero
            // span yields an empty string.
            if (stringBuilder.Length != 0)
                stringBuilder.Append(" ");
            var minutes = self.Minutes.ToFormattedQuantity("D2", ["минута", "минуты", "минут"]);
            stringBuilder.Append(minutes);
        }

        return stringBuilder.ToString();
    }
}
