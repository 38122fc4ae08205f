namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Event contanis raw line data read vi Serial, Tcp, or Log File
    /// </summary>
    public class LineDataEventArgs : System.EventArgs
    {
        /// <summary>
        /// Holds one raw line as received. It stays null unless the raiser assigns it.
        /// </summary>
        public string LineData;
    }
}
