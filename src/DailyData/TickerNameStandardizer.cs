/*
 * Builds the comma-separated names used for futures and stocks, such as Futures,symbol,yyyyMM and
 * Stocks,name.
 */
using ALib;

namespace DataEditor.Misc.DailyData
{
    public class TickerNameStandardizer
    {
        /// <summary>
        /// 期货命名以如下的形式命名：
        /// Futures,c,200605
        /// </summary>
        public static string StandardizeFuturesName(string futuresName, string year, string monthCode)
        {
            // A two-digit year below 50 is read as 20xx and any other as 19xx, so 06 becomes 2006
            // and 98 becomes 1998; the month text comes from FuturesMonthCode.CodeToMonth.
            GoodValue.Assert(year.Length == 2 || year.Length == 4);
            string fullYear = null;
            if (year.Length == 2)
            {
                if (int.Parse(year) < 50)
                {
                    fullYear = "20" + year;
                }
                else
                {
                    fullYear = "19" + year;
                }
            }
            else
            {
                fullYear = year;
            }
            var month = FuturesMonthCode.CodeToMonth(monthCode);
            string name = string.Format("Futures,{0},{1}{2}", futuresName, fullYear, month);
            return name;
        }

        /// <summary>
        /// 期货命名以如下的形式命名：
        /// Futures,a,200601
        /// </summary>
        public static string StandardizeFuturesName(string underlyingName, string yearMonth)
        {
            // Only the length is asserted, and int.Parse throws on text it cannot read; the parsed
            // value is not used further.
            GoodValue.Assert(yearMonth.Length == 6);
            int monthCode = int.Parse(yearMonth);
            string name = string.Format("Futures,{0},{1}", underlyingName, yearMonth);
            return name;
        }


        public static string StandardizeStocksName(string stocksName)
        {

            string name = string.Format("Stocks,{0}", stocksName);
            return name;
        }

    }
}
