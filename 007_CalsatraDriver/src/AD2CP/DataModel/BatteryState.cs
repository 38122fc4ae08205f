
namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Prefix syntax forms GETREADBATTERY and SETREADBATTERY from this name. Unlike most commands
    /// here, this class carries no FwVersion attribute.
    /// </summary>
    [CommandDefinition("READBATTERY", CommandSyntaxType.Prefix)]
    public class BatteryState
    {
        /// <summary>
        /// Voltage in Volts (V)
        /// </summary>
        [CommandParameter("V")]
        public float Voltage { get; set; }

        /// <summary>
        /// Temperature in Celsius (C)
        /// </summary>
        [CommandParameter("T")]
        public float Temperature { get; set; }

        /// <summary>
        /// Remaining Capacity in Amere hours (Ah)
        /// </summary>
        [CommandParameter("RC")]
        public float RemainingCapacity { get; set; }

        /// <summary>
        /// FullCapacity in Amere hours (Ah)
        /// </summary>
        [CommandParameter("FC")]
        public float FullCapacity { get; set; }

        /// <summary>
        /// Remaining Capacity Percent in percent (%)
        /// </summary>
        [CommandParameter("RCPCT")]
        public int RemainingCapacityPct { get; set; }

        /// <summary>
        /// StateOfHealth in percent (%)
        /// </summary>
        [CommandParameter("SOH")]
        public int StateOfHealth { get; set; }

        /// <summary>
        /// CycleCount 
        /// </summary>
        [CommandParameter("CC")]
        public int CycleCount { get; set; }

        /// <summary>
        /// Current in Ampere (A)
        /// </summary>
        [CommandParameter("I")]
        public float Current { get; set; }
        
        /// <summary>
        /// RCPCT, SOH and CC are int, so the percentages hold whole numbers only. Voltage,
        /// temperature, capacities and current are float.
        /// </summary>
        [CommandParameter("STAT")]
        public BatteryStatusType Status { get; set; }
    }
}
