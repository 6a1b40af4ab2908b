/*
 * Date helpers for Unix millisecond timestamps and the end of a day.
 */
using System;

namespace ApiModel
{
    public static class DateTimeExtension
    {
        public static long toTimeStamp(this DateTime value)
        {
            // Converts to UTC first, so 1970-01-02 00:00 UTC gives 86400000.
            return (long)value.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public static DateTime EndOfDay(this DateTime value)
        {
            DateTime res = new DateTime(value.Year, value.Month, value.Day);
            // Midnight of the next day minus one tick is 23:59:59.9999999 of the same day; the
            // result has unspecified Kind.
            return res.AddDays(1).AddTicks(-1);
        }
    }
}
