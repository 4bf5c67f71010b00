/*
 * Pairs a parsed session string with a converter between trading-platform time and exchange time,
 * so callers can pass platform times and get session measures taken in exchange time. Each Get
 * method converts the platform time to exchange time, keeps its time of day and delegates to
 * TradingSessionString. Instances can be shared through a static three-level cache keyed by
 * platform zone index, exchange zone index and session string. Construction asserts that the
 * session, padded by an hour on each side, stays on one date when converted to platform time.
 */
using System;
using System.Collections.Generic;
using ALib;

namespace DataEditor.Misc.DailyData
{
    /// <summary>
    /// TradingPlatform and Exchange may be in different timezone
    /// </summary>
    public class TradingTiming
    {
        #region Static Cache

        private static readonly Dictionary<int, Dictionary<int, Dictionary<string, TradingTiming>>> _tradingTimingCache = new Dictionary<int, Dictionary<int, Dictionary<string, TradingTiming>>>();

        /// <summary>
        /// Each missing level is created in turn, so a repeated key triple returns the same
        /// instance; entries are never removed.
        /// </summary>
        public static TradingTiming CreateFromCache(int tradingPlatformTimeZoneIndex, int exchangeTimeZoneIndex, string tradingSessionString)
        {
            if (!_tradingTimingCache.ContainsKey(tradingPlatformTimeZoneIndex))
            {
                _tradingTimingCache.Add(tradingPlatformTimeZoneIndex, new Dictionary<int, Dictionary<string, TradingTiming>>());
            }
            if (!_tradingTimingCache[tradingPlatformTimeZoneIndex].ContainsKey(exchangeTimeZoneIndex))
            {
                _tradingTimingCache[tradingPlatformTimeZoneIndex].Add(exchangeTimeZoneIndex, new Dictionary<string, TradingTiming>());
            }
            if (!_tradingTimingCache[tradingPlatformTimeZoneIndex][exchangeTimeZoneIndex].ContainsKey(tradingSessionString))
            {
                _tradingTimingCache[tradingPlatformTimeZoneIndex][exchangeTimeZoneIndex].Add(
                    tradingSessionString, new TradingTiming(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex, tradingSessionString));
            }
            var res = _tradingTimingCache[tradingPlatformTimeZoneIndex][exchangeTimeZoneIndex][tradingSessionString];
            return res;
        }

        #endregion Static Cache

        #region Members

        private readonly TradingSessionString _tradingSessionString;

        private readonly UtcConverter _utcConverter;

        public TradingSessionString TradingSessionString { get => _tradingSessionString; }

        public UtcConverter UtcConverter { get => _utcConverter; }

        #endregion Members

        #region Constructors

        public TradingTiming(int tradingPlatformTimeZoneIndex, int exchangeTimeZoneIndex, string tradingSessionString)
        {
            _tradingSessionString = new TradingSessionString(tradingSessionString);
            _utcConverter = new UtcConverter(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex);
            // The time methods work on time of day only, so a session spilling into another
            // platform date would be measured wrongly; this assert rejects such a pairing when the
            // object is built.
            ALib.GoodValue.Assert(TradingPlatformAndExchangeInSameDate(_tradingSessionString, _utcConverter));
        }

        #endregion Constructors

        #region Convert

        public DateTime ToExchangeTime(DateTime tradingPlatformTime)
        {
            var res = _utcConverter.TradingPlatformTimeToExchangeTime(tradingPlatformTime);
            return res;
        }

        public DateTime ToTradingPlatformTime(DateTime exchangeTime)
        {
            var res = _utcConverter.ExchangeTimeToTradingPlatformTime(exchangeTime);
            return res;
        }

        /// <summary>
        /// The date is treated as the exchange date, the first range's start is added, and the sum
        /// is converted to platform time.
        /// </summary>
        public DateTime GetTradingPlatformStartTime(DateTime date)
        {
            var exchangeStartTime = date + _tradingSessionString.DayTradingStartTime;
            var res = _utcConverter.ExchangeTimeToTradingPlatformTime(exchangeStartTime);
            return res;
        }

        public DateTime GetTradingPlatformEndTime(DateTime date)
        {
            var exchangeEndTime = date + _tradingSessionString.DayTradingEndTime;
            var res = _utcConverter.ExchangeTimeToTradingPlatformTime(exchangeEndTime);
            return res;
        }

        #endregion Convert

        #region Helper Functions
        private static bool TradingPlatformAndExchangeInSameDate(TradingSessionString tradingSessionString, UtcConverter utcConverter)
        {
            // A fixed reference day is enough because only the dates of the converted times are
            // compared; for 093000-150000 the checked exchange times are 08:30 and 16:00, and both
            // must convert to times on that same day.
            DateTime yyyyMMdd = new DateTime(2000, 1, 1);
            var margin = new TimeSpan(1, 0, 0);
            var tradingPlatformStart = utcConverter.ExchangeTimeToTradingPlatformTime(yyyyMMdd + tradingSessionString.DayTradingStartTime - margin);
            var tradingPlatformEnd = utcConverter.ExchangeTimeToTradingPlatformTime(yyyyMMdd + tradingSessionString.DayTradingEndTime + margin);
            var res = tradingPlatformStart.Date == yyyyMMdd && tradingPlatformEnd.Date == yyyyMMdd;
            return res;
        }

        #endregion Helper Functions

        #region Time

        public double GetTimePercentageLeftInSession(DateTime tradingPlatformTime)
        {
            var exchangeTime = this.ToExchangeTime(tradingPlatformTime);
            var res = _tradingSessionString.TimePercentageLeftInSession(exchangeTime.TimeOfDay);
            return res;
        }

        public double GetTimePercentageLeftInDay(DateTime tradingPlatformTime)
        {
            var exchangeTime = this.ToExchangeTime(tradingPlatformTime);
            var res = _tradingSessionString.TimePercentageLeftInDay(exchangeTime.TimeOfDay);
            return res;
        }

        public double GetTimeLeftInSessionMinute(DateTime tradingPlatformTime)
        {
            var exchangeTime = this.ToExchangeTime(tradingPlatformTime);
            var res = _tradingSessionString.TimeLeftInSessionMinute(exchangeTime.TimeOfDay);
            return res;
        }

        public double GetTimeLeftInDayMinute(DateTime tradingPlatformTime)
        {
            var exchangeTime = this.ToExchangeTime(tradingPlatformTime);
            var res = _tradingSessionString.TimeLeftInDayMinute(exchangeTime.TimeOfDay);
            return res;
        }

        public static double GetTimePercentageLeftInSession(DateTime tradingPlatformTime, int tradingPlatformTimeZoneIndex, int exchangeTimeZoneIndex, string tradingSessionString)
        {
            // This static path bypasses the TradingTiming cache and relies instead on the
            // string-keyed cache in TradingSessionString.
            var exchangeTime = UtcConverter.TradingPlatformTimeToExchangeTime(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex, tradingPlatformTime);
            var res = TradingSessionString.TimePercentageLeftInSession(exchangeTime.TimeOfDay, tradingSessionString);
            return res;
        }
        #endregion Time
    }
}
