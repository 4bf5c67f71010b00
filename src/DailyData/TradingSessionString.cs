/*
 * Parses a session string of one or more start-end ranges joined by '&' into a list of time-of-day
 * pairs, and answers where a given time of day falls against them. The instance methods test
 * membership and measure time elapsed or left, either within the matching range or across the
 * whole day from the first range's start to the last range's end. The static helpers take the raw
 * string instead, and all but the two-argument InTradingSession reuse instances from a shared
 * cache keyed by that string. The time-zone overloads first turn a trading-platform time into
 * exchange time and keep only its time of day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALib.Misc;


namespace DataEditor.Misc.DailyData
{
    /// <summary>
    /// 093000-130000&amp;140000-170000
    /// Session 1: from 09:30 to 13:00
    /// Session 2: from 14:00 to 17:00
    /// TradingSessionString is used to validate time inside/outside trading session
    /// </summary>
    public class TradingSessionString
    {
        /// <summary>
        /// These are the start of the first listed range and the end of the last, so the ranges
        /// must be listed in time order to span the day; parsing yields at least one range, so
        /// index 0 exists.
        /// </summary>
        public TimeSpan DayTradingStartTime { get { return _tradingSessions[0].Object0; } }
        public TimeSpan DayTradingEndTime { get { return _tradingSessions[_tradingSessions.Count - 1].Object1; } }


        /// <summary>
        /// e.g. 093000-150000&amp;162500-173000
        /// </summary>
        private readonly string _tradingSessionString;
        /// <summary>
        /// One timing string can have multiple time periods
        /// </summary>
        private readonly List<ObjectTuple2<TimeSpan, TimeSpan>> _tradingSessions;

        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public TradingSessionString(
            string tradingSessionString)
        {
            _tradingSessionString = tradingSessionString;
            _tradingSessions = TradingSessionStringToTradingSessionList(_tradingSessionString);
        }

        public override string ToString()
        {
            return _tradingSessionString;
        }

        /// <summary>
        /// A time matches when it is after a range's start and at or before its end, so with
        /// 093000-150000 the time 09:30:00 is out and 15:00:00 is in.
        /// </summary>
        public bool InTradingSessionString(TimeSpan time)
        {
            var res = false;
            foreach (var session in _tradingSessions)
            {
                if (session.Object0 < time && time <= session.Object1)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Used by the static helpers; an instance is added for each distinct string on first use
        /// and is never removed.
        /// </summary>
        static private readonly Dictionary<string, TradingSessionString> _tradingSessionCache
            = new Dictionary<string, TradingSessionString>();

        /// <summary>
        /// Both ends are included here: the result is the fraction of the matching range still
        /// ahead, 1 at its start, 0 at its end and 0 when no range matches. For 093000-150000 at
        /// 12:15 it is 165 of 330 minutes, 0.5.
        /// </summary>
        public double TimePercentageLeftInSession(TimeSpan time)
        {
            double res = 0;
            foreach (var session in _tradingSessions)
            {
                if (session.Object0 <= time && time <= session.Object1)
                {
                    res = (1.0 * (session.Object1 - time).Ticks) / (session.Object1 - session.Object0).Ticks;
                    break;
                }
            }
            return res;
        }


        /// <summary>
        /// Uses the same closed range test as the method above but returns minutes, 0 outside every
        /// range.
        /// </summary>
        public double TimeLeftInSessionMinute(TimeSpan time)
        {
            double res = 0;
            foreach (var session in _tradingSessions)
            {
                if (session.Object0 <= time && time <= session.Object1)
                {
                    res = (session.Object1 - time).TotalMinutes;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Measures against the whole day span, breaks included: for
        /// 093000-130000&amp;140000-170000 at 14:00, 180 of 450 minutes remain, giving 0.4, and a
        /// time inside the break still gets a nonzero value.
        /// </summary>
        public double TimePercentageLeftInDay(TimeSpan time)
        {
            double res = 0;
            var start = DayTradingStartTime;
            var end = DayTradingEndTime;
            if (start <= time && time <= end)
            {
                res = (1.0 * (end - time).Ticks) / (end - start).Ticks;
            }
            return res;
        }
        public double TimeLeftInDayMinute(TimeSpan time)
        {
            double res = 0;
            var start = DayTradingStartTime;
            var end = DayTradingEndTime;
            if (start <= time && time <= end)
            {
                res = (end - time).TotalMinutes;
            }
            return res;
        }
        /// <summary>
        /// Uses the half-open test of InTradingSessionString, so at a range's exact start the
        /// result is zero, the same as outside any range.
        /// </summary>
        public TimeSpan SessionTimeStarted(TimeSpan time)
        {
            TimeSpan res = new TimeSpan(0, 0, 0);
            foreach (var session in _tradingSessions)
            {
                if (session.Object0 < time && time <= session.Object1)
                {
                    res = time - session.Object0;
                    break;
                }
            }
            return res;
        }

        public TimeSpan SessionTimeLeft(TimeSpan time)
        {
            TimeSpan res = new TimeSpan(0, 0, 0);
            foreach (var session in _tradingSessions)
            {
                if (session.Object0 < time && time <= session.Object1)
                {
                    res = session.Object1 - time;
                    break;
                }
            }
            return res;
        }



        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static List<ObjectTuple2<TimeSpan, TimeSpan>> TradingSessionStringToTradingSessionList(string tradingSessionString)
        {
            // String.Split always returns at least one element, so the length assert always holds;
            // an empty or dash-less part fails the pair assert instead.
            var rawSessions = tradingSessionString.Split('&');
            var res = new List<ObjectTuple2<TimeSpan, TimeSpan>>();

            ALib.GoodValue.Assert(rawSessions.Length > 0);
            foreach (var rs in rawSessions)
            {
                var pair = rs.Split('-');
                ALib.GoodValue.Assert(pair.Length == 2);
                var time0 = ALib.DateTimeConverter.ToTime(pair[0]);
                var time1 = ALib.DateTimeConverter.ToTime(pair[1]);

                res.Add(new ObjectTuple2<TimeSpan, TimeSpan>(time0, time1));
            }

            return res;
        }

        /// <param name="time"></param>
        /// <param name="tradingSessionString">e.g. 093000-130000&amp;140000-150000</param>
        public static bool InTradingSession(
            TimeSpan time,
            string tradingSessionString)
        {
            // Builds and parses a new instance on every call rather than using the cache.
            TradingSessionString ts = new TradingSessionString(tradingSessionString);
            var inTradingSession = ts.InTradingSessionString(time);
            return inTradingSession;
        }

        /// <param name="time"></param>
        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static double TimePercentageLeftInSession(
            TimeSpan time,
            string tradingSessionString)
        {
            if (!_tradingSessionCache.ContainsKey(tradingSessionString))
            {
                _tradingSessionCache.Add(tradingSessionString, new TradingSessionString(tradingSessionString));
            }
            var res = _tradingSessionCache[tradingSessionString].TimePercentageLeftInSession(time);
            return res;
        }


        /// <param name="time"></param>
        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static TimeSpan SessionTimeStarted(
            TimeSpan time,
            string tradingSessionString)
        {
            TimeSpan res = new TimeSpan(0, 0, 0);
            if (!_tradingSessionCache.ContainsKey(tradingSessionString))
            {
                _tradingSessionCache.Add(tradingSessionString, new TradingSessionString(tradingSessionString));
            }
            // Reads the cached instance's private range list directly and repeats the logic of the
            // instance SessionTimeStarted.
            foreach (var session in _tradingSessionCache[tradingSessionString]._tradingSessions)
            {
                if (session.Object0 < time && time <= session.Object1)
                {
                    res = time - session.Object0;
                    break;
                }
            }
            return res;
        }

        /// <param name="time"></param>
        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static TimeSpan SessionTimeLeft(TimeSpan time, string tradingSessionString)
        {
            TimeSpan res = new TimeSpan(0, 0, 0);
            if (!_tradingSessionCache.ContainsKey(tradingSessionString))
            {
                _tradingSessionCache.Add(tradingSessionString, new TradingSessionString(tradingSessionString));
            }
            foreach (var session in _tradingSessionCache[tradingSessionString]._tradingSessions)
            {
                if (session.Object0 < time && time <= session.Object1)
                {
                    res = session.Object1 - time;
                    break;
                }
            }
            return res;
        }

        /// <param name="time"></param>
        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static TimeSpan[] SessionTimeStartedAndLeft(
            TimeSpan time,
            string tradingSessionString)
        {
            // Outside every range both elements stay zero; otherwise element 0 is the time since
            // the range started and element 1 the time left in it.
            TimeSpan[] res = new TimeSpan[] { default(TimeSpan), default(TimeSpan) };
            if (!_tradingSessionCache.ContainsKey(tradingSessionString))
            {
                _tradingSessionCache.Add(tradingSessionString, new TradingSessionString(tradingSessionString));
            }
            foreach (var session in _tradingSessionCache[tradingSessionString]._tradingSessions)
            {
                if (session.Object0 < time && time <= session.Object1)
                {
                    res = new TimeSpan[]
                    {time - session.Object0,
                    session.Object1 - time};
                    break;
                }
            }
            return res;
        }





        /// <param name="tradingPlatformTimeZoneIndex"></param>
        /// <param name="exchangeTimeZoneIndex"></param>
        /// <param name="tradingPlatformTime"></param>
        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static double TimePercentageLeftInSession(
            int tradingPlatformTimeZoneIndex,
            int exchangeTimeZoneIndex,
            DateTime tradingPlatformTime,
            string tradingSessionString)
        {
            double res = 0.0;
            UtcConverter utc = new UtcConverter(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex);
            // Only the time of day of the converted value is passed on, so the exchange date is
            // dropped.
            res = TimePercentageLeftInSession(utc.TradingPlatformTimeToExchangeTime(tradingPlatformTime).TimeOfDay, tradingSessionString);
            return res;
        }


        /// <param name="tradingPlatformTimeZoneIndex"></param>
        /// <param name="exchangeTimeZoneIndex"></param>
        /// <param name="tradingPlatformTime"></param>
        /// <param name="tradingSessionString">e.g. 093000-150000&amp;162500-173000</param>
        public static bool InTradingSession(
            int tradingPlatformTimeZoneIndex,
            int exchangeTimeZoneIndex,
            DateTime tradingPlatformTime,
            string tradingSessionString)
        {
            double res = TimePercentageLeftInSession(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex, tradingPlatformTime, tradingSessionString);
            bool inTradingSession = false;
            // Both ends are excluded because the fraction is 1 at a range start and 0 at its end,
            // unlike InTradingSessionString, which counts the end as inside.
            if (0 < res && res < 1)
            {
                inTradingSession = true;
            }
            return inTradingSession;
        }
    }
}
