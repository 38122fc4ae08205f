/*
 * Lists channel kinds for a device, with None as zero and each later name one higher.
 */
namespace Calsatra.DataModels.Online {
    public enum ChannelType {
        None = 0x00,
        Analog,
        Internal,
        RS232,
        RS422,
        RS485,
        Modbus,
        USB,
        Current_4to20mA
    }
}
