// Stand-in for the maker's EllaVanLib.About, which cannot be had: plain stores of the product data
// shown in reports, only the members pen.exe and PENLib call, written from those callers.
using System.Reflection;

namespace EllaVanLib
{
    public static class About
    {
        public static string title = string.Empty;
        public static string version = string.Empty;
        public static string productCode = string.Empty;
        public static bool bShowUpdSettingsBtn;
        public static string url = string.Empty;
        public static string techSupport = string.Empty;
        public static LicenseHelper productLicense;
        public static LicenseHelper checkLicense;

        /// <summary>
        /// Title and version of the entry assembly.
        /// </summary>
        public static void SetProductInfoByAssembly()
        {
            Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            var titleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
            title = titleAttribute != null && !string.IsNullOrEmpty(titleAttribute.Title) ? titleAttribute.Title : asm.GetName().Name;
            version = asm.GetName().Version.ToString();
        }

        public static void SetProductTypeAndStatus(LicenseHelper license)
        {
            productLicense = license;
        }

        public static void SetUrlsDefault(string hotline)
        {
            url = hotline;
        }

        public static void SetTechSupportDefault()
        {
            techSupport = url;
        }

        public static void SetCheckLicenseInfo(LicenseHelper license)
        {
            checkLicense = license;
        }
    }
}
