namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Supported command on the BBP
    /// </summary>
    public enum CommandKeyWord
    {
        /// <summary>
        /// This command should be included in the users command file regardless of the capability level of the instrument.
        /// </summary>
        LIM
    }
}
