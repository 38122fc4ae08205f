/*
 * Builds estimator instances through the Set*Cfg setters and checks how the memory and power
 * figures relate, not their exact values: a shorter interval doubles memory but not power, a burst
 * adds to both, alternation splits a cycle between two plans, and a setting changed after a
 * reading changes the next reading. The static helpers for velocity range, ping count, precision
 * and valid burst intervals are checked against fixed values and against each other. Each test
 * that needs an instance creates its own and disposes it with using, so no estimator state passes
 * from one test to the next.
 */
namespace Calsatra.Tests.Shared
{
    using System.Linq;
    using Calsatra.AD2CP.Shared;
    using Xunit;

    public class BBPSharedTests
    {
        // Signature500 average plan: 4 beams, 20 x 1 m cells, 60 pings in a 60 s average, broadband
        private static BBPShared AveragePlan(int interval)
        {
            var bbp = new BBPShared();
            bbp.SetPlanCfg(0, true, interval, false, 0, 500);
            bbp.SetAvgCfg(0, 4, 20, 1f, 0.5f, 60, 60, 1, 2.5f, 0f, false, 3, false, false, 0, 0f, 0f);
            bbp.SetBatteryVoltage(15f);
            return bbp;
        }

        /// <summary>
        /// Re-issues SetPlanCfg for plan 0 with interval 600 and the following flag switched on, so
        /// it overwrites whatever interval AveragePlan set; the tests only apply it to a 600 plan,
        /// which keeps the comparison with that plan like for like.
        /// </summary>
        private static void AddBurst(BBPShared bbp)
        {
            bbp.SetPlanCfg(0, true, 600, true, 1200, 500);
            bbp.SetBurstCfg(0, 4, 10, 1024, 1f, 0.5f, 1, 2f, 2.5f, 2.5f, 0f, 0, 3, false, false, false, 0, 0f, 0f, false, false, false);
        }

        [Fact]
        public void AveragePlanBudgetGrowsWithShorterIntervalAndBurst()
        {
            using var hourly = AveragePlan(600);
            using var halved = AveragePlan(300);
            using var withBurst = AveragePlan(600);
            AddBurst(withBurst);

            float memory = hourly.GetMemoryTotal(), power = hourly.GetPowerTotal();
            Assert.True(memory > 0f && power > 0f, $"memory {memory} MB/h, power {power} W");
            // Only plan 0 is configured and it has only an average, so the total must equal that
            // plan's average figure exactly.
            Assert.Equal(memory, hourly.GetMemoryAvg(0));

            // Halving the interval from 600 to 300 doubles the number of averages per hour, for
            // example from 6 to 12 if the interval is in seconds, so memory doubles to three
            // decimals.
            Assert.Equal(2 * memory, halved.GetMemoryTotal(), 3);
            // Power is bounded on both sides, so a figure that ignores the interval fails, and so
            // does one that scales all of its parts with the interval.
            Assert.True(halved.GetPowerTotal() > power);
            Assert.True(halved.GetPowerTotal() < 2 * power, "the sleep and storage share does not double");

            // With the burst added, plan 0's burst figures are nonzero and push both totals above
            // the average-only values.
            Assert.True(withBurst.GetMemoryTotal() > memory);
            Assert.True(withBurst.GetMemoryBurst(0) > 0f);
            Assert.True(withBurst.GetPowerTotal() > power);
            Assert.True(withBurst.GetPowerBurst(0) > 0f);
            // Plan 1 was never given a configuration, so its power reads zero.
            Assert.Equal(0f, withBurst.GetPowerPlan(1));
        }

        [Fact]
        public void ASettingChangedAfterAReading_ChangesTheBudget()
        {
            using var bbp = AveragePlan(600);
            float memory = bbp.GetMemoryTotal();
            // The total is read once before the change, so a result computed once and then kept
            // would fail the next assertion.
            bbp.SetAhrsInstalled(true);
            Assert.True(bbp.GetMemoryTotal() > memory, "the AHRS record adds to each ping of data format 3");
        }

        [Fact]
        public void AlternatingPlansShareTheCycle()
        {
            using var bbp = AveragePlan(600);
            bbp.SetPlanCfg(1, true, 300, false, 0, 500);
            bbp.SetAvgCfg(1, 4, 20, 1f, 0.5f, 60, 60, 1, 2.5f, 0f, false, 3, false, false, 0, 0f, 0f);
            bbp.SetAlternateCfg(true, 3600f, 0f, 3600f, 0f);
            // A second instance with plan 0 alone gives the reference that the alternating split
            // is compared with.
            using var alone = AveragePlan(600);

            // plan 0 runs half the two-hour cycle: half its memory
            Assert.Equal(alone.GetMemoryTotal() / 2, bbp.GetMemoryPlan(0), 3);
            // Plan 1 runs the same average every 300 instead of every 600, so with an equal share
            // of the cycle it stores more and uses more power than plan 0.
            Assert.True(bbp.GetMemoryPlan(1) > bbp.GetMemoryPlan(0));
            Assert.True(bbp.GetPowerPlan(1) > bbp.GetPowerPlan(0));
            // The total is strictly more than the sum of both plans, so it carries a share that is
            // not assigned to either plan.
            Assert.True(bbp.GetPowerTotal() > bbp.GetPowerPlan(0) + bbp.GetPowerPlan(1));
        }

        [Fact]
        public void VelocityRangesOfAKnownConfiguration()
        {
            // Fixed expectations for an input of 2.5; an input of 3 gives 0 rather than a range.
            Assert.Equal(2.7f, BBPShared.GetVelRangeAverage(2.5f));
            Assert.Equal(2.3f, BBPShared.GetVelRangeBurst4(2.5f));
            Assert.Equal(2.5f, BBPShared.GetVelRangeBurstVertical(2.5f));
            Assert.Equal(0f, BBPShared.GetVelRangeAverage(3f));

            // the pings asked for a 1.5 cm/s horizontal precision reach it
            int nPings = BBPShared.CalcNpings(1f, 2.5f, 0.015f, true, 20f, 500, 1500f, 4);
            float beam = BBPShared.CalcBeamVelocityPrecision(1f, 2.5f, nPings, true, 20f, 500, 1500f, 4);
            float fewer = BBPShared.CalcBeamVelocityPrecision(1f, 2.5f, nPings - 1, true, 20f, 500, 1500f, 4);
            float horizontal = BBPShared.CalcVelocityPrecisionHorizontalFact(500, 4);
            Assert.True(nPings > 1);
            // nPings is the smallest count that meets the target: scaled by the horizontal factor
            // it reaches 0.015, and one ping fewer misses it.
            Assert.True(beam * horizontal <= 0.015f && fewer * horizontal > 0.015f);
            // Switching the fourth argument from true to false gives a larger, that is worse, beam
            // precision for the same ping count.
            Assert.True(BBPShared.CalcBeamVelocityPrecision(1f, 2.5f, nPings, false, 20f, 500, 1500f, 4) > beam);
        }

        [Fact]
        public void ValidBurstIntervalsFollowThe100kHzCycle()
        {
            // With 100 and 4, the valid intervals are multiples of 4 starting at 4; with 0 and the
            // last flag true the list starts at 6; with 500 the list is empty, so callers must
            // handle the case where no interval is valid.
            var intervals = BBPShared.GetValidMiBurst(100, 4, 3, false);
            Assert.Equal(new ushort[] { 4, 8, 12 }, intervals.Take(3));
            Assert.All(intervals, x => Assert.Equal(0, x % 4));
            Assert.Equal(6, BBPShared.GetValidMiBurst(100, 0, 2, true).First());
            Assert.Empty(BBPShared.GetValidMiBurst(500, 4, 3, false));
        }

        [Fact]
        public void EverySetterOfThePerformanceEstimatorRuns()
        {
            // Fills both plans with every kind of configuration, then adds alternation, battery,
            // AHRS and ice settings, and checks only that both totals are finite and positive, so
            // no setter combination yields NaN, infinity or zero.
            using var bbp = new BBPShared();
            for (int i = 0; i < 2; i++)
            {
                bbp.SetPlanCfg(i, true, 600, true, 1200, 1000);
                bbp.SetAvgCfg(i, 4, 30, 0.5f, 0.2f, 120, 120, 1, 2.5f, -6f, false, 3, true, true, 1, 0.1f, 20f);
                bbp.SetBurstCfg(i, 5, 20, 2048, 0.5f, 0.2f, 1, 4f, 2.5f, 2.5f, -6f, 12345, 3, true, true, false, 1, 0.1f, 20f, true, true, true);
                bbp.SetBurstHrCfg(i, 20, 0.04f, 0.1f, 0f, 0.5f, 0.5f, 1, 2);
                bbp.SetEchoSounderCfg(i, 100, 0.2f, 0.5f, 3, 1000, 1, 0.1f, 0f, true, 1, 500, 1, 0.1f, 0f, false, 0, 0, 0, 0f, 0f, false, 0);
                bbp.SetBTrackCfg(i, 30f, 0f, 5f, 4, 199);
            }

            bbp.SetAlternateCfg(true, 3600f, 60f, 1800f, 60f);
            bbp.SetBatteryVoltage(18f);
            bbp.SetAhrsInstalled(true);
            bbp.SetIceFirmware(true);

            Assert.True(float.IsFinite(bbp.GetMemoryTotal()) && bbp.GetMemoryTotal() > 0f);
            Assert.True(float.IsFinite(bbp.GetPowerTotal()) && bbp.GetPowerTotal() > 0f);
        }
    }
}
