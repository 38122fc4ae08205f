/*
 * Enumerates serial interface kinds: RS232, RS422, RS485 and Modbus, numbered from zero.
 */
namespace Calsatra.DataModels.DeviceDefinition {
    public enum SerialInterfaceType {
        RS232,
        RS422,
        RS485,
        Modbus
    }
}
