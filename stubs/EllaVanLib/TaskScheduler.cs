// Stand-in for the Windows Task Scheduler as the maker's EllaVanLib.TaskScheduler reaches it (that
// library cannot be had): each task (name -> command-line parameters) is one plain text file
// LocalApplicationData\EllaVan\Tasks\<name without the leading "\">.task holding the parameters.
// Only the members pen.exe, PENLib and sessioninterfaces call, written from those callers.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EllaVanLib.TaskScheduler
{
    public class ScheduledTasks : IDisposable
    {
        /// <summary>
        /// The names of the stored tasks, each beginning with "\".
        /// </summary>
        public string[] GetTaskNames()
        {
            if (!Directory.Exists(CScheduledTaskMaster.TasksFolder))
                return new string[0];
            return Directory.GetFiles(CScheduledTaskMaster.TasksFolder, "*.task")
                .Select(f => "\\" + Path.GetFileNameWithoutExtension(f))
                .ToArray();
        }

        public void Dispose()
        {
        }
    }

    public static class CScheduledTaskMaster
    {
        private static string jobName = string.Empty;

        internal static string TasksFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Tasks"); }
        }

        private static string TaskFile
        {
            get
            {
                string name = jobName.TrimStart('\\');
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                return Path.Combine(TasksFolder, name + ".task");
            }
        }

        /// <summary>
        /// Makes name (with a leading "\" added when missing) the current task.
        /// </summary>
        public static void SetJobName(string name)
        {
            jobName = name.StartsWith("\\") ? name : "\\" + name;
        }

        /// <summary>
        /// The current task's parameters, or an empty string when there is no such task.
        /// </summary>
        public static string GetCmdLineParameters()
        {
            return File.Exists(TaskFile) ? File.ReadAllText(TaskFile) : string.Empty;
        }

        /// <summary>
        /// Creates or updates the current task with these parameters.
        /// </summary>
        public static void SetCmdLineParameters(string parameters)
        {
            Directory.CreateDirectory(TasksFolder);
            File.WriteAllText(TaskFile, parameters ?? string.Empty);
        }

        /// <summary>
        /// Shows the current task's name and parameters in a modal window and returns true; false,
        /// with no window, when there is no such task.
        /// </summary>
        public static bool ShowPages()
        {
            if (!File.Exists(TaskFile))
                return false;
            using (var form = new TaskPagesForm(jobName, GetCmdLineParameters()))
            {
                form.ShowDialog();
            }
            return true;
        }
    }

    internal class TaskPagesForm : Form
    {
        public TaskPagesForm(string name, string parameters)
        {
            var labelName = new Label { Name = "labelName", Text = name, AutoSize = false };
            var textParameters = new TextBox { Name = "textParameters", Text = parameters, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical };
            var buttonOK = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
            labelName.SetBounds(12, 12, 400, 20);
            textParameters.SetBounds(12, 36, 400, 100);
            buttonOK.SetBounds(337, 146, 75, 23);
            Controls.Add(labelName);
            Controls.Add(textParameters);
            Controls.Add(buttonOK);
            AcceptButton = buttonOK;
            CancelButton = buttonOK;
            Text = "Scheduled task";
            ClientSize = new System.Drawing.Size(424, 181);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
