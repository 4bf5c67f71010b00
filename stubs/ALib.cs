// Stand-in for the ALib library (ALib namespace): a small working replacement with only the
// members DataEditor.Misc calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ALib
{
    public static class GoodValue
    {
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                throw new Exception("Assertion failed");
            }
        }

        public static void AssertDouble(double value)
        {
            Assert(!double.IsNaN(value) && !double.IsInfinity(value));
        }
    }

    public static class DateTimeConverter
    {
        private static readonly string[] _dateFormats = new string[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy/MM/dd" };
        private static readonly string[] _timeFormats = new string[] { @"hhmmss", @"hhmmss\.FFFFFFF", @"hh\:mm\:ss", @"hh\:mm\:ss\.FFFFFFF" };

        public static DateTime ToDate(string date)
        {
            return DateTime.ParseExact(date, _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static TimeSpan ToTime(string time)
        {
            return TimeSpan.ParseExact(time, _timeFormats, CultureInfo.InvariantCulture);
        }
    }

    public static class CollectionToString
    {
        public static string ArrayToString<T>(T[] array, string separator)
        {
            return string.Join(separator, array);
        }

        public static string ListToString<T>(List<T> list, string separator)
        {
            return string.Join(separator, list);
        }
    }

    public static class ArrayEditor<T>
    {
        public static T[] RemoveAt(T[] array, int index)
        {
            return array.Where((item, i) => i != index).ToArray();
        }
    }
}

namespace ALib.Misc
{
    public class ObjectTuple2<T0, T1>
    {
        public T0 Object0 { get; set; }
        public T1 Object1 { get; set; }

        public ObjectTuple2(T0 object0, T1 object1)
        {
            Object0 = object0;
            Object1 = object1;
        }
    }
}
