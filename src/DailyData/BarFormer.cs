/*
 * Builds one open/high/low/close/volume bar from a stream of tick prices and tick volumes. A new
 * bar starts with NaN prices and zero volume. The first positive price sets all four prices, later
 * prices widen high and low and move close, and positive volumes add up. IsGoodBar then tells
 * callers whether the bar is usable, so a bar that never got a price reports false. The public
 * setters write fields directly and skip the guards in the update methods.
 */
using System;

namespace DataEditor.Misc.DailyData
{
    public class BarFormer
    {
        /// <summary>
        /// NaN in _open means "no price seen yet"; UpdateWithTickPrice tests it to decide whether
        /// the next tick starts the bar.
        /// </summary>
        public BarFormer() {
            this._open = Double.NaN;
            this._high = Double.NaN;
            this._low = Double.NaN;
            this._close = Double.NaN;
            this._volume = 0;
        }

        private double _close;
        private double _high;
        private double _low;
        private double _open;
        private double _volume;

        public double Open
        {
            get
            {
                return this._open;
            }
            set
            {
                this._open = value;
            }
        }
        public double High
        { 
            get
            {
                return this._high;
            }
            set
            {
                this._high = value;
            }
        }
        public double Low
        { 
            get
            {
                return this._low;
            }
            set
            {
                this._low = value;
            }
        }
        public double Close
        { 
            get
            {
                return this._close;
            }
            set
            {
                this._close = value;
            }
        }
        public double Volume
        { 
            get
            {
                return this._volume;
            }
            set
            {
                this._volume = value;
            }
        }

        /// <summary>
        /// Needs all four prices finite and above zero and volume finite and at least zero; a fresh
        /// bar given only volume 100 still fails because open is NaN.
        /// </summary>
        public bool IsGoodBar {
            get {
                bool goodBar = GoodPrice(this._open)
                               && GoodPrice(this._high)
                               && GoodPrice(this._low)
                               && GoodPrice(this._close)
                               && GoodVolume(this._volume);

                return goodBar;
            }
        }

        private static bool GoodPrice(double price) {
            // The infinity test is needed because positive infinity would otherwise pass price >
            // 0.
            bool goodPrice = (!double.IsInfinity(price)) && (!double.IsNaN(price)) && (price > 0);
            return goodPrice;
        }

        private static bool GoodVolume(double volume) {
            bool goodVol = (!double.IsInfinity(volume)) && (!double.IsNaN(volume)) && (volume >= 0);
            return goodVol;
        }

        public void UpdateWithTickPrice(double lastPrice) {
            // NaN and non-positive prices are ignored, so they never start or change the bar.
            if (double.IsNaN(lastPrice) || lastPrice <= 0)
                return;

            // Example: ticks 10, 12, 9, 11 give open 10, high 12, low 9, close 11.
            if (double.IsNaN(this._open))
            {
                this._open = lastPrice;
                this._high = lastPrice;
                this._low = lastPrice;
                this._close = lastPrice;
            } else 
            {
                if (this._high < lastPrice) {
                    this._high = lastPrice;
                }

                if (lastPrice < this._low)
                {
                    this._low = lastPrice;
                }

                this._close = lastPrice;
            }
        }

        public void UpdateWithTickVolume(double volume) {
            // Zero and negative volumes are dropped, so the running total never shrinks.
            if (double.IsNaN(volume) || volume <= 0)
                return;

            this._volume += volume;
        }
    }
}
