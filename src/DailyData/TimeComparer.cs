using System;
using System.Collections.Generic;
using ALib;

namespace DataEditor.Misc.DailyData
{
    /// <summary>
    /// 委託交易當中，處理當中所有 ref string[] 類型的時間比較
    /// </summary>
    public class TimeComparer : IComparer<string[]>
    {
        public int Compare(string[] x, string[] y)
        {
            int returnValue = 0;
            // 如果x時間 (hh:mm) 小於 y時間 (hh:mm)
            if (int.Parse(x[0].Replace(":", "")) < int.Parse(y[0].Replace(":", "")))
            {
                returnValue = -1;
            }
            // 如果x時間 (hh:mm) 大於 y時間 (hh:mm)
            if (int.Parse(x[0].Replace(":", "")) > int.Parse(y[0].Replace(":", "")))
            {
                returnValue = 1;
            }
            // Equal times return 0; fields after the first are ignored.
            return returnValue;
        }
    }
}
