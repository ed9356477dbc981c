using System;
using System.Collections.Generic;
using System.IO;

namespace Security.Tests
{
    /// <summary>
    /// A temporary data folder (XDG_DATA_HOME) for the scheduled tasks and profiles a test writes;
    /// Dispose removes it, with the template folders the test asked for through Templates.
    /// </summary>
    public class TempDataHome : IDisposable
    {
        protected readonly string dataHome = Path.Combine(Path.GetTempPath(), "pen-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly List<string> templateFolders = new List<string>();

        public TempDataHome()
        {
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        /// <summary>
        /// The folder where pen.exe in programDir writes the templates of target.
        /// </summary>
        public string Templates(string programDir, string target)
        {
            string folder = Path.Combine(programDir, "templates", target);
            templateFolders.Add(folder);
            return folder;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            Directory.Delete(dataHome, true);
            foreach (string folder in templateFolders)
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
