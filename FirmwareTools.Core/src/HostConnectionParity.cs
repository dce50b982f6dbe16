/*
 * Serial-port parity choices for a host connection, five modes in all.
 */
namespace FirmwareTools.Core
{
    public enum HostConnectionParity
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
}
