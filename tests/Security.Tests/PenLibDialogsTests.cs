/*
 * Drives the library's Windows Forms dialogs under a real message loop. It checks what they leave
 * behind: files, list contents, trace output and the message boxes they show. While ShowDialog
 * blocks, Drive runs a queue of steps from a 50 ms timer. Each step finds the top form through Top
 * and acts only once the expected window is visible. Click posts button clicks, so a dialog a
 * click opens runs after the tick returns. Each test instance has its own temporary folder and a
 * trace listener writing into a StringWriter, added in the constructor and removed in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EllaVanLib.DirectoryObjectPicker;
using PENLib;
using PENLib.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, because they share Application.OpenForms and the
    /// global trace listeners.
    /// </summary>
    [CollectionDefinition("GUI", DisableParallelization = true)]
    public class PenLibDialogsGuiCollection { }

    [Collection("GUI")]
    public class PenLibDialogsTests : IDisposable
    {
        /// <summary>
        /// A new folder for every test, since xUnit creates a new class instance per test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pld_" + Guid.NewGuid().ToString("N"));
        readonly StringWriter trace = new StringWriter();
        readonly TextWriterTraceListener listener;

        public PenLibDialogsTests()
        {
            Directory.CreateDirectory(dir);
            listener = new TextWriterTraceListener(trace);
            // Trace.Listeners is global, so the listener must be removed in Dispose. Otherwise
            // later tests would keep writing into this StringWriter.
            Trace.Listeners.Add(listener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
            // The recursive delete also removes any files the dialogs wrote into the folder.
            Directory.Delete(dir, true);
        }

        // Runs the steps one after another from a timer while a modal dialog runs; a step returns
        // false until the window it waits for is there.
        static void Drive(params Func<bool>[] steps)
        {
            // Timer ticks are dispatched on the UI thread by whichever modal loop is running, so
            // steps can touch controls directly.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            int next = 0, ticks = 0;
            timer.Tick += delegate
            {
                // After 400 ticks, about 20 seconds at 50 ms, every open form is closed newest
                // first. A stuck ShowDialog then returns and the test fails on its assertions
                // instead of hanging.
                if (++ticks > 400) { timer.Stop(); foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close(); return; }
                // A step that returns false is retried on the next tick; the queue advances only
                // on true.
                if (steps[next]()) next++;
                if (next == steps.Length) timer.Stop();
            };
            timer.Start();
        }

        /// <summary>
        /// The last entry in OpenForms is taken to be the window on top.
        /// </summary>
        static Form Top() { return Application.OpenForms.Cast<Form>().LastOrDefault(); }

        /// <summary>
        /// Searches all descendants and gives null when no control has that name.
        /// </summary>
        static T Find<T>(Control root, string name) where T : Control { return (T)root.Controls.Find(name, true).FirstOrDefault(); }

        // Posted, so that a dialog the click opens runs its loop after the timer's tick has ended.
        static void Click(Control root, string name) { var b = Find<Button>(root, name); b.BeginInvoke((Action)b.PerformClick); }

        /// <summary>
        /// Runs act only when the top form is a visible T; otherwise it returns false so Drive
        /// tries again.
        /// </summary>
        static bool Acts<T>(Action<T> act) where T : Form
        {
            var f = Top() as T;
            if (f == null || !f.Visible) return false;
            act(f);
            return true;
        }

        // Closes the message box that is open and gives its caption.
        static bool CloseMessageBox(List<string> captions)
        {
            var f = Top();
            // Message boxes are recognised by a runtime type name containing MessageBox.
            if (f == null || !f.GetType().Name.Contains("MessageBox")) return false;
            captions.Add(f.Text);
            f.Close();
            return true;
        }

        [Fact]
        public void TemplateEditor_OpensSavesCancelsAndTestStopsAtHiddenString()
        {
            // The first editor opens a file that does not exist yet and shows empty text.
            string path = Path.Combine(dir, "user.htm");
            using (var ed = new PenTemplateEditor(new CTaskInfo(), path))
                Assert.Equal("", Find<TextBox>(ed, "txtTemplateText").Text);

            File.WriteAllText(path, "Hello #USER#");
            using (var ed = new PenTemplateEditor(new CTaskInfo(), path))
            {
                var box = Find<TextBox>(ed, "txtTemplateText");
                Assert.Equal("Hello #USER#", box.Text);
                // Edit, then Cancel: the file must keep its old text.
                Drive(() => Acts<PenTemplateEditor>(f => { box.Text = "changed"; Click(f, "btnCancel"); }));
                Assert.Equal(DialogResult.Cancel, ed.ShowDialog());
                Assert.Equal("Hello #USER#", File.ReadAllText(path));
            }

            var captions = new List<string>();
            using (var ed = new PenTemplateEditor(new CTaskInfo(), path))
            {
                var box = Find<TextBox>(ed, "txtTemplateText");
                bool tmpWhileAsked = false;
                // Sequence: edit and press Test, cancel the options dialog, press Test again,
                // confirm with the web option off, close the error box that follows, then press
                // OK.
                Drive(() => Acts<PenTemplateEditor>(f => { box.Text = "Edited"; Click(f, "btnTest"); }),
                      // Cancel in the options dialog ends the test quietly.
                      () => Acts<TemplateEditorTestOptionsForm>(o => { tmpWhileAsked = File.Exists(path + ".tmp"); o.tbAccName.Text = "jdoe"; Click(o, "btnCancel"); }),
                      () => Acts<PenTemplateEditor>(f => Click(f, "btnTest")),
                      () => Acts<TemplateEditorTestOptionsForm>(o => { o.tbAccName.Text = "jdoe"; o.cbWeb.Checked = false; Click(o, "btnOk"); }),
                      () => CloseMessageBox(captions),
                      () => Acts<PenTemplateEditor>(f => Click(f, "btnOk")));
                Assert.Equal(DialogResult.OK, ed.ShowDialog());
                // While the options dialog was open, the edited text had been written to path.tmp.
                Assert.True(tmpWhileAsked);
            }
            // The only message box was the one from the second test run, captioned with the
            // editor's title.
            Assert.Equal(new[] { "Pen Template Editor" }, captions);
            // The trace shows that run failed inside StringDecoder.DecodeString.
            Assert.Contains("OnBtnTest_Click error", trace.ToString());
            Assert.Contains("StringDecoder.DecodeString", trace.ToString());
            // OK saved the edited text into the template, and the .tmp file is gone afterwards.
            Assert.Equal("Edited", File.ReadAllText(path));
            Assert.False(File.Exists(path + ".tmp"));

            // Save into a folder that is not there shows the error and the editor stays open; a
            // template that cannot be read is shown as an error and Save cannot empty it.
            var errors = new List<string>();
            // The gone folder does not exist, so OK fails to save and shows an error box.
            using (var ed = new PenTemplateEditor(new CTaskInfo(), Path.Combine(dir, "gone", "user.htm")))
            {
                Drive(() => Acts<PenTemplateEditor>(f => Click(f, "btnOk")),
                      () => CloseMessageBox(errors),
                      () => Acts<PenTemplateEditor>(f => Click(f, "btnCancel")));
                Assert.Equal(DialogResult.Cancel, ed.ShowDialog());
            }
            PenTemplateEditor unread;
            // Holding the file open with FileShare.None makes the editor's read fail, so its
            // constructor shows an error box. Drive is started first so that box gets closed.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Drive(() => CloseMessageBox(errors));
                unread = new PenTemplateEditor(new CTaskInfo(), path);
            }
            using (unread)
            {
                // Both clicks are posted on one tick, OK first and then Cancel, so ShowDialog
                // returns Cancel.
                Drive(() => Acts<PenTemplateEditor>(f => { Click(f, "btnOk"); Click(f, "btnCancel"); }));
                Assert.Equal(DialogResult.Cancel, unread.ShowDialog());
            }
            Assert.Equal("Edited", File.ReadAllText(path));
            // Two errors in order: the failed save into the missing folder, then the failed read.
            Assert.Equal(new[] { "Pen Template Editor", "Pen Template Editor" }, errors);
        }

        [Fact]
        public void OUSelection_ListsDeletesAddsAndReturnsTheList()
        {
            // The empty entry is left out of the list view, so three entries give two items.
            var items = new ArrayList { "DOM\\a", "", "DOM\\b" };
            using (var dlg = new OUSelection(items, "Prod", SelectionDialogType.Users, "Title", "Pick users"))
            {
                var lv = Find<ListView>(dlg, "listView1");
                Assert.Equal(new[] { "DOM\\a", "DOM\\b" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(SelectionDialogType.Users.getSelectionDialogTypeTitle(), lv.Columns[0].Text);
                bool pickerOpened = false;
                // Delete removes the selected DOM\a, then Add opens the picker. The picker step
                // waits until some form other than dlg is on top.
                Drive(() => Acts<OUSelection>(f => { lv.Items[0].Selected = true; Click(f, "buttonDelete"); Click(f, "buttonAdd"); }),
                      // The picker's object is looked up in the directory, which is not there:
                      // nothing is added and the error is shown.
                      () => Top() != dlg && Acts<Form>(p => { pickerOpened = true; Find<TextBox>(p, "textPath").Text = "LDAP://127.0.0.1:1/CN=x"; Click(p, "buttonOK"); }),
                      () => CloseMessageBox(new List<string>()),
                      () => Acts<OUSelection>(f => Click(f, "buttonOK")));
                // OK writes the list view back into the caller's ArrayList, so it ends with only
                // DOM\b; the empty entry is gone too.
                Assert.Equal(DialogResult.OK, dlg.ShowDialog());
                Assert.True(pickerOpened);
            }
            Assert.Equal(new[] { "DOM\\b" }, items.Cast<string>());
            // The failed lookup is traced from AddButton_Click.
            Assert.Contains("AddButton_Click", trace.ToString());
        }

        /// <summary>
        /// All descendants of a control, depth first, without the control itself.
        /// </summary>
        static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }

        [Fact]
        public void OUSelection_ContainerAndComputerAddStopAtHiddenStrings_ImportReadsTheFile()
        {
            // For both types, Add stops at an error box before any SelectOUChild opens, and only
            // the Computers type shows Import.
            foreach (var type in new[] { SelectionDialogType.OneDomain, SelectionDialogType.Computers })
            {
                using (var dlg = new OUSelection(new ArrayList(), "Prod", type, "Title", "Text"))
                {
                    bool childOpened = false, import = false;
                    // childOpened is sampled while the error box is up and must stay false.
                    Drive(() => Acts<OUSelection>(f => { import = Find<Button>(f, "btnImport").Visible; Click(f, "buttonAdd"); }),
                          () => { childOpened |= Application.OpenForms.OfType<SelectOUChild>().Any(); return CloseMessageBox(new List<string>()); },
                          () => Acts<OUSelection>(f => Click(f, "buttonOK")));
                    dlg.ShowDialog();
                    Assert.False(childOpened);
                    Assert.Equal(type == SelectionDialogType.Computers, import);
                }
            }
            // One AddButton_Click error for each of the two dialog types.
            Assert.Equal(2, Regex(trace.ToString(), "AddButton_Click: Error"));

            string names = Path.Combine(dir, "computers.txt");
            // Two computer names, one per line, for Import to read.
            File.WriteAllText(names, "PC01" + Environment.NewLine + "PC02");
            // Mono's file dialog falls back to the Desktop folder, and stops at a message box where there is none.
            string oldDesktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
            using (var dlg = new OUSelection(new ArrayList(), "Prod", SelectionDialogType.Computers, "Title", "Text"))
            {
                // The middle step waits for a form other than the selection dialog. The type test
                // skips derived ComboBox classes, and the last plain one in control order is taken
                // as the file name box.
                Drive(() => Acts<OUSelection>(f => Click(f, "btnImport")),
                      // Mono's file dialog: the file name box and Open.
                      () => { var f = Top(); if (f is OUSelection) return false; All(f).OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = names; All(f).OfType<Button>().First(b => b.Text == "Open").PerformClick(); return true; },
                      () => Acts<OUSelection>(f => Click(f, "buttonOK")));
                dlg.ShowDialog();
                // The lookup fails, so no name reaches the list.
                Assert.Equal(0, Find<ListView>(dlg, "listView1").Items.Count);
            }
            // Restores the desktop variable so other tests see the original folder.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", oldDesktop);
            // The names are read and looked up in the directory, which is not there.
            Assert.Contains("GetSIDsFromText", trace.ToString());
        }

        /// <summary>
        /// what is a regular expression pattern, not literal text.
        /// </summary>
        static int Regex(string s, string what) { return System.Text.RegularExpressions.Regex.Matches(s, what).Count; }

        [Fact]
        public void SelectOUChild_ComputersModeAddsTypedNamesAndStaysOpen()
        {
            var lv = new ListView();
            // In SelectionDialogType.computers mode, the browse button is hidden and OK adds the
            // typed name to lv instead of closing.
            using (var dlg = new SelectOUChild(lv, true, "", "Computer name:", "Add computer", SelectionDialogType.computers, "Prod"))
            {
                bool browse = true, stayed = false;
                Drive(() => Acts<SelectOUChild>(f => { browse = Find<Button>(f, "btBrowse").Visible; Find<TextBox>(f, "txtBoxPath").Text = "PC01"; Click(f, "btn_Ok"); }),
                      () => lv.Items.Count > 0 && Acts<SelectOUChild>(f => { stayed = true; Click(f, "btn_Cancel"); }));
                Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
                Assert.False(browse);
                Assert.True(stayed);
            }
            Assert.Equal(new[] { "PC01" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void NumericTextBox_ReplacesOutOfRangeValueByTheBoundOnLeaving()
        {
            using (var form = new Form())
            {
                // Values are checked when focus leaves the box: 15, above MaxValue 10, becomes 10;
                // 1, below MinValue 2, becomes 2; 7 stays 7.
                var box = new CNumericTextBox { MinValue = 2, MaxValue = 10 };
                var other = new TextBox();
                form.Controls.Add(box);
                form.Controls.Add(other);
                form.Show();
                foreach (var pair in new[] { new[] { "15", "10" }, new[] { "1", "2" }, new[] { "7", "7" } })
                {
                    box.Focus();
                    box.Text = pair[0];
                    other.Focus();
                    // DoEvents delivers the focus-change messages before the check.
                    Application.DoEvents();
                    Assert.Equal(pair[1], box.Text);
                }
            }
        }

        /// <summary>
        /// Writes one user whose values hold a comma, quotes and a line break, under a culture with
        /// the given list and decimal separators. It restores the thread culture afterwards and
        /// returns what GetReport gives.
        /// </summary>
        static string WriteCsv(string path, string list, string dec)
        {
            var old = Thread.CurrentThread.CurrentCulture;
            var c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            c.TextInfo.ListSeparator = list;
            c.NumberFormat.NumberDecimalSeparator = dec;
            Thread.CurrentThread.CurrentCulture = c;
            try
            {
                var user = new SUserInfo();
                user.CustomProperties["cn"] = "Doe, John";
                user.CustomProperties["description"] = "says \"hi\"" + Environment.NewLine + "twice";
                user.CustomParentProperties["ou"] = "Sales";
                // Column keys map properties to headers. Description still finds the stored
                // description property, and the CPARENTPROP_STARTSWITH prefix picks the parent
                // property ou.
                var columns = new Dictionary<string, string> { { "cn", "Name" }, { "Description", "Note" }, { SUserInfo.CPARENTPROP_STARTSWITH + "ou", "OU" } };
                using (var file = new CsvFile(path))
                {
                    var builder = new CSVReportBuilder(file);
                    ReportDirector.Construct(builder, new ArrayList { user }, columns);
                    return builder.GetReport();
                }
            }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void CsvReport_QuotesValuesAndKeepsDelimiterApartFromDecimalSeparator()
        {
            string path = Path.Combine(dir, "report.csv");
            File.WriteAllText(path, "old rows");
            // The existing file is replaced, a note containing "already exists" is traced, and
            // GetReport returns the path.
            Assert.Equal(path, WriteCsv(path, ",", "."));
            string nl = Environment.NewLine;
            // With a comma delimiter, values holding the delimiter, quotes or a line break are
            // quoted and inner quotes doubled; Sales needs no quotes.
            Assert.Equal("Name,Note,OU" + nl + "\"Doe, John\",\"says \"\"hi\"\"" + nl + "twice\",Sales" + nl, File.ReadAllText(path));
            Assert.Contains("already exists", trace.ToString());

            // When the list separator equals the decimal separator, the delimiter becomes a
            // semicolon, and Doe, John no longer needs quotes.
            WriteCsv(path, ",", ",");
            Assert.StartsWith("Name;Note;OU" + nl + "Doe, John;", File.ReadAllText(path));
        }

        [Fact]
        public void CredentialControl_CredsInAndOut_FieldsFollowTheBox()
        {
            using (var cc = new PENLib.CredentialControl())
            {
                // With UseCreds false, both text boxes start disabled.
                cc.Creds = new Credentials { Login = "dom\\admin", Password = "p@ss", UseCreds = false };
                var login = Find<TextBox>(cc, "m_TxtLogin");
                Assert.False(login.Enabled || Find<TextBox>(cc, "m_TxtPassword").Enabled);
                // Ticking the box enables both fields, and reading Creds back reflects the tick
                // together with the original login and password.
                Find<CheckBox>(cc, "m_ChkUseCreds").Checked = true;
                Assert.True(login.Enabled && Find<TextBox>(cc, "m_TxtPassword").Enabled);
                var back = cc.Creds;
                Assert.Equal(new object[] { "dom\\admin", "p@ss", true }, new object[] { back.Login, back.Password, back.UseCreds });
            }
        }
    }
}
