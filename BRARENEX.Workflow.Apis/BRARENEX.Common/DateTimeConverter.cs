/*
 * Converts to UTC: Utc values stay as they are, and Unspecified ones count as local.
 */
using System;

namespace BRARENEX.Common
{
    public static class DateTimeConverter
    {
        public static DateTime ConvertingDateTimeToUtc(DateTime value)
        {
            return value.ToUniversalTime();
        }
    }
}
