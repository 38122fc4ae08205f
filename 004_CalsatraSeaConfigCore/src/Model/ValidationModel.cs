/*
 * Holds the per-deployment extras kept beside a DeploymentConfig: measurement load and desired
 * range for each averaged profile and for the burst, plus the chosen battery combination, recorder
 * size and target deployment days. DeploymenConfigExtension.Init walks the configuration's
 * profiles and first burst, calling the matching ConfigParameterExtension.Init overload. That
 * overload asks BBPShared for the ping count at 100 % load and expresses the configured pings as a
 * percentage of it. Init then sets a default BatteryCombo for the instrument type and a 16 GB
 * recorder. BatteryItem and RecorderItem supply preset values with value equality, and
 * BatteryCombo pairs an internal and an external battery.
 */
using System;


using Calsatra.Driver.AD2CP.DataModel;


using Calsatra.SeaConfig.Core;


using System.Linq;



namespace Calsatra.SeaConfig.Core.Model

{
    [Serializable()]

    public class DeploymenConfigExtension

    {

        /// <summary>
        /// Always two slots, created in the constructor; Init fills slot i from profile i.
        /// </summary>
        public ConfigParameterExtension[] Avg;

        public BatteryCombo BatteryCombo { get; set; }

        public RecorderItem RecorderItem { get; set; }

        public int DesiredDeploymentDays { get; set; }



        public ConfigParameterExtension Burst = new ConfigParameterExtension();



        /// <summary>
        /// Pre-creates both Avg slots, and Burst comes from its field initializer, so Init can fill
        /// them in place without null checks.
        /// </summary>
        public DeploymenConfigExtension()

        {

            Avg = new ConfigParameterExtension[2];

            Avg[0] = new ConfigParameterExtension();

            Avg[1] = new ConfigParameterExtension();

        }



        /// <summary>
        /// deploymentConfig.ProfileConfig may hold at most two entries, because Avg has only two
        /// slots and a third index throws IndexOutOfRangeException. PlanConfig, and BurstConfig or
        /// EchoSounderConfig when present, must have at least as many entries as ProfileConfig.
        /// Burst is filled only when BurstConfig is non-null, and always from index 0. BatteryCombo
        /// and RecorderItem are reset to defaults on every call, replacing any earlier choice.
        /// </summary>
        public void Init(DeploymentConfig deploymentConfig, Calsatra.SeaConfig.Core.DeployWizardModel.InstrumentType instrumentType)

        {

            // add average profiles

            for (var i = 0; i < deploymentConfig.ProfileConfig.Length; i++)

            {

                var profile = deploymentConfig.ProfileConfig[i];

                var plan = deploymentConfig.PlanConfig[i];

                // A missing burst array passes null here; the profile overload of
                // ConfigParameterExtension.Init never reads its burst argument.
                var burstconfig = deploymentConfig.BurstConfig != null ? deploymentConfig.BurstConfig[i] : null;

                var echogram = deploymentConfig.EchoSounderConfig != null ? deploymentConfig.EchoSounderConfig[i] : null;

                Avg[i].Init(plan, profile, burstconfig, echogram);

            }



            // add burst meas limits

            if (deploymentConfig.BurstConfig != null)

            {

                var plan = deploymentConfig.PlanConfig[0];

                var burstConfig = deploymentConfig.BurstConfig[0];

                Burst.Init(plan, burstConfig);

            }



            if (deploymentConfig.BurstHrConfig != null)

            {

                var plan = deploymentConfig.PlanConfig[0];

                var burstConfig = deploymentConfig.BurstHrConfig[0];

            }



            if (deploymentConfig.EchoSounderConfig != null)

            {

                var plan = deploymentConfig.PlanConfig[0];

                var echogram = deploymentConfig.EchoSounderConfig[0];

            }



            // No battery item is passed, so the combo is the instrument type's stock internal
            // battery with an empty external slot.
            this.BatteryCombo = Core.Model.BatteryCombo.DefaultFrom(instrumentType);

            this.RecorderItem = RecorderItem.Recorder16;

        }

    }



    /// <summary>
    /// Derived figures for one measurement: a load percentage and a desired range. Each Init
    /// overload overwrites MeasurementLoad and DesiredRange and returns this, so the call can be
    /// used inline.
    /// </summary>
    [Serializable()]

    public class ConfigParameterExtension

    {

        public double MeasurementLoad { get; set; }



        public bool AutoMeasurementLoad { get; set; }



        public double DesiredRange { get; set; }



        /// <summary>
        /// Desired range leaves out 15 cells: 40 cells of 2 m give (40 - 15) * 2 = 50 m, and fewer
        /// than 15 cells give a negative range. The load is the configured ping count as a
        /// percentage of BBPShared's count for 100 % load with the same settings, so 30 pings
        /// against 60 gives 50. The division is in double, so a zero count gives infinity, or NaN
        /// when NPings is also zero, rather than an exception.
        /// </summary>
        public ConfigParameterExtension Init(PlanConfig plan, ProfileConfig profile, BurstConfig burst, EchoSounderConfig echo)

        {

            DesiredRange = (profile.NCells - 15) * profile.CellSize;

            // Fixed at true, so the load is always computed for that setting.
            bool PulseCohInterleaved = true;



            // Multiplexing is passed as 1 or 0, and a null echo becomes zero echograms with pulse
            // compression off.
            ushort NPingsAvgMeasLoad100P = (ushort)Calsatra.AD2CP.Shared.BBPShared.NPingsAvgMeasLoad(100, plan.Frequency, (Int32)profile.AverageInterval,

                profile.CellSize, (Int32)profile.NCells, profile.BlankingDistance, profile.MultiplexorSelection ? 1 : 0, (Int32)profile.NBeams,

                profile.Altimeter, profile.IceTrack, plan.BurstEnabled, echo == null ? 0 : echo.NEchograms, echo == null ? false : echo.PulseCompEnabled,

                PulseCohInterleaved);

            MeasurementLoad = 100.0 * ((double)profile.NPings) / ((double)NPingsAvgMeasLoad100P);

            return this;

        }



        /// <summary>
        /// Burst range leaves out only one cell: 20 cells of 0.5 m give (20 - 1) * 0.5 = 9.5 m. The
        /// load follows the same percentage rule as the profile overload, measured against
        /// BBPShared's 100 % burst ping count. That count depends on whether profiles are also
        /// enabled and on the IsVelCH5 result for this burst.
        /// </summary>
        public ConfigParameterExtension Init(PlanConfig plan, BurstConfig burstConfig)

        {

            DesiredRange = (burstConfig.NCells - 1) * burstConfig.CellSize;



            ushort NPingsBurstMeasLoad100P = (ushort)Calsatra.AD2CP.Shared.BBPShared.NPingsBurstMeasLoad(100,

                plan.Frequency, plan.ProfileEnabled, burstConfig.SamplingRate,

                (int)burstConfig.NBeams, DeploymentConfigProcessor.IsVelCH5(burstConfig), burstConfig.Altimeter);



            MeasurementLoad = 100.0 * ((double)burstConfig.NPings) / ((double)NPingsBurstMeasLoad100P);

            return this;

        }

    }



    /// <summary>
    /// Preset battery packs, each Volume matching the Wh figure in its Name. None is the
    /// zero-energy, zero-voltage item used for an empty slot.
    /// </summary>
    [Serializable()]

    public class BatteryItem

    {

        static public BatteryItem None =  new BatteryItem { Name = "None 0 Wh", Volume = 0, Voltage = 0 };

        static public BatteryItem Alkaline90 = new BatteryItem { Name = "Alkaline 90 Wh", Volume = 90, Voltage = 15 };

        static public BatteryItem Alkaline180 = new BatteryItem { Name = "Alkaline 180 Wh", Volume = 180, Voltage = 18.0f };

        static public BatteryItem Alkaline540 = new BatteryItem { Name = "Alkaline 540 Wh 18 V ", Volume = 540, Voltage = 18.0f };

        static public BatteryItem Alkaline540_27 =  new BatteryItem { Name = "Alkaline 540 Wh 27 V", Volume = 540, Voltage = 27.0f };

        static public BatteryItem Alkaline1080 = new BatteryItem { Name = "Alkaline 1080 Wh", Volume = 1080, Voltage = 18.0f };

        static public BatteryItem Alkaline1620 = new BatteryItem { Name = "Alkaline 1620 Wh", Volume = 1620, Voltage = 18.0f };

        static public BatteryItem Alkaline2160 = new BatteryItem { Name = "Alkaline 2160 Wh", Volume = 2160, Voltage = 18.0f };



        static public BatteryItem Lithum1800 = new BatteryItem { Name = "Lithium 1800 Wh", Volume = 1800, Voltage = 18.0f };

        static public BatteryItem Lithum3600 = new BatteryItem { Name = "Lithium 3600 Wh", Volume = 3600, Voltage = 18.0f };

        static public BatteryItem Lithum5400 = new BatteryItem { Name = "Lithium 5400 Wh", Volume = 5400, Voltage = 18.0f };

        static public BatteryItem Lithum7200 = new BatteryItem { Name = "Lithium 7200 Wh", Volume = 7200, Voltage = 18.0f };



        public string Name { get; set; }

        public float Volume { get; set; }

        public float Voltage { get; set; }



        /// <summary>
        /// Equality uses Name and Volume only, so items differing only in Voltage are equal.
        /// Alkaline540 and Alkaline540_27 differ in Name and so stay distinct. Because the
        /// comparison is by value, a separately built copy with the same fields matches a preset.
        /// </summary>
        public override bool Equals(object obj)

        {

            if (obj is BatteryItem)

            {

                var item = obj as BatteryItem;

                if (item.Name == this.Name)

                {

                    if (item.Volume.Equals(this.Volume))

                        return true;

                }

            }

            return false;

        }

        /// <summary>
        /// Combines the same two fields as Equals, so equal items hash alike. unchecked lets the
        /// multiply by 397 wrap instead of throwing in a checked build.
        /// </summary>
        public override int GetHashCode()

        {

            unchecked

            {

                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ Volume.GetHashCode();

            }

        }

    }



    /// <summary>
    /// An instrument's battery setup: one internal and one external item, either of which may be
    /// BatteryItem.None.
    /// </summary>
    [Serializable()]

    public class BatteryCombo

    {

        public BatteryItem InternalBattery { get; set; }

        public BatteryItem ExternalBattery { get; set; }



        /// <summary>
        /// Total energy of both slots, so Alkaline540 inside and Lithum1800 outside give 540 + 1800
        /// = 2340. Both slots must be non-null.
        /// </summary>
        public float Volume

        {

            get { return InternalBattery.Volume + ExternalBattery.Volume; }

        }



        /// <summary>
        /// The higher of the two voltages, so an empty None slot (0 V) never lowers it:
        /// Alkaline540_27 with None gives 27.
        /// </summary>
        public float Voltage

        {

            get { return Math.Max(InternalBattery.Voltage, ExternalBattery.Voltage); }

        }



        /// <summary>
        /// With no batteryItem, each listed instrument type gets its stock internal battery and an
        /// empty external slot. With a batteryItem, the item goes inside only if the type accepts
        /// it internally, and otherwise goes in the external slot. Signature100 and Signature250
        /// accept Alkaline540 or Lithum1800, Signature500 accepts Alkaline180, Signature1000
        /// accepts Alkaline90, and Signature55 accepts any item. An instrument type not listed
        /// falls through to None in both slots.
        /// </summary>
        public static BatteryCombo DefaultFrom(Core.DeployWizardModel.InstrumentType instrumentType, BatteryItem batteryItem = null)

        {

            if (batteryItem == null)

            {

                switch (instrumentType)

                {

                    case DeployWizardModel.InstrumentType.Signature55:

                        return new BatteryCombo()

                        {

                            InternalBattery = BatteryItem.Alkaline540,

                            ExternalBattery = BatteryItem.None

                        };



                    case DeployWizardModel.InstrumentType.Signature100:

                        return new BatteryCombo()

                        {

                            InternalBattery = BatteryItem.Alkaline1080,

                            ExternalBattery = BatteryItem.None

                        };



                    case DeployWizardModel.InstrumentType.Signature250:

                        return new BatteryCombo()

                        {

                            InternalBattery = BatteryItem.Alkaline540,

                            ExternalBattery = BatteryItem.None

                        };



                    case DeployWizardModel.InstrumentType.Signature500:

                        return new BatteryCombo()

                        {

                            InternalBattery = BatteryItem.Alkaline180,

                            ExternalBattery = BatteryItem.None

                        };



                    case DeployWizardModel.InstrumentType.Signature1000:

                        return new BatteryCombo()

                        {

                            InternalBattery = BatteryItem.Alkaline90,

                            ExternalBattery = BatteryItem.None

                        };

                }



            }

            else

            {

                switch (instrumentType)

                {

                    case DeployWizardModel.InstrumentType.Signature55:

                        return new BatteryCombo()

                        {

                            InternalBattery = batteryItem,

                            ExternalBattery = BatteryItem.None

                        };



                    case DeployWizardModel.InstrumentType.Signature100:

                        // Matching uses BatteryItem.Equals, so any item with the same Name and
                        // Volume as a preset counts as that preset.
                        if (batteryItem.Equals(BatteryItem.Alkaline540) || batteryItem.Equals(BatteryItem.Lithum1800))

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = batteryItem,

                                ExternalBattery = BatteryItem.None

                            };

                        }

                        else

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = BatteryItem.None,

                                ExternalBattery = batteryItem

                            };

                        }



                    case DeployWizardModel.InstrumentType.Signature250:

                        if (batteryItem.Equals(BatteryItem.Alkaline540) || batteryItem.Equals(BatteryItem.Lithum1800))

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = batteryItem,

                                ExternalBattery = BatteryItem.None

                            };

                        }

                        else

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = BatteryItem.None,

                                ExternalBattery = batteryItem

                            };

                        }



                    case DeployWizardModel.InstrumentType.Signature500:

                        if (batteryItem.Equals(BatteryItem.Alkaline180))

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = batteryItem,

                                ExternalBattery = BatteryItem.None

                            };

                        }

                        else

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = BatteryItem.None,

                                ExternalBattery = batteryItem

                            };

                        }



                    case DeployWizardModel.InstrumentType.Signature1000:

                        if (batteryItem.Equals(BatteryItem.Alkaline90))

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = batteryItem,

                                ExternalBattery = BatteryItem.None

                            };

                        }

                        else

                        {

                            return new BatteryCombo()

                            {

                                InternalBattery = BatteryItem.None,

                                ExternalBattery = batteryItem

                            };

                        }

                }

            }



            return new BatteryCombo()

            {

                InternalBattery = BatteryItem.None,

                ExternalBattery = BatteryItem.None

            };

        }



        /// <summary>
        /// Equal when both slots hold items equal under BatteryItem's Name and Volume rule;
        /// object.Equals also treats two null slots as equal.
        /// </summary>
        public bool Equals(BatteryCombo other)

        {

            if (other == null)

                return false;

            if (ReferenceEquals(this, other))

                return true;

            return object.Equals(InternalBattery, other.InternalBattery)

                && object.Equals(ExternalBattery, other.ExternalBattery);

        }

        public override bool Equals(object obj)

        {

            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            // The exact type check stops a subclass instance from comparing equal to a plain
            // BatteryCombo.
            return obj.GetType() == GetType() && Equals((BatteryCombo)obj);

        }

        /// <summary>
        /// Needs both slots non-null, which every DefaultFrom result satisfies. XOR ignores which
        /// slot holds which item, and two identical items hash to 0. Equals still tells swapped
        /// combos apart.
        /// </summary>
        public override int GetHashCode()

        {

            unchecked

            {

                return ((InternalBattery.GetHashCode() ^ ExternalBattery.GetHashCode()));

            }

        }

    }



    /// <summary>
    /// Preset recorder sizes, where Capacity is the number in each Name written out in full: 16 GB
    /// is 16000000000.
    /// </summary>
    [Serializable()]

    public class RecorderItem

    {

        static public RecorderItem Recorder4 = new RecorderItem { Name = "4 GB", Capacity = 4000000000 };

        static public RecorderItem Recorder16 = new RecorderItem { Name = "16 GB", Capacity = 16000000000 };

        static public RecorderItem Recorder32 = new RecorderItem { Name = "32 GB", Capacity = 32000000000 };

        static public RecorderItem Recorder64 = new RecorderItem { Name = "64 GB", Capacity = 64000000000 };

        static public RecorderItem Recorder128 = new RecorderItem { Name = "128 GB", Capacity = 128000000000 };

        static public RecorderItem Recorder256 = new RecorderItem { Name = "256 GB", Capacity = 256000000000 };



        public string Name { get; set; }

        public Int64 Capacity { get; set; }



        /// <summary>
        /// Picks a size label from recorderState.TotalClusters divided by 1024 three times, using
        /// thresholds just above each nominal size. For example, 16000000000 clusters give about
        /// 14.9, which is below 17, so the label is "16 GB", and anything from 129 up gets "256
        /// GB". Capacity is set to the raw TotalClusters, not the preset's value, so the result
        /// matches a preset by Equals but not by Capacity.
        /// </summary>
        public static RecorderItem GetType(RecorderState recorderState)

        {

            double c = ((double)recorderState.TotalClusters) / 1024 / 1024 / 1024;

            if (c < 5)

                return new RecorderItem { Name = "4 GB", Capacity = recorderState.TotalClusters };

            if (c < 17)

                return new RecorderItem { Name = "16 GB", Capacity = recorderState.TotalClusters };

            if (c < 33)

                return new RecorderItem { Name = "32 GB", Capacity = recorderState.TotalClusters };

            if (c < 65)

                return new RecorderItem { Name = "64 GB", Capacity = recorderState.TotalClusters };

            if (c < 129)

                return new RecorderItem { Name = "128 GB", Capacity = recorderState.TotalClusters };

            else

                return new RecorderItem { Name = "256 GB", Capacity = recorderState.TotalClusters };

        }



        /// <summary>
        /// Equal by Name alone, so Capacity is ignored and a GetType result equals the preset with
        /// the same label.
        /// </summary>
        public override bool Equals(object obj)

        {

            if (obj is RecorderItem && (obj as RecorderItem).Name == this.Name)

                return true;

            return false;

        }



        /// <summary>
        /// Hashes Name only, matching Equals; a null Name hashes to 0.
        /// </summary>
        public override int GetHashCode()

        {

            if (Name == null)

                return 0;

            return Name.GetHashCode();

        }

    }

}
