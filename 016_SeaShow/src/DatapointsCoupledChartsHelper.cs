/*
 * Derives the two coupled cross-section series from a point chosen on the XY chart, where the X
 * axis must hold dates. UpdateXZValue uses the point's numeric value and UpdateZYValue uses its
 * DateTime key, and each asks the data-point surface for the matching points. Each method then
 * publishes the result on the WPF UI thread. Calls from worker threads are marshalled there, and a
 * per-method counter makes only the last queued update take effect.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// DatapointsCoupledChartsHelper
    /// </summary>
    public class DatapointsCoupledChartsHelper : CoupledChartsHelper
    {
        // Contextes counters.
        int xzCount = 0;
        /// <summary>
        /// Each counter holds how many worker-thread updates are marshalled but not yet run.
        /// xzCount serves XZValues and yzCount serves ZYValues.
        /// </summary>
        int yzCount = 0;

        /// <summary>
        /// Update XZ Value
        /// </summary>
        protected override void UpdateXZValue(KeyValuePair<Object, double> xyValue)
        {
            // This starts empty, so a non-selected or out-of-range point publishes an empty
            // series.
            ObservableCollection<KeyValuePair<Object, double>> newXZValues = new ObservableCollection<KeyValuePair<Object, double>>();

            if (!xyValue.Equals(NonSelectedXYValue) && IsXYValueValidRange(xyValue))
            {
                if (surface.IsXDateTime)
                {
                    // This needs surface to be a DataPointBasedAbstratSurface. The lookup uses the
                    // point's double Value, not its key.
                    IList<KeyValuePair<Object, double>> xzPoints = (surface as DataPointBasedAbstratSurface).GetDataPointsOnXZ(xyValue.Value);
                    foreach (KeyValuePair<Object, double> value in xzPoints)
                    {
                        newXZValues.Add(value);
                    }
                }
                else
                {
                    // A non-date X axis stops the update before any series is published.
                    throw new System.Exception("X axis must be date time");
                }
            }
            try
            {
                // Without a running WPF application, nothing is assigned.
                if (Application.Current != null)
                {
                    // Check for UI Thread
                    if (Application.Current.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                    {
                        // On the UI thread the property is set at once and the counter is not
                        // touched.
                        this.XZValues = newXZValues;
                    }
                    else
                    {
                        // Add Context
                        Interlocked.Increment(ref xzCount);
                        // Prepare xz chart update on UI Thread
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            // Remove Context
                            Interlocked.Decrement(ref xzCount);
                            // Check if this is the last context
                            if (xzCount == 0)
                            {
                                // Update XZValues
                                this.XZValues = newXZValues;
                            }
                        }));
                    }
                }
            }
            catch (System.NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Update ZY Value
        /// </summary>
        protected override void UpdateZYValue(KeyValuePair<Object, double> xyValue)
        {
            ObservableCollection<KeyValuePair<Object, double>> newZYValues = new ObservableCollection<KeyValuePair<Object, double>>();

            if (!xyValue.Equals(NonSelectedXYValue) && IsXYValueValidRange(xyValue))
            {
                if (surface.IsXDateTime)
                {
                    // The key must be a DateTime, which the IsXDateTime check above is relied on
                    // to ensure.
                    IList<KeyValuePair<Object, double>> zyPoints = (surface as DataPointBasedAbstratSurface).GetDataPointsOnZY((DateTime)xyValue.Key);
                    foreach (KeyValuePair<Object, double> value in zyPoints)
                    {
                        newZYValues.Add(value);
                    }
                }
                else
                {
                    throw new System.Exception("X axis must be date time");
                }
            }
            try
            {
                if (Application.Current != null)
                {
                    // This uses the same UI-thread test and direct assignment as the XZ path.
                    if (Application.Current.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                    {
                        this.ZYValues = newZYValues;
                    }
                    else
                    {
                        // Add Context
                        Interlocked.Increment(ref yzCount);
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            // Remove Context
                            Interlocked.Decrement(ref yzCount);
                            // Suppose two worker calls both increment yzCount to 2. The first
                            // callback drops it to 1 and skips, and the second drops it to 0 and
                            // assigns its own series.
                            if (yzCount == 0)
                            {
                                this.ZYValues = newZYValues;
                            }
                        }));
                    }
                }
            }
            catch (System.NullReferenceException)
            {
            }
        }
    }
}
