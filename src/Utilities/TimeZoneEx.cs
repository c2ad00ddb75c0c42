using System;

namespace Utilities
{
    /// <summary>
    /// A time zone found by its id, over TimeZoneInfo.
    /// </summary>
    public class TimeZoneEx
    {
        private readonly TimeZoneInfo timeZone;

        private TimeZoneEx(TimeZoneInfo timeZone)
        {
            this.timeZone = timeZone;
        }

        /// <summary>
        /// The id of this device's time zone.
        /// </summary>
        public static string LocalTimeZoneId
        {
            get { return TimeZoneInfo.Local.Id; }
        }

        /// <summary>
        /// Finds a time zone by its id; Windows ids resolve too.
        /// </summary>
        public static TimeZoneEx FindTimeZone(string id)
        {
            return new TimeZoneEx(TimeZoneInfo.FindSystemTimeZoneById(id));
        }

        /// <summary>
        /// Converts a time in this zone to UTC, whatever the kind of the given time.
        /// </summary>
        public void ConvertLocalToUTC(DateTime local, out DateTime utc)
        {
            utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), timeZone);
        }
    }
}
