/*
 * Static helpers for millisecond Unix timestamps and local time.
 */
using System;

namespace ObriRex
{
    public class Time
    {
        public Time() { } 

        /**
         * get UTC timestamp
         **/
        public static long GetUtcTimeStamp()
        {
			TimeSpan toNow = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));
			// Seconds are truncated before scaling, so the result is always a whole number of
			// seconds, given in milliseconds.
			return (long)toNow.TotalSeconds * 1000;
        }

        /**
         * get Local time diff
         **/
        public static int GetLocalTimeOffset()
        {
            TimeSpan offset=TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);

			// For example, UTC+8 gives 28,800,000.
			return (int)offset.TotalSeconds * 1000;
		}

        /**
         *unix timestamp
         **/
        public static DateTime GetDateTime(long timestamp)
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Reads timestamp as milliseconds since the UTC epoch and returns it as local time.
            return dtStart.AddMilliseconds(timestamp).ToLocalTime();
        }

        /**
         * time threshold
         **/
        public static long GetTimeGap()
        {
            // 30 days in milliseconds: 2,592,000,000.
            return 86400L * 30 * 1000;
        }
    }
}
