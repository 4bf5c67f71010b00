/*
 * Converts between a futures month number and its single-letter month code in both directions,
 * using one shared twelve-letter mapping (January is F, December is Z). MonthToCode takes a
 * numeric string and returns a letter, while CodeToMonth takes a letter and returns a two-digit
 * month string. A change to one method's table needs the matching change in the other.
 */
using System;
using ALib;

namespace DataEditor.Misc.DailyData
{
    /// <summary>
    /// 期貨月份的英文代碼
    /// </summary>
    public class FuturesMonthCode
    {
        /// <summary>
        /// 將月份轉成英文代碼
        /// </summary>
        public static string MonthToCode(string month)
        {
            // int.Parse accepts "3" and "03" alike, so both give "H"; text that is not a number
            // throws before the range check.
            int nMonth = int.Parse(month);
            GoodValue.Assert( 1 <= nMonth && nMonth <= 12);
            string str;
            switch(nMonth)
            {
                case 1:
                    str = "F";
                    break;
                case 2:
                    str = "G";
                    break;
                case 3:
                    str = "H";
                    break;
                case 4:
                    str = "J";
                    break;
                case 5:
                    str = "K";
                    break;
                case 6:
                    str = "M";
                    break;
                case 7:
                    str = "N";
                    break;
                case 8:
                    str = "Q";
                    break;
                case 9:
                    str = "U";
                    break;
                case 10:
                    str = "V";
                    break;
                case 11:
                    str = "X";
                    break;
                case 12:
                    str = "Z";
                    break;
                // Any number outside 1–12 reaches this case and throws a plain Exception.
                default:
                    throw new Exception();
            }
            return str;
        }

        /// <summary>
        /// 將英文代碼轉成月份
        /// </summary>
        public static string CodeToMonth(string code)
        {
            GoodValue.Assert(code.Length == 1);
            // Uppercasing lets lowercase codes match, so "h" gives "03" just as "H" does.
            code = code.ToUpper();
            string str;
            switch (code)
            { 
                case "F":
                    // Results are zero-padded to two digits, so a round trip from "3" through
                    // MonthToCode and back returns "03", not "3".
                    str = "01";
                    break;
                case "G":
                    str = "02";
                    break;
                case "H":
                    str = "03";
                    break;
                case "J":
                    str = "04";
                    break;
                case "K":
                    str = "05";
                    break;
                case "M":
                    str = "06";
                    break;
                case "N":
                    str = "07";
                    break;
                case "Q":
                    str = "08";
                    break;
                case "U":
                    str = "09";
                    break;
                case "V":
                    str = "10";
                    break;
                case "X":
                    str = "11";
                    break;
                case "Z":
                    str = "12";
                    break;
                // Any letter not in the table, such as "A", throws a plain Exception.
                default:
                    throw new Exception();
            }
            return str;
        }
    }
}
