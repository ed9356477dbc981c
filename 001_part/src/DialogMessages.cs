/// <summary>
/// Message texts of pen.exe and the default contents of the template files it writes. A user
/// template names the mail subject in its title and the mail text in its body; %Login% and %$NSP%
/// (the days left, loaded by the [$NSP] mark) are replaced for each user.
/// </summary>
internal static class DialogMessages
{
    public static string Caption() { return "Security"; }
    public static string FeatureMessage() { return "This feature is available in the full edition only."; }
    public static string FeatureHelpMessage() { return "The schedule of the task cannot be shown: no scheduled task was found."; }
    public static string LErrTitle() { return "Error"; }
    public static string LErrBadCmdLineArgs() { return "Bad command-line arguments. Each argument must have the form -name=value."; }
    public static string LErrWhileTryingToGetUsers() { return "Error while trying to get users: {0}"; }
    public static string LStatBeginOfMakingSession() { return "Notification session started"; }
    public static string LStatEndOfMakingSession() { return "Notification session finished"; }
    public static string LStatNotifyUserAboutPassExpWithRemainDays() { return "{1} is notified: the password expires in {0} days"; }

    public static string NUserNotifyTemplate()
    {
        return "<html><head><title>Your password expires in %$NSP% days</title></head>\r\n<body><!-- [$NSP] -->Dear %Login%,<br />\r\nyour password expires in %$NSP% days. Please change it before then.</body></html>\r\n";
    }

    public static string NUserSmsTemplate()
    {
        return "<html><head><title>Password expiration</title></head>\r\n<body><!-- [$NSP] -->%Login%: your password expires in %$NSP% days.</body></html>\r\n";
    }

    public static string NAdminNotifyTemplate()
    {
        return "<html><head><title>Users whose passwords expire soon</title></head>\r\n<body>The passwords of these users expire soon:</body></html>\r\n";
    }

    public static string NAdminNotifyTemplateExpiration()
    {
        return "<html><head><title>Users whose accounts expire soon</title></head>\r\n<body>The accounts of these users expire soon:</body></html>\r\n";
    }

    public static string NManagerNotifyTemplate()
    {
        return "<html><head><title>Your users' passwords expire soon</title></head>\r\n<body>The passwords of these users that you manage expire soon:</body></html>\r\n";
    }
}
