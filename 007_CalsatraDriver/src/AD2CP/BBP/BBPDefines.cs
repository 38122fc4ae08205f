/*
 * Holds the shared text markers for the instrument protocol: the CRLF line ending, the NMEA
 * sentence prefix, reply keywords, log names and the ACK/NAK pairs.
 */
namespace Calsatra.Driver.AD2CP.BBP
{
    public class BBPDefines
    {
        // Message strings
        public const string Eol = "\r\n";
        public const string NmeaId = "PNOR,";
        public const string OkStr = "OK";
        public const string ErrorStr = "ERROR";
        public const string ConfirmStr = "CONFIRM";
        public const string BootloaderStr = "Bootloader";
        public const string DeploymentLog = "DEPLOYMENT";
        public const string InstrumentLog = "INST4321";
        public const string SystemLog = "SYS";

        /// <summary>
        /// Each is two identical ASCII control characters, and BBPProtocol tests them only as a
        /// reply prefix.
        /// </summary>
        public const string AckStr = "\x06\x06";
        public const string NakStr = "\x15\x15";
    }
}
