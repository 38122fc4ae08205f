/*
 * Names the connection states an instrument can be in.
 */
namespace Calsatra.SeaConfig.StndApp
{
    public enum MyInstrumentState
    {
        /// <summary>
        /// None is zero, so it is the default value.
        /// </summary>
        None,
        Disconnected,
        Connected,
    }
}
