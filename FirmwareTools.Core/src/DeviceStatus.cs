/*
 * Three-state outcome for a device: undefined, success or error.
 */
namespace FirmwareTools.Core
{
    public enum DeviceStatus
    {
        Undefined,
        Success,
        Error
    }
}
