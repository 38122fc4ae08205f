/*
 * Models the PLAN command: each property is tied to a key by CommandParameter, and many also carry
 * a unit and a description as attributes. PlanConfigLimits reads the PLANLIM reply with the same
 * keys except NSTT, keeping every value as a string. Clone gives a copy that can be changed
 * without touching the source.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("PLAN", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,9000.0,10000.0,11000.0")]
    public class PlanConfig
    {
        /// <summary>
        /// UInt16 holds 0 to 65535, so the averaging interval can reach about 18.2 hours; MIBURST,
        /// DIAVG, DIBURST and MV share that numeric range.
        /// </summary>
        [CommandParameter("MIAVG")]
        [Unit("s")]
        [Description("Averaging measurements interval")]
        public UInt16 ProfileInterval { get; set; }

        [CommandParameter("AVG")]
        [Description("Enable(1)/disable(0) averaging measurements")]
        public bool ProfileEnabled { get; set; }

        [CommandParameter("DIAVG")]
        [Unit("m")]
        [Description("Depth interval")]
        public UInt16 CurrentProfileDepthInterval { get; set; }

        /// <summary>
        /// Kept as a raw byte, and no values for the direction are defined here.
        /// </summary>
        [CommandParameter("VD")]
        [Description("Vertical direction")]
        public byte VerticalDirection { get; set; }

        [CommandParameter("MV")]
        [Unit("cm/s")]
        [Description("Max vertical velocity")]
        public UInt16 MaxVerticalVelocity { get; set; }

        /// <summary>
        /// Salinity and sound velocity are float, the only non-integer numbers in the plan.
        /// </summary>
        [CommandParameter("SA")]
        [Unit("ppt")]
        [Description("Salinity")]
        public float Salinity { get; set; }

        [CommandParameter("BURST")]
        [Description("Enable(1)/disable(0) burst measurements")]
        public bool BurstEnabled { get; set; }

        [CommandParameter("MIBURST")]
        [Unit("s")]
        [Description("Burst measurements interval")]
        public UInt16 BurstInterval { get; set; }

        [CommandParameter("DIBURST")]
        [Unit("m")]
        [Description("Depth interval")]
        public UInt16 BurstDepthInterval { get; set; }

        [CommandParameter("SV")]
        [Unit("m/s")]
        [Description("Sound velocity")]
        public float SoundVelocity { get; set; }

        [CommandParameter("FN")]
        [Description("Recorder file name")]
        public string Filename { get; set; }

        [CommandParameter("SO")]
        [Description("Serial output")]
        public bool SerialOutputEnabled { get; set; }

        [CommandParameter("FREQ")]
        [Unit("kHz")]
        [Description("Transmit frequency")]
        public Int32 Frequency { get; set; }

        /// <summary>
        /// Carries its own version list on top of the class one, and PlanConfigLimits has no NSTT
        /// entry.
        /// </summary>
        [CommandParameter("NSTT")]
        [FwVersion("2200.2,3043.0,7016.0,8000.0")]
        [Description("Number slot time table")]
        public Int32 NumberSlotTimeTable { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field is a value type or an immutable
        /// string, so changing the copy leaves the original unchanged. The result is typed as
        /// object, so callers cast it to PlanConfig.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [CommandDefinition("PLANLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,9000.0,10000.0,11000.0")]
    public class PlanConfigLimits
    {
        [CommandParameter("MIAVG")]
        public string ProfileInterval { get; set; }

        /// <summary>
        /// Named CurrentProfileEnabled, unlike PlanConfig's ProfileEnabled, though both map to the
        /// AVG key.
        /// </summary>
        [CommandParameter("AVG")]
        public string CurrentProfileEnabled { get; set; }

        [CommandParameter("DIAVG")]
        public string CurrentProfileDepthInterval { get; set; }

        [CommandParameter("VD")]
        public string VerticalDirection { get; set; }

        [CommandParameter("MV")]
        public string MaxVerticalVelocity { get; set; }

        [CommandParameter("SA")]
        public string Salinity { get; set; }

        [CommandParameter("BURST")]
        public string BurstEnabled { get; set; }

        [CommandParameter("MIBURST")]
        public string BurstInterval { get; set; }

        [CommandParameter("DIBURST")]
        public string BurstDepthInterval { get; set; }

        [CommandParameter("SV")]
        public string SoundVelocity { get; set; }

        [CommandParameter("FN")]
        public string Filename { get; set; }

        [CommandParameter("SO")]
        public string SerialOutputEnabled { get; set; }
        
        [CommandParameter("FREQ")]
        public string Frequency { get; set; }
    }
}
