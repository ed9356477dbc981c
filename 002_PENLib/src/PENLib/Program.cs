/*
 * Holds process-wide static state for the library, such as flags, limits and product identity,
 * that other classes read and set at run time; for example ExecuteTest refreshes TraceLevel from
 * the registry and sets MbFullVersion.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.ServiceProcess;

using EllaVanLib;

using System.Security.Cryptography;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
namespace PENLib
{
    public class Program
    {
        public static LicenseHelper License;
        public static bool MbFullVersion;
        public static string StrNotifyEmailType = string.Empty;
        public static int SMTPTimeout = 100000;
        public static int TraceLevel;
        public static Boolean IsConsoleRun = false;
        /// <summary>
        /// The support address the About box shows.
        /// </summary>
        public static string Hotline = string.Empty;

        public static string Productcode = "Dalsanor.ChangeReporter2.0";
        /// <summary>
        /// Formatted once during type initialization; Productcode is declared above so it is
        /// already set, since static field initializers run in textual order.
        /// </summary>
        public static string Productname = string.Format(Resources.STR_PRODUCT_NAME, PENLib.Resources.STR_SB_CR, Productcode);
    }
}
