/*
 * Checks how command-line options fill a CTaskInfo, and how a task is stored to XML and loaded
 * back. Each parse starts from CTaskInfo.GetDefault and runs CmdLineParser.ParseParams over string
 * arguments. ParamsLine turns a parsed task back into an option line, so the round trip can be
 * checked. One test writes an Edition value under the local machine registry to switch the parser
 * to the full option set, and removes it in a finally block. The GUI collection runs these tests
 * one at a time with the dialog tests, and the base class TempDataHome supplies the dataHome
 * folder the stored-task test writes into.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PENLib;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The rules pen.exe's start rests on: the command line and the stored task.
    /// </summary>
    [Collection("GUI")]
    public class PenCmdLineTests : TempDataHome
    {

        /// <summary>
        /// Returns both the task and ParseParams' success flag, so a test can see what was set
        /// before a failure.
        /// </summary>
        private static CTaskInfo Parse(out bool ok, params string[] args)
        {
            CTaskInfo task = CTaskInfo.GetDefault();
            ok = CmdLineParser.ParseParams(args, ref task);
            return task;
        }

        /// <summary>
        /// Deriving from CmdLineParser lets the test call its GetParamsLine through a public static
        /// wrapper.
        /// </summary>
        private class ParamsLine : CmdLineParser
        {
            public static string Of(CTaskInfo task) { return GetParamsLine(task); }
        }

        [Fact]
        public void Options_SetTheTask_WithListsAndIntervals()
        {
            // Each list option has its own separator: admins split on ';', wildcards and day
            // intervals on ','. So -UsrEx=14,7,3,1 becomes the array {14, 7, 3, 1}, and a single
            // -AlertSInterval=5 becomes {5}.
            CTaskInfo task = Parse(out bool ok, "-DomainName=corp.example", "-port=587", "-Admins=a@corp.example;b@corp.example",
                "-AFelE=adm*,svc?", "-UsrEx=14,7,3,1", "-AlertSInterval=5", "-nuser=true");

            Assert.True(ok);
            Assert.Equal("corp.example", task.StrDomainName);
            Assert.Equal(587, task.SmtpPort);
            // The list fields hand out object arrays, so the expected values are object arrays
            // too.
            Assert.Equal(new object[] { "a@corp.example", "b@corp.example" }, task.LstAdminAddrs.ToArray());
            Assert.Equal(new object[] { "adm*", "svc?" }, task.LstUsersWildcards.ToArray());
            Assert.Equal(new[] { 14, 7, 3, 1 }, task.NDayExpPeriodNotify);
            Assert.Equal(new[] { 5 }, task.NSmsDayExpPeriodNotify);
            Assert.True(task.BNotifyUser);

            // Round trip: the line built from the parsed task must parse again into the same
            // domain, admin list and both interval arrays.
            CTaskInfo back = CTaskInfo.GetDefault();
            Assert.True(CmdLineParser.ParseParams(ParamsLine.Of(task), ref back));
            Assert.Equal("corp.example", back.StrDomainName);
            Assert.Equal(task.LstAdminAddrs.ToArray(), back.LstAdminAddrs.ToArray());
            Assert.Equal(task.NDayExpPeriodNotify, back.NDayExpPeriodNotify);
            Assert.Equal(task.NSmsDayExpPeriodNotify, back.NSmsDayExpPeriodNotify);
        }

        [Fact]
        public void UnknownOptionOrMalformedToken_StopsTheParse()
        {
            // An option name the parser does not know makes the whole parse report failure.
            Parse(out bool ok, "-DomainName=a.example", "-nosuch=1", "-port=25");
            Assert.False(ok);
            // A token without a leading dash also fails, and parsing stops there. The domain
            // before it is kept, while -port after it is never applied, so SmtpPort stays 0.
            CTaskInfo task = Parse(out ok, "-DomainName=a.example", "oops", "-port=25");
            Assert.False(ok);
            Assert.Equal("a.example", task.StrDomainName);
            Assert.Equal(0, task.SmtpPort);
            // An option with no '=value' part is malformed.
            Parse(out ok, "-DomainName");
            Assert.False(ok);
        }

        [Fact]
        public void FullEditionOptions_AreIgnoredInTheFreeEdition()
        {
            // Without the edition value, these full-edition options still parse successfully but
            // leave the task unchanged.
            string[] args = { "-AuthS=true", "-AuthU=mailer", "-FilterOU=true" };
            CTaskInfo free = Parse(out bool ok, args);
            Assert.True(ok);
            Assert.False(free.SmtpAuth);
            Assert.Null(free.SmtpUserName);

            // Writing Edition=Full under the product's machine key makes the same arguments take
            // effect. The finally block deletes the value so later tests see the free edition
            // again.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NetWrix\Pen");
            key.SetValue("Edition", "Full");
            try
            {
                CTaskInfo full = Parse(out ok, args);
                Assert.True(full.SmtpAuth);
                Assert.Equal("mailer", full.SmtpUserName);
                Assert.True(full.BFilterByOU);
            }
            finally
            {
                key.DeleteValue("Edition");
                key.Close();
            }
        }

        [Fact]
        public void GeneratedCommandLine_ReadsTheProfileBack_AndLaterOptionsApplyOnTop()
        {
            // The task is stored in the console default path under a file named after its profile,
            // where the profile option in the generated line can find it.
            CTaskInfo saved = CTaskInfo.GetDefault();
            saved.StrDomainName = "corp.example";
            saved.Profile = "corp.example";
            saved.SmtpServer = "mail.corp.example";
            saved.NDayExpPeriodNotify = new[] { 10, 5, 2, 1 };
            saved.StoreTaskInfo(Path.Combine(EllaVanLib.HelperFunc.GetConsoleDefaultPath(), "corp.example"));

            // The generated line comes first and -port=26 after it, so the later option overrides
            // the port loaded from the profile.
            CTaskInfo task = Parse(out bool ok, CmdLineParser.GenerateCmdLine(saved), "-port=26");

            Assert.True(ok);
            Assert.Equal("mail.corp.example", task.SmtpServer);
            Assert.Equal(new[] { 10, 5, 2, 1 }, task.NDayExpPeriodNotify);
            Assert.Equal(26, task.SmtpPort);
        }

        [Fact]
        public void StoredTask_KeepsPasswordsOnlyEncoded_AndAMissingFileGivesTheDefaults()
        {
            string file = Path.Combine(dataHome, "task.xml");
            CTaskInfo task = CTaskInfo.GetDefault();
            task.SmtpPass = "S3cret-smtp";
            task.Credentials.Password = "S3cret-ad";
            task.LstOUs.Add("OU=Sales,DC=corp,DC=example");
            task.StoreTaskInfo(file);

            string xml = File.ReadAllText(file);
            // Neither plain password may appear anywhere in the written XML, yet loading gives
            // both back in full.
            Assert.DoesNotContain("S3cret", xml);
            CTaskInfo loaded = CTaskInfo.LoadTaskInfo(file);
            Assert.Equal("S3cret-smtp", loaded.SmtpPass);
            Assert.Equal("S3cret-ad", loaded.Credentials.Password);
            Assert.Equal(task.LstOUs.ToArray(), loaded.LstOUs.ToArray());

            // Loading a file that does not exist yields default values; SmtpUserFrom is compared
            // as one sample default field.
            Assert.Equal(CTaskInfo.GetDefault().SmtpUserFrom, CTaskInfo.LoadTaskInfo(Path.Combine(dataHome, "none.xml")).SmtpUserFrom);
        }
    }
}
