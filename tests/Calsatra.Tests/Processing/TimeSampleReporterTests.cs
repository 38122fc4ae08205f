namespace Calsatra.Tests.Processing
{
    using System.Collections.Generic;
    using Calsatra.Processing;
    using Xunit;

    public class TimeSampleReporterTests
    {
        // The caller's machine: Init on each processor, then Tick on each while the input has a next value.
        private class Machine : IMachine
        {
            private readonly List<IProcessor> processors = new List<IProcessor>();
            private readonly IInput<double> input;

            public Machine(IInput<double> input)
            {
                this.input = input;
            }

            public string Name
            {
                get { return "test machine"; }
            }

            public void Register(IProcessor proc)
            {
                processors.Add(proc);
            }

            public void Init()
            {
                processors.ForEach(p => p.Init());
            }

            /// <summary>
            /// This always returns true, so Run stops only when the input runs out.
            /// </summary>
            public bool Tick()
            {
                processors.ForEach(p => p.Tick());
                return true;
            }

            public void Run()
            {
                Init();
                // An empty input never ticks, so Init is the only call the processors get.
                while (input.Next())
                    Tick();
            }
        }

        // The caller's input: a series over a time axis (axis 0).
        private class Series : IInput<double>
        {
            private readonly double[] values;
            /// <summary>
            /// The index starts at -1, so Next must be called before the first Get.
            /// </summary>
            private int idx = -1;

            public Series(double[] times, double[] values)
            {
                this.values = values;
                Axes = new Axes(new CoordinateAxis<double>("time", null, times));
            }

            public Axes Axes { get; private set; }

            public DataValue<double> Get()
            {
                return new DataValue<double>(idx, values[idx]);
            }

            public bool Next()
            {
                return ++idx < values.Length;
            }
        }

        private static double[] Averages(double[] times, double[] values, double avgInterval)
        {
            var input = new Series(times, values);
            var machine = new Machine(input);
            var reporter = machine.CreateTimeSampleReporter(avgInterval);
            reporter.In.Source = input;
            machine.Run();
            return reporter.Result.AvgData.ToArray();
        }

        // Job: the mean over each interval of the time axis. An interval closes on the first sample more than
        // avgInterval after its start (t = 3 is still in the first, t = 4 closes it); Result adds the rest.
        // An empty series gives no mean.
        [Fact]
        public void AveragesEachIntervalOfTheTimeAxisAndResultAddsTheRest()
        {
            var times = new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            var values = new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            // t 0 to 4 give (1 + ... + 5) / 5 = 3 and t 5 to 8 give 7.5. t = 9, still open at the
            // end, is added by Result as 10.
            Assert.Equal(new[] { 3, 7.5, 10 }, Averages(times, values, 3));

            Assert.Empty(Averages(new double[0], new double[0], 3));
        }
    }
}
