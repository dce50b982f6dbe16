/*
 * Numeric device lifecycle states from the service API; SerialWindowViewModel compares device
 * Status integers against Reserved.
 */
namespace FirmwareTools.Core
{
    public enum ApiDeviceStatus
    {
        Created=0,
        Reserved=1,
        Removed=2,
        FirmwareUpdated=3,
        Assembly=4,
        Panel=5,
        Storage=6,
        Temperature=7,
        Tested=8,
        TestFaulted=9,
        AssemblyCompound=10,
        ShippedOut=255
    }
    
    
}
