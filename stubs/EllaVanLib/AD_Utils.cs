// Stand-in for the maker's EllaVanLib.AD_Utils, which cannot be had: only the members that
// pen.exe, PENLib and sessioninterfaces call, written from those callers.
using System;
using System.DirectoryServices;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static class AD_Utils
    {
        public const string LDAP_PROTOCOL = "LDAP://";
        public const string MAX_PWD_AGE_ATTR = "maxPwdAge";

        private const string FileNameStampFormat = "yyyy-MM-dd_HH-mm-ss-fffffff";

        /// <summary>
        /// True only when HKLM\SOFTWARE\NetWrix\productCode holds the string value Edition = "Full".
        /// </summary>
        public static bool IsFullVersion(string productCode)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NetWrix\" + productCode))
            {
                string edition = key == null ? null : key.GetValue("Edition") as string;
                return string.Equals(edition, "Full", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Reversible encoding of a stored password: Base64 of its UTF-8 bytes.
        /// </summary>
        public static string EncodeString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string DecodeString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// A file-name-safe stamp of the time, to the tick, that ParseDateTime reads back.
        /// </summary>
        public static string ConstructFileName(DateTime dt)
        {
            return dt.ToString(FileNameStampFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the stamp back from a name (or path) of the form stamp + "_" + ext, or stamp + ext.
        /// A name that does not end in ext or does not start with a stamp gives DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDateTime(string fileName, string ext)
        {
            string name = System.IO.Path.GetFileName(fileName ?? string.Empty);
            ext = ext ?? string.Empty;
            if (!name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                return DateTime.MinValue;
            string stamp = name.Substring(0, name.Length - ext.Length).TrimEnd('_');
            DateTime dt;
            if (DateTime.TryParseExact(stamp, FileNameStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Replaces each occurrence of any of chars in s by % and its code in hex, e.g. "a/b" gives "a%2Fb".
        /// </summary>
        public static string EscapeString(string s, string chars)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (chars.IndexOf(c) >= 0)
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Matches s against one wildcard pattern ('*' any run, '?' one character), ignoring case.
        /// </summary>
        public static bool IsInWildcards(string s, string wildcard)
        {
            string pattern = "^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(s, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static string GetSidString(byte[] sid)
        {
            return new SecurityIdentifier(sid, 0).ToString();
        }

        /// <summary>
        /// The DNS name of the domain controller that answers for the current domain; empty when
        /// the directory cannot be reached.
        /// </summary>
        public static string GetServer()
        {
            try
            {
                using (var rootDse = new DirectoryEntry(LDAP_PROTOCOL + "RootDSE"))
                {
                    object value = rootDse.Properties["dnsHostName"].Value;
                    return value == null ? string.Empty : value.ToString();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetServer: " + ex.Message);
                return string.Empty;
            }
        }

        public static void GetProductVersionByAssembly(Assembly asm, out int major, out int minor)
        {
            Version version = asm.GetName().Version;
            major = version.Major;
            minor = version.Minor;
        }

        /// <summary>
        /// The SID of the account (sAMAccountName) in the domain; empty when it is not found or the
        /// directory cannot be reached.
        /// </summary>
        public static string GetGroupSID(string domain, string account)
        {
            try
            {
                using (var root = new DirectoryEntry(LDAP_PROTOCOL + domain))
                using (var searcher = new DirectorySearcher(root, "(sAMAccountName=" + account + ")", new[] { "objectSid" }))
                {
                    SearchResult result = searcher.FindOne();
                    if (result == null || result.Properties["objectSid"].Count == 0)
                        return string.Empty;
                    return GetSidString((byte[])result.Properties["objectSid"][0]);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetGroupSID: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// ldapPath names the Partitions container followed by the domain's DC= components; the
        /// answer is the NetBIOS name of that domain's crossRef, or empty.
        /// </summary>
        public static string GetDomainNetBiosName(string ldapPath)
        {
            try
            {
                int dcIndex = ldapPath.IndexOf("DC=", StringComparison.OrdinalIgnoreCase);
                string filter = dcIndex < 0
                    ? "(&(objectClass=crossRef)(nETBIOSName=*))"
                    : "(&(objectClass=crossRef)(nETBIOSName=*)(nCName=" + ldapPath.Substring(dcIndex) + "))";
                using (var root = new DirectoryEntry(ldapPath))
                using (var searcher = new DirectorySearcher(root, filter, new[] { "nETBIOSName" }, SearchScope.OneLevel))
                {
                    SearchResult result = searcher.FindOne();
                    if (result == null || result.Properties["nETBIOSName"].Count == 0)
                        return string.Empty;
                    return result.Properties["nETBIOSName"][0].ToString();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetDomainNetBiosName: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
