namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Argumemt out of range or not within expected values
    /// </summary>
    public class InstrumentArgumentException : System.ArgumentException
    {
        /// <summary>
        /// Constuctor
        /// </summary>
        public InstrumentArgumentException(string error, System.Exception innerExceptin) : base(error, innerExceptin)
        {
        }
        /// <summary>
        /// Constuctor
        /// </summary>
        public InstrumentArgumentException(string error) : base(error)
        {
        }
    }
}
