/*
 * Runs the program's commands end to end through Program.Main and checks the files each one
 * writes. Every test builds its input under a fresh root folder, runs the command from the root's
 * "run" folder, and reads the output back. Some commands work inside "run" and others reach
 * sibling folders such as "in", "out" or "data" through "..". The shared Main helper also fails a
 * test whenever the command's output mentions an exception. Placing the class in the
 * "WorkingDirectory" collection stops xUnit from running these tests in parallel with other tests
 * in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DataEditor.Misc.Tests
{
    /// <summary>
    /// Each command run through Program.Main from a working folder "run" whose sibling folders
    /// hold the data that the commands reach through "..".
    /// </summary>
    [Collection("WorkingDirectory")]
    public class ProgramCommandTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own root from
        /// TestFiles.NewFolder and no files are shared between tests.
        /// </summary>
        private readonly string _root = TestFiles.NewFolder();
        private string Run => Path.Combine(_root, "run");

        /// <summary>
        /// Creates "run" before the call because it is the working folder. Any output containing
        /// "Exception" fails the test here, so commands that catch and print their own errors are
        /// still caught.
        /// </summary>
        private string Main(params string[] args)
        {
            Directory.CreateDirectory(Run);
            string output = TestFiles.RunMain(Run, args);
            Assert.DoesNotContain("Exception", output);
            return output;
        }

        /// <summary>
        /// Writes one in-session bar file with two rows, each holding half the volume so the day's
        /// total equals volume. For bid 2000 and volume 100 the last row is
        /// "145900,2000,2000.25,2001,1999.75,50".
        /// </summary>
        private void WriteBars(string date, string month, double bid, double volume)
        {
            TestFiles.Write(Path.Combine(_root, "in", date, $"Futures,ES,{month},093000-150000.csv"),
                "Time,Bid,Ask,High,Low,Volume",
                $"093100,{bid - 1},{bid - 0.75},{bid},{bid - 1.25},{volume / 2}",
                $"145900,{bid},{bid + 0.25},{bid + 1},{bid - 0.25},{volume / 2}");
        }

        [Fact]
        public void MissingCommandIsReportedAndReturns()
        {
            // Calls RunMain directly, not the Main helper, because the expected output contains an
            // exception. No arguments are passed.
            string output = TestFiles.RunMain(_root);
            Assert.Contains("IndexOutOfRangeException", output);
        }

        [Fact]
        public void GenCpaPrefixesIdAndAppendsParameters()
        {
            TestFiles.Write(Path.Combine(Run, "GenCPA", "Input", "list.csv"), "ES", "NQ");
            // The seven arguments are appended to each input line in the order given, after the
            // fixed 107001 prefix.
            Main("gencpa", "0.5", "2", "3", "0.9", "0.1", "4", "0.7");
            Assert.Equal(new[] { "107001,ES,0.5,2,3,0.9,0.1,4,0.7", "107001,NQ,0.5,2,3,0.9,0.1,4,0.7" },
                File.ReadAllLines(Path.Combine(Run, "GenCPA", "Output", "list.csv")));
        }

        [Fact]
        public void GenPairXAppendsParametersToBothLegs()
        {
            TestFiles.Write(Path.Combine(Run, "GenPairX", "Input", "pairs.csv"), "ES,NQ");
            Main("genpairx", "0.5", "2", "3", "0.9", "0.1", "4", "0.7");
            Assert.Equal(new[] { "ES,NQ,0.5,2,3,0.9,0.1,4,0.7" },
                File.ReadAllLines(Path.Combine(Run, "GenPairX", "Output", "pairs.csv")));
        }

        /// <summary>
        /// On 20150902 the 201512 contract has more volume than 201509 (100 against 10), so it
        /// takes over. The last bids that day are 1900 and 2010. The expected first-day values are
        /// the earlier bars shifted by 1900 − 2010 = −110 (2000 becomes 1890), or scaled by
        /// 1900/2010 ≈ 0.9453 (2000 becomes about 1890.55), given in quarter steps. The volume of
        /// 50 is left unchanged.
        /// </summary>
        [Theory]
        [InlineData("false", "1890,1890.25,1891,1889.75")]
        [InlineData("true", "1890.5,1890.75,1891.5,1890.25")]
        public void BackAdjustRollsOntoLaterMonthAndAdjustsEarlierDates(string useRatio, string firstDayLastRow)
        {
            TestFiles.Write(Path.Combine(_root, "info", "ProductInfo.csv"), "ES;Futures;4;35;35;USD;0.25");
            WriteBars("20150901", "201509", 2000, 100);
            WriteBars("20150901", "201512", 1990, 10);
            WriteBars("20150902", "201509", 2010, 10);
            WriteBars("20150902", "201512", 1900, 100);
            // The earlier month has more volume, but the leading contract never goes back.
            WriteBars("20150903", "201509", 2020, 500);
            WriteBars("20150903", "201512", 2005, 50);

            // After the roll the output for the last date is expected to match its input exactly,
            // and the contract that was dropped gets no file for that date.
            Main("backadjust", "info", "in", "out", "2", useRatio);

            string[] firstDay = File.ReadAllLines(Path.Combine(_root, "out", "20150901", "Futures,ES,201509,093000-150000.csv"));
            Assert.Equal("Time,Bid,Ask,High,Low,Volume", firstDay[0]);
            Assert.Equal("145900," + firstDayLastRow + ",50", firstDay[2]);
            Assert.Equal(File.ReadAllLines(Path.Combine(_root, "in", "20150903", "Futures,ES,201512,093000-150000.csv")),
                File.ReadAllLines(Path.Combine(_root, "out", "20150903", "Futures,ES,201512,093000-150000.csv")));
            Assert.False(File.Exists(Path.Combine(_root, "out", "20150903", "Futures,ES,201509,093000-150000.csv")));
        }

        [Fact]
        public void FilterByMinFilesKeepsFoldersWithExactlyN()
        {
            // With a minimum of 2, the folder holding one file is expected to be deleted and the
            // folder holding two kept.
            TestFiles.Write(Path.Combine(_root, "data", "20150901", "a.csv"), "1");
            TestFiles.Write(Path.Combine(_root, "data", "20150902", "a.csv"), "1");
            TestFiles.Write(Path.Combine(_root, "data", "20150902", "b.csv"), "1");
            Main("filterbyminfiles", "data", "2");
            Assert.False(Directory.Exists(Path.Combine(_root, "data", "20150901")));
            Assert.True(Directory.Exists(Path.Combine(_root, "data", "20150902")));
        }

        [Fact]
        public void FilterBySymbolCopiesOnlyThatSymbol()
        {
            WriteBars("20150901", "201509", 2000, 100);
            // The NQ file sits in the same date folder, so only the symbol argument separates it
            // from the ES file.
            TestFiles.Write(Path.Combine(_root, "in", "20150901", "Futures,NQ,201509,093000-150000.csv"), "Time");
            Main("filterbysymbol", "in", "out", "ES");
            Assert.Equal(new[] { "Futures,ES,201509,093000-150000.csv" },
                Directory.GetFiles(Path.Combine(_root, "out", "20150901")).Select(Path.GetFileName));
        }

        [Fact]
        public void SplitWithGicsAppendsBlocksByCodeAndDropsUnknownTickers()
        {
            // Output folders are named by the first two digits of each GICS code: 40101010 goes to
            // "40" and 20305010 to "20". 600009.SH has no row here, so its block is expected
            // nowhere.
            TestFiles.Write(Path.Combine(Run, "Gics.csv"), "Ticker,Gics", "600000.SH,40101010", "600004.SH,20305010");
            TestFiles.Write(Path.Combine(Run, "Input", "20200102.csv"),
                "Stocks,600000.SH,093000-150000", "093100,o,10", "|",
                "Stocks,600004.SH,093000-150000", "093100,o,20", "|",
                "Stocks,600009.SH,093000-150000", "093100,o,30", "|");
            Main("splitwithgics", "0", "2");
            Assert.Equal(new[] { "Stocks,600000.SH,093000-150000", "093100,o,10", "|" },
                File.ReadAllLines(Path.Combine(Run, "Output", "40", "20200102.csv")));
            Assert.Equal(new[] { "Stocks,600004.SH,093000-150000", "093100,o,20", "|" },
                File.ReadAllLines(Path.Combine(Run, "Output", "20", "20200102.csv")));
            // Exactly two folders shows that no folder is created for the unmapped ticker.
            Assert.Equal(2, Directory.GetDirectories(Path.Combine(Run, "Output")).Length);
        }

        [Fact]
        public void OneMinToDailyWritesOpenAndCloseOfTheSessionRows()
        {
            // The 090000 and 151000 rows fall outside the 093000-150000 session named in the file.
            // Only the two rows between them should count.
            TestFiles.Write(Path.Combine(_root, "in", "20150901", "Futures,ES,201509,093000-150000.csv"),
                "Time,Bid,Ask,High,Low,Volume",
                "090000,1,1,1,1,5",
                "093100,100,101,102,99,10",
                "145900,104,105,106,103,5",
                "151000,200,200,200,200,7");
            Main("1mintodaily", "in", "out");
            // The symbol gains an "MM" prefix and the file becomes one dated block ending in "|".
            // The close row includes 106 and 99, the highest High and lowest Low of the session
            // rows. It also includes 15, their summed volume, so the excluded volumes 5 and 7 do
            // not appear.
            Assert.Equal(new[] { "Futures,MMES,201509,093000-150000", "093100,o,100", "145500,c,100,106,99,103,15", "|" },
                File.ReadAllLines(Path.Combine(_root, "out", "20150901.csv")));
        }

        [Fact]
        public void ReplaceFileOverwritesNamesakesInSubFoldersOnly()
        {
            // The copy in "run" is the source. Namesakes are replaced at any depth, and folders
            // without the file, such as "c", must not receive it.
            TestFiles.Write(Path.Combine(Run, "config.txt"), "new");
            TestFiles.Write(Path.Combine(Run, "a", "config.txt"), "old");
            TestFiles.Write(Path.Combine(Run, "a", "b", "config.txt"), "old");
            TestFiles.Write(Path.Combine(Run, "c", "other.txt"), "other");
            Main("replacefile");
            Assert.Equal("new", File.ReadAllText(Path.Combine(Run, "a", "config.txt")).Trim());
            Assert.Equal("new", File.ReadAllText(Path.Combine(Run, "a", "b", "config.txt")).Trim());
            Assert.False(File.Exists(Path.Combine(Run, "c", "config.txt")));
        }

        [Fact]
        public void MappingCopyPmPnlWritesSizedPnlUnderTargetName()
        {
            // A mapping row names a source file, a target file and a factor. With factor 1.5, 200
            // becomes 300 and −100 becomes −150.
            TestFiles.Write(Path.Combine(Run, "MappingCopyPmPnl", "Mapping.csv"), "BookA,BookX,1.5");
            TestFiles.Write(Path.Combine(Run, "MappingCopyPmPnl", "Input", "BookA.csv"), "20200102,200", "20200103,-100");
            Main("mappingcopypmpnl");
            Assert.Equal(new[] { "20200102,300", "20200103,-150" },
                File.ReadAllLines(Path.Combine(Run, "MappingCopyPmPnl", "Output", "BookX.csv")));
        }

        [Fact]
        public void GenBaseAllocationWeighsByInverseSampleDeviation()
        {
            // The second column of each file is the series. A swings ±1, while B and C each swing
            // ±2 around their means. Their deviations are in the ratio 1:2:2, so the inverse
            // weights normalised to a sum of 1 are 0.5, 0.25 and 0.25.
            TestFiles.Write(Path.Combine(Run, "GenBaseAllocation", "Input", "A.csv"), "1,1", "2,-1", "3,1", "4,-1");
            TestFiles.Write(Path.Combine(Run, "GenBaseAllocation", "Input", "B.csv"), "1,2", "2,-2", "3,2", "4,-2");
            TestFiles.Write(Path.Combine(Run, "GenBaseAllocation", "Input", "C.csv"), "1,0", "2,4", "3,0", "4,4");
            Main("genbaseallocation");
            Dictionary<string, double> weights = File.ReadAllLines(Path.Combine(Run, "GenBaseAllocation", "Output", "BaseAllocation.csv"))
                .Select(l => l.Split(',')).ToDictionary(r => r[0], r => double.Parse(r[1]));
            Assert.Equal(3, weights.Count);
            Assert.Equal(0.5, weights["A"], 9);
            Assert.Equal(0.25, weights["B"], 9);
            Assert.Equal(0.25, weights["C"], 9);
        }
        [Fact]
        public void StasWindBuildsMatrixBackAdjustsAndMergesFuturesIndexAndStocks()
        {
            string work = Path.Combine(Run, "D:", "VBackTest", "DateFiles", "Daily_ChinaStocks_StasWind", "2.Processing", "Daily_ChinaStocks_StasWind");
            string data = Path.Combine(work, "2.0.OriginalData_Splitted", "Data");
            TestFiles.Write(Path.Combine(work, "2.0.OriginalData_Splitted", "Gics.csv"), "Ticker,Gics", "600000.SH,40101010", "600004.SH,20305010", "600009.SH,20305020");
            TestFiles.Write(Path.Combine(work, "ChinaIndexList.txt"), "399300");
            string[] dates = { "20200102", "20200103" };
            // The adjusted close of 600000.SH rises from 2.0 to 2.2, a factor of 1.1. The first
            // day's close of 10 is therefore expected as 10 / 1.1 after back adjustment.
            string[] adjCloses = { "2.0", "2.2" };
            for (int d = 0; d < 2; d++)
            {
                string date = dates[d];
                // Turns "20200102" into "2020-01-02", the date form used inside the pipe-separated
                // source files.
                string dashed = date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6);
                TestFiles.Write(Path.Combine(work, "1.0.InputIndexFutures1MinBars", date, "Futures,CSI300,202001.csv"),
                    "Time,Bid,Ask,High,Low,Volume", "093100,4000,4001,4002,3999,10", "145900,4010,4011,4012,4009,20");
                TestFiles.Write(Path.Combine(data, date, $"Stock_Trade_Daily_{date}.txt"),
                    "Ticker|Date|Name|Open|High|Low|Close|Volume|A|B|C|D|E|F|AdjClose",
                    $"600000.SH|{dashed}|PF|9.8|10.2|9.7|10|1000|0|0|0|0|0|0|{adjCloses[d]}",
                    $"600004.SH|{dashed}|BY|5|5.5|4.9|5.2|2000|0|0|0|0|0|0|1.0",
                    $"600009.SH|{dashed}|SH|20|21|19|20.5|3000|0|0|0|0|0|0|1.0");
                TestFiles.Write(Path.Combine(data, date, "Index_Weight_Daily.txt"),
                    "IndexId|Date|Ticker|Weight", $"399300|{dashed}|600000.SH|0.5", $"399300|{dashed}|600004.SH|0.3");
                TestFiles.Write(Path.Combine(data, date, $"Index_Trade_Daily_{date}.txt"),
                    "IndexId|Date|Open|High|Low|Close", $"399300|{dashed}|4000|4100|3990|4050");
            }

            Main("staswind");

            List<string[]> matrix = File.ReadAllLines(Path.Combine(work, "2.1.StasWindStocksDailyMatrix", "20200102.csv")).Select(l => l.Split(',')).ToList();
            Assert.Equal(3, matrix.Count);
            // One row per stock from the daily file, each with 51 comma-separated fields.
            Assert.All(matrix, row => Assert.Equal(51, row.Length));
            string[] stocks = File.ReadAllLines(Path.Combine(work, "2.2.StasWindStocks,D", "20200102.csv"));
            // The close row is taken as the second line after the stock's block header, and field
            // 5 holds the adjusted close.
            string[] closeRow = stocks[Array.IndexOf(stocks, "Stocks,600000.SH,093000-150000") + 2].Split(',');
            Assert.Equal(10 / 1.1, double.Parse(closeRow[5]), 9);
            string merged = File.ReadAllText(Path.Combine(work, "3.0.StasWindStocks_2_Ver10,D", "20200103.csv"));
            // As in the 1-minute to daily command, the futures symbol gains the "MM" prefix, and
            // the index gets an "Idx" prefix in the merged file.
            Assert.Contains("Futures,MMCSI300,202001,093000-150000", merged);
            Assert.Contains("Stocks,Idx399300,093000-150000", merged);
            Assert.Contains("Stocks,600009.SH,093000-150000", merged);
            Assert.Equal(new[] { "600000.SH", "600004.SH", "600009.SH" }, File.ReadAllLines(Path.Combine(work, "AllUnderlying.txt")));
            // The index-filtered list keeps only tickers that index 399300 weights. 600009.SH has
            // no weight row, so it appears only in the full list.
            Assert.Equal(new[] { "600000.SH", "600004.SH" }, File.ReadAllLines(Path.Combine(work, "AllUnderlying(ChinaIndexList.txt).txt")));
        }
    }
}
