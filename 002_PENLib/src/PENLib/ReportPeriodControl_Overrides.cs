/*
 * Const labels for a credentials group: its title, the option to use given credentials, and
 * user-name and password captions.
 */
namespace PENLib
{
    /// <summary>
    /// Texts of CredentialControl.
    /// </summary>
    public static class ReportPeriodControl_Overrides
    {
        public const string BtSpecCreds = "Use the following credentials:";
        public const string LabelGrpTitle = "Credentials";
        public const string LabelPwd = "Password:";
        public const string LabelUser = "User name:";
    }
}
