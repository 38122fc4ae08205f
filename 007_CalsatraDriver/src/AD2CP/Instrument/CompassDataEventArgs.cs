using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Contains compass data
    /// </summary>
    public class CompassDataEventArgs : System.EventArgs
    {
        /// <summary>
        /// Plain field, not a property; it stays at its default unless the raiser assigns it.
        /// </summary>
        public CompassCont CompassData;
    }
}
