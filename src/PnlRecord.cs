
/*
 * Holds a date string, an old value and a sizing factor, and derives the new value as their
 * product.
 */
namespace DataEditor.Misc

{
    public class PnlRecord
    {
        private string _date;
        private double _oldPnl;
        private double _sizing;

        #region Properties

        public string Date { get => _date; set { this._date = value; } }
        public double OldPnl { get => _oldPnl; set { this._oldPnl = value; } }
        public double Sizing { get => _sizing; set { this._sizing = value; } }
        /// <summary>
        /// Computed on every read; since the constructor sets sizing to 0, the value is 0 until
        /// Sizing is assigned, and OldPnl 200 with Sizing 1.5 gives 300.
        /// </summary>
        public double NewPnl
        {
            get
            {
                var res = _oldPnl * _sizing;
                return res;
            }
        }

        #endregion Properties

        #region Constructors

        public PnlRecord(string date, double oldPnl)
        {
            _date = date;
            _oldPnl = oldPnl;
            _sizing = 0;
        }

        #endregion Constructors
    }
}
