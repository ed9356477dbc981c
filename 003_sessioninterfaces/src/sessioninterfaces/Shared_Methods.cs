namespace sessioninterfaces
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;

    /// <summary>
    /// Helpers shared by the console's products: managed-object names as file names, product codes
    /// and registry values, console folders and scheduled task names.
    /// </summary>
    public static class Shared_Methods
    {
        /// <summary>
        /// Characters that cannot stand in a file or folder name on Windows or Linux, besides the
        /// control characters. '%' is escaped as well, so that decoding is exact.
        /// </summary>
        private const string InvalidNameChars = "<>:\"/\\|?*%";

        /// <summary>
        /// Prefix of the provider enum member names; the rest of the name is the product code.
        /// </summary>
        private const string ProviderPrefix = "esp";

        /// <summary>
        /// Every character that cannot stand in a file name, and '%' itself, becomes '%' and its two
        /// hex digits. For example, "OU=Sales/East,DC=corp" gives "OU=Sales%2FEast,DC=corp".
        /// </summary>
        public static string ConvertNormalToEncodedManObjName(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                if (c < ' ' || InvalidNameChars.IndexOf(c) >= 0)
                {
                    sb.AppendFormat("%{0:X2}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses ConvertNormalToEncodedManObjName: each '%' and the two hex digits after it give
        /// back one character.
        /// </summary>
        public static string ConvertEncodedManObjNameToNormal(string name)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '%' && i + 2 < name.Length)
                {
                    sb.Append((char)int.Parse(name.Substring(i + 1, 2), NumberStyles.HexNumber));
                    i += 2;
                }
                else
                {
                    sb.Append(name[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Bytes of all files under the folder, subfolders included.
        /// </summary>
        public static long FolderSize(string path)
        {
            long size = 0;
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                size += new FileInfo(file).Length;
            }
            return size;
        }

        /// <summary>
        /// The member name without its "esp" prefix: espPen gives "Pen", espADCR gives "ADCR".
        /// undefined has no prefix and keeps its name.
        /// </summary>
        public static string GetProviderProductCode(eSessionProvider provider)
        {
            string name = provider.ToString();
            if (name.StartsWith(ProviderPrefix, StringComparison.Ordinal))
            {
                name = name.Substring(ProviderPrefix.Length);
            }
            return name;
        }

        /// <summary>
        /// Reads the value from HKLM\SOFTWARE\NetWrix\productCode, the key pen.exe reads its
        /// settings from. Returns null when the key or the value is absent.
        /// </summary>
        public static string GetProviderRegistryValue(string productCode, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NetWrix\" + productCode))
            {
                if (key == null)
                {
                    return null;
                }
                object value = key.GetValue(name);
                return (value == null) ? null : value.ToString();
            }
        }

        /// <summary>
        /// The console's default repository folder: LocalApplicationData\EllaVan\Repository.
        /// </summary>
        public static string GetConsoleDefaultRepositaryPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Repository");
        }

        /// <summary>
        /// The console core folder, the one the running application was started from.
        /// </summary>
        public static string GetEMC_CorePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static void Perform_GC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Drops every &lt;...&gt; tag and keeps the text between them.
        /// </summary>
        public static string RemoveHTMLTags(string html)
        {
            return Regex.Replace(html, "<[^>]*>", string.Empty);
        }

        /// <summary>
        /// Finds the product's scheduled task for the target. The product code comes from
        /// names.providerEnum, and the names are:
        ///   plain task (one per product):  "\" + names.OldTaskName, e.g. "\Pen_Schedule"
        ///   task for a target:             "\" + productCode + names.MiddlePart + encoded target + names.LongTaskNameSuffix,
        ///                                  e.g. "\Pen_Schedule_corp.example_Task"
        /// taskList gets the product's tasks: the plain one and those that start with
        /// "\" + productCode + names.MiddlePart. Names are compared ignoring case, as the Task
        /// Scheduler does. jobName gets the target's task; with bUseOldTask it gets the plain task
        /// when the target has none (or no target is named). jobName is left alone when nothing
        /// is found. Returns false only for a run that is not manual, names a target and finds no
        /// task for it.
        /// </summary>
        public static bool GetShedTaskRealName(bool bIsManual, IScheduleTasksNames names, string target, ref string jobName, out List<string> taskList, bool bUseOldTask)
        {
            string productCode = GetProviderProductCode(names.providerEnum);
            string oldTaskName = "\\" + names.OldTaskName;
            string longTaskPrefix = "\\" + productCode + names.MiddlePart;
            string targetTaskName = string.IsNullOrEmpty(target) ? null : longTaskPrefix + ConvertNormalToEncodedManObjName(target) + names.LongTaskNameSuffix;

            taskList = new List<string>();
            string foundTarget = null;
            string foundOld = null;
            using (EllaVanLib.TaskScheduler.ScheduledTasks tasks = new EllaVanLib.TaskScheduler.ScheduledTasks())
            {
                foreach (string task in tasks.GetTaskNames())
                {
                    if (string.Equals(task, oldTaskName, StringComparison.OrdinalIgnoreCase))
                    {
                        foundOld = task;
                        taskList.Add(task);
                    }
                    else if (task.StartsWith(longTaskPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        taskList.Add(task);
                        if (targetTaskName != null && string.Equals(task, targetTaskName, StringComparison.OrdinalIgnoreCase))
                        {
                            foundTarget = task;
                        }
                    }
                }
            }

            if (foundTarget != null)
            {
                jobName = foundTarget;
                return true;
            }
            if (bUseOldTask && foundOld != null)
            {
                jobName = foundOld;
                return true;
            }
            return bIsManual || targetTaskName == null;
        }
    }
}
