using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using sessioninterfaces;
using sessioninterfaces.Controls;
using sessioninterfaces.Forms;
using Xunit;

namespace Security.Tests
{
    // Windows Forms under Mono: run with xvfb-run; each test drives its windows on its own STA thread.
    [Collection("GUI")]
    public class SessionInterfacesGuiTests
    {
        private static void Sta(Action action)
        {
            Exception error = null;
            var t = new Thread(() =>
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    action();
                }
                catch (Exception e) { error = e; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (error != null) throw new Exception("GUI thread failed", error);
        }

        // Mono posts WindowsFormsSynchronizationContext callbacks to the first thread that used it, so the
        // copier's worker reports to this context instead, and the test runs what it posts on its own thread.
        private sealed class PumpContext : SynchronizationContext
        {
            private readonly System.Collections.Concurrent.ConcurrentQueue<Action> work = new System.Collections.Concurrent.ConcurrentQueue<Action>();
            public override void Post(SendOrPostCallback d, object state) { work.Enqueue(() => d(state)); }
            public void Drain() { Action a; while (work.TryDequeue(out a)) a(); }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static string MakeSource(string root)
        {
            string src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub", "deep"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "aaaa");
            File.WriteAllText(Path.Combine(src, "sub", "deep", "b.txt"), "bb");
            File.WriteAllText(Path.Combine(root, "single.txt"), "s");
            return src;
        }

        [Fact]
        public void DirectoryCopier_CopyWithShow_CopiesEverythingAndCloses()
        {
            using (var dir = new SessionInterfacesTempDir())
            {
                string src = MakeSource(dir.Path), dst = Path.Combine(dir.Path, "dst");
                Sta(() =>
                {
                    var copier = new DirectoryCopier { Mode = Mode.Copy, SourceItems = new[] { src, Path.Combine(dir.Path, "single.txt") }, Destination = dst };
                    bool closed = false;
                    copier.FormClosed += (s, e) => closed = true;
                    var pump = new PumpContext();
                    SynchronizationContext.SetSynchronizationContext(pump);
                    copier.Show();
                    var sw = Stopwatch.StartNew();
                    while (!closed && sw.Elapsed.TotalSeconds < 20) { Application.DoEvents(); pump.Drain(); Thread.Sleep(10); }
                    Assert.True(closed);
                    Assert.Equal(100, copier.ProgressBarValue);
                });
                Assert.Equal("aaaa", File.ReadAllText(Path.Combine(dst, "src", "a.txt")));
                Assert.Equal("bb", File.ReadAllText(Path.Combine(dst, "src", "sub", "deep", "b.txt")));
                Assert.Equal("s", File.ReadAllText(Path.Combine(dst, "single.txt")));
                Assert.True(File.Exists(Path.Combine(src, "sub", "deep", "b.txt")));
            }
        }

        [Fact]
        public void DirectoryCopier_MoveWithShowDialog_MovesAndRemovesTheSourceFolders()
        {
            using (var dir = new SessionInterfacesTempDir())
            {
                string src = MakeSource(dir.Path), dst = Path.Combine(dir.Path, "dst");
                Sta(() =>
                {
                    var copier = new DirectoryCopier { Mode = Mode.Move, SourceItems = new[] { src }, Destination = dst };
                    var pump = new PumpContext();
                    SynchronizationContext.SetSynchronizationContext(pump);
                    var drain = new System.Windows.Forms.Timer { Interval = 20 };
                    drain.Tick += (s, e) => pump.Drain();
                    drain.Start();
                    var guard = new System.Windows.Forms.Timer { Interval = 20000 };
                    guard.Tick += (s, e) => { guard.Stop(); copier.Close(); }; // only if it never closes itself
                    guard.Start();
                    copier.ShowDialog();
                    Assert.True(guard.Enabled, "the window did not close by itself");
                    guard.Stop();
                    drain.Stop();
                });
                Assert.Equal("bb", File.ReadAllText(Path.Combine(dst, "src", "sub", "deep", "b.txt")));
                Assert.Equal("aaaa", File.ReadAllText(Path.Combine(dst, "src", "a.txt")));
                Assert.False(Directory.Exists(src));
            }
        }

        [Fact]
        public void CredentialControl_CredsInAndOut_FieldsFollowTheBox()
        {
            Sta(() =>
            {
                var control = new CredentialControl();
                control.Creds = new Credentials { Login = "corp\\svc", Password = "pw", UseCreds = false };
                var login = Find<TextBox>(control, "tbLogin");
                Assert.False(login.Enabled || Find<TextBox>(control, "tbPassword").Enabled);
                Find<CheckBox>(control, "cbUseCreds").Checked = true;
                Assert.True(login.Enabled && Find<TextBox>(control, "tbPassword").Enabled);
                Credentials creds = control.Creds;
                Assert.Equal(new object[] { "corp\\svc", "pw", true }, new object[] { creds.Login, creds.Password, creds.UseCreds });
            });
        }

        [Fact]
        public void AdvancedSMTPSettingsControl_SettingsInAndOut_EnablingRules()
        {
            Sta(() =>
            {
                var control = new AdvancedSMTPSettingsControl();
                control.SMTPSettings = new EllaVanSMTPSettings { UseAuth = true, UseSSL = false, UseSSLImpl = true, UserName = "mailer", UserPwd = "pw" };
                Assert.True(Find<MaskedTextBox>(control, "m_UserName").Enabled && Find<MaskedTextBox>(control, "m_UserPwd").Enabled);
                var sslImpl = Find<CheckBox>(control, "m_UseSSLImpl");
                Assert.False(sslImpl.Enabled);
                Find<CheckBox>(control, "m_UseSSL").Checked = true;
                Assert.True(sslImpl.Enabled);
                Find<CheckBox>(control, "m_UseAuth").Checked = false;
                Assert.False(Find<MaskedTextBox>(control, "m_UserName").Enabled);
                EllaVanSMTPSettings s = control.SMTPSettings;
                Assert.Equal(new object[] { false, true, true, "mailer", "pw" }, new object[] { s.UseAuth, s.UseSSL, s.UseSSLImpl, s.UserName, s.UserPwd });
                Assert.False(string.IsNullOrEmpty(Find<EllaVanLib.Controls.HelpIcon>(control, "helpIcon1").ToolTipText));
            });
        }

        [Fact]
        public void SpecifyCredentialsWizardUserControl_DefaultAccountFirst_BoxesOnlyForSpecify()
        {
            Sta(() =>
            {
                var control = new SpecifyCredentialsWizardUserControl("SYSTEM");
                var useDefault = Find<RadioButton>(control, "radioButton_UseDefaultAccount");
                Assert.Equal("Use SYSTEM", useDefault.Text);
                Assert.True(control.UseDefaultAccount);
                Assert.False(Find<TextBox>(control, "tbUserName").Enabled);
                control.UseDefaultAccount = false;
                control.UserName = "corp\\svc";
                Assert.True(Find<TextBox>(control, "tbUserName").Enabled && Find<TextBox>(control, "tbUserPass").Enabled);
                control.DefaultAccountName = "NETWORK SERVICE";
                Assert.Equal("Use NETWORK SERVICE", useDefault.Text);
                Assert.Equal("corp\\svc", control.UserName);
            });
        }

        [Fact]
        public void ErrorBox_ShowsContextAndMessageUnderTheLibraryCaption()
        {
            Sta(() =>
            {
                string seenCaption = null, seenText = null;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == ResourcesEx.MessageBoxCaption);
                    if (box == null) return;
                    timer.Stop();
                    seenCaption = box.Text;
                    seenText = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)).FirstOrDefault(v => v != null && v.Contains("disk full"));
                    box.Close();
                };
                timer.Start();
                using (var owner = new Form())
                    ErrorHandlerHelper.ErrorBox("saving sessions", new IOException("disk full"), owner);
                Assert.Equal(ResourcesEx.MessageBoxCaption, seenCaption);
                Assert.Contains("saving sessions", seenText);
            });
        }

        [Fact]
        public void NMCEnterprise_ShowsItsTextAndClosesWithTheButton()
        {
            Sta(() =>
            {
                var form = new NMCEnterprise();
                Assert.StartsWith("EllaVan Enterprise Management Console", Find<Label>(form, "label1").Text);
                bool closed = false;
                form.FormClosed += (s, e) => closed = true;
                form.Show();
                Application.DoEvents();
                Find<Button>(form, "button1").PerformClick();
                Application.DoEvents();
                Assert.True(closed);
            });
        }
    }
}
