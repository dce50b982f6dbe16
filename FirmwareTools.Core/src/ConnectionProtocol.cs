/*
 * Enums selecting Modbus TCP or RTU and the connection transport kind.
 */
namespace FirmwareTools.Core
{
    public enum ConnectionProtocol
    {
        ModbusTCP=0,
        ModbusRTU=1
    }
    
    
    public enum ConnectionType
    {
        Usb=0,
        Tcp=1,
        TcpChannel=2,
        COM=3
    }
}
