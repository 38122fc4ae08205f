/*
 * Maps the HW reply, as in the example below, to typed fields: version numbers parse into UInt16,
 * and board revisions stay strings such as A or C.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    //Hw example: BOOT=1008 FW=2206 FWMINOR=2777 FPGA=999 DIGITAL=A INTERFACE=B ANALOG=C SENSOR=C
    [CommandDefinition("HW", CommandSyntaxType.Prefix)]
    public class BBPHw
    {
        [CommandParameter("BOOT")]
        public UInt16 BootloaderVersion { get; set; }
        [CommandParameter("FW")]
        public UInt16 FWVersion { get; set; }
        /// <summary>
        /// FWMINOR carries a SecVersion attribute and ANALOG2 an FwVersion list, and no other field
        /// here has a version attribute. UInt16 limits each version number to 0 to 65535.
        /// </summary>
        [CommandParameter("FWMINOR")]
        [SecVersion("2707.0")]
        public UInt16 FWVersionMinor { get; set; }
        [CommandParameter("FPGA")]
        public UInt16 FPGAVersion { get; set; }
        [CommandParameter("DIGITAL")]
        public string DigitalBoardRev { get; set; }
        [CommandParameter("INTERFACE")]
        public string InterfaceBoardRev { get; set; }
        [CommandParameter("ANALOG")]
        public string AnalogBoardRev { get; set; }
        [CommandParameter("ANALOG2")]
        [FwVersion("2206.0,3051.0")]
        public string AnalogBoard2Rev { get; set; }
        [CommandParameter("SENSOR")]
        public string SensorBoardRev { get; set; }
    }
}
