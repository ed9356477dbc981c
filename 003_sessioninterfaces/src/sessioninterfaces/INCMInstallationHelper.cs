namespace sessioninterfaces
{
    /// <summary>
    /// This interface imports settings from "Configurations.reg" for user repos path
    /// </summary>
    public interface INCMInstallationHelper
    {

        /// <summary>
        /// Get-only here; the implementing class decides where the path comes from.
        /// </summary>
        string Configuration_Settings_RepositorySettings_StoreDataPath { get; }
    }
}
