/*
 * Turns per-contract CSV files of Chinese futures daily bars into per-day date files, fills days
 * on which a contract has no record with flat bars carried from the day before, and merges two
 * folders of such date files. The conversion reads SymbolList.csv and TickerTradingSession.txt
 * from the parent of the input folder, maps each ticker's letter prefix, names the contract
 * Futures,symbol,yyyyMM and writes each valid row as an open row and a close row through
 * TickerNameFileToDateFile. MendUpMissingDays rewrites the date files that step produces in place,
 * so it runs after the conversion.
 */
using ALib;
using ALib.Data.CSVOperation;
using ALib.Misc;
using ALib.Data.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WorldClock;
using DataEditor.Misc.DailyData;

namespace DataEditor.Misc.DailyData.StasWindStocks.Helper
{
    public class TickerNameFileToDateTickerNameFile_ChinaFutures_DailyBars : TickerNameFileToDateTickerNameFile
    {
        /// <summary>
        /// Handles every *.csv under inputPath row by row, so a row is written out as soon as it
        /// passes the checks below, and a row that fails any check is skipped without error.
        /// </summary>
        public static void ConvertTickerNameFileToDateTickerNameFile_Futures(string inputPath, string outputPath)
        {
            ///------------Initial--------------------
            var inputdir = new DirectoryInfo(inputPath);
            var files = Dir.GetAllFiles(inputdir, "*.csv");

            // Splits a ticker into its leading non-digit part and the digits after it, so IF1609
            // gives symbol IF and month 1609; only the first match is used below.
            var futuresNameRegex = new Regex("(?<symbol>\\D+)(?<month>\\d+)");
            var tickerTradingSessionReader = new TradingSessionStringReader(inputdir.FullName + "/../TickerTradingSession.txt");

            //读取期货品种前缀对应表
            var symbolsArray = CSVEditor.Open(inputdir.FullName + "/../SymbolList.csv");
            // Maps the prefix in column 0 to the symbol in column 1; a prefix listed twice makes
            // Add throw and stops the run.
            var symbolDictionary = new Dictionary<string, string>();
            foreach (var symbolsRow in symbolsArray)
            {
                symbolDictionary.Add(symbolsRow[0], symbolsRow[1]);
            }

            foreach (var file in files)
            {
                var inputArray = CSVEditor.Open(file.FullName);
                // A file with one row or none is skipped.
                if (inputArray.Count <= 1)
                {
                    continue;
                }
                foreach (var array in inputArray)
                {
                    // Index 0 of the matches is read without a count check, so each first cell
                    // needs the non-digit-then-digit pattern.
                    var futuresName = futuresNameRegex.Matches(array[0]);
                    string underlyingSymbol = futuresName[0].Groups["symbol"].Captures[0].Value;
                    // A prefix absent from SymbolList.csv drops the row, so that file also decides
                    // which contracts are kept.
                    if (!symbolDictionary.ContainsKey(underlyingSymbol))
                    {
                        continue;
                    }
                    underlyingSymbol = symbolDictionary[underlyingSymbol];
                    string monthCode = futuresName[0].Groups["month"].Captures[0].Value;

                    // Expands the contract month to yyyyMM: four digits get 20 (1609 becomes
                    // 201609); three digits get 201 when the first digit is below 5 (609 becomes
                    // 201609) and 200 otherwise (912 becomes 200912).
                    GoodValue.Assert(monthCode.Length == 3 || monthCode.Length == 4);
                    if (monthCode.Length == 4)
                    {
                        monthCode = "20" + monthCode;
                    }
                    else if (monthCode.Length == 3)
                    {
                        if (int.Parse(monthCode[0].ToString()) < 5)
                        {
                            monthCode = "201" + monthCode;
                        }
                        else
                        {
                            monthCode = "200" + monthCode;
                        }
                    }
                    string futuresTickerName = TickerNameStandardizer.StandardizeFuturesName(underlyingSymbol, monthCode);

                    // Looked up by the mapped symbol without a date, so the reader's per-day
                    // exception entries are not used here; a symbol missing from
                    // TickerTradingSession.txt throws.
                    var tradingSession = tickerTradingSessionReader.GetTradingSessionString(underlyingSymbol);

                    // The session times are added to tick zero only to get a DateTime that can be
                    // formatted as a time of day; the date part is never written.
                    var tempDateTime = new DateTime(0);
                    DateTime dayStart = tempDateTime + tradingSession.DayTradingStartTime;
                    // The open row sits one minute after the day session starts and the close row
                    // five minutes before it ends, so a 09:15 to 15:15 session gives 09:16 and
                    // 15:10.
                    DateTime openTime = dayStart + new TimeSpan(0, 0, 1, 0);
                    DateTime dayEnd = tempDateTime + tradingSession.DayTradingEndTime;

                    var closeTime = dayEnd - new TimeSpan(0, 0, 5, 0);

                    // Built fresh for each row, so each write below carries one day with one open
                    // row and one close row.
                    var data = new Dictionary<DateTime, Dictionary<DateTime, List<string[]>>>();
                    // A row needs exactly nine columns and a date other than null; column 6 is
                    // never read.
                    if (array.Length != 9 || array[1].ToLower() == "null")
                    {
                        continue;
                    }
                    var date = DateTimeConverter.ToDate(array[1]);
                    // The first six digits of yyyyMMdd give the bar's month, e.g. 20161003 gives
                    // 201610; a bar whose month is later than the contract month (201610 against
                    // 201609) is dropped.
                    int barMonth = int.Parse(date.ToString("yyyyMMdd").Substring(0, 6));
                    int contractMonth = int.Parse(monthCode);
                    if (contractMonth < barMonth)
                    {
                        continue;
                    }


                    if (!data.ContainsKey(date))
                    {
                        data.Add(date, new Dictionary<DateTime, List<string[]>>());
                    }
                    var dayData = data[date];
                    // The inner dictionary is keyed by the same date, so it holds one list for the
                    // day.
                    if (!dayData.ContainsKey(date))
                    {
                        dayData.Add(date, new List<string[]>());//累计数据
                    }

                    var open = double.Parse(array[2]);
                    var high = double.Parse(array[3]);
                    var low = double.Parse(array[4]);
                    var close = double.Parse(array[5]);
                    var volume = double.Parse(array[7]);

                    if (open <= 0 || high <= 0 || low <= 0 || close <= 0)
                    {
                        continue;
                    }
                    // With digitUnit at 1 the scaling leaves every value as it was.
                    double digitUnit = 1;
                    open *= digitUnit;
                    high *= digitUnit;
                    low *= digitUnit;
                    volume /= digitUnit;

                    // High and low are widened to take in open and close, so the asserts below
                    // hold; open 10, high 9.5 and close 9 give high 10.
                    high = Math.Max(Math.Max(open, close), high);
                    low = Math.Min(Math.Min(open, close), low);

                    // A second check drops prices of 0.1 or less and rows with zero volume.
                    if (open <= 0.1 || high <= 0.1 || low <= 0.1 || close <= 0.1 || volume <= 0)
                    {
                        continue;
                    }

                    GoodValue.Assert(open <= high && close <= high && low <= open && low <= close);
                    GoodValue.Assert(volume >= 0);
                    GoodValue.Assert(low > 0);
                    // Open row layout: time, "o", open. Close row layout: time, "c", open, high,
                    // low, close, volume.
                    var openArray = new string[] { openTime.ToString("HHmmss.FFF"), "o", open.ToString() };

                    dayData[date].Add(openArray);

                    var closeArray = new string[] { closeTime.ToString("HHmmss.FFF"), "c", open.ToString(), high.ToString(), low.ToString(), close.ToString(), volume.ToString() };
                    dayData[date].Add(closeArray);



                    if (inputArray.Count > 0)
                    {
                        foreach (var timeSeriesDateTimeDataList in data)
                        {
                            foreach (var timeSeriesTimeDataList in timeSeriesDateTimeDataList.Value.Values)
                            {
                                List<string> times = new List<string>();
                                // Walks the list from the end and keeps the last entry for each
                                // time string, removing earlier ones, then puts the kept rows in
                                // time order.
                                for (int i = timeSeriesTimeDataList.Count - 1; i >= 0; i--)
                                {
                                    var time = timeSeriesTimeDataList[i][0];
                                    if (!times.Contains(time))
                                    {
                                        times.Add(time);
                                    }
                                    else
                                    {
                                        timeSeriesTimeDataList.RemoveAt(i);
                                    }
                                }
                                timeSeriesTimeDataList.Sort(new TimeComparer());
                            }

                            // Writes the day's rows under the standardized ticker name into
                            // outputPath, handing the session reader on to that writer.
                            TickerNameFileToDateFile.TickerNameTimeSeriesToDateFile(futuresTickerName, tickerTradingSessionReader,timeSeriesDateTimeDataList.Value, outputPath);
                        }
                    }
                }


            }
        }


        /// <summary>
        /// Takes date files in pairs in the order Dir.GetAllFiles lists them and rewrites the later
        /// file so it also holds a flat record for each futures contract the earlier file has and
        /// it lacks. The later file is rewritten before it becomes the earlier file of the next
        /// pair, so a contract missing several days in a row is carried through each of them.
        /// </summary>
        public static void MendUpMissingDays(string inputPath)
        {
            var files = Dir.GetAllFiles(new DirectoryInfo(inputPath), "*.csv");
            for (int i = 1; i < files.Count; i++)
            {
                var futureFile = files[i - 1];
                var nextDayFutureFile = files[i];

                //==============================================
                Dictionary<string, string> newestDataOfEach = new Dictionary<string, string>();
                using (StreamReader reader = new StreamReader(futureFile.FullName))
                {
                    // Records are separated by '|'; each needs a header line and at least two data
                    // lines, as the second and third lines are read without a length check.
                    string[] records = reader.ReadToEnd().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string record in records)
                    {
                        var ticks = record.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        if (ticks.Length == 0)
                        {
                            continue;
                        }
                        var header = ticks[0].Split(',');
                        // Futures headers are keyed by their first three fields
                        // (Futures,symbol,yyyyMM), others by their first two; a key repeated
                        // within one file makes Add throw.
                        var key = (header[0] == "Futures" ? string.Join(",", header[0], header[1], header[2]) : string.Join(",", header[0], header[1]));
                        var dataLastButOne = ticks[1].Split(',');
                        var data = ticks[2].Split(',');

                        // The carried open row keeps its time and tag but takes the earlier day's
                        // close, and the carried close row uses that close as open, high, low and
                        // close with volume 0; a record closing at 3500 gives
                        // 3500,3500,3500,3500,0.
                        var lastButOneBar = string.Format("{0},{1},{2}", dataLastButOne[0], dataLastButOne[1], data[5]);
                        var lastBar = string.Format("{0},{1},{2},{3},{4},{5},{6}", data[0], data[1], data[5], data[5], data[5], data[5],0);

                        newestDataOfEach.Add(key, string.Join("\r\n", ticks[0], lastButOneBar, lastBar));
                    }
                }


                //==============================================

                Dictionary<string, string> tobeUpdated = new Dictionary<string, string>();
                using (StreamReader reader = new StreamReader(nextDayFutureFile.FullName))
                {
                    string[] records = reader.ReadToEnd().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string record in records)
                    {
                        var ticks = record.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        if (ticks.Length == 0)
                        {
                            continue;
                        }

                        var header = ticks[0].Split(',');
                        var key = (header[0] == "Futures" ? string.Join(",", header[0], header[1], header[2]) : string.Join(",", header[0], header[1]));
                        var dataLastButOne = ticks[1].Split(',');
                        var data = ticks[2].Split(',');

                        // Records already in the later file keep their values, cut down to the
                        // header, the open row's first three fields and the close row's first
                        // seven.
                        var lastButOne = string.Format("{0},{1},{2}", dataLastButOne[0], dataLastButOne[1], dataLastButOne[2]);
                        var lastBar = string.Format("{0},{1},{2},{3},{4},{5},{6}", data[0], data[1], data[2], data[3], data[4], data[5], data[6]);
                        tobeUpdated.Add(key, string.Join("\r\n", ticks[0], lastButOne, lastBar));

                    }
                }
                //==============================================
                int dateFrom = int.Parse(futureFile.Name.Replace(".csv", ""));
                int dateTo = int.Parse(nextDayFutureFile.Name.Replace(".csv", ""));
                foreach (var item in newestDataOfEach)
                {
                    var key = item.Key;
                    if (!tobeUpdated.ContainsKey(key))
                    {
                        // Only futures are carried forward; a missing stock or index record is not
                        // added.
                        if (key.StartsWith("Futures"))
                        {
                            // Appending 31 to the contract month gives a date bound, so
                            // Futures,IF,201609 gives 20160931; once the later file's date passes
                            // it the contract is not carried.
                            var date = int.Parse(key.Split(',')[2] + "31");
                            if (dateTo > date)
                            {
                                continue;
                            }
                            tobeUpdated.Add(item.Key, item.Value);
                        }
                    }

                }
                // Overwrites the later file with each record followed by a line holding only '|'.
                StreamWriter writer = new StreamWriter(nextDayFutureFile.FullName, false);
                foreach (var item in tobeUpdated)
                {
                    writer.WriteLine(item.Value + "\r\n" + "|");
                }
                writer.Close();
            }
        }
        /// <summary>
        /// Takes the union of file names in the two folders (top level only); a name present in
        /// both is written as the first folder's text followed by the second's, a name in one
        /// folder is copied, and the output folder is created if missing.
        /// </summary>
        public static void MergeTwoProcessedD(string inputPath1, string inputPath2, string outPath, bool addMmForFutures)
        {
            DirectoryInfo inputDirectoryInfo1 = new DirectoryInfo(inputPath1);
            DirectoryInfo inputDirectoryInfo2 = new DirectoryInfo(inputPath2);
            DirectoryInfo outDirectoryInfo = new DirectoryInfo(outPath);
            if (!outDirectoryInfo.Exists)
            {
                outDirectoryInfo.Create();
            }

            var files1 = inputDirectoryInfo1.GetFiles();
            var files2 = inputDirectoryInfo2.GetFiles();
            List<string> filesAll = new List<string>();
            foreach (var item in files1)
            {
                var fileName = item.Name;
                if (!filesAll.Contains(fileName))
                {
                    filesAll.Add(fileName);
                }
            }

            foreach (var item in files2)
            {
                var fileName = item.Name;
                if (!filesAll.Contains(fileName))
                {
                    filesAll.Add(fileName);
                }
            }

            foreach (var item in filesAll)
            {
                var f1 = new FileInfo(Path.Combine(inputPath1, item));
                var f2 = new FileInfo(Path.Combine(inputPath2, item));
                var fo = new FileInfo(Path.Combine(outPath, item));

                if (f1.Exists || f2.Exists)
                {
                    if (f1.Exists && f2.Exists)
                    {
                        using (StreamReader sr1 = new StreamReader(f1.FullName))
                        {

                            using (StreamReader sr2 = new StreamReader(f2.FullName))
                            {
                                var textCombined = sr1.ReadToEnd() + sr2.ReadToEnd();
                                using (StreamWriter sw = new StreamWriter(fo.FullName))
                                {
                                    if (addMmForFutures)
                                    {
                                        // Inserts MM after each "Futures," in the merged text, so
                                        // Futures,IF,201609 becomes Futures,MMIF,201609; files
                                        // copied from one side are left as they are.
                                        textCombined = textCombined.Replace("Futures,", "Futures,MM");
                                    }
                                    sw.Write(textCombined);
                                    Console.WriteLine(fo.Name);
                                }
                            }
                        }
                    }
                    else if (f1.Exists)
                    {
                        // Overwrites a file of that name, as the merge above does.
                        f1.CopyTo(fo.FullName, true);
                    }
                    else if (f2.Exists)
                    {
                        f2.CopyTo(fo.FullName, true);
                    }
                }
            }
        }
    }
}
