namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Contains which instrument changed its status
    /// </summary>
    public class StatusEventArgs : System.EventArgs
    {
        /// <summary>
        /// Sender stays null and Status keeps its default value until the caller assigns both
        /// fields.
        /// </summary>
        public StatusEventArgs()
        { }
        /// <summary>
        /// Constructor. Sets the sender and status
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="status"></param>
        public StatusEventArgs(IInstrument instrument, InstrumentStatus status)
        {
            Sender = instrument;
            Status = status;
        }
        /// <summary>
        /// Which instrument changed its status
        /// </summary>
        public IInstrument Sender;
        /// <summary>
        /// Current status
        /// </summary>
        public InstrumentStatus Status;
    }
}
