/*
 * Tests static helpers: reversible encoding of managed object names into text safe for file names,
 * product codes, a registry lookup, HTML tag stripping, and the search for the scheduled task that
 * belongs to a target name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sessioninterfaces;
using Xunit;

namespace Security.Tests;

public class SessionInterfacesSharedMethodsTests
{
    [Fact]
    public void ManagedObjectName_EncodesToAFileNameAndBackExactly()
    {
        string name = "OU=Sales/East,DC=corp\\x:<y>|\"?*%41\t";
        string encoded = Shared_Methods.ConvertNormalToEncodedManObjName(name);
        // Each character unsafe in a file name becomes "%" plus two hex digits. "%" itself becomes
        // "%25", so the literal "%41" in the input survives decoding unchanged, and the tab is
        // encoded as well.
        Assert.Equal("OU=Sales%2FEast,DC=corp%5Cx%3A%3Cy%3E%7C%22%3F%2A%2541%09", encoded);
        Assert.Equal(name, Shared_Methods.ConvertEncodedManObjNameToNormal(encoded));
    }

    [Fact]
    public void ProductCodes_AbsentRegistryValue_HtmlTags()
    {
        Assert.Equal(new[] { "Pen", "ADCR", "EventManager" }, new[] { eSessionProvider.espPen, eSessionProvider.espADCR, eSessionProvider.espEventManager }.Select(Shared_Methods.GetProviderProductCode));
        // A product key that does not exist gives null rather than an exception.
        Assert.Null(Shared_Methods.GetProviderRegistryValue("NoSuchProduct" + Guid.NewGuid().ToString("N"), "LogonDays"));
        // Tags are dropped along with their attributes, self-closing ones too, and the text
        // between them is kept as it stands.
        Assert.Equal("Dear Ann, 3 days left.", Shared_Methods.RemoveHTMLTags("<p class=\"x\">Dear <b>Ann</b>,</p><br/> 3 days left."));
    }

    private class TaskNames : IScheduleTasksNames
    {
        /// <summary>
        /// A fresh Id makes every task name unique, so task files left by other runs cannot match.
        /// </summary>
        public string Id = Guid.NewGuid().ToString("N");
        public string MiddlePart => "_SiTest" + Id + "_";
        public string OldTaskName => "Pen_SiTest" + Id;
        public string LongTaskNameSuffix => "_Task";
        public ProviderParameterStyle providerParameterStyle => ProviderParameterStyle.ppsCompCollectionLog;
        public eSessionProvider providerEnum => eSessionProvider.espPen;
    }

    [Fact]
    public void GetShedTaskRealName_FindsTheTargetsTask_FailsOnlyForAScheduledRunWithoutOne()
    {
        // the stand-in scheduler keeps LocalApplicationData\EllaVan\Tasks\<name>.task
        var names = new TaskNames();
        string tasks = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Tasks");
        // The target's task name is product code, middle part, the target name encoded as tested
        // above ("/" becomes "%2F"), then the suffix.
        string targetTask = "Pen" + names.MiddlePart + "OU=Sales%2FEast,DC=corp_Task";
        // Three task files: the plain old-style name, the target's task, and another target's
        // task.
        string[] files = new[] { names.OldTaskName, targetTask, "Pen" + names.MiddlePart + "other_Task" }.Select(n => Path.Combine(tasks, n + ".task")).ToArray();
        Directory.CreateDirectory(tasks);
        try
        {
            foreach (string f in files) File.WriteAllText(f, "-run");
            string job = null;
            List<string> list;
            // On success job is the task name behind a leading backslash, and list holds all three
            // task files of the product.
            Assert.True(Shared_Methods.GetShedTaskRealName(false, names, "OU=Sales/East,DC=corp", ref job, out list, false));
            Assert.Equal("\\" + targetTask, job);
            Assert.Equal(3, list.Count);

            job = null;
            // No task matches "OU=None", and with the first argument false the lookup fails.
            Assert.False(Shared_Methods.GetShedTaskRealName(false, names, "OU=None", ref job, out list, false));
            // With the first argument true the same lookup succeeds, and an empty target also
            // succeeds, leaving job null.
            Assert.True(Shared_Methods.GetShedTaskRealName(true, names, "OU=None", ref job, out list, false));
            Assert.True(Shared_Methods.GetShedTaskRealName(false, names, "", ref job, out list, false));
            Assert.Null(job);
            Assert.True(Shared_Methods.GetShedTaskRealName(false, names, "OU=None", ref job, out list, true)); // plain task as fallback
            Assert.Equal("\\" + names.OldTaskName, job);
        }
        finally
        {
            // finally removes the task files even when an assertion fails; the shared Tasks folder
            // is left in place.
            foreach (string f in files) File.Delete(f);
        }
    }
}
