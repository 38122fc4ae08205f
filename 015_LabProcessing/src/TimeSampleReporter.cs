/*
 * Averages a stream of double samples over time windows. Each Tick takes the current value from
 * In, looks up its time on the first input axis by the value's index, and adds it to a running sum
 * and count; a window closes once time passes its start by more than avgInterval. Reading Result
 * appends any partial window.
 */
using Calsatra.Core;
namespace Calsatra.Processing
{
        public class TimeSampleReporter : Processor
        {
            private TimeSampleData result;
            private double intervalStart;
            private double sum;
            private int nVals;
            private double avgInterval;
            private bool first = true;
            
            public InNode<double> In = new InNode<double>();
            public TimeSampleReporter(IMachine machine, double avgInterval) :
                base(machine)
            {
                this.avgInterval = avgInterval;
                result = new TimeSampleData();
            }
            public override void Init()
            {
                first = true;
                
            }

            public override string Name
            {
                get
                {
                    return "TimeSample reporter";
                }
            }

            public override bool Tick()
            {
                var data = In.Get();
                var time = ((CoordinateAxis<double>)In.Axes[0])[data.Idx];
                if (first)
                {
                    intervalStart = time;
                    first = false;
                }
                sum += data;
                nVals++;
                // A crossing sample counts toward the closing window: with avgInterval 1 and times
                // 0, 0.5, 1.0, 1.5, only 1.5 passes the check, so all four values are averaged and
                // a new, empty window starts at 1.5.
                if(time - intervalStart > avgInterval)
                {
                    result.AvgData.Add(sum / nVals);
                    intervalStart = time;
                    sum = 0;
                    nVals = 0;
                }
                
                return true;
            }

            /// <summary>
            /// Reading clears the partial window, so repeated reads add nothing more.
            /// </summary>
            public TimeSampleData Result
            {
                get
                {
                    if (nVals != 0)
                    {
                        result.AvgData.Add(sum / nVals);
                        sum = 0;
                        nVals = 0;
                    }
                    return result;
                }
            }
        }
        public static class TimeSampleReporterExtensions
        {
            public static TimeSampleReporter CreateTimeSampleReporter(this IMachine machine, double avgInterval)
            {
                return new TimeSampleReporter(machine,avgInterval);
            }
        }
}
