/*
 * Binds each parameter of the SENSOR prefix command to a float property through CommandParameter
 * attributes.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("SENSOR", CommandSyntaxType.Prefix)]
    public class SensorCont
    {
        [CommandParameter("TEMP")]
        public float Temperature { get; set; }
        /// <summary>
        /// The keys differ from the property names: PSENS fills RawDataPressureSensor1 and BRIDGE
        /// fills RawDataPressureSensor2.
        /// </summary>
        [CommandParameter("PSENS")]
        public float RawDataPressureSensor1 { get; set; }
        [CommandParameter("BRIDGE")]
        public float RawDataPressureSensor2 { get; set; }

        [CommandParameter("PRESSURE")]
        public float Pressure { get; set; }
        [CommandParameter("TPRESS")]
        public float TemperaturePressureSensor { get; set; }
        [CommandParameter("RTEMP")]
        public float ResistanceTemperatureSensor { get; set; }
    }
}
