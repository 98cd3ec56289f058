using System;
using System.Globalization;

namespace FastVSL
{
    /// <summary>
    /// Conversions between DateTime and Unix time (seconds since 1970-01-01 UTC).
    /// </summary>
    public static class TimeUtils
    {
        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds since the Unix epoch.
        /// </summary>
        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (long) Math.Floor((dateTime.ToUniversalTime() - _unixEpoch).TotalSeconds);
        }

        /// <summary>
        /// The time of day of the timestamp as "H:mm:ss", e.g. 90 gives "0:01:30" and 3725 gives
        /// "1:02:05". Used for durations below a day.
        /// </summary>
        public static string UnixTimeStampToDateTimeString(long unixTimeStamp)
        {
            return _unixEpoch.AddSeconds(unixTimeStamp).ToString("H:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
