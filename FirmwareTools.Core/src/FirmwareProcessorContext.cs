using System;

namespace FirmwareTools.Core
{
    /// <summary>
    /// What IFirmwareProcessor.Process works on; nothing in the program fills it yet.
    /// </summary>
    public class FirmwareProcessorContext
    {
    }

    /// <summary>
    /// The device link an IFirmwareProcessor talks over; nothing in the program fills it yet.
    /// </summary>
    public class ConnectionSettings
    {
    }

    /// <summary>
    /// Arguments of OperationProgressEventHandler.
    /// </summary>
    public class OperationProgressEventArgs : EventArgs
    {
    }
}
