// Stand-in for the maker's EllaVanLib.HelperFunc, which cannot be had: product folder, profile
// folder and per-profile registry values, only the members PENLib calls, written from its callers.
using System;
using System.IO;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static class HelperFunc
    {
        private const string ProfilesKey = @"SOFTWARE\EllaVan\Profiles\";

        /// <summary>
        /// The product folder (where the program runs from), ending in a directory separator.
        /// </summary>
        public static string GetPath(string productCode)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                dir += Path.DirectorySeparatorChar;
            return dir;
        }

        /// <summary>
        /// Where profiles are kept: LocalApplicationData\EllaVan\Profiles, created when missing.
        /// </summary>
        public static string GetConsoleDefaultPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Profiles");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The value under HKCU\SOFTWARE\EllaVan\Profiles\profile, or null when absent.
        /// </summary>
        public static object GetRegistryValue(string profile, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProfilesKey + profile))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public static void SetRegistryValue(string profile, string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProfilesKey + profile))
            {
                key.SetValue(name, value);
            }
        }
    }
}
