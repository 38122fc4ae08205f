/*
 * Maps the INST command's keys, shown in the example below, to baud rate, RS interface type, LED
 * state, orientation and three timeouts. The three timeouts carry a firmware version list.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{
    // "INST BR=115200 RS=2"

    [CommandDefinition("INST", CommandSyntaxType.Prefix)]
    public class BBPInstrumentConfig
    {
        [CommandParameter("BR")]
        public int Baudrate { get; set; }
        [CommandParameter("RS")]
        public Int32 ComTypeInt { get; set; }
        /// <summary>
        /// Derived, and without a CommandParameter, so it is not one of the mapped keys; RS=2 gives
        /// ComTypeInt 2 and the text RS2.
        /// </summary>
        public string ComTypeStr { get { return "RS" + ComTypeInt.ToString(); } }
        [CommandParameter("LED")]
        public LEDStatus LedEnabled { get; set; }
        [CommandParameter("ORIENT")]
        public Orientation Orientation { get; set; }
        [CommandParameter("CMTOUT")]
        [FwVersion("2185.0,3043.0,7010.0,8000.0")]
        public int CommandModeTimeout { get; set; }
        [CommandParameter("DMTOUT")]
        [FwVersion("2185.0,3043.0,7010.0,8000.0")]
        public int DataRetrievaldModeTimeout { get; set; }
        [CommandParameter("CFMTOUT")]
        [FwVersion("2185.0,3043.0,7010.0,8000.0")]
        public int ConfirmationModeTimeout { get; set; }
    }
}
