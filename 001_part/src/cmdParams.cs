/// <summary>
/// The command-line commands of pen.exe and the names of its registry settings.
/// </summary>
internal static class cmdParams
{
    public const string CMD_RUN = "/run";
    public const string CMD_FULL = "/full";
    public const string CMD_ADMIN_STRING = "/admin";
    public const string CMD_VIEWSETTINGS = "/viewsettings";
    public const string KEY_EMAIL = "NotifyEmailType";
    public const string KEY_SMTPTimeout = "SMTPTimeout";
    public const string KEY_TRACE = "TraceLevel";
}

/// <summary>
/// The product codes the licence and the About box are asked for.
/// </summary>
internal static class ProductSubCode
{
    public const string Audit = "PenAudit";
    public const string PENAdvanced = "PenAdvanced";
    public const string ProductName = "Pen";
}
