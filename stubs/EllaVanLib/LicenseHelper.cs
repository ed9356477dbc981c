// Stand-in for the maker's EllaVanLib.LicenseHelper, which cannot be had: the licence server it
// asks is not available, so this stand-in always refuses. Only the members pen.exe and PENLib call,
// written from those callers.
namespace EllaVanLib
{
    public class LicenseHelper
    {
        public LicenseHelper(string productCode, string jobName, string[] products, bool isManual, bool isFull, int major, int minor)
        {
        }

        public bool licenseExpired
        {
            get { return true; }
        }

        public bool licenseSupportExpired
        {
            get { return true; }
        }

        public bool IsOldLicenseGeneration
        {
            get { return false; }
        }

        /// <summary>
        /// No licence can be confirmed without the licence server: always false.
        /// </summary>
        public bool CheckLicense()
        {
            return false;
        }

        public bool IsEval()
        {
            return false;
        }

        public int GetDaysLeft()
        {
            return 0;
        }

        public string GenSupportExpireInfo(string title)
        {
            return string.Format("The technical support for {0} has expired.", title);
        }
    }
}
