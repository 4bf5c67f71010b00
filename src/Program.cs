/*
 * Command-line entry point. The first argument, compared case-insensitively, picks one operation,
 * and the later arguments are parsed by position and passed to Helper or StasWindProcessor. Each
 * command has its own if rather than an else-if, but since the keywords differ, at most one runs.
 * Most paths are built from arguments relative to the parent directory, and a few commands use
 * fixed folders. Any exception, including a missing or badly formatted argument, is printed in
 * full, and the program then waits for Enter.
 */
using ALib;
using ALib.Data.CSVOperation;
using DataEditor.Misc.DailyData.StasWindStocks;
using System;
using System.Collections.Generic;

namespace DataEditor.Misc
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Expects seven more arguments in order: weibullK, weibullLambda, memoryFactorCof
                // (integer), memoryFactorDecay, mu, lodSSE (integer) and arLam; too few throws
                // IndexOutOfRangeException, which the catch prints.
                if (args[0].ToLower() == "gencpa")
                {
                    string input = @"GenCPA/Input";
                    string output = @"GenCPA/Output";
                    double weibullK = double.Parse(args[1]);
                    double weibullLambda = double.Parse(args[2]);
                    int memoryFactorCof = int.Parse(args[3]);
                    double memoryFactorDecay = double.Parse(args[4]);
                    double mu = double.Parse(args[5]);
                    int lodSSE = int.Parse(args[6]);
                    double arLam = double.Parse(args[7]);
                    Helper.GenerateCpaId107001(input, output, weibullK, weibullLambda, memoryFactorCof, memoryFactorDecay, mu, lodSSE, arLam);
                }
                // Same seven arguments in the same order as gencpa, but with its own input and
                // output folders and Helper.GeneratePairEx.
                if (args[0].ToLower() == "genpairx")
                {
                    string input = @"GenPairX/Input";
                    string output = @"GenPairX/Output";
                    double weibullK = double.Parse(args[1]);
                    double weibullLambda = double.Parse(args[2]);
                    int memoryFactorCof = int.Parse(args[3]);
                    double memoryFactorDecay = double.Parse(args[4]);
                    double mu = double.Parse(args[5]);
                    int lodSSE = int.Parse(args[6]);
                    double arLam = double.Parse(args[7]);
                    Helper.GeneratePairEx(input, output, weibullK, weibullLambda, memoryFactorCof, memoryFactorDecay, mu, lodSSE, arLam);
                }
                if (args[0].ToLower() == "gcclear")
                {
                    GC.Collect();
                }
                // args[1] names the folder holding a semicolon-separated ProductInfo.csv; for
                // every row, column 0 is the symbol and column 6 the tick size. args[2] and
                // args[3] are the source and target folders, args[4] an integer and args[5] a
                // bool. Any row whose column 6 does not parse as a number stops the loop.
                if (args[0].ToLower() == "backadjust")
                {
                    List<string[]> productInfo = CSVEditor.Open($@"../{args[1]}/ProductInfo.csv", ";");
                    foreach (string[] item in productInfo)
                    {
                        string symbol = item[0];
                        double tickSize = double.Parse(item[6]);
                        Helper.BackAdjust1MBar($@"../{args[2]}", $@"../{args[3]}", symbol, tickSize, int.Parse(args[4]), bool.Parse(args[5]));
                    }
                }
                // args[1] is the data folder and args[2] the integer file-count threshold passed
                // to the helper.
                if (args[0].ToLower() == "filterbyminfiles")
                {
                    Helper.RemoveDateFolderAccordingToFileNumber($@"../{args[1]}", int.Parse(args[2]));
                }
                // args[1] and args[2] are source and destination folders; args[3] is passed as-is
                // as the symbol filter.
                if (args[0].ToLower() == "filterbysymbol")
                {
                    Helper.FilterData($@"../{args[1]}", $@"../{args[2]}", args[3]);
                }
                if (args[0].ToLower() == "splitwithgics")
                {
                    // Uses the fixed ./Input and ./Output folders and two integer arguments.
                    Helper.SplitWithGicsList(@"./Input", @"./Output", int.Parse(args[1]), int.Parse(args[2]));
                }
                if (args[0].ToLower() == "1mintodaily")
                {
                    Helper.Convert1MinBarToDaily($@"../{args[1]}", $@"../{args[2]}");
                }
                if (args[0].ToLower() == "replacefile")
                {
                    // Works on the current working directory, not on a path from the arguments.
                    string path = Environment.CurrentDirectory;
                    Helper.ReplaceFile(path);
                }
                if (args[0].ToLower() == "mappingcopypmpnl")
                {
                    Helper.MappingCopyPmPnl();
                }
                if (args[0].ToLower() == "genbaseallocation")
                {
                    Helper.GenerateBaseAllocation();
                }
                if (args[0].ToLower() == "staswind")
                {
                    StasWindProcessor.Process();
                }
            }
            catch (Exception exc)
            {
                // Prints the exception with its stack trace, and ReadLine keeps the console open
                // until Enter is pressed.
                Console.WriteLine(exc.ToString());
                Console.ReadLine();
            }
        }
    }
}
