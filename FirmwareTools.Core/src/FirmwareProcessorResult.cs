namespace FirmwareTools.Core
{
    /// <summary>
    /// Outcome of a processor step; Skipped is kept apart from Success.
    /// </summary>
    public enum FirmwareProcessorResult
    {
        /// <summary>
        /// 跳过，无需执行
        /// </summary>
        Skipped,
        /// <summary>
        /// 执行成功
        /// </summary>
        Success,
        /// <summary>
        /// 执行失败
        /// </summary>
        Faulted
    }
    
    
}
