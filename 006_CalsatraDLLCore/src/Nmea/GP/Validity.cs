/*
 * Values are character codes, so (Validity)'A' gives Active.
 */
namespace Calsatra.Core.Nmea.GP
{
    public enum Validity
    {
        Active = 0x41, // A
        Void = 0x56 // V
    }
}
