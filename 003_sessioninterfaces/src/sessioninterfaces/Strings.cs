namespace sessioninterfaces
{
    /// <summary>
    /// Texts of the credentials wizard page.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Label of the default-account radio button; {0} is the default account name.
        /// </summary>
        public static string strIUT_SpefyCredentialsSceneUCDefaultLabelMask
        {
            get
            {
                return "Use {0}";
            }
        }
    }
}
