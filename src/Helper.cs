/*
 * Reshapes market-data file trees: it prunes and filters date folders, builds a back-adjusted
 * continuous futures series from per-date bar files, sorts ticker blocks into GICS-code folders,
 * overwrites namesake files, resizes pnl series, weighs books by inverse volatility and appends
 * fixed parameters to rows. Each public method runs on its own, taking folders from its arguments
 * or from fixed relative paths, so MappingCopyPmPnl and GenerateBaseAllocation depend on the
 * current directory. File names are read as comma fields, the second being the symbol and the
 * third the contract month. The pnl commands share ReadPnlRecords, the two parameter commands
 * share GenerateParameterFiles, and most steps print one console line per item handled.
 */
using ALib.Data.CSVOperation;
using ALib.Data.IO;
using DataEditor.Misc.DailyData.StasWindStocks.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DataEditor.Misc
{
    /// <summary>
    /// The commands that Program.Main dispatches to.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Only forwards both paths to the futures conversion step and adds no checks of its own.
        /// </summary>
        public static void Convert1MinBarToDaily(string inputPath, string outputPath)
        {
            TickerNameFileToDateTickerNameFile_1MinToDaily.ConvertTickerNameFileToDateTickerNameFile_Futures(inputPath, outputPath);
        }

        /// <summary>
        /// Deletes every date folder that holds fewer than minFileNumber files.
        /// </summary>
        public static void RemoveDateFolderAccordingToFileNumber(string inputPath, int minFileNumber)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            foreach (DirectoryInfo dateDir in inputDir.GetDirectories())
            {
                // Only the immediate subfolders are tested, and only files lying directly in each
                // are counted, so files in deeper folders don't count; with minFileNumber 3 a
                // folder of 2 files goes and one of 3 stays, and 0 or less deletes nothing.
                if (dateDir.GetFiles().Length < minFileNumber)
                {
                    // Passing true also removes nested folders and their files, where a
                    // non-recursive delete of a folder with content would throw.
                    dateDir.Delete(true);
                    Console.WriteLine("Removed\t" + dateDir.Name);
                }
            }
        }

        /// <summary>
        /// Copies the files whose second comma field is the symbol, keeping the date folders.
        /// </summary>
        public static void FilterData(string inputPath, string outputPath, string symbol)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            foreach (DirectoryInfo dateDir in inputDir.GetDirectories())
            {
                foreach (FileInfo file in dateDir.GetFiles())
                {
                    // A name such as Futures,IF,202001,093000-150000.csv yields IF as its second
                    // field, compared exactly and case-sensitively; names without a comma are
                    // skipped.
                    string[] tickerObj = file.Name.Split(',');
                    if (tickerObj.Length < 2 || tickerObj[1] != symbol)
                    {
                        continue;
                    }
                    FileInfo outFile = new FileInfo(Path.Combine(outputPath, dateDir.Name, file.Name));
                    // Creates the date folder under the output as needed, and the copy overwrites,
                    // so a rerun refreshes earlier copies instead of failing.
                    outFile.Directory.Create();
                    file.CopyTo(outFile.FullName, true);
                    Console.WriteLine(dateDir.Name + "\t" + file.Name);
                }
            }
        }

        /// <summary>
        /// Writes each date's leading contract of the symbol, back-adjusted over the later rolls
        /// so that the newest leading contract keeps its own prices.
        /// </summary>
        public static void BackAdjust1MBar(string inputPath, string outputPath, string symbol, double tickSize, int digits, bool useRatio)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            Dictionary<int, double> latestPrices = new Dictionary<int, double>(); // month, last bid seen
            List<FileInfo> leadingFiles = new List<FileInfo>();
            // The gap of the roll onto each leading file, 0 (ratio 1) where the month did not change.
            List<double> rollGaps = new List<double>();
            // The previous date's leading month; 0 means no leader yet, which lets any month
            // qualify on the first date and gives that first leader no roll gap.
            int leadingMonth = 0;
            // Folders are taken in name order, so date names must sort chronologically, as
            // yyyyMMdd names do.
            foreach (DirectoryInfo dateDir in inputDir.GetDirectories().OrderBy(d => d.Name))
            {
                FileInfo leadingFile = null;
                int newLeadingMonth = 0;
                double maxVolume = double.MinValue;
                foreach (FileInfo file in dateDir.GetFiles("*.csv"))
                {
                    string[] tickerObj = file.Name.Split(',');
                    // The third name field must parse as an integer month, or int.Parse throws.
                    if (tickerObj.Length < 3 || tickerObj[1] != symbol)
                    {
                        continue;
                    }
                    int month = int.Parse(tickerObj[2]);
                    List<string[]> rows = CSVEditor.Open(file.FullName);
                    // Row 0 is a header, so a file with at most one row has no bars and takes no
                    // part, not even in latestPrices.
                    if (rows.Count <= 1)
                    {
                        continue;
                    }
                    // Column 1 of the last row is kept per month across all dates, so at a roll
                    // the old month's price may come from an earlier date if that month no longer
                    // trades on the roll date.
                    latestPrices[month] = double.Parse(rows[rows.Count - 1][1]);
                    // Volume is column 5 summed over the data rows; every row needs at least six
                    // columns.
                    double volume = rows.Skip(1).Sum(row => double.Parse(row[5]));
                    // The leader never goes back to a month earlier than the previous date's;
                    // among the rest the largest total volume wins, and on a tie the file
                    // enumerated first stays.
                    if (month >= leadingMonth && volume > maxVolume)
                    {
                        maxVolume = volume;
                        leadingFile = file;
                        newLeadingMonth = month;
                    }
                }
                // A date with no usable file adds no entry and keeps leadingMonth, so the next
                // date is compared with the last leader found.
                if (leadingFile == null)
                {
                    continue;
                }
                double gap = useRatio ? 1 : 0;
                // Example: old month last at 4090, new month at 4080 gives a gap of -10, or a
                // ratio of 4080/4090.
                if (leadingMonth != 0 && newLeadingMonth != leadingMonth)
                {
                    gap = useRatio ? latestPrices[newLeadingMonth] / latestPrices[leadingMonth] : latestPrices[newLeadingMonth] - latestPrices[leadingMonth];
                }
                leadingMonth = newLeadingMonth;
                leadingFiles.Add(leadingFile);
                rollGaps.Add(gap);
            }

            // The backward pass starts neutral at the newest file, which is written unchanged;
            // after file i is written its roll gap is folded in, since that gap applies to every
            // earlier file. Gaps 0, 0, 10 write the third file as read and the first two with 10
            // added.
            double adjustment = useRatio ? 1 : 0;
            for (int i = leadingFiles.Count - 1; i >= 0; i--)
            {
                List<string[]> rows = CSVEditor.Open(leadingFiles[i].FullName);
                for (int r = 1; r < rows.Count; r++)
                {
                    // Only columns 1 to 4 change; the header row and the volume in column 5 are
                    // kept as read.
                    for (int c = 1; c <= 4; c++)
                    {
                        double price = double.Parse(rows[r][c]);
                        price = useRatio ? price * adjustment : price + adjustment;
                        // Snaps to the tick grid, then rounds to digits to clear floating error
                        // from the multiplication: tickSize 0.2, digits 1 and price 4000.13 give
                        // 20000.65, rounded to 20001 ticks, times 0.2 is 4000.2. Exact halves
                        // round to even.
                        rows[r][c] = Math.Round(Math.Round(price / tickSize) * tickSize, digits).ToString();
                    }
                }
                // The output keeps the input's date folder and file name under outputPath.
                string dateString = leadingFiles[i].Directory.Name;
                CSVEditor.Save(rows, Path.Combine(outputPath, dateString, leadingFiles[i].Name));
                Console.WriteLine("BackAdjust\t" + dateString + "\t" + leadingFiles[i].Name);
                adjustment = useRatio ? adjustment * rollGaps[i] : adjustment + rollGaps[i];
            }
        }

        /// <summary>
        /// Appends each ticker block of the per-date files to the folder of its GICS code part.
        /// </summary>
        public static void SplitWithGicsList(string inputPath, string outputPath, int start, int length)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            // Ticker to code, read from Gics.csv in the input folder's parent with its header row
            // skipped; a repeated ticker keeps its last code.
            Dictionary<string, string> gicsCodes = new Dictionary<string, string>();
            foreach (string[] row in CSVEditor.Open(Path.Combine(inputDir.Parent.FullName, "Gics.csv")).Skip(1))
            {
                gicsCodes[row[0]] = row[1];
            }
            foreach (FileInfo file in inputDir.GetFiles("*.csv"))
            {
                List<string> block = new List<string>();
                // Blank lines are dropped; the rest gather into a block ending at a line holding
                // only a pipe, which stays as its last line, and lines after the final pipe are
                // never written.
                foreach (string line in File.ReadAllLines(file.FullName, Encoding.Default))
                {
                    if (line.Trim() == string.Empty)
                    {
                        continue;
                    }
                    block.Add(line);
                    if (line != "|")
                    {
                        continue;
                    }
                    // The ticker is the second comma field of the block's first line; a block
                    // whose ticker has no code is discarded.
                    string ticker = block[0].Split(',')[1];
                    if (gicsCodes.ContainsKey(ticker))
                    {
                        // The folder is a slice of the code, so 12345678 with start 0 and length 4
                        // gives 1234, and a slice past the code's end throws. Blocks are appended,
                        // so a rerun over the same output adds them again.
                        FileInfo outFile = new FileInfo(Path.Combine(outputPath, gicsCodes[ticker].Substring(start, length), file.Name));
                        FilesIO.ToOneFile(block, outFile, true, Encoding.Default);
                    }
                    block = new List<string>();
                }
                Console.WriteLine("SplitWithGics\t" + file.Name);
            }
        }

        /// <summary>
        /// Each file lying directly in the working folder overwrites its namesakes in the
        /// sub-folders.
        /// </summary>
        public static void ReplaceFile(string workingPath)
        {
            DirectoryInfo workingDir = new DirectoryInfo(workingPath);
            foreach (FileInfo file in workingDir.GetFiles())
            {
                // A match in the working folder itself is the source file, so it is skipped rather
                // than copied onto itself.
                foreach (FileInfo target in Dir.GetAllFiles(workingDir, file.Name))
                {
                    if (target.DirectoryName == workingDir.FullName)
                    {
                        continue;
                    }
                    file.CopyTo(target.FullName, true);
                    Console.WriteLine("Replaced\t" + target.FullName);
                }
            }
        }

        /// <summary>
        /// Mapping.csv rows are sourceName,targetName,sizing; each source's pnl is written sized
        /// under the target name.
        /// </summary>
        public static void MappingCopyPmPnl()
        {
            // Every row of Mapping.csv counts as a mapping, with no header skipped, and needs
            // three fields.
            foreach (string[] mapping in CSVEditor.Open("MappingCopyPmPnl/Mapping.csv"))
            {
                List<PnlRecord> records = ReadPnlRecords($"MappingCopyPmPnl/Input/{mapping[0]}.csv");
                List<string[]> rows = new List<string[]>();
                foreach (PnlRecord record in records)
                {
                    // The sizing is assigned to each record before its NewPnl is read.
                    record.Sizing = double.Parse(mapping[2]);
                    rows.Add(new string[] { record.Date, record.NewPnl.ToString() });
                }
                CSVEditor.Save(rows, $"MappingCopyPmPnl/Output/{mapping[1]}.csv");
                Console.WriteLine(mapping[0] + " -> " + mapping[1]);
            }
        }

        /// <summary>
        /// Weighs each book by 1 over the sample standard deviation of its pnl, scaled to sum to 1.
        /// </summary>
        public static void GenerateBaseAllocation()
        {
            DirectoryInfo inputDir = new DirectoryInfo("GenBaseAllocation/Input");
            List<string> names = new List<string>();
            List<double> weights = new List<double>();
            foreach (FileInfo file in inputDir.GetFiles("*.csv"))
            {
                // ReadPnlRecords takes every row, so these files carry no header; each book is
                // named after its file.
                List<double> pnls = ReadPnlRecords(file.FullName).Select(record => record.OldPnl).ToList();
                double mean = pnls.Average();
                // Sample variance over n - 1: one row gives 0/0, so NaN, an empty file makes
                // Average throw, and a constant series gives an infinite weight that turns to NaN
                // after scaling.
                double variance = pnls.Sum(pnl => (pnl - mean) * (pnl - mean)) / (pnls.Count - 1);
                names.Add(Path.GetFileNameWithoutExtension(file.Name));
                weights.Add(1 / Math.Sqrt(variance));
            }
            double sum = weights.Sum();
            List<string[]> rows = new List<string[]>();
            for (int i = 0; i < names.Count; i++)
            {
                // Standard deviations 1 and 2 give weights 1 and 0.5, summing to 1.5, written as
                // about 0.667 and 0.333.
                rows.Add(new string[] { names[i], (weights[i] / sum).ToString() });
            }
            CSVEditor.Save(rows, "GenBaseAllocation/Output/BaseAllocation.csv");
            Console.WriteLine("BaseAllocation\t" + names.Count);
        }

        /// <summary>
        /// The seven values are formatted with the current culture and follow the input fields in
        /// this fixed order, with 107001 as the first field of every row.
        /// </summary>
        public static void GenerateCpaId107001(string inputPath, string outputPath, double weibullK, double weibullLambda, int memoryFactorCof, double memoryFactorDecay, double mu, int lodSSE, double arLam)
        {
            string[] parameters = new string[] { weibullK.ToString(), weibullLambda.ToString(), memoryFactorCof.ToString(), memoryFactorDecay.ToString(), mu.ToString(), lodSSE.ToString(), arLam.ToString() };
            GenerateParameterFiles(inputPath, outputPath, new string[] { "107001" }, parameters);
        }

        /// <summary>
        /// Same seven values in the same order, with no leading field, so rows start with their
        /// input fields.
        /// </summary>
        public static void GeneratePairEx(string inputPath, string outputPath, double weibullK, double weibullLambda, int memoryFactorCof, double memoryFactorDecay, double mu, int lodSSE, double arLam)
        {
            string[] parameters = new string[] { weibullK.ToString(), weibullLambda.ToString(), memoryFactorCof.ToString(), memoryFactorDecay.ToString(), mu.ToString(), lodSSE.ToString(), arLam.ToString() };
            GenerateParameterFiles(inputPath, outputPath, new string[] { }, parameters);
        }

        /// <summary>
        /// Each input row becomes prefix, the row's fields, then the parameters.
        /// </summary>
        private static void GenerateParameterFiles(string inputPath, string outputPath, string[] prefix, string[] parameters)
        {
            DirectoryInfo inputDir = new DirectoryInfo(inputPath);
            foreach (FileInfo file in inputDir.GetFiles("*.csv"))
            {
                List<string[]> rows = new List<string[]>();
                foreach (string[] row in CSVEditor.Open(file.FullName))
                {
                    // The first row is extended too, so a header row also gets the parameters;
                    // prefix 107001, row a,b and seven parameters give 107001,a,b and then the
                    // seven.
                    rows.Add(prefix.Concat(row).Concat(parameters).ToArray());
                }
                CSVEditor.Save(rows, Path.Combine(outputPath, file.Name));
                Console.WriteLine("Generated\t" + file.Name);
            }
        }

        private static List<PnlRecord> ReadPnlRecords(string path)
        {
            List<PnlRecord> records = new List<PnlRecord>();
            foreach (string[] row in CSVEditor.Open(path))
            {
                // Column 0 stays text and column 1 is parsed under the current culture; a
                // non-numeric cell such as a header throws FormatException.
                records.Add(new PnlRecord(row[0], double.Parse(row[1])));
            }
            return records;
        }
    }
}
