/// <summary>
/// Texts of the Advanced settings dialog.
/// </summary>
internal static class CLocalization
{
    /// <summary>
    /// Const texts are compiled into each place that reads them, so a change needs a rebuild and
    /// none can vary by culture at run time.
    /// </summary>
    public const string BTN_OK = "OK";
    public const string BTN_CANCEL = "Cancel";
    public const string SIGN_IN_CHANGES = "Advanced Settings";
    public const string SIGN_IN_BIG_TEXT = "Choose which accounts are notified and how mail is sent.";
    public const string SIGN_IN_CUSTOM_TEMPLATE = "Schedule and parameters of the task:";
    public const string SIGN_IN_REP_TITLE = "Notification e-mail templates:";
    public const string SIGN_IN_EDIT = "Edit...";
    /// <summary>
    /// This and the next four check box texts each narrow which accounts are notified.
    /// </summary>
    public const string SIGN_IN_TRACK_EXPIRING = "Notify about expiring accounts";
    public const string SIGN_IN_NEXT_LOGON = "Ignore users who must change the password at next logon";
    public const string SIGN_IN_DONOOT_EXP = "Ignore users whose passwords do not expire";
    public const string SIGN_IN_ONLY_EMAIL = "Notify only users with e-mail addresses";
    public const string SIGN_IGNORE_EXPIRED = "Ignore users whose passwords have expired";
    public const string SIGN_IN_ONLY_NAME = "Only these accounts:";
    /// <summary>
    /// Caption of the SMTP authentication option; the user name and password captions that follow
    /// belong with it.
    /// </summary>
    public const string SIGN_IN_AUTH = "SMTP server requires authentication";
    public const string SIGN_IN_USERNAME = "User name:";
    public const string SIGN_IN_PASSWORD = "Password:";
    public const string USE_SSL = "Use a secure connection (SSL/TLS)";
    public const string USE_SSL_IMPLICIT = "Use implicit SSL";
    public const string SIGN_IN_FINE_GRANDED = "Work only with fine-grained password policies";
    /// <summary>
    /// Prompt for a missing SMTP user name; the next constant asks instead for the user name of an
    /// account.
    /// </summary>
    public const string SIGN_IN_USERNAME_REQUIRED = "Enter the SMTP user name.";
    public const string SIGN_IN_CRED_USERNAME_REQUIRED = "Enter the user name of the account.";
}
