/*
 * Stop-bit settings for a host serial connection, including a None value.
 */
namespace FirmwareTools.Core
{
    public enum HostConnectionStopBits
    {
        None,
        One,
        Two,
        OnePointFive
    }
}
