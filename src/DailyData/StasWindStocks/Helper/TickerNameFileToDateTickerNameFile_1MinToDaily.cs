/*
 * Turns per-day folders of per-ticker minute CSV files into daily output, and separately copies
 * per-ticker files under a shared session range. The conversion walks each date folder under the
 * input path and reads every ticker file in it. It folds the in-session rows of a file into one
 * bar and hands an open row and a close row for that date to TickerNameFileToDateFile for writing.
 * The copy step first reads product time-zone settings. Then, for each date folder, it finds the
 * minutes that lie strictly inside every listed product's session and renames each file's session
 * range to the exchange-time span of those minutes.
 */
using System;
using System.Collections.Generic;
using System.IO;


using ALib.Misc; 
using ALib.Data.CSVOperation;


namespace DataEditor.Misc.DailyData.StasWindStocks.Helper
{
    public class TickerNameFileToDateTickerNameFile_1MinToDaily : TickerNameFileToDateTickerNameFile
    {
        /// <summary>
        /// Runs the conversion with no symbol filter: the empty array leaves the selection list
        /// empty, which lets every file through.
        /// </summary>
        public static void ConvertTickerNameFileToDateTickerNameFile_Futures(string inputPath, string outputPath)
        {
            ConvertTickerNameFileToDateTickerNameFile_Futures(inputPath, outputPath, new string[] { });
        }
        public static void ConvertTickerNameFileToDateTickerNameFile_Futures(string inputPath, string outputPath, params string[] selectedSymbolArray)
        {
            List<string> selected = new List<string>();
            foreach (var a in selectedSymbolArray)
            {
                selected.Add(a);
            }

            DirectoryInfo di = new DirectoryInfo(inputPath);
            DirectoryInfo[] diArr = di.GetDirectories();

            foreach (DirectoryInfo dri in diArr)
            {
                // Each subdirectory name is later read as the quote date through
                // DateTimeConverter.ToDate, and the files in it are processed one at a time.
                var quoteDate = dri.Name;
                FileInfo[] riArr = dri.GetFiles("*.csv");

                foreach (FileInfo fi in riArr)
                {
                    // A fresh map is built per file, so it only ever holds this folder's single
                    // date, and the outer and inner keys below are set to the same date.
                    Dictionary<DateTime, Dictionary<DateTime, List<string[]>>> resultDic = new Dictionary<DateTime, Dictionary<DateTime, List<string[]>>>();  // key1: tradintPlatformDateOne key2: tradingPlatformDate


                    // The file name without its extension is split on commas: field 1 is the
                    // exchange code and field 2 the ric, so a name with fewer than three fields
                    // makes the indexing throw.
                    var tickerObj = fi.Name.Replace(".csv", "").Split(',');
                    var tradingPlatform = tickerObj[1];
                    // With an empty selection nothing is filtered; otherwise only files whose
                    // field 1 is in the list are opened.
                    if (0 < selected.Count && !selected.Contains(tradingPlatform))
                    {
                        continue;
                    }
                    var data = CSVEditor.Open(fi.FullName);
                    if (data.Count <= 1)
                    {
                        // empty file, header only
                        continue;
                    }

                    var ric = tickerObj[2];
                    var exchange = tickerObj[1];


                    // The same session is used for every futures file whatever its exchange, and
                    // it drives both the row filter and the open and close times below.
                    string exchangeTradingSessionString = "093000-150000";
                    // The prefixed code, not the raw field, is what the name standardizer and the
                    // session reader receive.
                    exchange = "MM" + exchange;

                    string exchangeCode = TickerNameStandardizer.StandardizeFuturesName(exchange, ric);
                  

                    // One bar collects every in-session row of the file, so each file yields at
                    // most one daily bar.
                    var bar = new BarFormer(); 
                    foreach (string[] msg in data.GetRange(1, data.Count - 1))
                    {
                        // Column 0 holds the time of day, and InTradingSessionString excludes the
                        // session start but includes the end, so a row stamped 093000 is dropped
                        // while one stamped 150000 is kept.
                        var exchangeTime = ALib.DateTimeConverter.ToTime(msg[0]);

                        // select in-session record
                        if (false == new TradingSessionString(exchangeTradingSessionString).InTradingSessionString(exchangeTime))
                        {
                            continue;
                        }                     

                        // Columns 1 to 4 reach the bar as four prices in the order bid, ask, high,
                        // low, and column 5 as volume; double.Parse follows the current culture,
                        // so the files' decimal separator must match it.
                        var bidOne = double.Parse(msg[1]);
                        var askOne = double.Parse(msg[2]);
                        var high = double.Parse(msg[3]);
                        var low = double.Parse(msg[4]);
                        var volume = double.Parse(msg[5]);

                        bar.UpdateWithTickPrice(bidOne);
                        bar.UpdateWithTickPrice(askOne);
                        bar.UpdateWithTickPrice(high);
                        bar.UpdateWithTickPrice(low);
                        bar.UpdateWithTickVolume(volume);
                    }


                    // The date comes from the folder name, not from the rows, so every output row
                    // for this file carries that folder's date.
                    DateTime tradingPlatformDateOne = ALib.DateTimeConverter.ToDate(quoteDate);

                    DateTime tradingPlatformDate = tradingPlatformDateOne;

                    if (false == resultDic.ContainsKey(tradingPlatformDateOne))
                    {
                        resultDic.Add(tradingPlatformDateOne, new Dictionary<DateTime, List<string[]>>());
                    }
                    var tempDic = resultDic[tradingPlatformDateOne];
                    if (!tempDic.ContainsKey(tradingPlatformDate))
                    {
                        tempDic.Add(tradingPlatformDate, new List<string[]>());
                    }

                    TradingSessionStringReader tradingSessionStringReader = new TradingSessionStringReader();
                    tradingSessionStringReader.Add(exchange, new TradingSessionString(exchangeTradingSessionString));
                    // Adding the session TimeSpan to default(DateTime) gives a value on the
                    // minimum date whose time of day is the session start; only its HHmmss part is
                    // used.
                    var exchangeStartTime = default(DateTime) + new TradingSessionString(exchangeTradingSessionString).DayTradingStartTime;
                    // The open message sits one minute after session start, 09:31:00, and the
                    // close five minutes before the end, 14:55:00, both in exchange hours.
                    var openTime = exchangeStartTime + new TimeSpan(0, 0, 1, 0);
                    var exchangeEndTime = default(DateTime) + new TradingSessionString(exchangeTradingSessionString).DayTradingEndTime;
                    var closeTime = exchangeEndTime - new TimeSpan(0, 0, 5, 0);

                    string[] openMessage = new string[] {openTime.ToString("HHmmss.FFF"),
                    "o",
                    bar.Open.ToString()};

                    // The open row is added before the volume is checked.
                    resultDic[tradingPlatformDateOne][tradingPlatformDate].Add(openMessage);

                    // With zero in-session volume, control moves to the next file before the write
                    // below, so the open row already added is never written and that file produces
                    // no output.
                    if (0 == bar.Volume)
                    {
                        continue;
                    }
                    // After its time and the "c" tag, the close row carries open, high, low, close
                    // and volume in that order.
                    string[] closeMessage = new string[] { closeTime.ToString("HHmmss.FFF"),
                    "c",
                    bar.Open.ToString(),
                    bar.High.ToString(),
                    bar.Low.ToString(),
                    bar.Close.ToString(),
                    bar.Volume.ToString()};

                    resultDic[tradingPlatformDateOne][tradingPlatformDate].Add(closeMessage);


                    foreach (KeyValuePair<DateTime, Dictionary<DateTime, List<string[]>>> pair in resultDic)
                    {
                        foreach (List<string[]> l in pair.Value.Values)
                        {
                            // remove replicated time
                            List<string> timeList = new List<string>();
                            // Walking from the end keeps the last-added row for each time string
                            // and removes earlier rows with the same time; here the open and close
                            // times always differ, so nothing is removed.
                            for (int i = l.Count - 1; 0 <= i; i--)
                            {
                                var timeString = l[i][0];

                                if (!timeList.Contains(timeString))
                                {
                                    timeList.Add(timeString);
                                }
                                else
                                {
                                    l.RemoveAt(i);
                                }
                            }

                            // Rows are then ordered by TimeComparer before being written.
                            l.Sort(new TimeComparer());
                        }

                        // Writes the date's rows under the standardized name, passing a session
                        // reader that maps the prefixed exchange code to its session.
                        TickerNameFileToDateFile.TickerNameTimeSeriesToDateFile(
                            exchangeCode, tradingSessionStringReader, pair.Value, outputPath);
                    }
                }
            }
        }


        /// <summary>
        /// ProductInfo.csv must be semicolon separated, with the symbol in column 0 and integer
        /// platform and exchange time-zone indexes in columns 2 and 3; every row is read as data,
        /// so a header row would have to parse too.
        /// </summary>
        public static void ChangeWithCommonTime(string generalInfoPath, string inputPath, string outputPath)
        {
            var generalInfoFile = generalInfoPath + "/ProductInfo.csv";
            var productInfo = CSVEditor.Open(generalInfoFile, ";");
            List<string> productSymbol = new List<string>();
            Dictionary<string, int> dictTradingPlatformTimeZoneIndex = new Dictionary<string, int>();
            Dictionary<string, int> dictExchangeTimeZoneIndex = new Dictionary<string, int>();
            foreach (var row in productInfo)
            {
                string symbol = row[0];
                // A duplicate symbol fails this assert, and the dictionary Add calls below would
                // also throw on it.
                ALib.GoodValue.Assert(false == productSymbol.Contains(symbol));
                productSymbol.Add(symbol);

                var tradingPlatformTimeZoneIndex = int.Parse(row[2]);
                var exchangeTimeZoneIndex = int.Parse(row[3]);
                dictTradingPlatformTimeZoneIndex.Add(symbol, tradingPlatformTimeZoneIndex);
                dictExchangeTimeZoneIndex.Add(symbol, exchangeTimeZoneIndex);
            }

            DirectoryInfo di = new DirectoryInfo(inputPath);
            DirectoryInfo[] diArr = di.GetDirectories();

            foreach (DirectoryInfo dri in diArr)
            {
                var fiArr = dri.GetFiles("*.csv");
                Dictionary<string, TradingTiming> tradingTimingDic = new Dictionary<string, TradingTiming>();
                foreach (var fi in fiArr)
                {
                    // Files whose field 1 symbol is missing from ProductInfo.csv are skipped here
                    // and again in the copy loop.
                    var tickerObj = fi.Name.Split(',');
                    var symbol = tickerObj[1];
                    if (false == productSymbol.Contains(symbol))
                    {
                        continue;
                    }
                    // Splitting the full name on commas and dots makes field 3 the session range,
                    // so a,B,c,093000-150000.csv gives 093000-150000; a dot in an earlier field
                    // would shift this index.
                    string tradingSessionString = fi.Name.Split(',', '.')[3];

                    // Only the first file seen for a symbol sets its timing; later files of the
                    // same symbol are not checked against it.
                    if (false == tradingTimingDic.ContainsKey(symbol))
                    {
                        tradingTimingDic.Add(symbol, new TradingTiming(
                            dictTradingPlatformTimeZoneIndex[symbol], dictExchangeTimeZoneIndex[symbol], tradingSessionString));
                    }
                }

                var date = ALib.DateTimeConverter.ToDate(dri.Name);
                // Candidate minutes run from 06:00 to 17:59 in platform time on the folder's date,
                // 720 in all.
                TimeSpan start = new TimeSpan(6, 0, 0);
                TimeSpan end = new TimeSpan(18, 0, 0);
                TimeSpan interval = new TimeSpan(0, 1, 0);
                List<TimeSpan> commonTimes = new List<TimeSpan>();
                for (TimeSpan s = start; s < end; s += interval)
                {
                    bool flag = true;
                    foreach(var pt in tradingTimingDic)
                    {
                        // A minute counts only if every symbol's exchange time lies strictly
                        // inside a session range: the value is 1 at a range start, 0 at its end
                        // and 0 outside, and all three are rejected; with no symbols, every minute
                        // passes.
                        var res = pt.Value.GetTimePercentageLeftInSession(date + s);
                        if(!( 0 < res && res < 1))
                        {
                            flag = false;
                            break;
                        }
                    }
                    if(flag)
                    {
                        commonTimes.Add(s);
                    }
                }
                // Fails unless at least 30 minutes are shared by all symbols of this date.
                ALib.GoodValue.Assert(30 <= commonTimes.Count);


                foreach (var fi in fiArr)
                {
                    var tickerObj = fi.Name.Split(',');
                    var symbol = tickerObj[1];
                    string tradingSessionString = fi.Name.Split(',', '.')[3];
                    if (false == productSymbol.Contains(symbol))
                    {
                        continue;
                    }

                    // Only the first and last common minutes form the new range, each converted to
                    // the symbol's exchange time, so minutes between them that were not common,
                    // such as one session's break, still fall inside the written range.
                    string time0 = tradingTimingDic[symbol].ToExchangeTime(date + commonTimes[0]).ToString("HHmmss.FFF");
                    string time1 = tradingTimingDic[symbol].ToExchangeTime(date + commonTimes[commonTimes.Count - 1]).ToString("HHmmss.FFF");

                    var newTimeRange = time0 + "-" + time1;
                    // Every occurrence of the old session string in the name is replaced by the
                    // common range; the file content is copied unchanged, overwriting any existing
                    // target.
                    var dataOutputPath = string.Format("{0}/SyncData/{1}/{2}", outputPath, dri.Name, fi.Name.Replace(tradingSessionString, newTimeRange));
                    FileInfo fi_new = new FileInfo(dataOutputPath);
                    if (!fi_new.Directory.Exists)
                    {
                        fi_new.Directory.Create();
                    }
                    fi.CopyTo(fi_new.FullName, true);
                }

                Console.WriteLine(date.ToString("yyyyMMdd") + " Processed");
            }
        }
    }
}
