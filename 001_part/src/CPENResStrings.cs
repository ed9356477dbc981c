/// <summary>
/// Trace texts of a notification run and the session results that the session provider maps.
/// </summary>
internal static class CPENResStrings
{
    /// <summary>
    /// Both error prefixes end in a colon and a space, so the error text can follow them directly.
    /// </summary>
    public const string LErrIn = "Error in the notification task: ";
    public const string LErrWhileNotifyingUser = "Error while notifying users: ";
    public const string LRepResultSuccess = "Success";
    public const string LRepResultFail = "Error";
    /// <summary>
    /// Status texts come in pairs, one for when a notification stage starts and one for when it
    /// ends.
    /// </summary>
    public const string LStatNotifyUser = "Notifying users";
    public const string LStatEndNotify = "Users notified";
    public const string LStatNotfyingManagers = "Notifying managers and administrators";
    public const string LStatNotfyingManagerEnd = "Managers and administrators notified";
    /// <summary>
    /// {0} takes the reason the run failed.
    /// </summary>
    public const string LStatRepFailReason = "The run failed: {0}";
    /// <summary>
    /// {0} takes the number of messages that were not sent.
    /// </summary>
    public const string LStatErrWhileSendingTot = "{0} messages could not be sent";
    public const string LStatSavingSession = "Saving the session of {0}";
    public const string LStatSessionEnd = "Session saved";
    public const string LStatEndOfTask = "End of task";
}
