/*
 * Resolves the configuration repository folder. Non-full versions always get the console default
 * path. Full versions ask an installation helper loaded at run time from NCM_Installation.dll. Any
 * failure in that path is traced and falls back to the default.
 */
namespace sessioninterfaces
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.Remoting;

    public class Repository
    {
        public static string GetConfigurationRepositary(bool bFullVersion)
        {
            string repositoryPath = Shared_Methods.GetConsoleDefaultRepositaryPath();
            if (!bFullVersion)
            {
                return repositoryPath;
            }
            try
            {
                string strAssemblyPath = Path.Combine(Shared_Methods.GetEMC_CorePath(), "NCM_Installation.dll");
                string typeName = "NCM_Installation.NCM_InstallationHelper";
                // Loads the assembly from the EMC core folder and creates the named type. The
                // result must implement INCMInstallationHelper, or the cast throws and the default
                // path is returned.
                ObjectHandle handle = Activator.CreateInstanceFrom(strAssemblyPath, typeName);
                INCMInstallationHelper helper = (INCMInstallationHelper) handle.Unwrap();
                repositoryPath = helper.Configuration_Settings_RepositorySettings_StoreDataPath;
                // The helper reference is dropped before Perform_GC runs.
                helper = null;
                Shared_Methods.Perform_GC();
                return repositoryPath;
            }
            catch (Exception exception)
            {
                Trace.TraceError("GetConfigurationRepositary|error:" + exception.ToString());
                return repositoryPath;
            }
        }
    }
}
