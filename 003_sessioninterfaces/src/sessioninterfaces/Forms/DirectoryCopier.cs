/*
 * A progress form that copies or moves a set of files and directories into one destination on a
 * BackgroundWorker. The caller sets SourceItems, Destination and Mode, then calls a Show or
 * ShowDialog overload. That overload first runs UpdateLabels on the UI thread to total the source
 * bytes and record the relevant entries, then starts the worker. The worker walks the sources
 * recursively and reports a byte percentage together with a StringPair of from/to paths, which
 * ProgressChanged shows on the bar and labels. RunWorkerCompleted shows any error and closes the
 * form. The Hide button in Progress raises Cancel, which requests cancellation and closes the
 * form. totalBytes and lstRelevantFiles are only ever added to, never reset.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using EllaVanLib;

namespace sessioninterfaces.Forms
{
    public class DirectoryCopier : Progress
    {
        /// <summary>
        /// The bar runs from 0 to 100 so that the percentage passed to ReportProgress can be
        /// assigned to it directly.
        /// </summary>
        int iminimumvalue;
        int imaximumvalue = 100;
        /// <summary>
        /// The sum of the sizes of every source file plus Shared_Methods.FolderSize of every source
        /// directory. It is the denominator of the reported percentage, so it must be filled before
        /// the worker starts.
        /// </summary>
        long totalBytes;
        Mode oMode = Mode.Copy;
        /// <summary>
        /// A snapshot, taken before any work, of each source file and of every directory and file
        /// beneath each source directory. Move recurses only into entries found here.
        /// </summary>
        List<string> lstRelevantFiles = new List<string>();
        /// <summary>
        /// Read by DoWork on the worker thread. It must be set before any Show overload, because
        /// UpdateLabels enumerates it and a null value throws.
        /// </summary>
        string[] strsource;
        string strDestination;
        private IContainer components;
        private BackgroundWorker backgroundWorker1;
        private Label labelCopying;
        private Label labelFrom;
        private Label labelTo;
        private Label labelFromPath;
        private Label labelToPath;

        public DirectoryCopier()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Cancellation is only a request. The worker stops at its next CancellationPending check
        /// between items, so a file transfer already under way finishes.
        /// </summary>
        private void DirectoryCopier_Cancel(object sender, CancelEventArgs e)
        {
            this.backgroundWorker1.CancelAsync();
            this.Close();
        }

        private int MinimumValue
        {
            get { return this.iminimumvalue; }
        }
        private int MaximumValue
        {
            get { return this.imaximumvalue; }
        }

        private ProgressBarStyle progressstyle
        {
            get
            {
                return ProgressBarStyle.Blocks;
            }
        }
        /// <summary>
        /// Reads back the current value of the base form's bar.
        /// </summary>
        private int ValueChanged()
        {
            return this.ProgressBarValue;
        }

        /// <summary>
        /// The base ProgressBar rejects values outside Minimum..Maximum, so callers must stay
        /// within 0..100.
        /// </summary>
        private void SetProgressBarValue(int i)
        {
            this.ProgressBarValue = i;
        }


        /// <summary>
        /// Paths that are neither an existing file nor an existing directory add nothing to the
        /// total. The heading text is chosen by Mode, and anything other than Copy gets the second
        /// message.
        /// </summary>
        private void UpdateLabels()
        {
            this.GetRelevantFilesToProcess();

            // Add all sub directories and subfiles
            foreach (string path in strsource)
            {
                // Check for directory, and add the size of all of the files within it
                if (File.Exists(path))
                {
                    this.totalBytes += (new FileInfo(path).Length);
                }
                
                else if(Directory.Exists(path))
                {
                    this.totalBytes += Shared_Methods.FolderSize(path);
                }
            }

            this.Minimum = this.MinimumValue;
            this.Maximum = this.MaximumValue;
            this.Style = this.progressstyle;
            this.labelCopying.Text = (this.Mode == Mode.Copy) ? MessageResources.GetMessageText01() : MessageResources.GetMessageText02();
        }

        /// <summary>
        /// UpdateLabels runs first so that totalBytes and lstRelevantFiles are complete before the
        /// worker reads them on its own thread.
        /// </summary>
        public new void Show()
        {
            this.UpdateLabels();
            this.backgroundWorker1.RunWorkerAsync();
            base.Show();
        }

        public new void Show(IWin32Window owner)
        {
            this.UpdateLabels();
            this.backgroundWorker1.RunWorkerAsync();
            base.Show(owner);
        }

        /// <summary>
        /// The worker is started before base.ShowDialog because that call blocks until the form
        /// closes. A second call on the same form throws, since RunWorkerAsync refuses a busy
        /// worker.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            this.UpdateLabels();
            this.backgroundWorker1.RunWorkerAsync();
            return base.ShowDialog();
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            this.UpdateLabels();
            this.backgroundWorker1.RunWorkerAsync();
            return base.ShowDialog(owner);
        }
        /// <summary>
        /// DoWork copies for Copy and moves for Move; any other value makes it do nothing.
        /// </summary>
        public Mode Mode
        {
            get
            {
                return oMode;
            }
            set
            {
                oMode = value;
            }
        }
        public string[] SourceItems
        {
            get
            {
                return strsource;
            }
            set
            {
                strsource = value;
            }
        }

        public string Destination
        {
            get
            {
                return strDestination;
            }
            set
            {
                strDestination = value;
            }
        }


        /// <summary>
        /// The byte count starts at zero here. The recursive overload shares one running total
        /// through ref, so the percentage keeps rising across nested directories instead of
        /// restarting at each level.
        /// </summary>
        private void CopyDirectoryInto(string[] sourceitems, string destination)
        {
            long bytesread = 0;

            this.CopyDirectoryInto(sourceitems, destination, ref bytesread);
        }
        private void CopyDirectoryInto(string[] sourceitems, string destination, ref long bytesread)
        {


            // A null or empty item list, an empty destination or a pending cancellation returns
            // without touching the disk.
            if (sourceitems != null && sourceitems.Length != 0 &&
                !String.IsNullOrEmpty(destination) && !this.backgroundWorker1.CancellationPending)
            {
                // If the destination cannot be created, this whole level is skipped and nothing is
                // traced.
                bool destinationReady = true;


                //If the Target directory does not exist create it
                try
                {
                    // Check for the existance of the directory.  Create it if it doesn't exist
                    if (!Directory.Exists(destination))
                    {
                        // Creating the directory
                        Directory.CreateDirectory(destination);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Permissions wrong on the destination
                    destinationReady = false;
                }
                catch (ArgumentNullException)
                {
                    // Directory or the destination is null
                    destinationReady = false;
                }
                catch (PathTooLongException)
                {
                    // path is too long
                    destinationReady = false;
                }
                catch (IOException)
                {
                    // IO Exception
                    destinationReady = false;
                }

                if (destinationReady)
                {
                    // Each item has its own try, so an access failure on one item is traced and
                    // the rest continue. Other exceptions, such as an IOException from File.Copy,
                    // leave DoWork and arrive in RunWorkerCompleted as e.Error.
                    foreach (string s in sourceitems)
                    {
                        try
                        {
                            //Copy File
                            if (this.backgroundWorker1.CancellationPending)
                            {
                                // Only this level stops here. Each enclosing level reaches the
                                // same check on its next item and stops as well.
                                break;
                            }

                            // Files are tested before directories, and a path that is neither is
                            // skipped without a report.
                            if (File.Exists(s))
                            {
                                // Get a FileInfo for the file
                                FileInfo sourceFile = new FileInfo(s);

                                // Ensure the source file exists
                                if (sourceFile.Exists)
                                {
                                    // Add to the amount of bytes copied
                                    bytesread += sourceFile.Length;

                                    string location = Path.Combine(destination, sourceFile.Name); //Build file path after copy
                                    // Progress is reported before the copy and already counts this
                                    // file. The arithmetic is done in long, so 100 * bytesread
                                    // cannot overflow int; for example 500 of 2000 bytes reports
                                    // 25. Sources whose files are all empty total 0 bytes and report
                                    // 100.
                                    this.backgroundWorker1.ReportProgress((int)(this.totalBytes == 0 ? 100 : (100 * bytesread) / this.totalBytes), new StringPair(sourceFile.FullName, location));

                                    // Copy the source file to its destination, replacing a file of the
                                    // same name there. The source is never copied onto itself, which
                                    // would empty it under Mono; that throws IOException instead.
                                    File.Copy(s, location, !String.Equals(sourceFile.FullName, Path.GetFullPath(location), StringComparison.OrdinalIgnoreCase));
                                }
                            }
                                // check for directory
                            else if (Directory.Exists(s))
                            {
                                //Copy Directory

                                //Create strinfo for the current Directory
                                DirectoryInfo info = new DirectoryInfo(s);
                                // Get the array of dirs
                                List<string> items = new List<string>();
                                // Only the top level is listed, directories first, and each
                                // subdirectory is handled by the recursive call. The contents go
                                // into a folder named after the source directory, so copying
                                // C:\a\logs into D:\out produces D:\out\logs and its contents.
                                items.AddRange(Directory.GetDirectories(s, "*", SearchOption.TopDirectoryOnly));
                                items.AddRange(Directory.GetFiles(s));

                                // Add the contents of the directory
                                this.CopyDirectoryInto(items.ToArray(), Path.Combine(destination, info.Name), ref bytesread);
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {

                            // The exception text is written to Trace through a LanguageStorage
                            // message template, and the loop moves on to the next item.
                            string strMsg = string.Format(LanguageStorage.You_do_not_have_access_to_one_of_the_directories, ex.ToString());
                            Trace.TraceError(strMsg);

                        }
                        catch (System.Security.SecurityException ex)
                        {

                            string strMsg = string.Format(LanguageStorage.You_do_not_have_access_to_one_of_the_directories, ex.ToString());
                            Trace.TraceError(strMsg);

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts a shared running byte total at zero, as the copy does.
        /// </summary>
        private void MoveDirectoryInto(string[] sourceitems, string destination)
        {
            long bytesread = 0;

            this.MoveDirectoryInto(sourceitems, destination, ref bytesread);
        }
        /// <summary>
        /// The guard, destination creation and per-item error handling match the copy. The
        /// differences are the relevance filter, the replacement of existing files and the removal
        /// of emptied source directories.
        /// </summary>
        private void MoveDirectoryInto(string[] sourceitems, string destination, ref long bytesread)
        {


            if (sourceitems != null && sourceitems.Length != 0 &&
                !String.IsNullOrEmpty(destination) && !this.backgroundWorker1.CancellationPending)
            {
                bool destinationReady = true;


                //If the Target directory does not exist create it
                try
                {
                    // Check for the existance of the directory.  Create it if it doesn't exist
                    if (!Directory.Exists(destination))
                    {
                        // Creating the directory
                        Directory.CreateDirectory(destination);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Permissions wrong on the destination
                    destinationReady = false;
                }
                catch (ArgumentNullException)
                {
                    // Directory or the destination is null
                    destinationReady = false;
                }
                catch (PathTooLongException)
                {
                    // path is too long
                    destinationReady = false;
                }
                catch (IOException)
                {
                    // IO Exception
                    destinationReady = false;
                }

                if (destinationReady)
                {
                    foreach (string s in sourceitems)
                    {
                        try
                        {
                            //Copy File
                            if (this.backgroundWorker1.CancellationPending)
                            {
                                break;
                            }

                            if (File.Exists(s))
                            {
                                // Get a FileInfo for the file
                                FileInfo sourceFile = new FileInfo(s);

                                // Ensure the source file exists
                                if (sourceFile.Exists)
                                {
                                    // Add to the amount of bytes copied
                                    bytesread += sourceFile.Length;

                                    string location = Path.Combine(destination, sourceFile.Name); //Build file path after copy
                                    // The same arithmetic as the copy: for example, 1500 of 3000
                                    // bytes reports 50, and a zero total reports 100.
                                    this.backgroundWorker1.ReportProgress((int)(this.totalBytes == 0 ? 100 : (100 * bytesread) / this.totalBytes), new StringPair(sourceFile.FullName, location));

                                    // A file of the same name in the destination is replaced, unless
                                    // it is the source file itself
                                    if (File.Exists(location) && !String.Equals(sourceFile.FullName, Path.GetFullPath(location), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // File.Move throws an IOException when the target exists,
                                        // so a different file already at that name is deleted
                                        // first.
                                        File.Delete(location);
                                    }

                                    // Copy the source file to its destination
                                    File.Move(s, location);
                                }
                            }
                            // check for directory
                            else if (Directory.Exists(s))
                            {
                                //Copy Directory
                                try
                                {
                                    //Create strinfo for the current Directory
                                    DirectoryInfo info = new DirectoryInfo(s);
                                    // Get the array of dirs
                                    List<string> items = new List<string>();
                                    items.AddRange(Directory.GetDirectories(s, "*", SearchOption.TopDirectoryOnly));
                                    items.AddRange(Directory.GetFiles(s));

                                    // Only entries captured before the operation began are moved,
                                    // compared by exact, case-sensitive string equality.
                                    items = items.FindAll(IsRelevantFile);
                                    // Add the contents of the directory
                                    if (items != null && items.Count > 0)
                                    {
                                        // The destination subfolder is created inside the
                                        // recursive call, so a directory with no relevant entries
                                        // produces no folder in the destination.
                                        this.MoveDirectoryInto(items.ToArray(), Path.Combine(destination, info.Name), ref bytesread);
                                    }

                                    // delete source directory if there are no files left
                                    try
                                    {
                                        // Only files are counted. If subdirectories remain, the
                                        // non-recursive Directory.Delete throws an IOException,
                                        // which is traced, and the directory stays.
                                        string[] strfiles = Directory.GetFiles(s);
                                        if (strfiles.Length == 0)
                                        {
                                            try
                                            {
                                                Directory.Delete(s);
                                            }
                                            catch (IOException ex)
                                            {
                                                string strMsg = string.Format(LanguageStorage.Cannot_Delete_Dest_Directory, s, ex.ToString());
                                                Trace.TraceError(strMsg);
                                            }
                                            catch (UnauthorizedAccessException ex)
                                            {
                                                string strMsg = string.Format(LanguageStorage.Cannot_Delete_Dest_Directory, s, ex.ToString());
                                                Trace.TraceError(strMsg);
                                            }
                                        }
                                    }
                                    catch {}
                                }
                                catch (Exception ex)
                                {
                                    // Unlike the file branch, any failure while handling a
                                    // directory is traced, and the move goes on with the next
                                    // item.
                                    Trace.TraceError(ex.ToString());
                                }
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {

                            string strMsg = string.Format(LanguageStorage.You_do_not_have_access_to_one_of_the_directories, ex.ToString());
                            Trace.TraceError(strMsg);

                        }
                        catch (System.Security.SecurityException ex)
                        {

                            string strMsg = string.Format(LanguageStorage.You_do_not_have_access_to_one_of_the_directories, ex.ToString());
                            Trace.TraceError(strMsg);

                        }
                    }
                }
            }
        }


        /// <summary>
        /// BackgroundWorker raises this on the UI thread, so the labels can be set directly. Both
        /// reporters always pass a StringPair of the full source path and the target path.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StringPair paths = e.UserState as StringPair;
            this.SetProgressBarValue(e.ProgressPercentage);
            this.labelFromPath.Text = this.parseDisplayText(paths.GetFirst());
            this.labelToPath.Text = this.parseDisplayText(paths.GetSecond());
        }

        /// <summary>
        /// Closes the form whether the work finished, was cancelled or threw. When it threw, the
        /// error is shown first.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // labelCopying holds the copy or move heading, which serves as the error context.
            if (e.Error != null)
            {
                ErrorHandlerHelper.ErrorBox(this.labelCopying.Text, e.Error, this);
            }
            this.Close();
        }

        /// <summary>
        /// Shortens a path for the narrow labels. For C:\a\b\c\d\e\f.txt the loop climbs from e
        /// through d, c and b to a, whose parent is the root, giving icount 4, so the result is
        /// C:\...\e\f.txt. C:\a\b\f.txt climbs once, and the path is returned unchanged unless it
        /// exceeds 100 characters. A file directly in a root has a directory with no parent, so the
        /// loop does not run.
        /// </summary>
        private string parseDisplayText(string strdisplay)
        {
            string strResults = strdisplay;

            // Create a file info for the string
            FileInfo finfo = new FileInfo(strdisplay);
            
            // Get the directory of the copied/moved File
            DirectoryInfo dinfo = finfo.Directory;

            // Break the path into root directory and substring directory segments
            int icount = 0;
            while (dinfo.Parent != null && dinfo.Parent.Name != dinfo.Root.Name)
            {
                dinfo = dinfo.Parent;
                icount++;
            }

            // If there are more than one segments, and the length of the path is too long, shorten it
            if (icount > 3 || finfo.FullName.Length > 100)
            {
                strResults = Path.Combine(dinfo.Root.Name, "...");
                strResults = Path.Combine(strResults, finfo.Directory.Name);
                strResults = Path.Combine(strResults, finfo.Name);
            }

            // return the string
            return strResults;

        }

        /// <summary>
        /// Called by UpdateLabels on every Show call, before the worker starts. Its results are
        /// used only by MoveDirectoryInto.
        /// </summary>
        private void GetRelevantFilesToProcess()
        {
            foreach (string path in strsource)
            {
                // Check for directory, and add the size of all of the files within it
                if (File.Exists(path))
                {
                    this.lstRelevantFiles.Add(path);
                }

                else if (Directory.Exists(path))
                {
                    // Entries are built from the source paths as given, so IsRelevantFile only matches
                    // entries whose paths are formed the same way.
                    this.lstRelevantFiles.AddRange(Directory.GetDirectories(path, "*", SearchOption.AllDirectories));
                    this.lstRelevantFiles.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
                }
            }
        }

        private bool IsRelevantFile(string s)
        {
            // A linear search, repeated for every entry of each directory being moved.
            return this.lstRelevantFiles.Contains(s);
        }

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The DoWork lambda reads Mode, strsource and strDestination on the worker thread, so they
        /// must not change after a Show call. Progress reporting and cancellation are switched on
        /// because ReportProgress and CancelAsync throw InvalidOperationException otherwise. The
        /// Cancel event of the base form is wired to DirectoryCopier_Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorker1 = new BackgroundWorker();
            this.labelCopying = new Label();
            this.labelFrom = new Label();
            this.labelTo = new Label();
            this.labelFromPath = new Label();
            this.labelToPath = new Label();
            this.SuspendLayout();

            //
            // backgroundWorker1
            //
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += (sender, e) =>
            {
                if (this.Mode == Mode.Copy)
                {
                    this.CopyDirectoryInto(strsource, strDestination);
                }
                else if (this.Mode == Mode.Move)
                {
                    this.MoveDirectoryInto(strsource, strDestination);
                }
            };
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);

            //
            // labelCopying
            //
            this.labelCopying.AutoSize = true;
            this.labelCopying.Location = new Point(9, 9);
            this.labelCopying.Name = "labelCopying";
            this.labelCopying.Size = new Size(37, 13);
            this.labelCopying.TabIndex = 2;
            this.labelCopying.Text = "Copying/Movjng...";

            //
            // labelfrom
            //
            this.labelFrom.AutoSize = true;
            this.labelFrom.Location = new Point(9, 33);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new Size(33, 13);
            this.labelFrom.TabIndex = 3;
            this.labelFrom.Text = "From:";

            //
            // labelTo
            //
            this.labelTo.AutoSize = true;
            this.labelTo.Location = new Point(9, 56);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new Size(23, 13);
            this.labelTo.TabIndex = 4;
            this.labelTo.Text = "To:";

            //
            // labelFromPath
            //
            this.labelFromPath.Location = new Point(48, 33);
            this.labelFromPath.Name = "labelFromPath";
            this.labelFromPath.Size = new Size(256, 15);
            this.labelFromPath.TabIndex = 5;
            this.labelFromPath.Text = " ";

            //
            // labelToPath
            //
            this.labelToPath.Location = new Point(48, 56);
            this.labelToPath.Name = "labelToPath";
            this.labelToPath.Size = new Size(256, 15);
            this.labelToPath.TabIndex = 6;
            this.labelToPath.Text = " ";

            //
            // DirectoryCopier Form
            //
            this.ClientSize = new Size(316, 137);
            this.Controls.Add(this.labelFromPath);
            this.Controls.Add(this.labelCopying);
            this.Controls.Add(this.labelFrom);
            this.Controls.Add(this.labelTo);
            this.Controls.Add(this.labelToPath);
            this.Name = "Directory Cpier";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Cancel += new CancelEventHandler(this.DirectoryCopier_Cancel);
            this.Controls.SetChildIndex(this.labelToPath, 0);
            this.Controls.SetChildIndex(this.labelTo, 0);
            this.Controls.SetChildIndex(this.labelFrom, 0);
            this.Controls.SetChildIndex(this.labelCopying, 0);
            this.Controls.SetChildIndex(this.labelFromPath, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
