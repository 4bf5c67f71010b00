/*
 * Converts times between a trading-platform time zone and an exchange time zone, both picked by
 * index from the WorldClock TimeZoneInformation table, by passing through UTC. An instance holds
 * the two zones; the static helpers keep one converter per index pair in a shared cache so
 * repeated calls reuse it.
 */
using System;
using System.Collections.Generic;
using ALib;
using WorldClock;

namespace DataEditor.Misc.DailyData
{
    public class UtcConverter
    {

        /// <summary>
        /// Keyed by "platformIndex,exchangeIndex", e.g. "5,210"; entries are added on first use and
        /// never removed.
        /// </summary>
        private static readonly Dictionary<string, UtcConverter> _utcConverterCache = new Dictionary<string, UtcConverter>();
        private readonly TimeZoneInformation _tradingPlatformTimeZoneInformation;
        private readonly TimeZoneInformation _exchangeTimeZoneInformation;


        /// <summary>
        /// 构造时区信息转换的类，可用来 转换 两个市场 任意时区上的时间。
        /// </summary>
        public UtcConverter(int tradingPlatformTimeZoneIndex, int exchangeTimeZoneIndex)
        {
            // Both indexes must lie in 0 to 888 inclusive.
            GoodValue.Assert(0 <= tradingPlatformTimeZoneIndex && tradingPlatformTimeZoneIndex <= 888);
            GoodValue.Assert(0 <= exchangeTimeZoneIndex && exchangeTimeZoneIndex <= 888);
            _tradingPlatformTimeZoneInformation = TimeZoneInformation.FromIndex(tradingPlatformTimeZoneIndex);
            _exchangeTimeZoneInformation = TimeZoneInformation.FromIndex(exchangeTimeZoneIndex);
        }

        public DateTime TradingPlatformTimeToUtc(DateTime tradingPlatformTime)
        {
            var ret = _tradingPlatformTimeZoneInformation.ToUniversalTime(tradingPlatformTime);
            return ret;
        }

        public DateTime ExchangeTimeToUtc(DateTime exchangeTime)
        {
            var ret = _exchangeTimeZoneInformation.ToUniversalTime(exchangeTime);
            return ret;
        }

        public DateTime UtcToTradingPlatformTime(DateTime utc)
        {
            var ret = _tradingPlatformTimeZoneInformation.ToLocalTime(utc);
            return ret;
        }

        public DateTime UtcToExchangeTime(DateTime utc)
        {
            var ret = _exchangeTimeZoneInformation.ToLocalTime(utc);
            return ret;
        }

        public DateTime ExchangeTimeToTradingPlatformTime(DateTime exchangeTime)
        {
            DateTime ret = exchangeTime;
            // When the two zone objects do not differ under !=, the time is returned as it is;
            // otherwise it goes to UTC through the exchange zone and back out through the platform
            // zone.
            if (_tradingPlatformTimeZoneInformation != _exchangeTimeZoneInformation)
            {
                DateTime utc = ExchangeTimeToUtc(exchangeTime);
                ret = UtcToTradingPlatformTime(utc);
            }
            return ret;

        }

        public DateTime TradingPlatformTimeToExchangeTime(DateTime tradingPlatformTime)
        {
            DateTime ret = tradingPlatformTime;
            // Mirror of the method above: platform zone to UTC, then UTC to the exchange zone.
            if (_tradingPlatformTimeZoneInformation != _exchangeTimeZoneInformation)
            {
                DateTime utc = TradingPlatformTimeToUtc(tradingPlatformTime);
                ret = UtcToExchangeTime(utc);
            }
            return ret;
        }

        public static DateTime TradingPlatformTimeToExchangeTime(int tradingPlatformTimeZoneIndex, int exchangeTimeZoneIndex, DateTime tradingPlatformTime)
        {
            // The converter for a pair is built on the first call and read from the cache on later
            // ones.
            string key = string.Format("{0},{1}", tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex);
            if (!_utcConverterCache.ContainsKey(key))
            {
                _utcConverterCache.Add(key, new UtcConverter(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex));

            }
            var converter = _utcConverterCache[key];

            var convertedTime = converter.TradingPlatformTimeToExchangeTime(tradingPlatformTime);
            return convertedTime;
        }
        public static DateTime ExchangeTimeToTradingPlatformTime(int tradingPlatformTimeZoneIndex, int exchangeTimeZoneIndex, DateTime exchangeTime)
        {
            string key = string.Format("{0},{1}", tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex);
            if (!_utcConverterCache.ContainsKey(key))
            {
                _utcConverterCache.Add(key, new UtcConverter(tradingPlatformTimeZoneIndex, exchangeTimeZoneIndex));

            }
            var converter = _utcConverterCache[key];

            var convertedTime = converter.ExchangeTimeToTradingPlatformTime(exchangeTime);
            return convertedTime;
        }

    }

}
