/*
 * Builds the summaries and date settings used when preparing an AD2CP deployment. AdjustSeasonTime
 * rewrites a season configuration in place so that its first window falls on or after the
 * deployment time, and it derives two further yearly windows from it. CreateSystemSummary turns
 * the instrument configuration, and optionally live instrument readings, into an XML "Group"
 * element of name/value items. GetSummaryXDocument reuses that group and adds application,
 * environment and per-mode configuration and consequence groups, then a total consequence group.
 * The total group is computed from view models collected while the per-mode groups are appended. A
 * running index keeps each mode aligned with the parallel per-application configuration arrays.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.SeaConfig.Core.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>
    /// Stateless holder of static helpers; every method works only on its arguments.
    /// </summary>
    public class HelpService
    {

        /// <summary>
        /// Changes seasonConfig in place and does nothing when it is null or Enable1 is false. Only
        /// the month, day and time of Start1 and End1 are kept; their year is replaced by the
        /// deployment year before any shifting.
        /// </summary>
        public static void AdjustSeasonTime(SeasonConfig seasonConfig, DateTime deployTime)
        {
            if (seasonConfig != null && seasonConfig.Enable1)
            {
                // The day is clamped to the length of that month in the deployment year, so a
                // stored 29 February becomes 28 February when the deployment year is not a leap
                // year. Without the clamp the DateTime constructor would throw.
                DateTime start = new DateTime(deployTime.Year, seasonConfig.Start1.Month, Math.Min(seasonConfig.Start1.Day, DateTime.DaysInMonth(deployTime.Year, seasonConfig.Start1.Month)), seasonConfig.Start1.Hour, seasonConfig.Start1.Minute, seasonConfig.Start1.Second);
                DateTime end = new DateTime(deployTime.Year, seasonConfig.End1.Month, Math.Min(seasonConfig.End1.Day, DateTime.DaysInMonth(deployTime.Year, seasonConfig.End1.Month)), seasonConfig.End1.Hour, seasonConfig.End1.Minute, seasonConfig.End1.Second);

                // A window whose start already lies before the deployment time moves, with its
                // end, to the next year. This includes a window that is in progress at deployment.
                // Example: deploying 2024-06-01 with a 1 March to 1 September window gives
                // 2025-03-01 to 2025-09-01.
                if (start < deployTime)
                {
                    start = start.AddYears(1);
                    end = end.AddYears(1);
                }

                // An end before the start means the window crosses New Year. Example: deploying
                // 2024-06-01 with a 1 November to 1 February window gives start 2024-11-01 and end
                // 2024-02-01, so the end becomes 2025-02-01. This check runs after the step above,
                // so both shifts can apply to the end.
                if (end < start)
                {
                    end = end.AddYears(1);
                }

                seasonConfig.Start1 = start;
                seasonConfig.End1 = end;
                // The second and third windows are always copies of the first, one and two years
                // later. Enable2 and Enable3 are not read or changed here.
                seasonConfig.Start2 = start.AddYears(1);
                seasonConfig.End2 = end.AddYears(1);
                seasonConfig.Start3 = start.AddYears(2);
                seasonConfig.End3 = end.AddYears(2);
            }
        }

        /// <summary>
        /// Returns a "Group" element whose first child is its Name, followed by items from
        /// ConfigurationXMLHelp.MakeItem. The instrument argument is optional and only adds live
        /// readings.
        /// </summary>
        [Obsolete]
        public static XElement CreateSystemSummary(AD2CPConfiguration ad2CPConfiguration, IInstrument instrument = null)
        {
            // Firmware version joins the board firmware and the BBP hardware firmware with a dot.
            // The recorder figures are cluster counts divided by 1024*1024 and formatted with
            // "N0", which means group separators and no decimals.
            XElement systemInformation = new XElement("Group",
                new XElement("Name", "System Information"),
                ConfigurationXMLHelp.MakeItem("Instrument name", ad2CPConfiguration.BBPInfo.Id.InstrumentName),
                ConfigurationXMLHelp.MakeItem("Nickname", ad2CPConfiguration.SECConfiguration.HostName),
                ConfigurationXMLHelp.MakeItem("Serial number", ad2CPConfiguration.BBPInfo.Id.SerialNumber.ToString()),
                ConfigurationXMLHelp.MakeItem("Head frequency (kHz)", ad2CPConfiguration.BBPInfo.Sensors.Frequency.ToString()),
                ConfigurationXMLHelp.MakeItem("Firmware version", string.Format("{0}.{1}", ad2CPConfiguration.BoardInfo.FwVersion,
                        ad2CPConfiguration.BBPInfo.Hardware.FWVersion)),
                ConfigurationXMLHelp.MakeItem("Recorder size (GB)", string.Format(
                        "{0:N0}", ad2CPConfiguration.RecorderState.TotalClusters / (1024 * 1024))),
                ConfigurationXMLHelp.MakeItem("Recorder free space (GB)", string.Format(
                        "{0:N0}", ad2CPConfiguration.RecorderState.FreeClusters / (1024 * 1024))),
                ConfigurationXMLHelp.MakeItem("Connection", ad2CPConfiguration.SECConfiguration.IPv4Addr.ToString()),
                ConfigurationXMLHelp.MakeItem("Orientation", ad2CPConfiguration.BBPInfo.Instrument.Orientation.GetDescription())
                );
            // Without an instrument only the static configuration values appear. With one, the
            // clock and voltages are read from it when the summary is built.
            if (instrument != null)
            {
                // The power stack type decides which voltage items appear. A high-power stack
                // shows the Ethernet input and external battery voltages. Otherwise only the
                // system input voltage is shown, and the null passed in place of the fourth item
                // adds nothing, because XElement.Add ignores null content.
                bool isHighPowerStack = instrument.IsHighPowerStack();
                systemInformation.Add(
                        ConfigurationXMLHelp.MakeItem("Instrument clock", instrument.GetTime().ToString("yyyy-MM-dd HH:mm:ss")),
                        ConfigurationXMLHelp.MakeItem("Internal battery voltage", instrument.ADState.BatteryIn.ToString()),
                        isHighPowerStack ? ConfigurationXMLHelp.MakeItem("Ethernet input voltage", instrument.ADState.EthIn.ToString()) : ConfigurationXMLHelp.MakeItem("System input voltage", instrument.ADState.RawPower.ToString()),
                        isHighPowerStack ? ConfigurationXMLHelp.MakeItem("External battery voltage", instrument.ADState.SerialIn.ToString()) : null);
            }
            // The returned group is later embedded as the first child of the deployment summary
            // root.
            return systemInformation;
        }

        /// <summary>
        /// Produces the deployment summary document. appDeployConfig.ApplicationConfig must have at
        /// least two entries, since both index 0 and index 1 are read unconditionally. The
        /// per-index configuration arrays must also cover every position of an enabled application.
        /// </summary>
        [Obsolete]
        public static XDocument GetSummaryXDocument(AppBasedDeployConfig appDeployConfig, AD2CPConfiguration ad2cpConfiguration, IInstrument instrument = null)
        {
            string type = null, plan = null;
            // An enabled second application config is reported as alternating. The plan then shows
            // the two AlternatingRatio entries, for example 3 and 1 give " Fine profile 3:1 Coarse
            // profile".
            if (appDeployConfig.ApplicationConfig[1].Enabled)
            {
                type = "Alternating";
                plan = string.Format(" Fine profile {0}:{1} Coarse profile", appDeployConfig.AlternatingRatio[0].ToString(), appDeployConfig.AlternatingRatio[1].ToString());
            }
            else
            {
                // Otherwise only the first application decides the type: concurrent when it
                // combines modes, single when it does not.
                type = appDeployConfig.ApplicationConfig[0].Application.IsConcurrent() ? "Concurrent" : "Single";
                foreach (var app in appDeployConfig.ApplicationConfig[0].Application.GetApplicationList())
                {
                    // plan starts as null, so the first description gets no prefix. Modes A and B
                    // give "A with B". If the mode list is empty, plan stays null and is passed to
                    // MakeItem as null.
                    plan += (plan != null ? " with " : "") + app.GetDescription();
                }
            }

            // The system group comes first in the document and carries the live readings when an
            // instrument is supplied.
            XElement instrumemtInformation = CreateSystemSummary(ad2cpConfiguration, instrument);
            XElement application = new XElement("Group",
                new XElement("Name", "Application"),
                ConfigurationXMLHelp.MakeItem("Type", type),
                ConfigurationXMLHelp.MakeItem("Plan", plan),
                ConfigurationXMLHelp.MakeItem("Deployment length (days)",
                        appDeployConfig.DeploymentDays.ToString())
                );

            // Environment values always come from ApplicationConfig[0], even in alternating mode.
            // Sound velocity shows the word "Measured" or else the fixed value.
            XElement userEnvironment = new XElement("Group",
                new XElement("Name", "Environment"),
                ConfigurationXMLHelp.MakeItem("Geography",
                        appDeployConfig.ApplicationConfig[0].Geography.GetDescription()),
                ConfigurationXMLHelp.MakeItem("Sound velocity",
                        appDeployConfig.ApplicationConfig[0].SoundVelocity == SoundVelocity.Measured
                                ? "Measured"
                                : appDeployConfig.ApplicationConfig[0].SoundVelocityValue.ToString()),
                ConfigurationXMLHelp.MakeItem("Mounting",
                        appDeployConfig.ApplicationConfig[0].Mounting.GetDescription()),
                ConfigurationXMLHelp.MakeItem("Orientation",
                        appDeployConfig.ApplicationConfig[0].Orientation.GetDescription()),
                ConfigurationXMLHelp.MakeItem("Salinity (ppt)",
                        appDeployConfig.ApplicationConfig[0].Salinity.ToString())
                );

            // The index points to the same position in ApplicationConfig, ProfileConfig,
            // DeploymentConfigExtensions and PlanConfig. Lengths and ranges are shown with two
            // decimals, and intervals are shown unformatted.
            Func<int, XElement> makeAvgCfgItem = avgIndex =>
               new XElement("Group",
                new XElement("Name", UIHelper.GetAvgHeaderName(appDeployConfig.ApplicationConfig[avgIndex].Application)),
                ConfigurationXMLHelp.MakeItem("Start of profile (m)",
                        appDeployConfig.DeploymentConfig.ProfileConfig[avgIndex].BlankingDistance.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("End of profile (m)",
                        appDeployConfig.DeploymentConfigExtensions[avgIndex].AvgEndProfile.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Cell size (m)",
                        appDeployConfig.DeploymentConfig.ProfileConfig[avgIndex].CellSize.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Velocity range (m/s)",
                        appDeployConfig.DeploymentConfig.ProfileConfig[avgIndex].VelocityRange.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Average interval (s)",
                        appDeployConfig.DeploymentConfig.ProfileConfig[avgIndex].AverageInterval.ToString()),
                ConfigurationXMLHelp.MakeItem("Measurement interval (s)",
                        appDeployConfig.DeploymentConfig.PlanConfig[avgIndex].ProfileInterval.ToString()),
                ConfigurationXMLHelp.MakeItem("Coordinate system",
                        appDeployConfig.DeploymentConfig.ProfileConfig[avgIndex].CoordSystem.ToString())
                );
            // A ProfileConsqVM is created for the given index to compute the derived values. Each
            // label comes from PropertyDisplayNameConverter applied to a property expression, so
            // the label and the value read the same property.
            Func<int, XElement> makeAvgConseq = avgIndex =>
                {
                    ProfileConsqVM consequenceVM = new ProfileConsqVM(ad2cpConfiguration, appDeployConfig, avgIndex);
                    XElement avgConseq = new XElement("Group",
                        new XElement("Name",
                                UIHelper.GetAvgHeaderName(appDeployConfig.ApplicationConfig[avgIndex].Application) + " consequence"),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<float>(
                                () => consequenceVM.PowerLevel), consequenceVM.PowerLevel.ToString()),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<Bandwidth>(() =>
                                consequenceVM.Bandwidth), consequenceVM.Bandwidth.ToLangRangeMode()),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<int>(() =>
                                consequenceVM.NPings), consequenceVM.NPings.ToString()),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.HorVelPrecision), consequenceVM.HorVelPrecision.ToString("0.00")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.BeamVelRange), consequenceVM.BeamVelRange.ToString("0.00")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.MeasurementRange), consequenceVM.MeasurementRange.ToString("0.00")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.NominalRange), consequenceVM.NominalRange.ToString("0.00")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.BlankingDistance), consequenceVM.BlankingDistance.ToString("0.00")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<int>(() =>
                                consequenceVM.NCell), consequenceVM.NCell.ToString()),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<bool>(() =>
                                consequenceVM.Altimeter), consequenceVM.Altimeter.ToOnOff()),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.EnergyConsumption), consequenceVM.EnergyConsumption.ToString("0.0")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.MemoryUsage), consequenceVM.MemoryUsage.ToString("0.0"))
                        );
                    // Disposal happens only after every value has been turned into a string, so
                    // the returned group does not depend on the disposed view model.
                    consequenceVM.Dispose();
                    return avgConseq;
                };

            // Burst modes read BurstConfig at the same index, and their interval comes from
            // PlanConfig.BurstInterval instead of ProfileInterval.
            Func<int, XElement> makeBurstCfgItem = avgIndex =>
                new XElement("Group",
                new XElement("Name", UIHelper.GetBurstHeaderName(appDeployConfig.ApplicationConfig[avgIndex].Application)),
                ConfigurationXMLHelp.MakeItem("Start of profile (m)",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].BlankingDistance.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("End of profile (m)",
                        appDeployConfig.DeploymentConfigExtensions[avgIndex].AvgEndProfile.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Cell size (m)",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].CellSize.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Velocity range (m/s)",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].VelocityRange.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Vertical velocity range (m/s)",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].VelocityRange5.ToString("0.00")),
                ConfigurationXMLHelp.MakeItem("Measurement interval (s)",
                        appDeployConfig.DeploymentConfig.PlanConfig[avgIndex].BurstInterval.ToString()),
                ConfigurationXMLHelp.MakeItem("#samples/continuous",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].NSamples.ToString()),
                ConfigurationXMLHelp.MakeItem("Sampling rate (Hz)",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].SamplingRate.ToString()),
                ConfigurationXMLHelp.MakeItem("Coordinate system",
                        appDeployConfig.DeploymentConfig.BurstConfig[avgIndex].CoordSystem.ToString())
                );
            // The same consequence fields are built as for profiles, but computed by a
            // TurbConsqVM, which is disposed once its values have been read.
            Func<int, XElement> makeBurstConseq = avgIndex =>
            {
                TurbConsqVM consequenceVM = new TurbConsqVM(ad2cpConfiguration, appDeployConfig, avgIndex);
                XElement burstConseq = new XElement("Group",
                    new XElement("Name",
                            UIHelper.GetBurstHeaderName(appDeployConfig.ApplicationConfig[avgIndex].Application) + " consequence"),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<float>(() =>
                            consequenceVM.PowerLevel), consequenceVM.PowerLevel.ToString()),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<Bandwidth>(() =>
                            consequenceVM.Bandwidth), consequenceVM.Bandwidth.ToLangRangeMode()),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<int>(() =>
                            consequenceVM.NPings), consequenceVM.NPings.ToString()),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.HorVelPrecision), consequenceVM.HorVelPrecision.ToString("0.00")),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.BeamVelRange), consequenceVM.BeamVelRange.ToString("0.00")),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.MeasurementRange), consequenceVM.MeasurementRange.ToString("0.00")),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.NominalRange), consequenceVM.NominalRange.ToString("0.00")),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.BlankingDistance), consequenceVM.BlankingDistance.ToString("0.00")),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<int>(() =>
                            consequenceVM.NCell), consequenceVM.NCell.ToString()),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<bool>(() =>
                            consequenceVM.Altimeter), consequenceVM.Altimeter.ToOnOff()),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.EnergyConsumption), consequenceVM.EnergyConsumption.ToString("0.0")),
                    ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                            consequenceVM.MemoryUsage), consequenceVM.MemoryUsage.ToString("0.0"))
                    );
                consequenceVM.Dispose();
                return burstConseq;
            };

            // Unlike the per-mode builders, this one receives a view model built by the caller. It
            // still disposes that view model after reading energy, memory and configured and
            // estimated length.
            Func<ToltalConseqVM, XElement> makeTotalConseq = consequenceVM =>
            {
                XElement totalConseq = new XElement("Group",
                        new XElement("Name", "Total consequence"),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.EnergyConsumption), consequenceVM.EnergyConsumption.ToString("0.0")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                 consequenceVM.MemoryUsage), consequenceVM.MemoryUsage.ToString("0.0")),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.ConfiguredLength), consequenceVM.ConfiguredLength.ToString()),
                        ConfigurationXMLHelp.MakeItem(PropertyDisplayNameConverter.GetDisplayName<double>(() =>
                                consequenceVM.EstimatedLength), consequenceVM.EstimatedLength.ToString("0.0"))
                );
                consequenceVM.Dispose();
                return totalConseq;
            };

            // The fixed groups are added in this order: system, application, environment. Per-mode
            // groups follow in loop order, and the total group is always last.
            XElement root = new XElement("root",
                new XAttribute("Title", "Deployment Summary"),
                instrumemtInformation,
                application,
                userEnvironment);

            // The per-mode groups dispose their own view models. Fresh view models at the same
            // index are therefore created and collected here to feed the total.
            List<ModeConseqVM> modeConseqList = new List<ModeConseqVM>();
            // avgIndex counts every ApplicationConfig entry, including disabled ones (see the
            // increment at the end of the loop body), so it always equals the entry's position.
            // With entry 0 disabled and entry 1 enabled, groups are built only from index 1.
            int avgIndex = 0;
            foreach (ApplicationConfig app in appDeployConfig.ApplicationConfig)
            {
                if (app.Enabled)
                {
                    // Each mode of one application shares that application's index. A concurrent
                    // average plus burst at position 0 reads ProfileConfig[0] for the average and
                    // BurstConfig[0] for the burst.
                    foreach (Application mode in app.Application.GetApplicationList())
                    {
                        // Modes not listed in either case group add no groups and contribute
                        // nothing to the total.
                        switch (mode)
                        {
                            case Application.AvgFine:
                            case Application.AvgMediumFine:
                            case Application.AvgCoarse:
                            case Application.AvgIce:
                            case Application.AvgIceThick:
                            case Application.AvgBottomTrack:
                                // Each profile mode appends its configuration group and then its
                                // consequence group.
                                root.Add(makeAvgCfgItem(avgIndex), makeAvgConseq(avgIndex));
                                modeConseqList.Add(new ProfileConsqVM(ad2cpConfiguration, appDeployConfig, avgIndex));
                                break;
                            case Application.Burst5Beams:
                            case Application.Burst4Beams:
                            case Application.BurstVerticalBeam:
                            case Application.BurstWaves:
                            case Application.BurstWaves5Beams:
                            case Application.BurstTide:
                            case Application.BurstWaveHeight:
                            case Application.BurstIceThickness:
                            case Application.ExtBurstHR:
                            case Application.ExtBurstEchoSounder:
                                // Each burst mode appends the same pair of groups, taken from the
                                // burst settings at the same index.
                                root.Add(makeBurstCfgItem(avgIndex), makeBurstConseq(avgIndex));
                                modeConseqList.Add(new TurbConsqVM(ad2cpConfiguration, appDeployConfig, avgIndex));
                                break;
                        }
                    }
                }
                avgIndex++;
            }
            // The total view model receives every collected per-mode view model. makeTotalConseq
            // disposes the total view model after its values are read.
            ToltalConseqVM totalConseqVM = new ToltalConseqVM(appDeployConfig, ad2cpConfiguration,
                    modeConseqList.ToArray());
            root.Add(makeTotalConseq(totalConseqVM));
            // The assembled root is wrapped as the only element of a new XDocument.
            return new XDocument(root);
        }
    }
}
