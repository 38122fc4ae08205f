/*
 * Estimates deployment performance for an instrument from a DeploymentConfig. The constructor
 * copies every configured plan, averaging profile, burst, high-resolution burst, echo sounder,
 * bottom-track and alternate setting into a BBPShared instance. The power and memory getters then
 * scale that instance's rates by a duration. The range and precision getters instead read
 * deploymentConfig on each call and hand its fields to static BBPShared calculators. An index
 * means the same slot in every list: plan i goes with profile i, burst i, high-resolution burst i
 * and echo sounder i. The baud-rate and cable-distance helpers turn memory rates into a serial
 * link choice.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.DataModel;
using System;
using System.Linq;

namespace Calsatra.Windows.PerformanceEstimator
{
    public class PerformanceEstimator
    {
        /// <summary>
        /// Read only by the beam-count lookups, which use BeamConfigurations and Sensors. All other
        /// inputs come from deploymentConfig.
        /// </summary>
        private readonly BBPInfo bbpInfo;
        private readonly DeploymentConfig deploymentConfig;
        /// <summary>
        /// Filled only in the constructor with values cast from deploymentConfig. Power and memory
        /// answers therefore keep the settings as they were at construction, even if
        /// deploymentConfig changes later.
        /// </summary>
        private readonly BBPShared bbpShared;
        public bool ahrsInstalled;
        public float batteryVoltage = 18.0f;

        /// <summary>
        /// When includeRawAltimeter is false, both profile and burst setups get 0 instead of the
        /// configured raw altimeter recording value. iceFirmware reaches only BBPShared and is not
        /// stored on this object.
        /// </summary>
        public PerformanceEstimator(BBPInfo bbpInfo, DeploymentConfig deploymentConfig, float batteryVoltage, bool ahrsInstalled, bool iceFirmware, bool includeRawAltimeter = true)
        {
            this.bbpInfo = bbpInfo;
            this.deploymentConfig = deploymentConfig;
            this.batteryVoltage = batteryVoltage;
            this.ahrsInstalled = ahrsInstalled;
            bbpShared = new BBPShared();
            // Each list is optional; a null list skips its setup entirely, and the BBPShared slots
            // for it are left as BBPShared initialises them.
            if (deploymentConfig.PlanConfig != null)
            {
                // The slot number is the entry's position in the list, so the first plan goes to
                // slot 0, the second to slot 1, and so on.
                int index = 0;
                foreach (var plan in deploymentConfig.PlanConfig)
                {
                    // Intervals are cast to int, so any fractional part is dropped: an interval of
                    // 1.9 becomes 1.
                    bbpShared.SetPlanCfg(index, plan.ProfileEnabled, (int)(plan.ProfileInterval), plan.BurstEnabled,
                                        (int)(plan.BurstInterval), plan.Frequency);
                    index++;
                }
            }

            if (deploymentConfig.ProfileConfig != null)
            {
                int idx = 0;
                foreach (ProfileConfig avg in deploymentConfig.ProfileConfig)
                {
                    // A null entry is skipped, but idx still advances below, so later entries keep
                    // their own slot. With [p0, null, p2], p2 still lands in slot 2.
                    if (avg != null)
                    {
                        // Bottom tracking and ice tracking are merged into one flag here, the same
                        // way GetActualAverageInterval merges them.
                        bbpShared.SetAvgCfg(idx, (int)avg.NBeams, (int)avg.NCells, avg.CellSize, avg.BlankingDistance, (int)avg.NPings,
                            (int)avg.AverageInterval, (int)avg.BandwidthSelection, avg.VelocityRange, avg.PowerLevel, avg.MultiplexorSelection, (int)avg.DataFormat, avg.Altimeter,
                            (avg.BottomTrack || avg.IceTrack), includeRawAltimeter ? avg.RawAltimeterRecording : 0, avg.AltimeterStart, avg.AltimeterEnd);
                    }
                    idx++;
                }
            }

            if (deploymentConfig.BurstConfig != null)
            {
                int idx = 0;
                foreach (BurstConfig burst in deploymentConfig.BurstConfig)
                {
                    if (burst != null)
                    {
                        // BeamSel is cast to uint, and the fifth-beam velocity range and
                        // high-resolution flag are passed next to the regular ones.
                        bbpShared.SetBurstCfg(idx, (int)burst.NBeams, (int)burst.NCells, (int)burst.NSamples, burst.CellSize, burst.BlankingDistance, (int)burst.NPings, burst.SamplingRate, burst.VelocityRange, burst.VelocityRange5,
                            burst.PowerLevel, (uint)burst.BeamSel, (int)burst.DataFormat, burst.Altimeter, burst.BottomTrack, burst.DisableVelocity, includeRawAltimeter ? burst.RawAltimeterRecording : 0,
                            burst.AltimeterStart, burst.AltimeterEnd, burst.EchoSounder, burst.HighResolution, burst.HighResolution5);
                    }
                    idx++;
                }
            }
            if (deploymentConfig.BurstHrConfig != null)
            {
                int idx = 0;
                foreach (BurstHrConfig hr in deploymentConfig.BurstHrConfig)
                {
                    if (hr != null)
                    {
                        // Lag and Lag5 are the same lags that GetVelocityRangeHR and
                        // GetVelocityRangeHR5 read from deploymentConfig.
                        bbpShared.SetBurstHrCfg(idx, (int)hr.NCells, hr.CellSize, hr.BlankingDistance, hr.PowerLevel, hr.Lag, hr.Lag5, (int)hr.Processing, (int)hr.SideCorrelators);
                    }
                    idx++;
                }
            }
            if (deploymentConfig.EchoSounderConfig != null)
            {
                int idx = 0;
                foreach (EchoSounderConfig hr in deploymentConfig.EchoSounderConfig)
                {
                    if (hr != null)
                    {
                        // Each echo sounder entry carries three frequency channels, passed one
                        // after another with their own bin count, transmit, power, pulse
                        // compression and raw recording settings.
                        bbpShared.SetEchoSounderCfg(idx, (int)hr.NCells, hr.CellSize, hr.BlankingDistance, (int)hr.DataFormat,
                            (int)hr.Frequency1, (int)hr.NBinFreq1, hr.XmitFreq1, hr.PowerLevelFreq1, hr.PulseCompFreq1, hr.RawRecordingFreq1,
                            (int)hr.Frequency2, (int)hr.NBinFreq2, hr.XmitFreq2, hr.PowerLevelFreq2, hr.PulseCompFreq2, hr.RawRecordingFreq2,
                            (int)hr.Frequency3, (int)hr.NBinFreq3, hr.XmitFreq3, hr.PowerLevelFreq3, hr.PulseCompFreq3, hr.RawRecordingFreq3);
                    }
                    idx++;
                }
            }
            if (deploymentConfig.BTConfig != null)
            {
                int idx = 0;
                foreach (BTConfig avg in deploymentConfig.BTConfig)
                {
                    // The post-increment inside the call advances idx once per entry. Unlike the
                    // other lists, entries here are not checked for null before their fields are
                    // read.
                    bbpShared.SetBTrackCfg(idx++, avg.Range, avg.PowerLevel, avg.VelocityRange, (int)avg.NBeams, (int)avg.DataFormat);
                }
            }
            if (deploymentConfig.AlternateConfig != null)
            {
                // There is a single alternate configuration, not a list. Its run and idle times
                // are cast to float.
                bbpShared.SetAlternateCfg(deploymentConfig.AlternateConfig.Enable, (float)deploymentConfig.AlternateConfig.PlanRunTime, (float)deploymentConfig.AlternateConfig.PlanIdleTime,
                    (float)deploymentConfig.AlternateConfig.Plan1RunTime, (float)deploymentConfig.AlternateConfig.Plan1IdleTime);
            }
            // Battery voltage, AHRS presence and ICE firmware are set last, after all per-slot
            // setups, and apply to the whole estimate.
            bbpShared.SetBatteryVoltage(batteryVoltage);
            bbpShared.SetAhrsInstalled(ahrsInstalled);
            bbpShared.SetIceFirmware(iceFirmware);
        }


        /// <summary>
        /// Always builds with iceFirmware false, and passes flat on as includeRawAltimeter.
        /// With(info, cfg, 18f, true, false) therefore leaves raw altimeter recording out of the
        /// BBPShared setup.
        /// </summary>
        public static PerformanceEstimator With(BBPInfo bbpInfo, DeploymentConfig deploymentConfig, float batteryVoltage, bool ahrsInstalled, bool flat = true)
        {
            return new PerformanceEstimator(bbpInfo, deploymentConfig, batteryVoltage, ahrsInstalled, false, flat);
        }

        /// <summary>
        /// Pairs the plan frequency at idx with the lag, processing and side-correlator settings of
        /// the high-resolution burst at idx. This uses no instance state other than
        /// deploymentConfig.
        /// </summary>
        public double GetVelocityRangeHR(int idx)
        {
            return BBPShared.GetBeamVelRangeHR(deploymentConfig.PlanConfig[idx].Frequency, deploymentConfig.BurstHrConfig[idx].Lag, (int)deploymentConfig.BurstHrConfig[idx].Processing,
                                                    (int)deploymentConfig.BurstHrConfig[idx].SideCorrelators);
        }

        /// <summary>
        /// Same as GetVelocityRangeHR, but it uses Lag5 and the fifth-beam calculator.
        /// </summary>
        public double GetVelocityRangeHR5(int idx)
        {
            return BBPShared.GetBeamVelRangeHR5(deploymentConfig.PlanConfig[idx].Frequency, deploymentConfig.BurstHrConfig[idx].Lag5, (int)deploymentConfig.BurstHrConfig[idx].Processing,
                                                    (int)deploymentConfig.BurstHrConfig[idx].SideCorrelators);
        }


        /// <summary>
        /// snrAdjustment is added to the configured power level before the range is computed. Broad
        /// bandwidth is passed only when the profile selects Bandwidth.BROAD.
        /// </summary>
        public double GetNominalRange(int idx, float snrAdjustment = 0)
        {
            return BBPShared.CalcNominalRange(deploymentConfig.PlanConfig[idx].Frequency, deploymentConfig.ProfileConfig[idx].CellSize,
                deploymentConfig.ProfileConfig[idx].PowerLevel + snrAdjustment, deploymentConfig.ProfileConfig[idx].BandwidthSelection == Bandwidth.BROAD);
        }

        /// <summary>
        /// Burst, high-resolution and echo sounder ranges always pass broad bandwidth as true,
        /// whatever the configuration says.
        /// </summary>
        public double GetNominalRangeBurst(int idx, float snrAdjustment = 0)
        {
            double nr = BBPShared.CalcNominalRange(deploymentConfig.PlanConfig[idx].Frequency, deploymentConfig.BurstConfig[idx].CellSize,
                deploymentConfig.BurstConfig[idx].PowerLevel + snrAdjustment, true);
            return nr;
        }

        public double GetNominalRangeBurstHR(int idx, float snrAdjustment)
        {
            return BBPShared.CalcNominalRange(deploymentConfig.PlanConfig[idx].Frequency, deploymentConfig.BurstHrConfig[idx].CellSize,
                deploymentConfig.BurstHrConfig[idx].PowerLevel + snrAdjustment, true);
        }

        public double GetNominalRangeEchoSounder(int idx, float snrAdjustment)
        {
            // Only the first frequency channel's power level is used, even when channels 2 and 3
            // are configured.
            return BBPShared.CalcNominalRange(deploymentConfig.PlanConfig[idx].Frequency, deploymentConfig.EchoSounderConfig[idx].CellSize,
                deploymentConfig.EchoSounderConfig[idx].PowerLevelFreq1 + snrAdjustment, true);
        }

        /// <summary>
        /// Range is cells times cell size plus blanking; for example 20 cells of 1.0 plus 0.5
        /// blanking gives 20.5.
        /// </summary>
        public double GetMeasurementRange(int idx)
        {
            return deploymentConfig.ProfileConfig[idx].NCells * deploymentConfig.ProfileConfig[idx].CellSize + deploymentConfig.ProfileConfig[idx].BlankingDistance;
        }

        public double GetMeasurementRangeBurst(int idx = 0)
        {
            return deploymentConfig.BurstConfig[idx].NCells * deploymentConfig.BurstConfig[idx].CellSize + deploymentConfig.BurstConfig[idx].BlankingDistance;
        }

        public double GetMeasurementRangeBurstHr(int idx = 0)
        {
            return deploymentConfig.BurstHrConfig[idx].NCells * deploymentConfig.BurstHrConfig[idx].CellSize + deploymentConfig.BurstHrConfig[idx].BlankingDistance;
        }

        public double GetMeasurementRangeEchoSounder(int idx = 0)
        {
            return deploymentConfig.EchoSounderConfig[idx].NCells * deploymentConfig.EchoSounderConfig[idx].CellSize + deploymentConfig.EchoSounderConfig[idx].BlankingDistance;
        }

        /// <summary>
        /// Echo sounder echogram counts and pulse compression count only when the burst at idx
        /// enables the echo sounder and the echo sounder list exists. A null echo sounder entry
        /// falls back to 0 and false. PlanConfig and ProfileConfig are indexed without a null
        /// check.
        /// </summary>
        public int GetActualAverageInterval(int idx, int desiredAI)
        {
            int nEG = 0;
            bool pulseCompEnabled = false;
            if(deploymentConfig.BurstConfig != null && deploymentConfig.BurstConfig[idx].EchoSounder && deploymentConfig.EchoSounderConfig != null)
            {
                EchoSounderConfig echoSounderConfig = deploymentConfig.EchoSounderConfig[idx];
                nEG = echoSounderConfig?.NEchograms ?? 0;
                pulseCompEnabled = echoSounderConfig?.PulseCompEnabled ?? false;
            }

            return BBPShared.CalcActualAI(deploymentConfig.PlanConfig[idx].Frequency, desiredAI,
                                      deploymentConfig.ProfileConfig[idx].NPings,
                                      deploymentConfig.ProfileConfig[idx].CellSize,
                                      deploymentConfig.ProfileConfig[idx].NCells,
                                      deploymentConfig.ProfileConfig[idx].BlankingDistance,
                                      deploymentConfig.ProfileConfig[idx].MultiplexorSelection ? 1 : 0,
                                      deploymentConfig.ProfileConfig[idx].NBeams,
                                      deploymentConfig.ProfileConfig[idx].Altimeter,
                                      deploymentConfig.ProfileConfig[idx].BottomTrack || deploymentConfig.ProfileConfig[idx].IceTrack,
                                      deploymentConfig.PlanConfig[idx].BurstEnabled,
                                      nEG,
                                      pulseCompEnabled,
                                      deploymentConfig.PlanConfig[idx].BurstEnabled ? deploymentConfig.PlanConfig[idx].BurstInterval : 1);
        }

        public float GetPowerUsagePlan(int idx, float durationHours)
        {
            // Per-hour plan rate times hours. At a rate of 2.5 for 10 hours, this returns 25.
            return durationHours * (float)bbpShared.GetPowerPlan(idx);
        }

        public float GetPowerUsageAvg(int idx, float durationHours, bool isConcurrent = false, bool total = false)
        {
            // total ignores idx and sums slots 0 and 1 with the same isConcurrent choice, so both
            // slots must be valid in BBPShared.
            if (total)
            {
                return (GetPowerUsageAvg(0, durationHours, isConcurrent) + GetPowerUsageAvg(1, durationHours, isConcurrent));
            }

            // Only the concurrent case uses the averaging-only rate. Otherwise the whole plan rate
            // for idx is returned, the same value GetPowerUsagePlan gives.
            if (isConcurrent)
            {
                return durationHours * (float)bbpShared.GetPowerAvg(idx);
            }
            else
            {
                return durationHours * (float)bbpShared.GetPowerPlan(idx);
            }
        }

        public float GetPowerUsageBurst(int idx, float durationHours, bool isConcurrent = false)
        {
            // Follows the same rule as GetPowerUsageAvg: the burst-only rate applies only when
            // isConcurrent is true, and the plan rate applies otherwise.
            if (isConcurrent)
            {
                return durationHours * (float)bbpShared.GetPowerBurst(idx);
            }
            else
            {
                return durationHours * (float)bbpShared.GetPowerPlan(idx);
            }
        }

        public float GetPowerUsageTotal(float durationHours)
        {
            return durationHours * (float)bbpShared.GetPowerTotal();
        }

        public double GetDurationBy(float batteryCapacity)
        {
            // Divides capacity by one day of total usage, GetPowerUsageTotal(1) being the hourly
            // rate. A capacity of 540 at 1.5 per hour gives 540 / 36 = 15. Zero usage gives
            // infinity (or NaN with zero capacity), not an exception.
            return batteryCapacity / ((24.0) * GetPowerUsageTotal(1.0f));
        }

        /// <summary>
        /// The memory getters mirror the power ones: a per-hour rate from BBPShared multiplied by
        /// hours.
        /// </summary>
        public float GetMemoryUsagePlan(int idx, float durationHours)
        {
            return durationHours * (float)bbpShared.GetMemoryPlan(idx);
        }

        public float GetMemoryUsageAvg(int idx, float durationHours)
        {
            return durationHours * (float)bbpShared.GetMemoryAvg(idx);
        }

        public float GetMemoryUsageBurst(int idx, float durationHours)
        {
            return durationHours * (float)bbpShared.GetMemoryBurst(idx);
        }

        public float GetMemoryUsageTotal(float durationHours)
        {
            return durationHours * (float)bbpShared.GetMemoryTotal();
        }

        public int GetMinimumBaudrate()
        {
            // Candidates in ascending order; the search below relies on this order to return the
            // smallest fit.
            int[] baudrates = {
                4800, 9600, 19200, 38400, 57600,
                115200, 230400, 460800, 625000, 1250000
            };

            // Slots 0 and 1 are both checked and the larger rate wins. For example, 0.5 per hour
            // gives 0.5 × 10 × 1024 × 1024 / 3600 ≈ 1456.4, and the result is then 4800.
            float memoryUsagePlanPerSecond1 = GetMemoryUsagePlan(0, 1) * 10 * 1024 * 1024 / 3600;
            float memoryUsagePlanPerSecond2 = GetMemoryUsagePlan(1, 1) * 10 * 1024 * 1024 / 3600;
            float bps = Math.Max(memoryUsagePlanPerSecond1, memoryUsagePlanPerSecond2);
            // Below 1.25e6, the list always holds a strictly larger entry (1250000), so
            // FirstOrDefault never returns 0. At or above it, the top rate is returned even if it
            // is exceeded.
            if (bps < 1.25e+06)
            {
                return baudrates.Where(baud => baud > bps).FirstOrDefault();
            }
            else
            {
                return 1250000;
            }
        }

        public int GetMaximumCableDistance(int baudrate)
        {
            // Thresholds are inclusive upper bounds: 230400 gives 490 and 230401 gives 251. Any
            // rate above 625000 gives 90.
            if (baudrate <= 115200)
                return 976;
            else if (baudrate <= 230400)
                return 490;
            else if (baudrate <= 460800)
                return 251;
            else if (baudrate <= 625000)
                return 187;
            else
                return 90;
        }

        /// <summary>
        /// Power level is fixed at 20 and sound speed at 1500, whatever the profile's power level.
        /// A beam count of 0 falls back to Sensors.MaxBeams, or to 3 when Sensors is null.
        /// </summary>
        public ushort GetNPings(int index)
        {
            int nBeamsMax = bbpInfo.BeamConfigurations.Count();
            float cellSize = (float)deploymentConfig.ProfileConfig[index].CellSize;
            float velocityRange = (float)deploymentConfig.ProfileConfig[index].VelocityRange;
            float velocityPrecision = (float)deploymentConfig.ProfileConfig[index].VelocityPrecision;
            bool fb = deploymentConfig.ProfileConfig[index].BandwidthSelection == Bandwidth.BROAD;
            float powerLevel = 20.0f;
            float fq = deploymentConfig.PlanConfig[index].Frequency;
            float c = 1500.0f;
            int nBeamsPlan = (deploymentConfig.ProfileConfig[index].NBeams != 0) ? deploymentConfig.ProfileConfig[index].NBeams : (bbpInfo.Sensors != null) ? bbpInfo.Sensors.MaxBeams : 3;
            // The result is cast to ushort and truncated to fit.
            return (ushort)BBPShared.CalcNpings(cellSize, velocityRange, velocityPrecision, fb, powerLevel, fq, c, nBeamsPlan);
        }

        /// <summary>
        /// The inverse of GetNPings: it uses the configured NPings and returns the single-beam
        /// precision, with the same fixed power, sound speed and beam fallback.
        /// </summary>
        public double GetVelocityPrecision(int index)
        {
            int nBeamsMax = bbpInfo.BeamConfigurations.Count();
            float cellSize = (float)deploymentConfig.ProfileConfig[index].CellSize;
            float velocityRange = (float)deploymentConfig.ProfileConfig[index].VelocityRange;
            int nPings = deploymentConfig.ProfileConfig[index].NPings;
            bool fb = deploymentConfig.ProfileConfig[index].BandwidthSelection == Bandwidth.BROAD;
            float powerLevel = 20.0f;
            float fq = deploymentConfig.PlanConfig[index].Frequency;
            float c = 1500.0f;
            int nBeamsPlan = (deploymentConfig.ProfileConfig[index].NBeams != 0) ? deploymentConfig.ProfileConfig[index].NBeams : (bbpInfo.Sensors != null) ? bbpInfo.Sensors.MaxBeams : 3;
            return BBPShared.CalcBeamVelocityPrecision(cellSize, velocityRange, nPings, fb, powerLevel, fq, c, nBeamsPlan);
        }

        public double GetVelocityPrecisionBurst(int idx = 0)
        {
            int nBeamsMax = bbpInfo.BeamConfigurations.Count();
            float cellSize = (float)deploymentConfig.BurstConfig[idx].CellSize;
            float velocityRange = (float)deploymentConfig.BurstConfig[idx].VelocityRange;
            int nPings = deploymentConfig.BurstConfig[idx].NPings;
            // Bursts always count as broad bandwidth here, unlike profiles, which read
            // BandwidthSelection.
            bool fb = true;
            float powerLevel = 20.0f;
            float fq = deploymentConfig.PlanConfig[idx].Frequency;
            float c = 1500.0f;
            int nBeamsPlan = (deploymentConfig.BurstConfig[idx].NBeams != 0) ? deploymentConfig.BurstConfig[idx].NBeams : (bbpInfo.Sensors != null) ? bbpInfo.Sensors.MaxBeams : 3;
            return BBPShared.CalcBeamVelocityPrecision(cellSize, velocityRange, nPings, fb, powerLevel, fq, c, nBeamsPlan);
        }

        public double GetVelocityPrecisionBeam5(int idx = 0)
        {
            float cellSize = (float)deploymentConfig.BurstConfig[idx].CellSize;
            float velocityRange = (float)deploymentConfig.BurstConfig[idx].VelocityRange5;
            int nPings = deploymentConfig.BurstConfig[idx].NPings;
            float fq = deploymentConfig.PlanConfig[idx].Frequency;
            // Computed for one beam with the fifth-beam velocity range, then multiplied by 100. It
            // is returned directly, not scaled by the horizontal or vertical factors.
            return BBPShared.CalcBeamVelocityPrecision(cellSize, velocityRange, nPings, true, 20.0f, fq, 1500.0f, 1) * 100;
        }

        public double GetVelocityPrecisionBurstHR(int idx = 0)
        {
            // A second estimator is built from the same inputs just to read the HR velocity range,
            // so its constructor repeats all the BBPShared setup.
            float range = (float)With(bbpInfo, deploymentConfig, batteryVoltage, ahrsInstalled).GetVelocityRangeHR(idx);
            float cellSize = (float)deploymentConfig.BurstHrConfig[idx].CellSize;
            float velocityRange = range;
            // Cell size comes from the high-resolution burst, while ping count and beam count come
            // from the regular burst at the same idx. Both lists must therefore have that slot.
            ushort nPings = deploymentConfig.BurstConfig[idx].NPings;
            bool fb = true;
            float powerLevel = 20.0f;
            float fq = deploymentConfig.PlanConfig[idx].Frequency;
            float c = 1500.0f;
            int nBeamsPlan = (deploymentConfig.BurstConfig[idx].NBeams != 0) ? deploymentConfig.BurstConfig[idx].NBeams : (bbpInfo.Sensors != null) ? bbpInfo.Sensors.MaxBeams : 3;
            return BBPShared.CalcBeamVelocityPrecision(cellSize, velocityRange, nPings, fb, powerLevel, fq, c, nBeamsPlan);
        }

        public double GetVelocityPrecisionBeam5HR(int idx = 0)
        {
            // Same pattern as GetVelocityPrecisionBurstHR, but it uses the fifth-beam HR range and
            // one beam, then multiplies by 100.
            float range5 = (float)With(bbpInfo, deploymentConfig, batteryVoltage, ahrsInstalled).GetVelocityRangeHR5(idx);
            float cellSize = (float)deploymentConfig.BurstHrConfig[idx].CellSize;
            float velocityRange5 = range5;
            ushort nPings = deploymentConfig.BurstConfig[idx].NPings;
            float fq = deploymentConfig.PlanConfig[idx].Frequency;
            return BBPShared.CalcBeamVelocityPrecision(cellSize, velocityRange5, nPings, true, 20.0f, fq, 1500.0f, 1) * 100;
        }

        public double GetHorizontalVelocityPrecisionFactor(int index)
        {
            int nBeams = bbpInfo.BeamConfigurations.Count();
            // The instrument's beam count is capped at 4: five configured beams pass 4, and three
            // pass 3. Only the plan frequency comes from the index.
            Double fact = BBPShared.CalcVelocityPrecisionHorizontalFact(deploymentConfig.PlanConfig[index].Frequency, nBeams > 4 ? 4 : nBeams);
            return fact;
        }

        public double GetVerticalVelocityPrecisionFactor(int index)
        {
            int nBeams = bbpInfo.BeamConfigurations.Count();
            Double fact = BBPShared.CalcVelocityPrecisionVerticalFact(deploymentConfig.PlanConfig[index].Frequency, nBeams > 4 ? 4 : nBeams);
            return fact;
        }

        public double GetHorizontalVelocityPrecision(int idx)
        {
            // Single-beam precision times the horizontal factor times 100. For example, 0.02 × 0.7
            // × 100 = 1.4.
            float vp = (float)GetVelocityPrecision(idx);
            var factor = GetHorizontalVelocityPrecisionFactor(idx);
            return vp * factor * 100;
        }

        public double GetVerticalVelocityPrecision(int idx)
        {
            float vp = (float)GetVelocityPrecision(idx);
            var factor = GetVerticalVelocityPrecisionFactor(idx);
            return vp * factor * 100;
        }

        /// <summary>
        /// Burst and HR variants reuse the profile factor functions, so they depend on the plan
        /// frequency and beam count only, not on burst settings.
        /// </summary>
        public double GetHorizontalVelocityPrecisionBurst(int idx)
        {
            float vp = (float)GetVelocityPrecisionBurst(idx);
            var factor = GetHorizontalVelocityPrecisionFactor(idx);
            return vp * factor * 100;
        }

        public double GetVerticalVelocityPrecisionBurst(int idx)
        {
            float vp = (float)GetVelocityPrecisionBurst(idx);
            var factor = GetVerticalVelocityPrecisionFactor(idx);
            return vp * factor * 100;
        }

        public double GetHorizontalVelocityPrecisionBurstHR(int idx)
        {
            float vp = (float)GetVelocityPrecisionBurstHR(idx);
            var factor = GetHorizontalVelocityPrecisionFactor(idx);
            return vp * factor * 100;
        }

        public double GetVerticalVelocityPrecisionBurstHR(int idx)
        {
            float vp = (float)GetVelocityPrecisionBurstHR(idx);
            var factor = GetVerticalVelocityPrecisionFactor(idx);
            return vp * factor * 100;
        }

    }
}
