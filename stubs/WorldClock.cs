// Stand-in for the WorldClock library: maps Microsoft's time-zone index values to the system's
// time zones and converts through them, with only the members DataEditor.Misc calls.
using System;
using System.Collections.Generic;

namespace WorldClock
{
    public class TimeZoneInformation
    {
        private static readonly Dictionary<int, string> _zoneIds = new Dictionary<int, string>
        {
            { 4, "America/Los_Angeles" },
            { 20, "America/Chicago" },
            { 35, "America/New_York" },
            { 85, "Europe/London" },
            { 110, "Europe/Berlin" },
            { 190, "Asia/Kolkata" },
            { 210, "Asia/Shanghai" },
            { 215, "Asia/Singapore" },
            { 220, "Asia/Taipei" },
            { 230, "Asia/Seoul" },
            { 235, "Asia/Tokyo" },
            { 255, "Australia/Sydney" },
        };

        /// <summary>
        /// One instance per index, since callers compare zones by reference.
        /// </summary>
        private static readonly Dictionary<int, TimeZoneInformation> _cache = new Dictionary<int, TimeZoneInformation>();

        private readonly TimeZoneInfo _timeZone;

        private TimeZoneInformation(TimeZoneInfo timeZone)
        {
            _timeZone = timeZone;
        }

        public static TimeZoneInformation FromIndex(int index)
        {
            lock (_cache)
            {
                if (!_cache.ContainsKey(index))
                {
                    if (!_zoneIds.ContainsKey(index))
                    {
                        throw new ArgumentException("Unknown time zone index " + index);
                    }
                    _cache.Add(index, new TimeZoneInformation(TimeZoneInfo.FindSystemTimeZoneById(_zoneIds[index])));
                }
                return _cache[index];
            }
        }

        public DateTime ToUniversalTime(DateTime local)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), _timeZone);
        }

        public DateTime ToLocalTime(DateTime utc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), _timeZone);
        }
    }
}
