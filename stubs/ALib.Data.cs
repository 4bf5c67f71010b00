// Stand-in for the ALib library (ALib.Data namespaces): CSV and folder helpers with only the
// members DataEditor.Misc calls, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ALib.Data.CSVOperation
{
    public static class CSVEditor
    {
        public static List<string[]> Open(string path)
        {
            return Open(path, ",");
        }

        public static List<string[]> Open(string path, Encoding encoding)
        {
            return Open(path, ",", encoding);
        }

        /// <summary>
        /// Every non-empty line split on the delimiter, header rows included.
        /// </summary>
        public static List<string[]> Open(string path, string delimiter, Encoding encoding = null)
        {
            return File.ReadAllLines(path, encoding ?? Encoding.UTF8)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(delimiter))
                .ToList();
        }

        public static void Save(List<string[]> rows, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, rows.Select(row => string.Join(",", row)));
        }
    }
}

namespace ALib.Data.IO
{
    public static class Dir
    {
        /// <summary>
        /// The matching files at any depth, ordered by full name.
        /// </summary>
        public static List<FileInfo> GetAllFiles(DirectoryInfo folder, string pattern)
        {
            return folder.GetFiles(pattern, SearchOption.AllDirectories).OrderBy(file => file.FullName, StringComparer.Ordinal).ToList();
        }

        public static List<DirectoryInfo> GetAllDirectories(DirectoryInfo folder, string pattern)
        {
            return folder.GetDirectories(pattern, SearchOption.AllDirectories).OrderBy(dir => dir.FullName, StringComparer.Ordinal).ToList();
        }
    }

    public static class FilesIO
    {
        public static void ToOneFile(List<string> lines, FileInfo file, bool append, Encoding encoding)
        {
            Directory.CreateDirectory(file.DirectoryName);
            if (append)
            {
                File.AppendAllLines(file.FullName, lines, encoding);
            }
            else
            {
                File.WriteAllLines(file.FullName, lines, encoding);
            }
        }

        /// <summary>
        /// Every non-empty line, header included, split on either separator.
        /// </summary>
        public static List<string[]> FromOneFile(FileInfo file, string separator, string secondSeparator, Encoding encoding = null)
        {
            return File.ReadAllLines(file.FullName, encoding ?? Encoding.UTF8)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(new string[] { separator, secondSeparator }, StringSplitOptions.None))
                .ToList();
        }
    }
}
