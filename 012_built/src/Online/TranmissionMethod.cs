/*
 * Transmission method codes: None is zero and Normal is one.
 */
namespace Calsatra.DataModels.Online
{
    public enum TranmissionMethod
    {
        None = 0x00,
        Normal = 0x01,
    }
}
