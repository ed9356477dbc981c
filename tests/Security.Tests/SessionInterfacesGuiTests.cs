/*
 * Drives Windows Forms parts of the session library on one background STA thread, and every test
 * body goes through Sta, which queues the body there and fails the test if the body threw. The
 * directory copier tests install a queueing synchronization context whose callbacks a form timer
 * runs on the GUI thread. A second timer closes and records any error box the library shows. A
 * loop then waits until the window closes and reads its progress bar. The control tests flip
 * checkboxes by name, then check which fields are enabled and what the settings objects read back.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using sessioninterfaces;
using sessioninterfaces.Controls;
using sessioninterfaces.Forms;
using Xunit;
using WTimer = System.Windows.Forms.Timer;

namespace Security.Tests;

// Run under xvfb-run.
[Collection("GUI")]
public class SessionInterfacesGuiTests
{
    // Mono posts WindowsFormsSynchronizationContext callbacks to the first thread that used it:
    // the copier's worker posts here instead, and the test thread runs it.
    private sealed class Pump : SynchronizationContext
    {
        /// <summary>
        /// A concurrent queue, because the copier's worker enqueues while the GUI thread dequeues.
        /// </summary>
        private readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        /// <summary>
        /// Post only queues the callback; it runs when Drain is called from the drain timer.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) { work.Enqueue(() => d(state)); }
        /// <summary>
        /// Callbacks posted during the loop run in the same call, and the loop stops once the queue
        /// is empty.
        /// </summary>
        public void Drain() { while (work.TryDequeue(out var a)) a(); }
    }

    // One STA thread runs every GUI test: Mono's Windows Forms keep state tied to the first thread.
    private static readonly BlockingCollection<Action> gui = StartGuiThread();

    /// <summary>
    /// The thread consumes the queue forever; IsBackground lets the test process exit with it still
    /// waiting.
    /// </summary>
    private static BlockingCollection<Action> StartGuiThread()
    {
        var queue = new BlockingCollection<Action>();
        var t = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        // The apartment state has to be set before Start.
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        return queue;
    }

    /// <summary>
    /// Blocks the calling test thread until the action has run on the GUI thread. The exception is
    /// caught there so that the single GUI thread survives for later tests, and it is reported by
    /// Assert.Null on the caller.
    /// </summary>
    private static void Sta(Action action)
    {
        Exception error = null;
        using var done = new ManualResetEventSlim();
        // done is set in finally, so Wait returns even when the action throws.
        gui.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
        done.Wait();
        Assert.Null(error);
    }

    /// <summary>
    /// Searches all descendants; Single throws if the name is missing or appears twice.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();
    /// <summary>
    /// True only if every named control is enabled.
    /// </summary>
    private static bool On(Control parent, params string[] names) => names.All(n => Find<Control>(parent, n).Enabled);

    // Runs the copier until its window closes by itself: whether it showed the library's error box, and the bar's value.
    private static (bool, int) Run(Mode mode, bool modal, string[] sources, string dst)
    {
        bool closed = false, error = false;
        int ticks = 0, value = 0;
        Sta(() =>
        {
            var copier = new DirectoryCopier { Mode = mode, SourceItems = sources, Destination = dst };
            copier.FormClosed += (s, e) => closed = true;
            var pump = new Pump();
            var previous = SynchronizationContext.Current;
            // The pump is made current before the copier is shown, so callbacks from its worker
            // land in the pump and not in a context bound to another thread.
            SynchronizationContext.SetSynchronizationContext(pump);
            var drain = new WTimer { Interval = 20, Enabled = true };
            // After 1000 ticks of 20 ms the test closes the window itself, and the assertion after
            // the loop then fails.
            drain.Tick += (s, e) => { pump.Drain(); if (++ticks > 1000) copier.Close(); }; // 20 s at most
            var boxes = new WTimer { Interval = 50, Enabled = true }; // the error box stays open inside a drain tick
            boxes.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == ResourcesEx.MessageBoxCaption);
                if (box != null) { error = true; box.Close(); }
            };
            // ShowDialog runs its own message loop and returns only after the window closes; Show
            // returns at once.
            if (modal) copier.ShowDialog();
            else copier.Show();
            // In the modal case closed is already true; for Show this loop pumps messages until
            // FormClosed fires.
            while (!closed) { Application.DoEvents(); Thread.Sleep(10); }
            drain.Stop();
            boxes.Stop();
            // The previous context is restored so later tests on this shared thread do not post
            // into this pump.
            SynchronizationContext.SetSynchronizationContext(previous);
            Assert.True(ticks <= 1000, "the window did not close by itself");
            // Read after the window has closed, and the caller expects 100 for a finished run.
            value = copier.ProgressBarValue;
        });
        return (error, value);
    }

    /// <summary>
    /// Builds a source folder with a nested file, a loose file, and a destination that already
    /// holds older copies of two of them. It expects no error box, a bar at 100, fresh contents in
    /// every copy and the folder recreated as dst/src. check then decides what must remain of the
    /// source.
    /// </summary>
    private static void Copy(Mode mode, bool modal, Action<string> check)
    {
        using var dir = new SessionInterfacesTempDir();
        string src = Path.Combine(dir.Path, "src"), dst = Path.Combine(dir.Path, "dst"), top = Path.Combine(dir.Path, "top.txt");
        Directory.CreateDirectory(Path.Combine(src, "sub", "deep"));
        Directory.CreateDirectory(Path.Combine(dst, "src"));
        File.WriteAllText(Path.Combine(src, "a.txt"), "aaaa");
        File.WriteAllText(Path.Combine(src, "sub", "deep", "b.txt"), "bb");
        File.WriteAllText(top, "top");
        File.WriteAllText(Path.Combine(dst, "top.txt"), "old"); // the destination holds older copies
        File.WriteAllText(Path.Combine(dst, "src", "a.txt"), "old");
        // A file and a folder are given: the file lands directly in dst and the folder as dst/src
        // with its subtree.
        Assert.Equal((false, 100), Run(mode, modal, new[] { top, src }, dst));
        Assert.Equal("top", File.ReadAllText(Path.Combine(dst, "top.txt")));
        Assert.Equal("aaaa", File.ReadAllText(Path.Combine(dst, "src", "a.txt")));
        Assert.Equal("bb", File.ReadAllText(Path.Combine(dst, "src", "sub", "deep", "b.txt")));
        check(src);
    }

    [Fact]
    public void DirectoryCopier_CopyWithShow_KeepsTheSource() => Copy(Mode.Copy, false, src => Assert.True(File.Exists(Path.Combine(src, "sub", "deep", "b.txt"))));

    [Fact]
    public void DirectoryCopier_MoveWithShowDialog_RemovesTheSourceFolders() => Copy(Mode.Move, true, src => Assert.False(Directory.Exists(src)));

    [Fact]
    public void DirectoryCopier_CopiesEmptyFiles_IntoItsOwnFolderKeepsTheFile_FailureShowsTheErrorBox()
    {
        using var dir = new SessionInterfacesTempDir();
        string src = Path.Combine(dir.Path, "src"), a = Path.Combine(src, "a.txt");
        Directory.CreateDirectory(src);
        File.WriteAllText(a, "");
        // An empty file is still copied, and the bar still reaches 100.
        Assert.Equal((false, 100), Run(Mode.Copy, false, new[] { src }, Path.Combine(dir.Path, "dst")));
        Assert.True(File.Exists(Path.Combine(dir.Path, "dst", "src", "a.txt")));

        File.WriteAllText(a, "aaaa");
        // Copying onto itself shows the error box, yet the bar ends at 100 and the file keeps its
        // contents.
        Assert.Equal((true, 100), Run(Mode.Copy, true, new[] { src }, dir.Path)); // into its own folder: a.txt is itself
        Assert.Equal("aaaa", File.ReadAllText(a));
        // The same target in Move mode shows no error box and leaves the file in place.
        Assert.Equal((false, 100), Run(Mode.Move, false, new[] { src }, dir.Path));
        Assert.Equal("aaaa", File.ReadAllText(a));
    }

    [Fact]
    public void Controls_CredsAndSmtpSettingsInAndOut_EnablingRules()
    {
        Sta(() =>
        {
            // Setting Creds without UseCreds leaves both text boxes disabled until the checkbox is
            // checked.
            var cred = new CredentialControl { Creds = new Credentials { Login = "corp\\svc", Password = "pw" } };
            Assert.False(On(cred, "tbLogin") || On(cred, "tbPassword"));
            Find<CheckBox>(cred, "cbUseCreds").Checked = true;
            Assert.True(On(cred, "tbLogin", "tbPassword"));
            // After the checkbox is checked, the Creds getter returns the login, the password and
            // UseCreds true.
            Assert.Equal("corp\\svc pw True", string.Join(" ", cred.Creds.Login, cred.Creds.Password, cred.Creds.UseCreds));

            var smtp = new AdvancedSMTPSettingsControl { SMTPSettings = new EllaVanSMTPSettings { UseAuth = true, UseSSLImpl = true, UserName = "mailer", UserPwd = "pw" } };
            // UseAuth enables the name and password fields, while UseSSLImpl stays disabled
            // because UseSSL is off.
            Assert.True(On(smtp, "m_UserName", "m_UserPwd") && !On(smtp, "m_UseSSLImpl"));
            // Checking UseSSL enables UseSSLImpl, and unchecking UseAuth disables the name field.
            Find<CheckBox>(smtp, "m_UseSSL").Checked = true;
            Find<CheckBox>(smtp, "m_UseAuth").Checked = false;
            Assert.True(On(smtp, "m_UseSSLImpl") && !On(smtp, "m_UserName"));
            EllaVanSMTPSettings s = smtp.SMTPSettings;
            // The getter follows the checkboxes but keeps the user name and password even with
            // authentication off.
            Assert.Equal("False True True mailer pw", string.Join(" ", s.UseAuth, s.UseSSL, s.UseSSLImpl, s.UserName, s.UserPwd));
            Assert.NotEmpty(Find<EllaVanLib.Controls.HelpIcon>(smtp, "helpIcon1").ToolTipText);

            // The account name passed in appears in the default-account radio button's text.
            var wizard = new SpecifyCredentialsWizardUserControl("SYSTEM");
            Assert.Equal("Use SYSTEM", Find<RadioButton>(wizard, "radioButton_UseDefaultAccount").Text);
            Assert.False(On(wizard, "tbUserName"));
            // Clearing UseDefaultAccount enables both the name and the password boxes.
            wizard.UseDefaultAccount = false;
            Assert.True(On(wizard, "tbUserName", "tbUserPass"));
        });
    }

    [Fact]
    public void ErrorBox_ShowsContextAndMessageUnderTheLibraryCaption()
    {
        Sta(() =>
        {
            string text = null;
            // ErrorBox blocks until its box closes, so this timer, running inside the box's
            // message loop, finds and closes it.
            var timer = new WTimer { Interval = 200, Enabled = true };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == ResourcesEx.MessageBoxCaption);
                if (box == null) return;
                timer.Stop(); // the message box's text is in one of its string fields
                // Private string fields of the box are read through reflection, and the first one
                // holding the exception's message is taken.
                text = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(box) as string).FirstOrDefault(v => v != null && v.Contains("disk full"));
                box.Close();
            };
            using (var owner = new Form())
                ErrorHandlerHelper.ErrorBox("saving sessions", new IOException("disk full"), owner);
            // The shown text carries the context string as well as the exception message.
            Assert.Contains("saving sessions", text);
        });
    }

    [Fact]
    public void NMCEnterpriseAndResourcesEx_ShowTheLibrarysTexts()
    {
        // These resource strings are read without creating any form.
        Assert.Equal("Success Warning Error Session", string.Join(" ", ResourcesEx.SuccessStatus, ResourcesEx.WarningStatus, ResourcesEx.ErrorStatus, ResourcesEx.SessionLabel));
        Sta(() =>
        {
            var form = new NMCEnterprise();
            Assert.StartsWith("EllaVan Enterprise Management Console", Find<Label>(form, "label1").Text);
            form.Show();
            Application.DoEvents();
            // A form opened with Show is disposed when it closes, so IsDisposed proves that
            // button1 closed it.
            Find<Button>(form, "button1").PerformClick();
            Assert.True(form.IsDisposed);
        });
    }
}
