using sessioninterfaces;

/// <summary>
/// The names of pen.exe's scheduled tasks, as Shared_Methods.GetShedTaskRealName looks them up.
/// </summary>
internal sealed class SheduleTaskNames : IScheduleTasksNames
{
    public string MiddlePart { get { return "_"; } }
    public string OldTaskName { get { return AppStartup.ProductCode + "_Schedule"; } }
    public string LongTaskNameSuffix { get { return "_Schedule"; } }
    public ProviderParameterStyle providerParameterStyle { get { return ProviderParameterStyle.ppsCompCollectionLog; } }
    public eSessionProvider providerEnum { get { return eSessionProvider.espPen; } }
}
