/*
 * Values 0–3, with BadPower as zero and so the default value.
 */
namespace Calsatra.Core.Data.Models
{
    public enum WakeupStatusType
    {
        BadPower = 0x00,
        PowerApplied = 0x01,
        Break = 0x02,
        RTCAlarm = 0x03
    }
}
