namespace SyviVik.ViewModels
{
    /// <summary>
    /// What a threshold compares with: a value, a register or a group.
    /// </summary>
    public enum ThresholdViewModelType
    {
        Value,
        Address,
        Group
    }

    public enum ThresholdViewModelLevel
    {
        Normal,
        Warning,
        Alarm
    }

    public enum ThresholdViewModelSign
    {
        Less,
        More,
        Delta
    }
}
