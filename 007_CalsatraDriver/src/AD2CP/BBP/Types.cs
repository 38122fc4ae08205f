/*
 * Enumerates instrument states and the reply outcomes reported by BBPProtocol.
 */
namespace Calsatra.Driver.AD2CP.BBP
{
    public enum BBPState
    {
        Unknown = -1,
        FirmwareUpgradeMode = 0,
        MeasurementMode = 1,
        CommandMode = 2,
        DataRetrievalMode = 4,
        ConfirmationMode = 5
    }

    public enum CommandResult
    {
        Unknown = 0,
        Ok = 1,
        Error = 2,
        Confirm = 3,
        /// <summary>
        /// Returned when the line limit is reached before any OK, ERROR or CONFIRM line arrives.
        /// </summary>
        NLines = 4,
        BootLoader = 5
    }
}
