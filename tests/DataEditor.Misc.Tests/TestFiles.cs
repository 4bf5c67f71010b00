/*
 * Gives tests unique scratch folders, writes input files into them and runs the program's entry
 * point against them, capturing its console output. RunMain swaps the process-wide working
 * directory and console streams, which is why such tests share a collection that runs without
 * parallelism.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DataEditor.Misc.Tests
{
    /// <summary>
    /// Tests that change the working directory share this collection and never run in parallel.
    /// </summary>
    [CollectionDefinition("WorkingDirectory", DisableParallelization = true)]
    public class WorkingDirectoryCollection
    {
    }

    internal static class TestFiles
    {
        public static string NewFolder()
        {
            // The GUID in "N" format is 32 hex digits without hyphens, so each call gets its own
            // folder under one shared root.
            string path = Path.Combine(Path.GetTempPath(), "DataEditor.Misc.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Write(string path, params string[] lines)
        {
            // Parent folders are created first because File.WriteAllLines fails when the directory
            // is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Runs Program.Main in the working folder with an empty standard input and returns what
        /// it printed.
        /// </summary>
        public static string RunMain(string workingFolder, params string[] args)
        {
            string previousFolder = Environment.CurrentDirectory;
            TextWriter previousOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(""));
            Console.SetOut(output);
            Environment.CurrentDirectory = workingFolder;
            try
            {
                MethodInfo main = typeof(Helper).Assembly.GetType("DataEditor.Misc.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                // The string array is wrapped as the single element of the argument array so it
                // binds to Main's one parameter.
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing Main from leaving later tests in the wrong
                // folder or writing into this capture.
                Environment.CurrentDirectory = previousFolder;
                Console.SetOut(previousOut);
            }
            return output.ToString();
        }
    }
}
