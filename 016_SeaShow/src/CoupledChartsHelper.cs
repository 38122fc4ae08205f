using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Visifire.Charts;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Couples a surface (heat map) with an X-Z chart (values along x at the selected y) and a Z-Y chart
    /// (values along y at the selected x): selecting an (x, y) point updates XZValues and ZYValues.
    /// </summary>
    public abstract class CoupledChartsHelper : INotifyPropertyChanged
    {
        /// <summary>The coupled surface.</summary>
        protected AbstractSurface surface;

        private KeyValuePair<Object, double> selectedXYValue;
        private ObservableCollection<KeyValuePair<Object, double>> xzValues = new ObservableCollection<KeyValuePair<Object, double>>();
        private ObservableCollection<KeyValuePair<Object, double>> zyValues = new ObservableCollection<KeyValuePair<Object, double>>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The value meaning "no point selected".
        /// </summary>
        public KeyValuePair<Object, double> NonSelectedXYValue
        {
            // A null key means nothing is selected, and IsXYValueValidRange rejects it.
            get { return new KeyValuePair<Object, double>(null, double.NaN); }
        }

        public AbstractSurface Surface
        {
            get { return surface; }
            set
            {
                surface = value;
                // Changing the surface clears the selection. When the new surface is not null,
                // that also clears both coupled charts through the update hooks.
                SelectedXYValue = NonSelectedXYValue;
            }
        }

        /// <summary>
        /// Selected point of the surface: x (key) and y (value).
        /// </summary>
        public KeyValuePair<Object, double> SelectedXYValue
        {
            get { return selectedXYValue; }
            set
            {
                selectedXYValue = value;
                OnPropertyChanged("SelectedXYValue");
                // PropertyChanged fires first. The update hooks run only when a surface is set.
                if (surface != null)
                {
                    UpdateXZValue(value);
                    UpdateZYValue(value);
                }
            }
        }

        /// <summary>Values along x at the selected y (key x, value z).</summary>
        public ObservableCollection<KeyValuePair<Object, double>> XZValues
        {
            get { return xzValues; }
            set { xzValues = value; OnPropertyChanged("XZValues"); }
        }

        /// <summary>Values along y at the selected x (key z, value y).</summary>
        public ObservableCollection<KeyValuePair<Object, double>> ZYValues
        {
            get { return zyValues; }
            set { zyValues = value; OnPropertyChanged("ZYValues"); }
        }

        /// <summary>
        /// True when the point lies inside the surface's x and y ranges.
        /// </summary>
        protected bool IsXYValueValidRange(KeyValuePair<Object, double> xyValue)
        {
            // Both y bounds are inclusive. x is compared through IComparable, so the key must be
            // of the same type as XRange's bounds, or CompareTo may throw ArgumentException.
            if (surface == null || xyValue.Key == null || surface.XRange == null || surface.YRange == null)
                return false;
            if (xyValue.Value < surface.YRange.Min || xyValue.Value > surface.YRange.Max)
                return false;

            var x = xyValue.Key as IComparable;
            return x != null
                && x.CompareTo(surface.XRange.Min) >= 0
                && x.CompareTo(surface.XRange.Max) <= 0;
        }

        /// <summary>
        /// Does nothing by default. Derived classes fill XZValues and ZYValues here.
        /// </summary>
        protected virtual void UpdateXZValue(KeyValuePair<Object, double> xyValue)
        {
        }

        protected virtual void UpdateZYValue(KeyValuePair<Object, double> xyValue)
        {
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
