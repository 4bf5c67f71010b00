/*
 * Appends per-day groups of CSV rows to text files under an output folder. Each method walks the
 * date-to-rows dictionary, skips days with no rows, and appends one block per day: a header line,
 * each row joined with commas, then a line holding only "|" that ends the block. The first two
 * methods write one file per date named yyyyMMdd.csv, with a header of ticker name plus session
 * string. The session comes either from TradingSessionStringReader for that date or from a fixed
 * string. The third method collects every day of a ticker into one file named after the ticker.
 * Because files are opened for appending, several tickers can share one date file, and running
 * again adds the blocks a second time.
 */
using ALib;
using ALib.Data.CSVOperation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataEditor.Misc.DailyData
{
    public class TickerNameFileToDateFile
    {
        /// <summary>
        /// tickerName must contain a comma: its second comma-separated field is the reader's lookup
        /// key, so "A,B" looks up "B", and a name with no comma throws IndexOutOfRangeException.
        /// The session is looked up per date, so headers can differ day to day.
        /// </summary>
        public static void TickerNameTimeSeriesToDateFile(string tickerName, TradingSessionStringReader tickerTradingSession, Dictionary<DateTime, List<string[]>> dateSeries, string outputPath)
        {
            DirectoryInfo outputFolder = new(outputPath);
            foreach (KeyValuePair<DateTime, List<string[]>> kvp in dateSeries)
            {
                if (kvp.Value.Count < 1) continue;  //  檔案資料太少
                string dateString = kvp.Key.ToString("yyyyMMdd");
                string tradingSessionString = tickerTradingSession.GetTradingSessionString(tickerName.Split(',')[1], DateTimeConverter.ToDate(dateString)).ToString();
                string newFileName = outputFolder.FullName + $@"/{dateString}.csv";
                string dataTitle = tickerName + "," + tradingSessionString;

                // The folder is created only once a non-empty day turns up, so an input with only
                // empty days creates nothing.
                if (!outputFolder.Exists) outputFolder.Create();
                // 2.1 新增寫入標題
                using (var sw = new StreamWriter(newFileName, true))
                {
                    sw.WriteLine(dataTitle);
                    for (int i = 0; i < kvp.Value.Count; i++)
                    {
                        string line = CollectionToString.ArrayToString(kvp.Value[i], ",");
                        sw.WriteLine(line);
                    }
                    sw.WriteLine("|");
                }

                Console.WriteLine($"OutputDateFile\t" + dateString + "\t" + tickerName);
            }
        }
        /// <summary>
        /// Same output as the reader-based overload, except that every date gets the same session
        /// string and the console line is shorter.
        /// </summary>
        public static void TickerNameTimeSeriesToDateFile(string tickerName, string tickerTradingSessionString, Dictionary<DateTime, List<string[]>> dateSeries, string outputPath)
        {
            DirectoryInfo outputFolder = new(outputPath);
            foreach (KeyValuePair<DateTime, List<string[]>> kvp in dateSeries)
            {
                if (kvp.Value.Count < 1) continue;  //  檔案資料太少
                string dateString = kvp.Key.ToString("yyyyMMdd");
                string newFileName = outputFolder.FullName + $@"/{dateString}.csv";
                string dataTitle = tickerName + "," + tickerTradingSessionString;

                if (!outputFolder.Exists) outputFolder.Create();
                // 2.1 新增寫入標題
                using (var sw = new StreamWriter(newFileName, true))
                {
                    sw.WriteLine(dataTitle);
                    for (int i = 0; i < kvp.Value.Count; i++)
                    {
                        string line = CollectionToString.ArrayToString(kvp.Value[i], ",");
                        sw.WriteLine(line);
                    }
                    sw.WriteLine("|");
                }

                Console.WriteLine(dateString + "," + tickerName);
            }
        }
        /// <summary>
        /// The file name uses the whole tickerName, commas included. Every date goes into that one
        /// file, and each block's header holds only that day's session string, since the file name
        /// already carries the ticker.
        /// </summary>
        public static void TickerNameTimeSeriesToTickerNameFile(string tickerName, TradingSessionStringReader tickerTradingSession, Dictionary<DateTime, List<string[]>> dateSeries, string outputPath)
        {
            DirectoryInfo outputFolder = new(outputPath);
            foreach (KeyValuePair<DateTime, List<string[]>> kvp in dateSeries)
            {
                if (kvp.Value.Count < 1) continue;  //  檔案資料太少
                string dateString = kvp.Key.ToString("yyyyMMdd");
                string tradingSessionString = tickerTradingSession.GetTradingSessionString(tickerName.Split(',')[1], DateTimeConverter.ToDate(dateString)).ToString();
                string newFileName = outputFolder.FullName + $@"/{tickerName}.csv";

                if (!outputFolder.Exists) outputFolder.Create();
                // 2.1 新增寫入標題
                using (var sw = new StreamWriter(newFileName, true))
                {
                    sw.WriteLine(tradingSessionString);
                    for (int i = 0; i < kvp.Value.Count; i++)
                    {
                        string line = CollectionToString.ArrayToString(kvp.Value[i], ",");
                        sw.WriteLine(line);
                    }
                    sw.WriteLine("|");
                }

                Console.WriteLine(dateString + "," + tickerName);
            }
        }
    }
}
