/*
 * Pins the daily-data rules by example: which times fall inside a session string, how much session
 * or day time is left, per-date exception sessions read from a file, platform and exchange
 * conversion through UTC, session timing on the platform clock, month codes, futures names and
 * bars built from ticks. Only the reader test touches the disk, through a fresh TestFiles folder.
 */
using System;
using System.IO;
using DataEditor.Misc.DailyData;
using Xunit;

namespace DataEditor.Misc.Tests
{
    public class DailyDataRuleTests
    {
        private const string TwoSessions = "093000-113000&130000-150000";

        [Fact]
        public void SessionStartIsOutsideAndEndInsideEachSession()
        {
            TradingSessionString sessions = new TradingSessionString(TwoSessions);
            // Sessions exclude their start and include their end: 09:30 is out, 11:30 and 13:00:01
            // are in, and the 12:00 break is out.
            Assert.False(sessions.InTradingSessionString(new TimeSpan(9, 30, 0)));
            Assert.True(sessions.InTradingSessionString(new TimeSpan(11, 30, 0)));
            Assert.False(sessions.InTradingSessionString(new TimeSpan(12, 0, 0)));
            Assert.True(sessions.InTradingSessionString(new TimeSpan(13, 0, 1)));
            Assert.Equal(new TimeSpan(9, 30, 0), sessions.DayTradingStartTime);
            Assert.Equal(new TimeSpan(15, 0, 0), sessions.DayTradingEndTime);
        }

        [Fact]
        public void TimeLeftCountsTheCurrentSessionOrTheWholeDay()
        {
            TradingSessionString sessions = new TradingSessionString(TwoSessions);
            Assert.Equal(0.5, sessions.TimePercentageLeftInSession(new TimeSpan(14, 0, 0)));
            Assert.Equal(60, sessions.TimeLeftInSessionMinute(new TimeSpan(10, 30, 0)));
            // In the break the session fraction is 0, but the day counts wall-clock time to 15:00
            // over the span from 09:30: 180 of 330 minutes, hence 3/5.5.
            Assert.Equal(0, sessions.TimePercentageLeftInSession(new TimeSpan(12, 0, 0)));
            Assert.Equal(3.0 / 5.5, sessions.TimePercentageLeftInDay(new TimeSpan(12, 0, 0)), 9);
            Assert.Equal(180, sessions.TimeLeftInDayMinute(new TimeSpan(12, 0, 0)));
            Assert.Equal(new[] { new TimeSpan(1, 0, 0), new TimeSpan(1, 0, 0) }, TradingSessionString.SessionTimeStartedAndLeft(new TimeSpan(14, 0, 0), TwoSessions));
            Assert.True(TradingSessionString.InTradingSession(new TimeSpan(10, 0, 0), TwoSessions));
        }

        [Fact]
        public void MalformedSessionStringIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => new TradingSessionString("093000-113000&130000"));
            Assert.Throws<FormatException>(() => new TradingSessionString("0930xx-113000"));
        }

        [Fact]
        public void ExceptionRowForADateWinsOverTheDefaultSession()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "TickerTradingSession.txt");
            TestFiles.Write(file, "IF,093000-150000", "IF,Exception,20200103,091500-151500");
            TradingSessionStringReader reader = new TradingSessionStringReader(file);
            Assert.Equal("093000-150000", reader.GetTradingSessionString("IF", new DateTime(2020, 1, 2)).ToString());
            // The time of day is ignored when picking the date's row, and at 15:10 only the
            // 2020-01-03 exception session, ending 15:15, is open.
            Assert.Equal("091500-151500", reader.GetTradingSessionString("IF", new DateTime(2020, 1, 3, 10, 0, 0)).ToString());
            Assert.True(reader.InTradingSession("IF", new DateTime(2020, 1, 3), new TimeSpan(15, 10, 0)));
            Assert.False(reader.InTradingSession("IF", new DateTime(2020, 1, 2), new TimeSpan(15, 10, 0)));
        }

        [Fact]
        public void PlatformAndExchangeTimesConvertThroughUtcWithDaylightSaving()
        {
            // The platform index comes first and the exchange second, as all four assertions
            // agree: with platform 235 and exchange 210, 09:30 at the exchange is 10:30 on the
            // platform.
            UtcConverter converter = new UtcConverter(235, 210);
            Assert.Equal(new DateTime(2020, 1, 2, 10, 30, 0), converter.ExchangeTimeToTradingPlatformTime(new DateTime(2020, 1, 2, 9, 30, 0)));
            // Between platform 210 and exchange 35 the offset is 12 hours in July and 13 in
            // January, so daylight saving is applied by date.
            Assert.Equal(new DateTime(2020, 7, 1, 9, 30, 0), UtcConverter.TradingPlatformTimeToExchangeTime(210, 35, new DateTime(2020, 7, 1, 21, 30, 0)));
            Assert.Equal(new DateTime(2020, 1, 2, 9, 30, 0), UtcConverter.TradingPlatformTimeToExchangeTime(210, 35, new DateTime(2020, 1, 2, 22, 30, 0)));
            Assert.Equal(new DateTime(2020, 1, 2, 22, 30, 0), UtcConverter.ExchangeTimeToTradingPlatformTime(210, 35, new DateTime(2020, 1, 2, 9, 30, 0)));
        }

        [Fact]
        public void TradingTimingWorksInExchangeHoursAndRefusesASessionPastMidnight()
        {
            // Sessions are in exchange hours; with the platform an hour behind, 09:00 to 15:00
            // becomes 08:00 to 14:00, and platform 11:00 leaves 3 of 6 hours.
            TradingTiming timing = TradingTiming.CreateFromCache(210, 235, "090000-150000");
            Assert.Equal(new DateTime(2020, 1, 2, 8, 0, 0), timing.GetTradingPlatformStartTime(new DateTime(2020, 1, 2)));
            Assert.Equal(new DateTime(2020, 1, 2, 14, 0, 0), timing.GetTradingPlatformEndTime(new DateTime(2020, 1, 2)));
            Assert.Equal(0.5, timing.GetTimePercentageLeftInSession(new DateTime(2020, 1, 2, 11, 0, 0)));
            Assert.Equal(0.5, TradingTiming.GetTimePercentageLeftInSession(new DateTime(2020, 1, 2, 11, 0, 0), 210, 235, "090000-150000"));
            // At exchange 35 this session ends past midnight on the 210 platform, so it is
            // refused.
            Assert.ThrowsAny<Exception>(() => new TradingTiming(210, 35, "093000-160000"));
        }

        [Fact]
        public void MonthCodesRoundTripAndRefuseBadValues()
        {
            for (int month = 1; month <= 12; month++)
            {
                // CodeToMonth takes lower case and returns two digits, as h gives 03.
                Assert.Equal(month, int.Parse(FuturesMonthCode.CodeToMonth(FuturesMonthCode.MonthToCode(month.ToString()))));
            }
            Assert.Equal("03", FuturesMonthCode.CodeToMonth("h"));
            Assert.ThrowsAny<Exception>(() => FuturesMonthCode.MonthToCode("13"));
            Assert.ThrowsAny<Exception>(() => FuturesMonthCode.CodeToMonth("I"));
            Assert.ThrowsAny<Exception>(() => FuturesMonthCode.CodeToMonth("HZ"));
        }

        [Fact]
        public void FuturesNamesExpandTwoDigitYears()
        {
            // Two-digit years expand, 06 to 2006 and 98 to 1998, and four-digit years stay; the
            // two-argument form takes yyyyMM, and a one-digit year or a five-digit yyyyMM is
            // refused.
            Assert.Equal("Futures,c,200603", TickerNameStandardizer.StandardizeFuturesName("c", "06", "h"));
            Assert.Equal("Futures,c,199812", TickerNameStandardizer.StandardizeFuturesName("c", "98", "Z"));
            Assert.Equal("Futures,c,200601", TickerNameStandardizer.StandardizeFuturesName("c", "2006", "F"));
            Assert.Equal("Futures,IF,202001", TickerNameStandardizer.StandardizeFuturesName("IF", "202001"));
            Assert.ThrowsAny<Exception>(() => TickerNameStandardizer.StandardizeFuturesName("c", "6", "F"));
            Assert.ThrowsAny<Exception>(() => TickerNameStandardizer.StandardizeFuturesName("IF", "20201"));
        }

        [Fact]
        public void BarFormerIgnoresBadTicksAndIsGoodOnlyOnceTicked()
        {
            BarFormer bar = new BarFormer();
            bar.UpdateWithTickPrice(double.NaN);
            bar.UpdateWithTickPrice(-1);
            bar.UpdateWithTickPrice(0);
            Assert.False(bar.IsGoodBar);
            // The 0 in this run is ignored too, so the low is 9; volumes skip NaN and negatives,
            // giving 5 + 0 + 2 = 7.
            foreach (double price in new[] { 10, 12, 0, 9, 11 })
            {
                bar.UpdateWithTickPrice(price);
            }
            foreach (double volume in new[] { 5, double.NaN, -3, 0, 2 })
            {
                bar.UpdateWithTickVolume(volume);
            }
            Assert.Equal(new[] { 10.0, 12, 9, 11, 7 }, new[] { bar.Open, bar.High, bar.Low, bar.Close, bar.Volume });
            Assert.True(bar.IsGoodBar);
        }
    }
}
