/*
 * Builds per-date daily bar files for stocks and indexes from large pipe-delimited vendor
 * extracts, in several steps. Most SplitOriginalData_* methods cut a large extract into <yyyymmdd>
 * folders, and SplitOriginalData_Stock_Basic copies one file into every existing folder.
 * ConvertStockFilesToPriceList then joins, for each date folder, the trade, fund-flow, accounting,
 * classification, basic, index-weight and analyst inputs into one 51-column CSV row per traded
 * underlying. ConvertStasWindStocksMatrixToDateFile reads those matrices back, back-adjusts prices
 * and volume across all dates, and writes an open row and a close row per ticker;
 * ConvertStasWindIndexDataToDateFile does the same for index bars without adjustment.
 * MergeTwoProcessedD concatenates two output folders, ShiftDate renames outputs one date forward,
 * and the static _weightDb carries index weights from one date folder to the next within a
 * process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALib.Data.CSVOperation;
using ALib;
using ALib.Data.IO;
using System.IO;
using System.Collections;
using ALib.Misc;

//The current file needs to overwrite, old copy ignored
// Regardless if the "current folder == previous step's output folder" or not

namespace DataEditor.Misc.DailyData.StasWindStocks.Helper
{
    /// <summary>
    /// Holds only static methods; the one piece of shared state is _weightDb, which
    /// GetFactorListType3 fills and UpdateWeight trims and reads.
    /// </summary>
    public class TickerNameFileToDateTickerNameFile_StasWind_DailyBars
    {
        /// <summary>
        /// Writes one &lt;date&gt;.csv into outputPath for each date folder under inputPath that
        /// has a Stock_Trade_Daily file. Each row is the trade columns followed by fixed-width
        /// blocks from the other sources. When a source has no entry for a ticker, the block is
        /// padded with empty strings so every row keeps 51 cells.
        /// </summary>
        public static void ConvertStockFilesToPriceList(string inputPath, string outputPath)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            // Each directory is treated as a date folder, and its Name is the yyyymmdd key that
            // every Process_* result is stored under.
            List<DirectoryInfo> dirList = Dir.GetAllDirectories(inputDir, "*.*");
            foreach (DirectoryInfo dateDir in dirList)
            {
                // The trade result is built first because Process_Index_Weight_Daily takes it as
                // the list of underlyings to report weights for.
                Dictionary<string, Dictionary<string, List<string>>> processStockTradeResult = Process_Stock_Trade_Daily(dateDir);
                Dictionary<string, Dictionary<string, List<string>>> processFundFlowResult = Process_Fund_Flow_Daily(dateDir);
                Dictionary<string, Dictionary<string, List<string>>> processCoAccounting = Process_CO_Accounting(dateDir);
                Dictionary<string, Dictionary<string,List<string>>> processStockBasic = Process_Stock_Basic(dateDir);
                Dictionary<string, Dictionary<string, List<string>>> processIndex_Weight_Daily = Process_Index_Weight_Daily(dateDir, processStockTradeResult);
                Dictionary<string, Dictionary<string, List<string>>> anaPredResult = Process_Analyst_Pred_DailyUpdate(dateDir);
                Dictionary<string, Dictionary<string, List<string>>> gicsResult = Process_Gics(dateDir);

                string dirDateString = dateDir.Name;
                Dictionary<string, List<string>> result = new Dictionary<string, List<string>>(); // File is fixed length with fixed alpha order union of all inputs, filled with empty if not found. ALL underlyings need to be processed!
                // With no Stock_Trade_Daily file the result stays empty, no CSV is written, and
                // the log line reports a count of 0.
                if (processStockTradeResult != null && processStockTradeResult.Count > 0)
                {
                    // GetFactorListType1 stores everything under the folder name, so a non-empty
                    // result has exactly one date key.
                    GoodValue.Assert(processStockTradeResult.Count == 1);
                    if (processStockTradeResult[dirDateString].Count > 0) // To avoid empty direction ?
                    {
                        // Only underlyings with a trade row for this date get a line; tickers
                        // found only in other sources are dropped. Each line starts with the 15
                        // sampled trade columns.
                        foreach (KeyValuePair<string, List<string>> kvp in processStockTradeResult[dirDateString])
                        {
                            string underlyingKey = kvp.Key;
                            if (!result.ContainsKey(underlyingKey)) result.Add(underlyingKey, new List<string>());
                            result[underlyingKey].AddRange(kvp.Value);
                        }

                        // The blocks are appended in a fixed order: fund flow 10, accounting 18,
                        // Gics 2, basic 4, index weights 1 and analyst 1. Together with the 15
                        // trade columns that makes 15+10+18+2+4+1+1 = 51. Changing a width or the
                        // order moves every later column for downstream readers.
                        foreach (KeyValuePair<string, List<string>> kvp in result)
                        {
                            // After adding all items into the matrix, process other items done //must non-empty, otherwise the only allowed exception: final index do not exist, e.g,. 602899.SH is not belong to "Private Placement" sector, etc
                            string underlyingKey = kvp.Key;
                            #region Fund_Flow
                            if (processFundFlowResult != null && processFundFlowResult.ContainsKey(dirDateString) && processFundFlowResult[dirDateString].ContainsKey(underlyingKey))
                            {
                                // A ticker listed twice in the fund-flow file gets 20 values here,
                                // so this assert fails rather than shifting the columns.
                                GoodValue.Assert(processFundFlowResult[dirDateString][underlyingKey].Count == 10);
                                result[underlyingKey].AddRange(processFundFlowResult[dirDateString][underlyingKey]);                              
                            }
                            else
                            {
                                // The padding keeps the accounting, Gics and later blocks at the
                                // same column positions whether or not fund-flow data exists.
                                result[underlyingKey].AddRange(CreateEmptyStringList(10));
                            }
                            #endregion
                            #region Co_Accounting
                            if (processCoAccounting != null && processCoAccounting.ContainsKey(dirDateString) && processCoAccounting[dirDateString].ContainsKey(underlyingKey))
                            {
                                GoodValue.Assert(processCoAccounting[dirDateString][underlyingKey].Count == 18);
                                result[underlyingKey].AddRange(processCoAccounting[dirDateString][underlyingKey]);
                            }
                            else
                            {
                                result[underlyingKey].AddRange(CreateEmptyStringList(18));
                            }
                            #endregion
                            #region Gics
                            if (gicsResult != null && gicsResult.ContainsKey(dirDateString) && gicsResult[dirDateString].ContainsKey(underlyingKey))
                            {
                                GoodValue.Assert(gicsResult[dirDateString][underlyingKey].Count == 2);
                                result[underlyingKey].AddRange(gicsResult[dirDateString][underlyingKey]);
                            }
                            else
                            {
                                result[underlyingKey].AddRange(CreateEmptyStringList(2));
                            }
                            #endregion
                            #region StockBasic
                            if (processStockBasic != null && processStockBasic.ContainsKey(dirDateString) && processStockBasic[dirDateString].ContainsKey(underlyingKey))
                            {
                                GoodValue.Assert(processStockBasic[dirDateString][underlyingKey].Count == 4);
                                result[underlyingKey].AddRange(processStockBasic[dirDateString][underlyingKey]);
                            }
                            else
                            {
                                result[underlyingKey].AddRange(CreateEmptyStringList(4));
                            }
                            #endregion
                            #region IndexWeight
                            if (processIndex_Weight_Daily != null && processIndex_Weight_Daily.ContainsKey(dirDateString) && processIndex_Weight_Daily[dirDateString].ContainsKey(underlyingKey))
                            {
                                // The three "index:date:ticker:weight" entries from UpdateWeight
                                // are packed into one cell, joined with "@".
                                result[underlyingKey].Add(CollectionToString.ListToString(processIndex_Weight_Daily[dirDateString][underlyingKey], "@")); 
                            }else{
                                result[underlyingKey].Add("");
                            }
                            #endregion
                            #region Analyst Pred
                            if (anaPredResult != null && anaPredResult.ContainsKey(dirDateString) && anaPredResult[dirDateString].ContainsKey(underlyingKey))
                            {
                                // Each analyst record is already ":"-joined, and several records
                                // for one ticker are joined with "@" into a single cell.
                                // VerifyString keeps both characters out of the values, so the
                                // nesting can be split apart again.
                                result[underlyingKey].Add(CollectionToString.ListToString(anaPredResult[dirDateString][underlyingKey], "@"));
                            }
                            else
                            {
                                result[underlyingKey].Add("");
                            }
                            #endregion
                            // A row that is not exactly 51 cells long stops the run here, before
                            // anything is written for this date.
                            GoodValue.Assert(result[underlyingKey].Count == 51);
                        }
                    }
                }

                // output
                List<string> outputStrings = new List<string>();
                foreach (var kvp in result)
                {
                    // Cells are comma-joined with no quoting; the VerifyString checks on the
                    // inputs assert that no value contains a comma.
                    var newLine = CollectionToString.ListToString(kvp.Value, ",");
                    outputStrings.Add(newLine);
                }
                // A date whose trade file had no matching rows produces no CSV file.
                if (outputStrings.Count > 0)
                {
                    FilesIO.ToOneFile(outputStrings, new FileInfo(Path.Combine(outputPath, dirDateString + ".csv")), false, Encoding.Default);
                }
                Console.WriteLine("AggregateToMatrix\t" + dirDateString + "\t" + result.Count);
            }
        }

        /// <summary>
        /// Produces n empty cells, used as a block's filler when a source has no data for a ticker.
        /// </summary>
        private static List<string> CreateEmptyStringList(int n)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < n; i++)
            {
                result.Add("");
            }
            return result;
        }

        /// <summary>
        /// Samples columns 0–14 and keeps only rows whose column 1 date, with dashes removed,
        /// equals the folder name. If several .txt files start with the prefix, the last one
        /// enumerated replaces the earlier results; null is returned when none match.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_Stock_Trade_Daily(DirectoryInfo dateDir)
        {
            FileInfo[] files = dateDir.GetFiles("*.txt");
            Dictionary<string, Dictionary<string, List<string>>> factorDb = null;
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("Stock_Trade_Daily"))
                {
                    factorDb = GetFactorListType1(file, new int[]{ 0,1,2,3,4,5,6,7,8,9,10,11,12,13,14 }, 1);
                }
            }
            return factorDb;
        }

        /// <summary>
        /// Same date filter on column 1 as the trade file, sampling columns 0–9, which gives the 10
        /// values asserted by the caller.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_Fund_Flow_Daily(DirectoryInfo dateDir)
        {
            FileInfo[] files = dateDir.GetFiles("*.txt");
            Dictionary<string, Dictionary<string, List<string>>> factorDb = null;
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("Fund_Flow_Daily"))
                {
                    factorDb = GetFactorListType1(file, new int[]{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, 1);
                }
            }
            return factorDb;
        }

        /// <summary>
        /// A checkingDateIndex of 0 turns off date filtering. GetFactorListType2 instead keeps the
        /// newest row per ticker by its column 1 date and samples 18 columns in the listed,
        /// non-ascending order.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_CO_Accounting(DirectoryInfo dateDir)
        {
            FileInfo[] files = dateDir.GetFiles("*.txt");
            Dictionary<string, Dictionary<string, List<string>>> factorDb = null;
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("CO_Accounting"))
                {
                    factorDb = GetFactorListType2(file, new int[] {0,1,2,3,4,5,6,7,8,9,18,19,20,13,21,22,16,17}, 0);
                }
            }
            return factorDb;
        }
        /// <summary>
        /// No date filter (index 0), so every row of the Stock_Basic file counts; columns 0–3 give
        /// the 4 values the caller expects.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_Stock_Basic(DirectoryInfo dateDir)
        {
            FileInfo[] files = dateDir.GetFiles("*.txt");
            Dictionary<string, Dictionary<string, List<string>>> factorDb = null;
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("Stock_Basic"))
                {
                    factorDb = GetFactorListType1(file, new int[] {0,1,2,3}, 0);
                }
            }
            return factorDb;
        }
        /// <summary>
        /// Returns null when there is no trade data, since weights are only reported for traded
        /// underlyings. Reading the file also adds its rows to the shared _weightDb.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_Index_Weight_Daily(DirectoryInfo dateDir, Dictionary<string, Dictionary<string, List<string>>> stock_Trade_Daily)
        {
            FileInfo[] files = dateDir.GetFiles("*.txt");
            Dictionary<string, Dictionary<string, List<string>>> factorDb = null;
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("Index_Weight_Daily") && stock_Trade_Daily != null && stock_Trade_Daily.Count > 0)
                {
                    GoodValue.Assert(stock_Trade_Daily.Count == 1);
                    factorDb = GetFactorListType3(file, stock_Trade_Daily);
                }
            }
            return factorDb;
        }
        /// <summary>
        /// Reads Gics.csv from two levels above the date folder, so every date uses the same
        /// classification file, stored under this folder's date.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_Gics(DirectoryInfo dateDir)
        {
            string filePath = Path.Combine(dateDir.Parent.Parent.FullName, "Gics.csv");
            return GetFactorListType5(dateDir.Name, new FileInfo(filePath));
        }
        /// <summary>
        /// Analyst rows are not filtered by date; each data row becomes one ":"-joined record under
        /// its ticker.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> Process_Analyst_Pred_DailyUpdate(DirectoryInfo dateDir)
        {
            FileInfo[] files = dateDir.GetFiles("*.txt");
            Dictionary<string, Dictionary<string, List<string>>> factorDb = null;
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("Analyst_Pred_DailyUpdate"))
                {
                    factorDb = GetFactorListType4(file);
                }
            }
            return factorDb;
        }

        // Shift when updating data: first remove, then shift
        public static void ShiftDate(string outputPath)
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            FileInfo[] fileList = outputDir.GetFiles("*.csv");
            SortedList<int, FileInfo> sortedByDate = new SortedList<int, FileInfo>(); // to remove existing, need by date
            foreach (FileInfo file in fileList)
            {
                // Each name must parse as an integer date, such as 20200102.csv; any other .csv
                // file in the folder makes int.Parse throw.
                int dateDigits = int.Parse(file.Name.Replace(".csv", ""));
                sortedByDate.Add(dateDigits, file);
            }
            if (sortedByDate.Count >= 2)  // Always the last trading day should be removed before the last it could be empty or non-empty
                // Note: Assume when updating the input instrument set is same, otherwise a file will be generated empty
            {
                // Deleting the newest file first frees its name, which the first move in the loop
                // takes.
                sortedByDate.Values[sortedByDate.Count - 1].Delete();
                // The loop walks from newest to oldest so each move targets a name that was just
                // vacated. File.Move does not overwrite, so any other order would collide with a
                // file that still exists.
                for (int i = sortedByDate.Count - 2; i >= 0; --i)  // Always the last trading day should be removed before the last it could be empty or non-empty
                {
                    FileInfo fromFile = sortedByDate.Values[i];
                    FileInfo toFile = sortedByDate.Values[i + 1];
                    File.Move(fromFile.FullName, toFile.FullName);
                }
            }
        }

        /// <summary>
        /// Skips the header row and groups the sampled columns under the folder's date and the
        /// row's column 0 ticker. A ticker that appears in several rows gets all of their values
        /// appended to one list.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> GetFactorListType1(FileInfo file, int[] samplingIndexArray, int checkingDateIndex)
        {
            Dictionary<string, Dictionary<string, List<string>>> factorDb = new Dictionary<string, Dictionary<string, List<string>>>();
            string dirDateString = file.Directory.Name;
            const string assertDelimiter = "|";
            const string spaceDelimiter = "!";
            List<string[]> list = FilesIO.FromOneFile(file, assertDelimiter, spaceDelimiter);
            for (int i = 1; i < list.Count; ++i)
            {
                // Index 0 means "no date column": the folder name is used as the date, so every
                // row passes the check below.
                string date = checkingDateIndex == 0 ? dirDateString : list[i][checkingDateIndex].Replace("-", "");
                if (date != dirDateString) continue;
                if (!factorDb.ContainsKey(dirDateString))
                {
                    factorDb.Add(dirDateString, new Dictionary<string, List<string>>());
                }
                string underlying = list[i][0];
                if (!factorDb[dirDateString].ContainsKey(underlying))
                {
                    factorDb[dirDateString].Add(underlying, new List<string>());
                }
                // Values are appended in the order of samplingIndexArray, which fixes the column
                // order inside the caller's block.
                for (int j = 0; j < samplingIndexArray.Length; ++j)
                {
                    string value = list[i][samplingIndexArray[j]];
                    // Each value is asserted free of the separator characters used later to build
                    // the output cells.
                    VerifyString(value);
                    factorDb[dirDateString][underlying].Add(value);
                }
            }
            return factorDb;
        }

        /// <summary>
        /// Uses the same date check as GetFactorListType1, but keeps only one row per ticker: the
        /// one with the latest column 1 date. Only after that are the sampled columns copied out.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> GetFactorListType2(FileInfo file, int[] samplingIndexArray, int checkingDateIndex)
        {
            Dictionary<string, Dictionary<string, List<string>>> factorDb = new Dictionary<string, Dictionary<string, List<string>>>();
            string dirDateString = file.Directory.Name;
            const string assertDelimiter = "|";
            const string spaceDelimiter = "!";
            List<string[]> list = FilesIO.FromOneFile(file, assertDelimiter, spaceDelimiter);
            Dictionary<string, string[]> possibleSamples = new Dictionary<string, string[]>();
            for (int i = 1; i < list.Count; ++i)
            {
                string date = checkingDateIndex == 0 ? dirDateString : list[i][checkingDateIndex].Replace("-", "");
                if (date != dirDateString) continue;
                string underlying = list[i][0];
                if (!possibleSamples.ContainsKey(underlying))
                {
                    possibleSamples.Add(underlying, list[i]);
                }
                else
                {
                    // Column 1 dates are compared as integers. For example, 2019-12-31 becomes
                    // 20191231 and is replaced by a row dated 2020-03-31 (20200331). Equal dates
                    // keep the row seen first.
                    int currDateDigits = int.Parse(list[i][1].Replace("-", ""));
                    int existingDateDigits = int.Parse(possibleSamples[underlying][1].Replace("-", ""));
                    if (existingDateDigits < currDateDigits)
                    {
                        possibleSamples[underlying] = list[i];
                    }
                }
            }
            foreach (KeyValuePair<string, string[]> kvp in possibleSamples)
                // In our case should be 1: same with StasWaind file timestamp in file name (BUT not nesessary in all cases) BUT not nesessary in all case
                // In others case def >= 1, then use the max in those records (i.e. dirDate is the biggest, so that updated)
            {
                if (!factorDb.ContainsKey(dirDateString))
                {
                    factorDb.Add(dirDateString, new Dictionary<string, List<string>>());
                }
                string underlying = kvp.Value[0];
                if (!factorDb[dirDateString].ContainsKey(underlying))
                {
                    factorDb[dirDateString].Add(underlying, new List<string>());
                }
                for (int j = 0; j < samplingIndexArray.Length; ++j)
                {
                    // The sampled indexes follow the array as given (…9, 18, 19, 20, 13, 21, 22,
                    // 16, 17), so the output order is not column order.
                    string value = kvp.Value[samplingIndexArray[j]];
                    VerifyString(value);
                    factorDb[dirDateString][underlying].Add(value);
                }
            }
            return factorDb;
        }

        /// <summary>
        /// Maps indexId to date to underlying to weight. Because it is static, it keeps data from
        /// earlier date folders for the life of the process. A row repeating the same index, date
        /// and ticker overwrites the earlier weight.
        /// </summary>
        private static readonly Dictionary<string, SortedList<int, Dictionary<string, double>>> _weightDb = new Dictionary<string, SortedList<int, Dictionary<string, double>>>(); //indexId, Date, underlying, weight
        // We have 3 main index: 
        // If any underlying is contained in any of the indexes, we include that underlying in all instrument lists
        // 000016,上证50,3500,50 only SH
        // 399300,沪深300,393700,300 SH and SZ
        // 000905,中证500,278900,500 only SH
        private static Dictionary<string, Dictionary<string, List<string>>> GetFactorListType3(FileInfo file, Dictionary<string, Dictionary<string, List<string>>> stock_Trade_Daily)
        {
            // Loads the index weight rows of one date folder into _weightDb and records which
            // tickers each index lists in this file. It then emits three weight entries for every
            // underlying in the trade data.
            Dictionary<string, Dictionary<string, List<string>>> factorDb = new Dictionary<string, Dictionary<string, List<string>>>();
            string dirDateString = file.Directory.Name;
            const string assertDelimiter = "|";
            const string spaceDelimiter = "!";
            List<string[]> list = FilesIO.FromOneFile(file, assertDelimiter, spaceDelimiter);
            Dictionary<string, List<string>> possibleUnderlyings = new Dictionary<string, List<string>>();
            for (int i = 1; i < list.Count; ++i)
            {
                // The whole row is checked, so an index id, date or ticker containing a separator
                // fails here before being parsed.
                VerifyString(list[i]);
                string indexId = list[i][0];
                // Dates are stored as yyyymmdd integers, so the SortedList in _weightDb orders
                // them chronologically.
                int date = int.Parse(list[i][1].Replace("-", ""));
                string underlyingId = list[i][2];
                double weight = double.Parse(list[i][3]);

                if (! possibleUnderlyings.ContainsKey(indexId))
                {
                    possibleUnderlyings.Add(indexId, new List<string>());
                }
                // possibleUnderlyings is local to this call, so membership reflects only this
                // date's file, not older dates kept in _weightDb.
                possibleUnderlyings[indexId].Add(underlyingId);

                if (!_weightDb.ContainsKey(indexId))
                {
                    _weightDb.Add(indexId, new SortedList<int, Dictionary<string, double>>());
                }
                if (!_weightDb[indexId].ContainsKey(date))
                {
                    _weightDb[indexId].Add(date, new Dictionary<string, double>());
                }
                if (!_weightDb[indexId][date].ContainsKey(underlyingId))
                {
                    _weightDb[indexId][date].Add(underlyingId, 0.0);
                }
                _weightDb[indexId][date][underlyingId] = weight;
            }

            // Every traded underlying receives entries for 000016, 399300 and 000905 in that fixed
            // order, whether or not it belongs to the index.
            foreach (string underlyingId in stock_Trade_Daily[dirDateString].Keys)
            {
                UpdateWeight(factorDb, dirDateString, underlyingId, "000016", possibleUnderlyings);
                UpdateWeight(factorDb, dirDateString, underlyingId, "399300", possibleUnderlyings);
                UpdateWeight(factorDb, dirDateString, underlyingId, "000905", possibleUnderlyings);
            }
            return factorDb;
        }

        /// <summary>
        /// Appends one "indexId:date:underlying:weight" string for a ticker. The date is the latest
        /// date held for that index, or the folder name when none is held. For example, an index
        /// listed in this file without the ticker yields "399300:&lt;latest
        /// date&gt;:&lt;ticker&gt;:0".
        /// </summary>
        private static void UpdateWeight(Dictionary<string, Dictionary<string, List<string>>> result, string dirDateString, string underlying, string indexId, Dictionary<string, List<string>> possibleUnderlyings) // Every index has # tickers <<< #tickers in all
        {
            if (_weightDb.ContainsKey(indexId) && _weightDb[indexId].Keys.Count >= 2) // keep only last two values, that's sufficient for our case
            {
                while (_weightDb[indexId].Count >= 2)
                {
                    _weightDb[indexId].RemoveAt(0);
                }
            }

            double weight = 0;
            if (_weightDb.ContainsKey(indexId) && _weightDb[indexId].Count > 0 && _weightDb[indexId].Values[0].ContainsKey(underlying))
            {
                weight = _weightDb[indexId].Values[_weightDb[indexId].Count - 1][underlying];
            }
            if (!result.ContainsKey(dirDateString))
            {
                result.Add(dirDateString, new Dictionary<string, List<string>>());
            }
            if (!result[dirDateString].ContainsKey(underlying))
            {
                result[dirDateString].Add(underlying, new List<string>());
            }
            // Formatting with "00000000" turns the stored integer back into an eight-digit
            // yyyymmdd string.
            string lastWeightDate = _weightDb.ContainsKey(indexId) && _weightDb[indexId].Keys.Count > 0 ? _weightDb[indexId].Keys[_weightDb[indexId].Count - 1].ToString("00000000") : dirDateString;
            // The weight is forced to 0 only when the index appears in this file and does not list
            // the ticker. If the index has no rows in this file, this check does not apply.
            bool isNotIndexUnderlying = possibleUnderlyings.ContainsKey(indexId) && !possibleUnderlyings[indexId].Contains(underlying);

            if (isNotIndexUnderlying)
            {
                weight = 0;
            }
            string resultString = string.Format("{0}:{1}:{2}:{3}", indexId, lastWeightDate, underlying, weight);
            result[dirDateString][underlying].Add(resultString);
        }
        /// <summary>
        /// Collects every analyst row without a date filter, one ":"-joined string per row, under
        /// the ticker in column 0. Several rows for one ticker become several strings.
        /// </summary>
        private static Dictionary<string, Dictionary<string,List<string>>> GetFactorListType4(FileInfo file)
        {
            Dictionary<string, Dictionary<string, List<string>>> factorDb = new Dictionary<string, Dictionary<string, List<string>>>();
            string dirDateString = file.Directory.Name;
            const string assertDelimiter = "|";
            const string spaceDelimiter = "!";
            
            List<string[]> list = FilesIO.FromOneFile(file, assertDelimiter, spaceDelimiter);
            
            for (int i = 1; i < list.Count; ++i)
            {
                // Commas are stripped from column 3 before the separator check, because
                // VerifyString would otherwise assert on them. This is the only column that is
                // cleaned rather than rejected.
                list[i][3] = list[i][3].Replace(",", "");
                VerifyString(list[i]);
                
                if (!factorDb.ContainsKey(dirDateString))
                {
                    factorDb.Add(dirDateString, new Dictionary<string, List<string>>());
                }
                string underlyingTicker = list[i][0];
                if (!factorDb[dirDateString].ContainsKey(underlyingTicker))
                {
                    factorDb[dirDateString].Add(underlyingTicker, new List<string>());
                }
                string[] dataRecords = ALib.ArrayEditor<string>.RemoveAt(list[i], list[i].Length - 1); // remove trailing date
                // Fields are joined with ":", so the caller's "@" join gives records separated by
                // "@" and fields separated by ":".
                string dataRecordsString = CollectionToString.ArrayToString(dataRecords, ":");

                factorDb[dirDateString][underlyingTicker].Add(dataRecordsString);
            }
            return factorDb;
        }
        /// <summary>
        /// Reads the comma-delimited Gics file, skipping its header, and stores columns 0 and 1
        /// under the given date. This gives the two values the caller asserts for each ticker.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> GetFactorListType5(string dirDateString, FileInfo file)
        {
            Dictionary<string, Dictionary<string, List<string>>> factorDb = new Dictionary<string, Dictionary<string, List<string>>>();
            const string assertDelimiter = ",";
            const string spaceDelimiter = "!";
            List<string[]> list = FilesIO.FromOneFile(file, assertDelimiter, spaceDelimiter);
            for (int i = 1; i < list.Count; ++i)
            {
                VerifyString(list[i]);
                if (!factorDb.ContainsKey(dirDateString))
                {
                    factorDb.Add(dirDateString, new Dictionary<string, List<string>>());
                }
                string underlyingTicker = list[i][0];
                if (!factorDb[dirDateString].ContainsKey(underlyingTicker))
                {
                    factorDb[dirDateString].Add(underlyingTicker, new List<string>());
                }
                List<string> result = factorDb[dirDateString][underlyingTicker];
                // Column 0 is the ticker itself, so the Gics block repeats the ticker and then
                // column 1. A ticker listed twice gives four values and fails the caller's assert.
                result.Add(list[i][0]);
                result.Add(list[i][1]);
            }
            return factorDb;
        }
        /// <summary>
        /// Applies the single-string separator check to every field of a parsed row.
        /// </summary>
        private static void VerifyString(string[] record)
        {
            foreach (string line in record)
            {
                VerifyString(line);
            }
        }
        
        /// <summary>
        /// Runs in two passes over every matrix CSV under inputPath. The first pass collects each
        /// ticker's OHLC, volume and adjusted close for every date. The ticker histories are then
        /// back-adjusted so that each ticker's latest date keeps raw prices. The second pass writes
        /// one file per date, with an open row and a close row per ticker.
        /// </summary>
        public static void ConvertStasWindStocksMatrixToDateFile(string inputPath, string outputPath)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            List<FileInfo> files = Dir.GetAllFiles(inputDir, "*.csv");
            Dictionary<string, SortedList<int, double[]>> adjFactors = new Dictionary<string, SortedList<int, double[]>>();
            foreach (FileInfo file in files)
            {
                string dirDateString = file.Name.Replace(".csv", "");
                int date = int.Parse(dirDateString);
                List<string[]> lines = CSVEditor.Open(file.FullName, Encoding.Default);
                // A file with one line or none is skipped in both passes, so it neither adds
                // history nor produces output.
                if (lines.Count <= 1) continue;
                foreach (string[] line in lines)
                {
                    string underlying = line[0];
                    // The matrix starts with the 15 Stock_Trade_Daily columns, so these indexes
                    // are that file's columns. Column 14 is the adjusted price that drives the
                    // adjustment.
                    double p = double.Parse(line[3]); // required column to be con verted to number
                    double h = double.Parse(line[4]);
                    double l = double.Parse(line[5]);
                    double c = double.Parse(line[6]);
                    double vol = double.Parse(line[7]);
                    double adjClose = double.Parse(line[14]); // adjust factor only depend on this adjusted factor (macroRelease data is build in a single dir)
                    
                    if (!adjFactors.ContainsKey(underlying))
                    {
                        adjFactors.Add(underlying, new SortedList<int, double[]>());
                    }
                    // Row layout: [0..3] open, high, low and close (rescaled later), [4] volume
                    // (replaced later), [5] adjusted close, [6] return vs. the previous date (0
                    // until filled), [7] the raw close, kept for the volume step. The same ticker
                    // twice in one date file makes SortedList.Add throw.
                    adjFactors[underlying].Add(date, new[]{ p, h, l, c, vol, adjClose, 0.0, c });
                }
                Console.WriteLine("BackAdjust\t" + file.Name);
            }
            foreach (KeyValuePair<string,SortedList<int,double[]>> kvp in adjFactors)
            {
                // The SortedList yields rows in ascending date order. Changes through these arrays
                // update the stored rows.
                IList<double[]> array = kvp.Value.Values;
                for (int i = 0; i < array.Count - 1; i++)
                {
                    double today = array[i][5];
                    double tomorrow = array[i + 1][5];
                    // Ratio is the adjusted-close return from one date to the next. For example,
                    // adjusted closes 1.0 then 2.0 give 1.0 stored on the later date. The first
                    // date keeps 0.
                    double ratio = tomorrow / today - 1;
                    array[i + 1][6] = ratio;
                }
                // Walks from the newest date backward, so each earlier close is derived from a
                // close that has already been adjusted. The rescaling therefore compounds over the
                // whole history.
                for(int i = 0;i<array.Count-1;i++)
                {
                    int index = array.Count - 1 - i;
                    GoodValue.AssertDouble(array[index][0]);
                    GoodValue.AssertDouble(array[index][1]);
                    GoodValue.AssertDouble(array[index][2]);
                    GoodValue.AssertDouble(array[index][3]);
                    GoodValue.AssertDouble(array[index][4]);
                    GoodValue.AssertDouble(array[index][6]);
                    double p = array[index - 1][0];
                    double h = array[index - 1][1];
                    double l = array[index - 1][2];
                    double c = array[index - 1][3];
                    // The earlier close is set to the later close divided by (1 + ratio). For
                    // example, a later close of 6 with ratio 1.0 gives 3. The earlier open of 9
                    // with a raw close of 10 then becomes 3*9/10 = 2.7, so intraday shape is kept.
                    double preClose = array[index][3] / (1.0 + array[index][6]);
                    array[index - 1][3] = preClose;
                    array[index - 1][0] = preClose * p / c;
                    array[index - 1][1] = preClose * h / c;
                    array[index - 1][2] = preClose * l / c;
                }
                // Volume is scaled by the inverse of the price factor, vol * raw close / adjusted
                // close. For example, 1000 shares at raw 10 and adjusted 3 become about 3333.3, so
                // volume times price is unchanged.
                for(int i = 0;i<array.Count;i++)
                {
                    double vol = array[i][4];
                    double c = array[i][7]; // original
                    double p = array[i][3];
                    double vlw = vol * c / p;
                    array[i][4] = vlw;
                }
            }
            // The second pass re-reads each file so the output keeps the original matrix columns
            // next to the adjusted bar.
            foreach (FileInfo file in files)
            {
                string dirDateString = file.Name.Replace(".csv", "");
                int date = int.Parse(dirDateString);
                DateTime myDate = ALib.DateTimeConverter.ToDate(dirDateString);
                List<string[]> lines = CSVEditor.Open(file.FullName, Encoding.Default);
                if (lines.Count <= 1) continue;
               
                // qote line
                DateTime open = new DateTime(2020, 1, 1, 9, 30, 0);
                // The 2020-01-01 date only carries the time of day: the open row is stamped 09:31
                // and the close row 14:55, and only the time is formatted.
                DateTime openRowTime = open + new TimeSpan(0, 0, 1, 0);
                DateTime close = new DateTime(2020, 1, 1, 15, 0, 0);
                DateTime closeRowTime = close - new TimeSpan(0, 0, 5, 0);
                Dictionary<DateTime, Dictionary<string, List<string[]>>> result = new Dictionary<DateTime, Dictionary<string, List<string[]>>>();
                for (int i = 0; i < lines.Count; i++)
                {
                    // All entries go under this file's single date, which the Assert(result.Count
                    // == 1) below relies on.
                    if (! result.ContainsKey(myDate))
                    {
                        result.Add(myDate, new Dictionary<string, List<string[]>>());
                    }
                    string underlyingTicker = lines[i][0];
                    Dictionary<string, List<string[]>> possibleUnderlyingMap = result[myDate];
                    if (! possibleUnderlyingMap.ContainsKey(underlyingTicker))
                    {
                        possibleUnderlyingMap.Add(underlyingTicker, new List<string[]>());
                    }
                    
                    // adjFactors was built from these same files, so every ticker in a file read
                    // here has a row for its date.
                    if (adjFactors.ContainsKey(underlyingTicker) && adjFactors[underlyingTicker].ContainsKey(date))
                    {
                        double[] row = adjFactors[underlyingTicker][date];
                        double p = row[0];
                        double h = row[1];
                        double l = row[2];
                        double c = row[3];
                        double vlw = row[4];

                        // High and low are widened to include open and close, so the asserts below
                        // fail only on a non-positive low or a negative volume.
                        h = Math.Max(Math.Max(p, c), h);
                        l = Math.Min(Math.Min(p, c), l);
                        GoodValue.Assert(p <= h && c <= h && l <= p && l <= c);
                        GoodValue.Assert(vlw >= 0);
                        GoodValue.Assert(l > 0);
                        
                        var resultM = new string[] {openRowTime.ToString("HHmmss.FFF"), "o", p.ToString() };
                        possibleUnderlyingMap[underlyingTicker].Add(resultM);

                        // The close row holds open, high, low, close and the adjusted volume, then
                        // two fixed literal fields, then every cell of the original matrix line.
                        string[] resultC = new string[] { closeRowTime.ToString("HHmmss.FFF"), "c", p.ToString(), h.ToString(), l.ToString(), c.ToString(), vlw.ToString(), "2", "10" };
                        int newLength = resultC.Length + lines[i].Length;
                        string[] resultCAndLines = new string[newLength];
                        for (int j = 0; j < resultC.Length; j++)
                        {
                            resultCAndLines[j] = resultC[j];
                        }
                        for (int j = 0; j < lines[i].Length; j++)
                        {
                            resultCAndLines[resultC.Length + j] = lines[i][j];
                        }
                        possibleUnderlyingMap[underlyingTicker].Add(resultCAndLines);
                    }
                }
                StringBuilder builder = new StringBuilder();
                GoodValue.Assert(result.Count == 1);
                // Each ticker becomes a block: the standardized name with a "093000-150000"
                // session line, the open row, the close row, and a "|" terminator line.
                foreach (KeyValuePair<string,List<string[]>> kvp in result[myDate])
                {
                    string underlyingTicker = TickerNameStandardizer.StandardizeStocksName(kvp.Key); // convert to W.TickerMap X.TickerMap
                    var line1 = underlyingTicker + "," + "093000-150000";
                    builder.Append(line1);
                    builder.Append("\r\n");
                    // Only the first two rows are written, so a ticker repeated in a file has its
                    // later rows dropped here.
                    builder.Append(CollectionToString.ArrayToString(kvp.Value[0], ","));
                    builder.Append("\r\n");
                    builder.Append(CollectionToString.ArrayToString(kvp.Value[1], ","));
                    builder.Append("\r\n|\r\n");
                }
                // output
                string outPathAndFileName = Path.Combine(outputPath, dirDateString + ".csv");
                FileInfo outFile = new FileInfo(outPathAndFileName);
                if (! outFile.Directory.Exists)
                {
                    outFile.Directory.Create();
                }
                
                // The file is written even when the builder is empty, replacing any earlier file
                // of that date.
                using (StreamWriter myWriter = new StreamWriter(outPathAndFileName, false, Encoding.Default))
                {
                    myWriter.Write(builder);
                }
                
                Console.WriteLine("OutputStdFormat\t" + dirDateString);
            }
        }

        /// <summary>
        /// Writes one file per Index_Trade_Daily input. Only ids in underlyingList are kept, and
        /// only rows dated for their folder; prices are not back-adjusted.
        /// </summary>
        public static void ConvertStasWindIndexDataToDateFile(string inputPath, string outputPath, string[] underlyingList)
        {
            List<string> underlyingExpected = new List<string>();
            foreach (string s in underlyingList)
            {
                underlyingExpected.Add(s);
            }
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            // Files are found recursively, and each file's parent folder name is taken as its
            // yyyymmdd date.
            List<FileInfo> files = Dir.GetAllFiles(inputDir, "Index_Trade_Daily*.txt");
            foreach (FileInfo file in files)
            {
                string dirDateString = file.Directory.Name;
                DateTime myDate = ALib.DateTimeConverter.ToDate(dirDateString);
                List<string[]> lines = FilesIO.FromOneFile(file, "|", ";", Encoding.Default);
                if (lines.Count <= 1) continue;

                // qote line
                DateTime open = new DateTime(2020, 1, 1, 9, 30, 0);
                DateTime openRowTime = open + new TimeSpan(0, 0, 1, 0);
                DateTime close = new DateTime(2020, 1, 1, 15, 0, 0);
                DateTime closeRowTime = close - new TimeSpan(0, 0, 5, 0);
                Dictionary<DateTime, Dictionary<string, List<string[]>>> result = new Dictionary<DateTime, Dictionary<string, List<string[]>>>();
                for (int i = 1; i < lines.Count; i++)
                {
                    // The date key is added before the filter below. When there are data rows,
                    // result therefore has one key even if every row is filtered out, which keeps
                    // the later assert true while builder stays empty.
                    if (!result.ContainsKey(myDate))
                    {
                        result.Add(myDate, new Dictionary<string, List<string[]>>());
                    }
                    string[] arrayDefined = lines[i];
                    string id = arrayDefined[0];
                    string dateDigitsString = arrayDefined[1].Replace("-", "");
                    // Rows for other dates or ids not in underlyingList are skipped, so one
                    // extract can be read for several folders.
                    if (dateDigitsString != dirDateString || !underlyingExpected.Contains(id)) continue;
                    Dictionary<string, List<string[]>> possibleUnderlyingMap = result[myDate];
                    string underlyingId = "Idx" + id; // _Close will be added later in Link DataBase and GenerateFiles Scripts
                    if (!possibleUnderlyingMap.ContainsKey(underlyingId))
                    {
                        possibleUnderlyingMap.Add(underlyingId, new List<string[]>());
                    }
                    double p = double.Parse(arrayDefined[2]); // required column to be converted to number
                    double h = double.Parse(arrayDefined[3]);
                    double l = double.Parse(arrayDefined[4]);
                    double c = double.Parse(arrayDefined[5]);
                    // Indexes carry no volume here; a fixed volume of 100 is written instead.
                    double vlw = 100.0;
                    
                    h = Math.Max(Math.Max(p, c), h);
                    l = Math.Min(Math.Min(p, c), l);
                    GoodValue.Assert(p <= h && c <= h && l <= p && l <= c);
                    GoodValue.Assert(vlw >= 0);
                    GoodValue.Assert(l > 0);

                    var resultM = new[] { openRowTime.ToString("HHmmss.FFF"), "o", p.ToString() };
                    possibleUnderlyingMap[underlyingId].Add(resultM);

                    // Unlike the stock close row, this one has no extra fields and no appended
                    // source columns.
                    string[] resultC = { closeRowTime.ToString("HHmmss.FFF"), "c", p.ToString(), h.ToString(), l.ToString(), c.ToString(), vlw.ToString() };
                    possibleUnderlyingMap[underlyingId].Add(resultC);
                }
                StringBuilder builder = new StringBuilder();
                GoodValue.Assert(result.Count == 1);
                foreach (KeyValuePair<string, List<string[]>> kvp in result[myDate])
                {
                    string underlyingTicker = TickerNameStandardizer.StandardizeStocksName(kvp.Key); // convert to W.TicerrMap X.TickerMap
                    var line1 = underlyingTicker + "," + "093000-150000";
                    builder.Append(line1);
                    builder.Append("\r\n");
                    builder.Append(CollectionToString.ArrayToString(kvp.Value[0], ","));
                    builder.Append("\r\n");
                    builder.Append(CollectionToString.ArrayToString(kvp.Value[1], ","));
                    builder.Append("\r\n|\r\n");
                }
                // output
                string outPathAndFileName = Path.Combine(outputPath, dirDateString + ".csv");
                FileInfo outFile = new FileInfo(outPathAndFileName);
                if (!outFile.Directory.Exists)
                {
                    outFile.Directory.Create();
                }
                // Nothing is written when every row was filtered out, so an older file of that
                // date is left in place.
                if (builder.Length > 0)
                {
                    using (StreamWriter myWriter = new StreamWriter(outPathAndFileName, false, Encoding.Default))
                    {
                        myWriter.Write(builder);
                    }
                }

                Console.WriteLine("OutputStdFormat\t" + dirDateString);
            }
        }
        
        /// <summary>
        /// Builds the union of file names in both folders. Names present in both are concatenated,
        /// first folder first; names in only one are copied. Outputs overwrite files of the same
        /// name in outPath.
        /// </summary>
        public static void MergeTwoProcessedD(string inputPath1, string inputPath2, string outPath, bool addMmForFutures)
        {
            DirectoryInfo inputDir1 = new DirectoryInfo(inputPath1);
            DirectoryInfo inputDir2 = new DirectoryInfo(inputPath2);
            DirectoryInfo outputDir = new DirectoryInfo(outPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            FileInfo[] list1 = inputDir1.GetFiles();
            FileInfo[] list2 = inputDir2.GetFiles();
            List<string> fileNameList = new List<string>();
            foreach (FileInfo file in list1)
            {
                string fileName = file.Name;
                if (!fileNameList.Contains(fileName))
                {
                    fileNameList.Add(fileName);
                }
            }
            foreach (FileInfo file in list2)
            {
                string fileName = file.Name;
                if (!fileNameList.Contains(fileName))
                {
                    fileNameList.Add(fileName);
                }
            }
            foreach (string fileName in fileNameList)
            {
                FileInfo file1 = new FileInfo(System.IO.Path.Combine(inputPath1, fileName));
                FileInfo file2 = new FileInfo(System.IO.Path.Combine(inputPath2, fileName));
                FileInfo resFile = new FileInfo(System.IO.Path.Combine(outPath, fileName));
                if (file1.Exists || file2.Exists)
                {
                    if (file1.Exists && file2.Exists)
                    {
                        // merge
                        using (StreamReader reader1 = new StreamReader(file1.FullName, Encoding.Default))
                        using (StreamReader reader2 = new StreamReader(file2.FullName, Encoding.Default))
                        {
                            // Plain concatenation works because each block ends with its own "|"
                            // line, so blocks from the second file start cleanly after the first.
                            string textCombined = reader1.ReadToEnd() + reader2.ReadToEnd();
                            // When both files are empty no output file is created, even though the
                            // name was in the union.
                            if (textCombined.Length > 0)
                            {
                                using (StreamWriter writer1 = new StreamWriter(resFile.FullName, false, Encoding.Default))
                                {
                                    if (addMmForFutures)
                                    {
                                        // The replacement runs over the whole combined text, so
                                        // every "Futures," occurrence from either file is changed.
                                        textCombined = textCombined.Replace("Futures,", "Futures,MM"); // To avoid same underlying (stocks, futures) underlyings
                                    }
                                    writer1.Write(textCombined); // line1 is determined after concat
                                }
                            }
                        }
                    }
                    else if (file1.Exists)
                    {
                        // Overwrites a file of that name, as the merge above does.
                        file1.CopyTo(resFile.FullName, true);
                    }
                    else if (file2.Exists)
                    {
                        file2.CopyTo(resFile.FullName, true);
                    }
                }
                // The log line is printed for every name, whichever branch was taken.
                Console.WriteLine("MergeStocksAndFutures\t" + resFile.Name);
            }
        }

        // Original file
        public static void SplitOriginalData_Stock_Trade_Daily(string inputLargeFile, string outputPath)
        {
            // Splits a large Stock_Trade_Daily extract into per-date files under outputPath, each
            // starting with the extract's header. The date folders it creates are the ones the
            // later steps enumerate.
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (! outputDir.Exists)
            {
                outputDir.Create();
            }
            using (StreamReader reader = new StreamReader(inputLargeFile))
            {
                // The first line is the column header; it is repeated at the top of every date
                // file created in this run.
                string line1 = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Trim() != string.Empty)
                    {
                        // Column 1 holds the trade date. Removing the dashes gives the yyyymmdd
                        // folder name, and the file goes to <date>/Stock_Trade_Daily_<date>.txt.
                        var current = line.Split("|".ToCharArray())[1].Replace("-", "");
                        string outFilePath = string.Format("{0}/Stock_Trade_Daily_{0}.txt", current);
                        string outPathAndFileName = System.IO.Path.Combine(outputPath, outFilePath);
                        FileInfo outFile = new FileInfo(outPathAndFileName);
                        if (!outFile.Directory.Exists)
                        {
                            outFile.Directory.Create();
                        }
                        // On a rerun the date files already exist, so rows are appended after the
                        // earlier content and no header is written again.
                        if (!outFile.Exists)
                        {
                            // A writer is opened and closed for each line, so rows from one date
                            // can be scattered across the extract in any order.
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, false))
                            {
                                writer.WriteLine(line1);
                                writer.WriteLine(line);
                            }
                        }
                        else
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, true))
                            {
                                writer.WriteLine(line);
                            }
                        }    
                    }
                    line = reader.ReadLine();
                }
            }
        }
        /// <summary>
        /// Same per-date split as the trade extract, producing
        /// &lt;date&gt;/Index_Trade_Daily_&lt;date&gt;.txt for ConvertStasWindIndexDataToDateFile.
        /// </summary>
        public static void SplitOriginalData_Index_Trade_Daily(string inputLargeFile, string outputPath)
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            using (StreamReader reader = new StreamReader(inputLargeFile))
            {
                string line1 = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Trim() != string.Empty)
                    {
                        // Column 1 holds the date; removing the dashes gives the folder name,
                        // which is also the date the reader filters rows by.
                        var current = line.Split("|".ToCharArray())[1].Replace("-", "");
                        string outFilePath = string.Format("{0}/Index_Trade_Daily_{0}.txt", current);
                        string outPathAndFileName = System.IO.Path.Combine(outputPath, outFilePath);
                        FileInfo outFile = new FileInfo(outPathAndFileName);
                        if (!outFile.Directory.Exists)
                        {
                            outFile.Directory.Create();
                        }
                        if (!outFile.Exists)
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, false))
                            {
                                writer.WriteLine(line1);
                                writer.WriteLine(line);
                            }
                        }
                        else
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, true))
                            {
                                writer.WriteLine(line);
                            }
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }

        /// <summary>
        /// Asserts that a value has none of the characters used as separators in inputs or outputs
        /// ("|", ",", "!", "@", "#", "$", ":", ";"). A value containing one would break the comma,
        /// "@" or ":" nesting of the matrix cells.
        /// </summary>
        private static void VerifyString(string line)
        {
            bool hasSeparator = line.Contains(@"|") || line.Contains(@",") || line.Contains(@"!") || line.Contains(@"@") || line.Contains(@"#") || line.Contains(@"$") || line.Contains(":") || line.Contains(@";");
            GoodValue.Assert(!hasSeparator);
        }

        /// <summary>
        /// Same per-date split, producing &lt;date&gt;/Fund_Flow_Daily_&lt;date&gt;.txt, which
        /// Process_Fund_Flow_Daily finds by prefix.
        /// </summary>
        public static void SplitOriginalData_Fund_Flow_Daily(string inputLargeFile, string outputPath)
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            using (StreamReader reader = new StreamReader(inputLargeFile))
            {
                string line1 = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Trim() != string.Empty)
                    {
                        var current = line.Split("|".ToCharArray())[1].Replace("-", "");
                        string outFilePath = string.Format("{0}/Fund_Flow_Daily_{0}.txt", current);
                        string outPathAndFileName = System.IO.Path.Combine(outputPath, outFilePath);
                        FileInfo outFile = new FileInfo(outPathAndFileName);
                        if (!outFile.Directory.Exists)
                        {
                            outFile.Directory.Create();
                        }
                        if (!outFile.Exists)
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, false))
                            {
                                writer.WriteLine(line1);
                                writer.WriteLine(line);
                            }
                        }
                        else
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, true))
                            {
                                writer.WriteLine(line);
                            }
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }
        /// <summary>
        /// Splits the accounting extract by the date in column 2 rather than column 1. Every row
        /// must have 24 fields, and rows are rewritten from the split fields.
        /// </summary>
        public static void SplitOriginalData_CO_Accounting(string inputLargeFile, string outputPath)
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            using (StreamReader reader = new StreamReader(inputLargeFile))
            {
                string line1 = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Trim() != string.Empty)
                    {
                        var current = line.Split("|".ToCharArray())[2].Replace("-", "");
                        // There is no underscore before the date in the name;
                        // Process_CO_Accounting matches by the "CO_Accounting" prefix, so it still
                        // finds the file.
                        string outFilePath = string.Format("{0}/CO_Accounting{0}.txt", current);
                        string outPathAndFileName = System.IO.Path.Combine(outputPath, outFilePath);
                        FileInfo outFile = new FileInfo(outPathAndFileName);
                        if (!outFile.Directory.Exists)
                        {
                            outFile.Directory.Create();
                        }

                        string[] records = line.Split('|');
                        // Rows whose field count differs from 24 stop the split, since
                        // GetFactorListType2 samples field indexes up to 22.
                        GoodValue.Assert(records.Length == 24);
                        if (!outFile.Exists)
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, false))
                            {
                                // The header is rewritten only when a new file is created; rows
                                // appended to existing files have no header step.
                                line1 = line1.Replace("PB|PE|LTOTAR|", "BOOKVALUE|LTOTAR|"); // "PB" is WRONG, "BOOKVALUE" is the correct field
                                writer.WriteLine(line1);
                                string newLine = CollectionToString.ArrayToString(records, "|");
                                writer.WriteLine(newLine);
                            }
                        }
                        else
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, true))
                            {
                                string newLine = CollectionToString.ArrayToString(records, "|");
                                writer.WriteLine(newLine);
                            }
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }
        /// <summary>
        /// Keeps only rows for the three index ids that UpdateWeight reports on, and splits them by
        /// the date in column 1.
        /// </summary>
        public static void SplitOriginalData_Index_Weight_Daily(string inputLargeFile, string outputPath) // 000016, 399300, 000905
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            using (StreamReader reader = new StreamReader(inputLargeFile))
            {
                string line1 = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Trim() != string.Empty)
                    {
                        var records = line.Split("|".ToCharArray());
                        var current = records[1].Replace("-", "");
                        if (records[0] == "000016" ||records[0] == "399300" || records[0] == "000905")
                        {
                            // The file name has no date suffix, but Process_Index_Weight_Daily
                            // matches it by prefix.
                            string outFilePath = string.Format("{0}/Index_Weight_Daily.txt", current);
                            string outPathAndFileName = System.IO.Path.Combine(outputPath, outFilePath);
                            FileInfo outFile = new FileInfo(outPathAndFileName);
                            if (!outFile.Directory.Exists)
                            {
                                outFile.Directory.Create();
                            }
                            if (!outFile.Exists)
                            {
                                using (StreamWriter writer = new StreamWriter(outPathAndFileName, false))
                                {
                                    writer.WriteLine(line1);
                                    writer.WriteLine(line);
                                }
                            }
                            else
                            {
                                using (StreamWriter writer = new StreamWriter(outPathAndFileName, true))
                                {
                                    writer.WriteLine(line);
                                }
                            }
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }
        /// <summary>
        /// Same per-date split, but reading and writing with Encoding.Default, matching how the
        /// analyst file is later read.
        /// </summary>
        public static void SplitOriginalData_Analyst_Pred_DailyUpdate(string inputLargeFile, string outputPath)
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            using (StreamReader reader = new StreamReader(inputLargeFile, Encoding.Default))
            {
                string line1 = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Trim() != string.Empty)
                    {
                        var current = line.Split("|".ToCharArray())[1].Replace("-", "");
                        // Named without an underscore before the date;
                        // Process_Analyst_Pred_DailyUpdate matches the "Analyst_Pred_DailyUpdate"
                        // prefix.
                        string outFilePath = string.Format("{0}/Analyst_Pred_DailyUpdate{0}.txt", current);
                        string outPathAndFileName = System.IO.Path.Combine(outputPath, outFilePath);
                        FileInfo outFile = new FileInfo(outPathAndFileName);
                        if (!outFile.Directory.Exists)
                        {
                            outFile.Directory.Create();
                        }
                        if (!outFile.Exists)
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, false, Encoding.Default))
                            {
                                writer.WriteLine(line1);
                                writer.WriteLine(line);
                            }
                        }
                        else
                        {
                            using (StreamWriter writer = new StreamWriter(outPathAndFileName, true, Encoding.Default))
                            {
                                writer.WriteLine(line);
                            }
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }

        /// <summary>
        /// Does not split by date: the same source file is copied into every existing subfolder of
        /// outputPath. This step must therefore run after the other splits have created the date
        /// folders.
        /// </summary>
        public static void SplitOriginalData_Stock_Basic(string inputLargeFile, string outputPath)
        {
            DirectoryInfo outputDir = new DirectoryInfo(outputPath);
            if (!outputDir.Exists)
            {
                outputDir.Create();
            }
            FileInfo fileSource = new FileInfo(inputLargeFile);
            DirectoryInfo[] dirList = outputDir.GetDirectories(); // date directories already create in previous steps
            foreach (DirectoryInfo current in dirList)
            {
                string outFilePath = System.IO.Path.Combine(current.FullName, string.Format("Stock_Basic_{0}.txt", current.Name));
                // FileInfo.CopyTo without an overwrite flag throws when the target exists, so a
                // rerun needs the previous Stock_Basic copies removed first.
                fileSource.CopyTo(outFilePath);
            }
        }
    }
}
