using Calsatra.Driver.Driver.Instrument;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Gnss GPS in use.
    /// </summary>
    public enum GnssModeType
    {
        /// <summary>
        /// GPS is not used.
        /// </summary>
        OFF = 0,
        /// <summary>
        /// GPS is used.
        /// </summary>
        ON = 1,
        /// <summary>
        /// GPS is used (obsolete, always use ON)
        /// </summary>
        AUTO = 2,
    }



}
