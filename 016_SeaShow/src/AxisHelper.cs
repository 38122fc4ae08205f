/*
 * Computes a chart axis for a data range: its bounds, a rounded tick spacing and the tick
 * positions. All the work happens in the constructor. It first reshapes the range by the axis
 * method, then sets Min and Max by the boundary method, and derives Interval from how many ticks
 * fit into the available space. It then steps ticks out from a start value, and in Ticks mode
 * widens Min and Max to the outermost ticks. The private helpers round a leading digit or an angle
 * up to a short list of step values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.SeaShow.GUI
{
    internal class AxisHelper
    {
        public AxisHelper(double dataMin, double dataMax, double minSpace,
                          double spaceSize, AxisAdjustmentMethod axisMethod =
                                                AxisAdjustmentMethod.Normal,
                          BoundryAdjustmentMethod boundaryMethod = BoundryAdjustmentMethod.Ticks)
        {
            // ajustmest bounds according to axisMethod
            switch (axisMethod)
            {
                // Angular ignores the data and covers a full circle from 0 to 360.
                case AxisAdjustmentMethod.Angular:
                    dataMin = 0;
                    dataMax = 360;
                    break;
                // FromZero stretches a range lying wholly on one side of zero until it reaches
                // zero, so 3..103 becomes 0..103; a range that already spans zero is left
                // unchanged.
                case AxisAdjustmentMethod.FromZero:
                    if (dataMin > 0 && dataMax > 0)
                        dataMin = 0;
                    if (dataMin < 0 && dataMax < 0)
                        dataMax = 0;
                    break;
                case AxisAdjustmentMethod.Symetric:
                    // Symetric mirrors the larger magnitude, so -7..12 becomes -12..12.
                    var maxAbsVal = Math.Max(Math.Abs(dataMin), Math.Abs(dataMax));
                    dataMin = -maxAbsVal;
                    dataMax = maxAbsVal;
                    break;
            }

            // set bound values
            if (boundaryMethod == BoundryAdjustmentMethod.NotAdjust)
            {
                Min = dataMin;
                Max = dataMax;
            }

            // close bounds
            if (boundaryMethod == BoundryAdjustmentMethod.Close)
            {
                // Close snaps each nonzero bound to a multiple of a quarter of its leading power
                // of ten. A zero bound is skipped because GetSignificantNumber cannot split zero,
                // so that property keeps its default of 0.
                if (dataMin != 0)
                {
                    double multiplier;
                    double d = GetSignificantNumber(dataMin, out multiplier);
                    double frac;
                    if (multiplier < 0)
                    {
                        frac = RoundExtreme((d - Math.Floor(d)) * 10)/10;
                    }
                    else
                    {
                        frac = RoundExtreme((-d + Math.Floor(d)) * 10)/10;
                    }
                    Min = Math.Floor(d)*multiplier + frac*multiplier;
                }
                // For example dataMax 34 gives multiplier 10 and d 3.4. The fraction 0.4 scales to
                // 4, RoundExtreme lifts it to 5, and Max becomes 30 + 5 = 35.
                if (dataMax != 0)
                {
                    double multiplier;
                    double d = GetSignificantNumber(dataMax, out multiplier);
                    double frac;
                    if (multiplier < 0)
                    {
                        frac = RoundExtreme((-d + Math.Floor(d)) * 10) / 10;
                    }
                    else
                    {
                        frac = RoundExtreme((d - Math.Floor(d)) * 10) / 10;
                    }
                    Max = Math.Floor(d) * multiplier + frac * multiplier;
                }
            }

            // The span uses the range after the axis-method reshaping but not the Close bounds,
            // which only feed Min and Max.
            var diff = dataMax - dataMin;

            // calculate max number of ticks on axis
            var maxTicks = Math.Floor(spaceSize/minSpace);

            // if not enought space, empty axis
            // or one point on axis
            if (maxTicks == 0)
            {
                // With no room for ticks the whole span becomes one interval, and a zero span uses
                // 1 so the interval is never zero.
                Interval = diff == 0 ? 1 : diff;
            }
            else
            {
                // find interval
                var interval = diff/maxTicks;

                // A zero span cannot be divided, so a fixed Interval of 1 is used and the range is
                // widened: symmetric axes to just under ±1, other axes to one unit above dataMin.
                if (diff == 0)
                {
                    if (axisMethod == AxisAdjustmentMethod.Symetric)
                    {
                        dataMin = -0.999;
                        dataMax = 0.999;
                        Interval = 1;
                    }
                    else
                    {
                        Interval = 1;
                        dataMax = dataMin + Interval;
                    }
                }
                else
                {
                    // split interval to number and exponent
                    // for example instead of 34567
                    // we get mult=10000 ans res=3.457

                    double mult = 1;
                    double interval1;

                    // Angle steps skip the power-of-ten split, so mult stays 1 and the step comes
                    // straight from RoundToAngular; for example 360 over 10 ticks gives 36, which
                    // rounds to 45.
                    if (axisMethod == AxisAdjustmentMethod.Angular)
                    {
                        interval1 = RoundToAngular(interval);
                    }
                    else
                    {
                        // For example a span of 100 with 7 ticks gives 14.29, which splits into
                        // 1.429 times 10, rounds to 2, and is multiplied back to an Interval of
                        // 20.
                        double res = GetSignificantNumber(interval, out mult);

                        // round interval to creatable values
                        // 2, 5, 10
                        interval1 = RoundToInterval(res);
                    }

                    // get multiplyer back
                    // and we wiil have nice number
                    Interval = interval1*mult;
                }
            }

            // create ticks according to parameters
            // for symetric method create both for negative and positive value

            if (axisMethod == AxisAdjustmentMethod.Symetric)
            {
                // Symmetric ticks grow outward from zero in both directions. border counts the
                // ticks on both sides together, so the two loops share one cap of maxTicks + 1.
                var tick = 0.0;
                var border = 0;
                ticks.Add(tick);

                if (maxTicks > 0)
                {
                    // NotAdjust keeps only ticks strictly inside the range, so each loop steps
                    // once before its first check.
                    if (boundaryMethod == BoundryAdjustmentMethod.NotAdjust)
                    {
                        // border around max
                        tick += Interval;
                        while (tick < dataMax && border < maxTicks + 1)
                        {
                            ticks.Add(tick);
                            tick += Interval;
                            border++;
                        }

                        // border around min
                        tick = 0;
                        tick -= Interval;
                        while (tick > dataMin && border < maxTicks + 1)
                        {
                            ticks.Add(tick);
                            tick -= Interval;
                            border++;
                        }
                    }
                    else
                    {
                        // border around max
                        do
                        {
                            // The do-while adds each tick before testing it, so at least one tick
                            // lies on or beyond each bound; -12..12 with Interval 5 gives ticks
                            // from -15 to 15.
                            tick += Interval;
                            ticks.Add(tick);
                            border++;
                        } while (tick < dataMax && border < maxTicks + 1);

                        // border around min
                        tick = 0;
                        do
                        {
                            tick -= Interval;
                            ticks.Add(tick);
                            border++;
                        } while (tick > dataMin && border < maxTicks + 1);
                    }
                }
                // Negative ticks are appended after the positive ones, so sorting restores
                // ascending order.
                ticks.Sort();
            }
            else
            {
                // Outside symmetric mode ticks start at the largest multiple of Interval not above
                // dataMin, for example 0 for dataMin 3 and Interval 20, so every tick sits on a
                // round value.
                var tick = Math.Floor(dataMin/Interval)*Interval;
                var border = 0;
                ticks.Add(tick);
                // The start tick counts toward the cap of maxTicks + 1.
                border++;

                if (maxTicks > 0)
                {
                    if (boundaryMethod == BoundryAdjustmentMethod.NotAdjust)
                    {
                        do
                        {
                            tick += Interval;
                            // NotAdjust stops before passing dataMax, so only the start tick can
                            // lie outside the range, below dataMin.
                            if (tick > dataMax) 
                                break;
                            ticks.Add(tick);
                            border++;
                        } while (border < maxTicks + 1);
                    }
                    else
                    {
                        do
                        {
                            // Other boundary modes keep stepping until a tick reaches or passes
                            // dataMax; 3..103 with Interval 20 gives 0, 20, ..., 120.
                            tick += Interval;
                            ticks.Add(tick);
                            border++;
                        } while (tick < dataMax && border < maxTicks + 1);
                    }
                }
            }

            // adjust axis bounds according to calculated ticks
            if (boundaryMethod == BoundryAdjustmentMethod.Ticks 
                && axisMethod != AxisAdjustmentMethod.Angular)
            {
                // The list always holds at least the start tick, so Min and Max are defined; they
                // become the outer ticks so that the axis ends on a tick.
                Min = ticks.Min(x => x);
                Max = ticks.Max(x => x);
            }
        }

        public IEnumerable<double> Ticks
        {
            get { return ticks; }
        }

        public double Min { get; set; }
        public double Interval { get; set; }
        public double Max { get; set; }

        /// <summary>
        /// Splits a nonzero value into a mantissa of about 1 to 10 and a signed power of ten, with
        /// the sign carried by multiplier, so -345 returns 3.45 with multiplier -100.
        /// </summary>
        private double GetSignificantNumber(double d, out double multiplier)
        {
            if (d < 0)
                multiplier = -Math.Pow(10, Math.Floor(Math.Log10(-d)));
            else
                multiplier = Math.Pow(10, Math.Floor(Math.Log10(d)));

            return d/multiplier;
        }

        /// <summary>
        /// Rounds a mantissa's magnitude up to 2, 5 or 10 and keeps its sign, so 1.43 gives 2 and 7
        /// gives 10.
        /// </summary>
        private double RoundToInterval(double d)
        {
            if (d > 0)
            {
                if (d <= 2)
                    return 2;
                if (d <= 5)
                    return 5;
                return 10;
            }
            if (d >= -2)
                return -2;
            if (d >= -5)
                return -5;
            return -10;
        }

        /// <summary>
        /// Returns the smallest listed angle step that is at least d, and 360 for anything larger.
        /// </summary>
        private double RoundToAngular(double d)
        {
            if (d <= 5)
                return 5;
            if (d <= 10)
                return 10;
            if (d <= 15)
                return 15;
            if (d <= 30)
                return 30;
            if (d <= 45)
                return 45;
            if (d <= 90)
                return 90;
            if (d <= 180)
                return 180;
            return 360;
        }

        /// <summary>
        /// Rounds a magnitude up to the next of 2.5, 5, 7.5 or 10 and keeps the sign; zero falls
        /// through to the negative branch and returns -2.5.
        /// </summary>
        private double RoundExtreme(double d)
        {
            if (d > 0)
            {
                if (d <= 2.5)
                    return 2.5;
                if (d <= 5)
                    return 5;
                if (d <= 7.5)
                    return 7.5;
                return 10;
            }
            if (d >= -2.5)
                return -2.5;
            if (d >= -5)
                return -5;
            if (d >= -7.5)
                return -7.5;
            return -10;
        }

        /// <summary>
        /// Filled once by the constructor and exposed as an enumerable through Ticks.
        /// </summary>
        private readonly List<double> ticks = new List<double>();
    }
}
