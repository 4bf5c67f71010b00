/*
 * Runs pipeline steps end to end on small file trees: splitting pipe-delimited exports into
 * per-date folders, turning a China futures daily file into per-date bar files and mending missing
 * days, renaming minute files to the minutes common to all products, and shifting dated files by
 * one date. Each test writes inputs with TestFiles under its own root, runs the steps and reads
 * the outputs back.
 */
using System;
using System.IO;
using System.Linq;
using DataEditor.Misc.DailyData.StasWindStocks.Helper;
using Xunit;

namespace DataEditor.Misc.Tests
{
    /// <summary>
    /// The public pipeline steps that no command calls, each on a small tree.
    /// </summary>
    public class DailyDataStepTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh root.
        /// </summary>
        private readonly string _root = TestFiles.NewFolder();

        private string Export(string name, params string[] lines)
        {
            string path = Path.Combine(_root, "export", name);
            TestFiles.Write(path, lines);
            return path;
        }

        [Fact]
        public void SplitOriginalDataWritesEachDateToItsFolderWithTheHeaderOnce()
        {
            string data = Path.Combine(_root, "Data");
            // Trade rows are grouped by their Date column into yyyyMMdd folders, each file
            // starting with the export's header once; the blank line is dropped.
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_Stock_Trade_Daily(
                Export("trade.txt", "Ticker|Date|Close", "600000.SH|2020-01-02|10", "600004.SH|2020-01-02|5", "", "600000.SH|2020-01-03|11"), data);
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_Index_Trade_Daily(
                Export("index.txt", "IndexId|Date|Close", "399300|2020-01-02|4050"), data);
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_Fund_Flow_Daily(
                Export("flow.txt", "Ticker|Date|Flow", "600000.SH|2020-01-03|7"), data);
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_Analyst_Pred_DailyUpdate(
                Export("analyst.txt", "Ticker|Date|Eps", "600000.SH|2020-01-02|1.2"), data);
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_CO_Accounting(
                Export("accounting.txt", "Ticker|Report|Date|PB|PE|LTOTAR|" + string.Join("|", Enumerable.Range(6, 18)),
                    "600000.SH|2019-12-31|2020-01-02|" + string.Join("|", Enumerable.Range(3, 21))), data);
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_Index_Weight_Daily(
                Export("weight.txt", "IndexId|Date|Ticker|Weight", "399300|2020-01-02|600000.SH|0.5", "000300|2020-01-02|600000.SH|0.5"), data);
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.SplitOriginalData_Stock_Basic(
                Export("basic.txt", "Ticker|Name", "600000.SH|PF"), data);

            Assert.Equal(new[] { "Ticker|Date|Close", "600000.SH|2020-01-02|10", "600004.SH|2020-01-02|5" },
                File.ReadAllLines(Path.Combine(data, "20200102", "Stock_Trade_Daily_20200102.txt")));
            Assert.Equal(new[] { "Ticker|Date|Close", "600000.SH|2020-01-03|11" },
                File.ReadAllLines(Path.Combine(data, "20200103", "Stock_Trade_Daily_20200103.txt")));
            // Analyst_Pred_DailyUpdate and CO_Accounting join the date to the name without an
            // underscore.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(data, "20200102", "Index_Trade_Daily_20200102.txt")).Length);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(data, "20200103", "Fund_Flow_Daily_20200103.txt")).Length);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(data, "20200102", "Analyst_Pred_DailyUpdate20200102.txt")).Length);
            // The expected header has BOOKVALUE where the export had PB and PE, followed by
            // LTOTAR.
            Assert.StartsWith("Ticker|Report|Date|BOOKVALUE|LTOTAR|", File.ReadAllLines(Path.Combine(data, "20200102", "CO_Accounting20200102.txt"))[0]);
            // Only index 399300's rows are kept, in a file whose name carries no date.
            Assert.Equal(new[] { "IndexId|Date|Ticker|Weight", "399300|2020-01-02|600000.SH|0.5" },
                File.ReadAllLines(Path.Combine(data, "20200102", "Index_Weight_Daily.txt")));
            // The basic export has no date column and is expected in 20200103, the latest date
            // folder written before it.
            Assert.True(File.Exists(Path.Combine(data, "20200103", "Stock_Basic_20200103.txt")));
        }

        [Fact]
        public void ChinaFuturesDailyBarsCarryAMissingContractFlatButNotAnExpiredOne()
        {
            string input = Path.Combine(_root, "Input");
            string output = Path.Combine(_root, "Output");
            TestFiles.Write(Path.Combine(_root, "TickerTradingSession.txt"), "IF,093000-150000");
            TestFiles.Write(Path.Combine(_root, "SymbolList.csv"), "IF,IF");
            // Rows are contract, date, open, high, low, close, a field not seen in the output,
            // volume and one more such field.
            TestFiles.Write(Path.Combine(input, "IF.csv"),
                "IF1912,2019-12-31,4000,4050,3990,4020,0,100,0",
                "IF2001,2019-12-31,4010,4060,4000,4030,0,50,0",
                "IF2001,2020-01-02,4030,4080,4020,4070,0,60,0",
                "IF2002,2020-01-02,4040,4090,4030,4080,0,70,0",
                "IF2001,2020-01-03,4070,4100,4060,4090,0,80,0",
                "IF1912,2020-01-03,4000,4050,3990,4020,0,100,0");

            TickerNameFileToDateTickerNameFile_ChinaFutures_DailyBars.ConvertTickerNameFileToDateTickerNameFile_Futures(input, output);
            TickerNameFileToDateTickerNameFile_ChinaFutures_DailyBars.MendUpMissingDays(output);

            // IF1912, whose month has passed, is expected neither carried into 2020-01-02 nor
            // written for 2020-01-03, even though it has a row there.
            string secondDay = File.ReadAllText(Path.Combine(output, "20200102.csv"));
            Assert.DoesNotContain("Futures,IF,201912", secondDay);
            string[] thirdDay = File.ReadAllLines(Path.Combine(output, "20200103.csv"));
            Assert.DoesNotContain("Futures,IF,201912,093000-150000", thirdDay);
            // IF2002 has no row on 2020-01-03, so it is carried from its 4080 close: an open line
            // and a bar at that price with volume 0.
            int carried = Array.IndexOf(thirdDay, "Futures,IF,202002,093000-150000");
            Assert.Equal(new[] { "093100,o,4080", "145500,c,4080,4080,4080,4080,0" }, thirdDay.Skip(carried + 1).Take(2));
            int traded = Array.IndexOf(thirdDay, "Futures,IF,202001,093000-150000");
            // A traded bar line holds columns 3 to 6 of its row and the volume from column 8.
            Assert.Equal("145500,c,4070,4100,4060,4090,80", thirdDay[traded + 2]);
        }

        [Fact]
        public void ChangeWithCommonTimeNamesTheCommonMinutesInEachExchangeTime()
        {
            string input = Path.Combine(_root, "Input");
            // The two products share the third field and differ in the last, and NK's names come
            // out one hour later than IF's.
            TestFiles.Write(Path.Combine(_root, "Info", "ProductInfo.csv"), "IF;Futures;210;210", "NK;Futures;210;235");
            TestFiles.Write(Path.Combine(input, "20200102", "Futures,IF,202001,093000-150000.csv"), "093100,1");
            TestFiles.Write(Path.Combine(input, "20200102", "Futures,NK,202003,090000-150000.csv"), "090100,2");

            TickerNameFileToDateTickerNameFile_1MinToDaily.ChangeWithCommonTime(Path.Combine(_root, "Info"), input, Path.Combine(_root, "Output"));

            string sync = Path.Combine(_root, "Output", "SyncData", "20200102");
            // The common minutes run from 09:31 to 13:59 in IF's time and are named an hour later
            // in NK's; file contents are copied unchanged.
            Assert.Equal(new[] { "Futures,IF,202001,093100-135900.csv", "Futures,NK,202003,103100-145900.csv" },
                Directory.GetFiles(sync).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("090100,2", File.ReadAllText(Path.Combine(sync, "Futures,NK,202003,103100-145900.csv")).Trim());
        }

        [Fact]
        public void ShiftDateMovesEachFileOntoTheNextDate()
        {
            foreach (string date in new[] { "20200101", "20200102", "20200103" })
            {
                TestFiles.Write(Path.Combine(_root, date + ".csv"), date);
            }
            // Each file takes the name of the next later date, so 20200101 is left with no file
            // and 20200102 holds the old 20200101 content.
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.ShiftDate(_root);
            Assert.False(File.Exists(Path.Combine(_root, "20200101.csv")));
            Assert.Equal("20200101", File.ReadAllText(Path.Combine(_root, "20200102.csv")).Trim());
            Assert.Equal("20200102", File.ReadAllText(Path.Combine(_root, "20200103.csv")).Trim());
        }
    }
}
