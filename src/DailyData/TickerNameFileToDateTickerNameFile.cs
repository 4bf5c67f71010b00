/*
 * Saves each day's rows as a separate CSV in a subfolder named by date, with a file name built
 * from the ticker and, in two variants, a trading session string. One variant looks the session up
 * through TradingSessionStringReader and skips days with fewer than 30 rows. Another builds the
 * session from the first and last row times and skips days spanning two hours or less. The third
 * uses the ticker name alone and saves every day. Writing is handed to CSVEditor.Save.
 */
using ALib;
using ALib.Data.CSVOperation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataEditor.Misc.DailyData
{
    public class TickerNameFileToDateTickerNameFile
    {
        /// <summary>
        /// TickerNameTimeSeries to Date-TickerNameFile
        /// </summary>
        public static void TickerNameTimeSeriesToDateTickerNameFile(string tickerName, TradingSessionStringReader tickerTradingSession, Dictionary<DateTime, List<string[]>> dateSeries, string outputPath)
        {
            DirectoryInfo outputFolder = new(outputPath);
            foreach (KeyValuePair<DateTime, List<string[]>> kvp in dateSeries)
            {
                // Days with fewer than 30 rows are skipped, a tighter cut than the one-row minimum
                // in TickerNameFileToDateFile.
                if (kvp.Value.Count < 30) continue;  //  檔案資料太少
                string dateString = kvp.Key.ToString("yyyyMMdd");
                string tradingSessionString = tickerTradingSession.GetTradingSessionString(tickerName.Split(',')[1], DateTimeConverter.ToDate(dateString)).ToString();
                string newFileName = outputFolder.FullName + $@"/{dateString}/{tickerName + "," + tradingSessionString}.csv";
                CSVEditor.Save(kvp.Value, newFileName);

                Console.WriteLine(dateString + "," + tickerName);
            }
        }
        /// <summary>
        /// TickerNameTimeSeries to Date-TickerNameFile
        /// </summary>
        public static void TickerNameTimeSeriesToDateTickerNameFile_WithTradingSessionAutoGeneration(string tickerName, Dictionary<DateTime, List<string[]>> dateSeries, string outputPath)
        {
            DirectoryInfo outputFolder = new(outputPath);
            foreach (KeyValuePair<DateTime, List<string[]>> kvp in dateSeries)
            {
                DateTime date = kvp.Key;
                string dateString = date.ToString("yyyyMMdd");
                // Assumes column 0 of each row holds a time and the rows are in time order; a day
                // with an empty list throws here.
                TimeSpan startTime = DateTimeConverter.ToTime(kvp.Value[0][0]);
                TimeSpan endTime = DateTimeConverter.ToTime(kvp.Value[kvp.Value.Count - 1][0]);
                // Example: start 09:00 and end 10:59 gives 11:00 >= 10:59, so the day is skipped;
                // 08:45 to 13:45 is kept.
                if (startTime + new TimeSpan(2, 0, 0) >= endTime) continue;  //  檔案資料太少
                // Adding each TimeSpan to a default DateTime allows HHmmss formatting, so 08:45 to
                // 13:45 gives "084500-134500".
                string tradingSessionString = (new DateTime() + startTime).ToString("HHmmss") + "-" + (new DateTime() + endTime).ToString("HHmmss");
                string newFileName = outputFolder.FullName + $@"/{dateString}/{tickerName + "," + tradingSessionString}.csv";
                CSVEditor.Save(kvp.Value, newFileName);

                Console.WriteLine(dateString + "," + tickerName);
            }
        }
        public static void TickerNameTimeSeriesToDateTickerNameFile(string tickerName, Dictionary<DateTime, List<string[]>> dateSeries, string outputPath)
        {
            DirectoryInfo outputFolder = new(outputPath);
            foreach (KeyValuePair<DateTime, List<string[]>> kvp in dateSeries)
            {
                string dateString = kvp.Key.ToString("yyyyMMdd");
                // No row-count or span filter here, so every date in the dictionary is saved,
                // including days with empty lists.
                string newFileName = outputFolder.FullName + $@"/{dateString}/{tickerName}.csv";
                CSVEditor.Save(kvp.Value, newFileName);
            }
        }
    }
}
