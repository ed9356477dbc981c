using System;
using System.IO;
using System.Linq;
using sessioninterfaces;
using Xunit;

namespace Security.Tests
{
    public class SessionInterfacesSharedMethodsTests
    {
        [Fact]
        public void ManagedObjectName_EncodesToAFileNameAndBackExactly()
        {
            Assert.Equal("corp.example", Shared_Methods.ConvertNormalToEncodedManObjName("corp.example"));
            string name = "OU=Sales/East,DC=corp\\x:<y>|\"?*%41\t";
            string encoded = Shared_Methods.ConvertNormalToEncodedManObjName(name);
            Assert.Equal("OU=Sales%2FEast,DC=corp%5Cx%3A%3Cy%3E%7C%22%3F%2A%2541%09", encoded);
            Assert.Equal(name, Shared_Methods.ConvertEncodedManObjNameToNormal(encoded));
            using (var dir = new SessionInterfacesTempDir())
            {
                File.WriteAllText(Path.Combine(dir.Path, encoded), "");
                Assert.Equal(new[] { encoded }, dir.Names());
            }
        }

        [Fact]
        public void FolderSize_CountsFilesInSubfolders()
        {
            using (var dir = new SessionInterfacesTempDir())
            {
                Directory.CreateDirectory(Path.Combine(dir.Path, "a", "b"));
                File.WriteAllBytes(Path.Combine(dir.Path, "x"), new byte[10]);
                File.WriteAllBytes(Path.Combine(dir.Path, "a", "b", "y"), new byte[32]);
                Assert.Equal(42L, Shared_Methods.FolderSize(dir.Path));
            }
        }

        [Fact]
        public void ProductCodes_AndAbsentRegistryValueIsNull()
        {
            Assert.Equal("Pen", Shared_Methods.GetProviderProductCode(eSessionProvider.espPen));
            Assert.Equal("ADCR", Shared_Methods.GetProviderProductCode(eSessionProvider.espADCR));
            Assert.Equal("EventManager", Shared_Methods.GetProviderProductCode(eSessionProvider.espEventManager));
            Assert.Null(Shared_Methods.GetProviderRegistryValue("NoSuchProduct" + Guid.NewGuid().ToString("N"), "LogonDays"));
        }

        private class TaskNames : IScheduleTasksNames
        {
            public string Id = Guid.NewGuid().ToString("N");
            public string MiddlePart { get { return "_SiTest" + Id + "_"; } }
            public string OldTaskName { get { return "Pen_SiTest" + Id; } }
            public string LongTaskNameSuffix { get { return "_Task"; } }
            public ProviderParameterStyle providerParameterStyle { get { return ProviderParameterStyle.ppsCompCollectionLog; } }
            public eSessionProvider providerEnum { get { return eSessionProvider.espPen; } }
        }

        [Fact]
        public void GetShedTaskRealName_FindsTheTargetsTask_FailsOnlyForAScheduledRunWithoutOne()
        {
            var names = new TaskNames();
            string tasks = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Tasks");
            string target = "OU=Sales/East,DC=corp", targetTask = "Pen" + names.MiddlePart + "OU=Sales%2FEast,DC=corp_Task";
            string[] files = new[] { names.OldTaskName, targetTask, "Pen" + names.MiddlePart + "other_Task" }.Select(n => Path.Combine(tasks, n + ".task")).ToArray();
            Directory.CreateDirectory(tasks);
            try
            {
                foreach (string f in files) File.WriteAllText(f, "-run");
                string job = null;
                System.Collections.Generic.List<string> list;
                Assert.True(Shared_Methods.GetShedTaskRealName(false, names, target, ref job, out list, false));
                Assert.Equal("\\" + targetTask, job);
                Assert.Equal(3, list.Count);

                job = null;
                Assert.False(Shared_Methods.GetShedTaskRealName(false, names, "OU=None", ref job, out list, false));
                Assert.Null(job);
                Assert.True(Shared_Methods.GetShedTaskRealName(true, names, "OU=None", ref job, out list, false));
                Assert.True(Shared_Methods.GetShedTaskRealName(false, names, "", ref job, out list, false));
                Assert.Null(job);
                Assert.True(Shared_Methods.GetShedTaskRealName(false, names, "OU=None", ref job, out list, true)); // falls back to the plain task
                Assert.Equal("\\" + names.OldTaskName, job);
            }
            finally
            {
                foreach (string f in files) File.Delete(f);
            }
        }

        [Fact]
        public void RemoveHTMLTags_KeepsOnlyText()
        {
            Assert.Equal("Dear Ann, expires in 3 days.", Shared_Methods.RemoveHTMLTags("<p class=\"x\">Dear <b>Ann</b>,</p><br/> expires in 3 days."));
        }
    }
}
