/*
 * Runs the daily-bar pipeline on one fixed work folder: index futures minute bars become daily
 * date files and are padded over missing days, stock source files become a daily matrix and then
 * date files, selected index data become date files, and futures, index and stock date files are
 * merged into one output folder. Each step reads a folder an earlier step writes, so the calls
 * must stay in this order. Two lists of underlyings are then taken from the matrix folder: every
 * symbol in it, and only constituents with a positive weight in the indexes named in
 * ChinaIndexList.txt.
 */
using DataEditor.Misc.DailyData.StasWindStocks.Helper;
using ALib.Misc;
using ALib.Data.CSVOperation;
using ALib.Data.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace DataEditor.Misc.DailyData.StasWindStocks
{
    public class StasWindProcessor
    {
        public static void Process()
        {
            // Every input and output is a subfolder or file of this hard-coded path.
            var workPath = @"D:/VBackTest/DateFiles/Daily_ChinaStocks_StasWind/2.Processing/Daily_ChinaStocks_StasWind";

            // Each output folder is wiped first, so no file of an earlier run stays in the results.
            ClearDir(workPath + "/1.1.OuputCsi300FuturesDailyBars");
            ClearDir(workPath + "/2.1.StasWindStocksDailyMatrix");
            ClearDir(workPath + "/2.2.StasWindStocks,D");
            ClearDir(workPath + "/2.3.StasWindStocksIndex,D");
            ClearDir(workPath + "/2.4.FuturesAndIndex,D");
            ClearDir(workPath + "/3.0.StasWindStocks_2_Ver10,D");


            ////读取中证300和沪深300指数期货的1分钟数据
            string inputPath = workPath + "/1.0.InputIndexFutures1MinBars";
            string outputPath = workPath + "/1.1.OuputCsi300FuturesDailyBars";
            // Minute bars become daily date files for the three names passed.
            TickerNameFileToDateTickerNameFile_1MinToDaily.ConvertTickerNameFileToDateTickerNameFile_Futures(
                inputPath,
                outputPath
                , "CSI300", "CSI500", "SSE50");
            // Pads the daily futures files in place before they are merged.
            TickerNameFileToDateTickerNameFile_ChinaFutures_DailyBars.MendUpMissingDays(workPath + "/1.1.OuputCsi300FuturesDailyBars");

            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.ConvertStockFilesToPriceList(
                workPath + "/2.0.OriginalData_Splitted/Data",
                workPath + "/2.1.StasWindStocksDailyMatrix");

            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.ConvertStasWindStocksMatrixToDateFile(workPath + "/2.1.StasWindStocksDailyMatrix", workPath + "/2.2.StasWindStocks,D");

            string stasWindStocksPath = workPath + "/2.0.OriginalData_Splitted/Data";
            string indexOutputPath = workPath + "/2.3.StasWindStocksIndex,D";


            string[] indexIncludes = new string[] { "399300", "000905", "000016" };
            // Only the three index codes listed are written.
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.ConvertStasWindIndexDataToDateFile(stasWindStocksPath, indexOutputPath,indexIncludes);

            // Futures files come first and index files second in each merged file; that result is
            // then combined with the stock files, and false leaves futures names unchanged.
            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.MergeTwoProcessedD(
                workPath + "/1.1.OuputCsi300FuturesDailyBars",
                workPath + "/2.3.StasWindStocksIndex,D",
                workPath + "/2.4.FuturesAndIndex,D" , false);

            TickerNameFileToDateTickerNameFile_StasWind_DailyBars.MergeTwoProcessedD(
                workPath + "/2.4.FuturesAndIndex,D",
                workPath + "/2.2.StasWindStocks,D",
                workPath + "/3.0.StasWindStocks_2_Ver10,D",false);
            // Both lists are written into the work folder, the parent of the matrix folder.
            GetAllUnderlyings(workPath + "/2.1.StasWindStocksDailyMatrix");
            GetAllUnderlyings(workPath + "/2.1.StasWindStocksDailyMatrix", workPath+ "/ChinaIndexList.txt");
        }

        /// <summary>
        /// Collects each distinct first-column value from every matrix CSV, in order of first
        /// sight, and writes them to AllUnderlying.txt in the folder above inputPath.
        /// </summary>
        private static void GetAllUnderlyings(string inputPath)
        {
            DirectoryInfo inputDirectoryInfo = new DirectoryInfo(inputPath);
            var files = Dir.GetAllFiles(inputDirectoryInfo, "*.csv");
            List<string> underlyings = new List<string>();
            foreach (var item in files)
            {
                var array = CSVEditor.Open(item.FullName, Encoding.Default);
                foreach (var a in array)
                {
                    var symbol = a[0];
                    if (!underlyings.Contains(symbol))
                    {
                        underlyings.Add(symbol);
                    }
                }
                Console.WriteLine("Processed\t" + item.Name);
            }

            FilesIO.ToOneFile(underlyings, new FileInfo(Path.Combine(inputDirectoryInfo.Parent.FullName, "AllUnderlying.txt")),false, Encoding.Default);
        }

        /// <summary>
        /// Same walk as the one-argument overload, but takes symbols from the index weight column
        /// rather than the first column.
        /// </summary>
        private static void GetAllUnderlyings(string inputPath, string indexListFilePath)
        {
            var indexListFileInfo = new FileInfo(indexListFilePath);
            // Column 0 of each row names an index to include; repeats are ignored.
            var indexLists = CSVEditor.Open(indexListFilePath);
            List<string> includeIndexList = new List<string>();
            foreach (var item in indexLists)
            {
                if (!includeIndexList.Contains(item[0]))
                {
                    includeIndexList.Add(item[0]);
                }
            }
            DirectoryInfo inputDirectoryInfo = new DirectoryInfo(inputPath);
            var files = Dir.GetAllFiles(inputDirectoryInfo, "*.csv");
            List<string> underlyings = new List<string>();
            foreach (var item in files)
            {
                var array = CSVEditor.Open(item.FullName, Encoding.Default);
                foreach (var a in array)
                {
                    // Column 49 holds entries joined by '@', each with fields joined by ':'; an
                    // empty cell is skipped. An entry a:b:c:d adds c when a is in the include list
                    // and d parses above zero; b is not read and an empty d is skipped.
                    var index = a[49];
                    if (index == string.Empty)
                    {
                        continue;
                    }
                    var indices = index.Split('@');
                    foreach (var entry in indices)
                    {
                        var fields = entry.Split(':');
                        if (!includeIndexList.Contains(fields[0]))
                        {
                            continue;
                        }
                        if (fields[3].Length > 0)
                        {
                            var weight = double.Parse(fields[3]);
                            if (weight > 0 && !underlyings.Contains(fields[2]))
                            {
                                underlyings.Add(fields[2]);
                            }
                        }

                    }
                }
                Console.WriteLine("Processed\t" + item.Name);
            }

            // The output name embeds the list file's name, giving
            // AllUnderlying(ChinaIndexList.txt).txt for this pipeline.
            FilesIO.ToOneFile(underlyings, new FileInfo(Path.Combine(inputDirectoryInfo.Parent.FullName, string.Format("AllUnderlying({0}).txt", indexListFileInfo.Name))),false, Encoding.Default);


        }


        /// <summary>
        /// Deletes the folder recursively. A failure is passed on and stops the run, so no stale
        /// file of a locked folder mixes into the results.
        /// </summary>
        private static void ClearDir(string inputPath)
        {
            DirectoryInfo inputDirectoryInfo = new DirectoryInfo(inputPath);
            if (inputDirectoryInfo.Exists)
            {
                inputDirectoryInfo.Delete(true);
            }
        }


    }
}
