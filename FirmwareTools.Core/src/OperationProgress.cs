/*
 * Event handler signature for progress reports, such as IFirmwareProcessor.Progress.
 */
namespace FirmwareTools.Core
{
    public delegate void OperationProgressEventHandler(object sender, OperationProgressEventArgs e);
}
