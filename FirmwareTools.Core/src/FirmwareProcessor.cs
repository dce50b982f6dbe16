/*
 * Contracts for firmware handling: a comparer that classifies a source version string against a
 * target, and a processor that runs on a context, returns Skipped, Success or Faulted, and raises
 * Progress while running. The processor also sends console text and info or wait requests over a
 * given connection.
 */
using System;

namespace FirmwareTools.Core
{
    public enum VersionComparerResult
    {
        /// <summary>
        /// 版本一致
        /// </summary>
        Same,
        /// <summary>
        /// 版本更高
        /// </summary>
        Higher,
        /// <summary>
        /// 版本更低
        /// </summary>
        Lower,
        /// <summary>
        /// 不知道什么意思的版本
        /// </summary>
        Different
    }

    public interface IVersionComparer
    {
        /// <summary>
        /// Returns one of the four VersionComparerResult cases for the two version strings.
        /// </summary>
        VersionComparerResult Compare(string source, string target);
    }
    
    public interface IFirmwareProcessor
    {
        string VersionCommand { get; }
        IVersionComparer VersionComparer { get; }
        string Title { get; }

        FirmwareProcessorResult Process(FirmwareProcessorContext context);
        event OperationProgressEventHandler Progress;
        string ConsoleCommand(ConnectionSettings connection, string text);
        string Info(ConnectionSettings connection);

        string ConsoleCommandNoError(ConnectionSettings connection, string text);

        bool Wait(ConnectionSettings connection, int seconds);
    }

    
}
