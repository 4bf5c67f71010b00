/*
 * Holds the trading session of each symbol, read from a CSV whose rows are either symbol,session
 * or symbol,Exception,yyyyMMdd,session; exception rows are stored under the key symbol,yyyyMMdd.
 * The date-aware lookup tries that per-day key first and falls back to the symbol's own entry.
 */
using System;
using System.Collections.Generic;
using ALib;
using ALib.Data.CSVOperation;


namespace DataEditor.Misc.DailyData
{
    public class TradingSessionStringReader
    {
        private readonly Dictionary<string, TradingSessionString> _tradingSessionStringList;
       
        public TradingSessionStringReader()
        {
            _tradingSessionStringList = new Dictionary<string, TradingSessionString>();
        }

        /// <summary>
        /// A key appearing twice in the file, or added again later through Add, makes
        /// Dictionary.Add throw.
        /// </summary>
        public TradingSessionStringReader(string tickerTradingSessionFile)
        {
            _tradingSessionStringList = new Dictionary<string, TradingSessionString>();
            var data = CSVEditor.Open(tickerTradingSessionFile);
            foreach (var row in data)
            {
                if (row[1] == "Exception")
                {
                    var symbol = row[0] + "," + row[2];
                    string tradingSessionRaw = row[3];
                    _tradingSessionStringList.Add(symbol, new TradingSessionString(tradingSessionRaw));
                }
                else
                {
                    var symbol = row[0];
                    string tradingSessionRaw = row[1];
                    _tradingSessionStringList.Add(symbol, new TradingSessionString(tradingSessionRaw));
                }
            }
        }


        public void Add(string symbol, TradingSessionString tradingSessionString)
        {
            _tradingSessionStringList.Add(symbol, tradingSessionString);
         }


        public bool Contains(string tickerName)
        {
            var ret = _tradingSessionStringList.ContainsKey(tickerName);
            return ret;
        }

        public bool InTradingSession(string tickerName, DateTime date,TimeSpan time)
        {
            // Requires the plain symbol entry even when a per-day exception exists for the date.
            GoodValue.Assert(_tradingSessionStringList.ContainsKey(tickerName));
            var tradingSessionString=GetTradingSessionString(tickerName, date);

            var ret = tradingSessionString.InTradingSessionString(time);
            return ret;

        }

        public TradingSessionString GetTradingSessionString(string tickerName, DateTime date)
        {
            // Ticker IF on 2016-10-10 first tries IF,20161010; when neither that key nor the plain
            // ticker exists, the lookup throws KeyNotFoundException.
            string exceptionTiker = tickerName + "," + date.Date.ToString("yyyyMMdd");
            if (_tradingSessionStringList.ContainsKey(exceptionTiker))
            {
                tickerName = exceptionTiker;
            }


            TradingSessionString ret = _tradingSessionStringList[tickerName];
            return ret;
        }

        /// <summary>
        /// Ignores per-day exceptions and throws KeyNotFoundException for an unknown symbol.
        /// </summary>
        public TradingSessionString GetTradingSessionString(string tickerName)
        {

            TradingSessionString ret = _tradingSessionStringList[tickerName];
            return ret;
        }
    }
}
