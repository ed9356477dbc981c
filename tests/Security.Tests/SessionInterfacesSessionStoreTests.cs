/*
 * Tests that SessionManager saves one XML file per session, named from the generation time and
 * provider, and loads them back. Removals and Clear delete files on the next Save, and
 * SessionCollection raises its add and remove events. It also defines the session type and
 * temporary folder that the other session-library tests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EllaVanLib;
using sessioninterfaces;
using sessioninterfaces.Sessions;
using Xunit;
using TS = Security.Tests.SessionInterfacesTestSession;

namespace Security.Tests;

// A product's session: public and XML-serializable. SessionCollection.CopyTo is not
// implemented, so the tests read collections with foreach/OfType, never ToList.
public class SessionInterfacesTestSession : ISession
{
    public DateTime DateTimeGenerated { get; set; }
    public SessionStatus Status { get; set; }
    public eSessionProvider Provider { get; set; }
    public int Day => DateTimeGenerated.Day;

    /// <summary>
    /// Every session falls in one fixed month at 10:00, so only the day differs; provider and
    /// status default to pen and success.
    /// </summary>
    public static SessionInterfacesTestSession Make(int day, eSessionProvider p = eSessionProvider.espPen, SessionStatus s = SessionStatus.ssSuccess)
        => new SessionInterfacesTestSession { DateTimeGenerated = new DateTime(2024, 3, day, 10, 0, 0), Provider = p, Status = s };
}

public sealed class SessionInterfacesTempDir : IDisposable
{
    /// <summary>
    /// A GUID in the name gives each instance its own folder, so parallel tests never share files.
    /// </summary>
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "si_" + Guid.NewGuid().ToString("N"));
    public SessionInterfacesTempDir() { Directory.CreateDirectory(Path); }
    /// <summary>
    /// File names only, sorted so comparisons do not depend on directory order.
    /// </summary>
    public string[] Names() => Directory.GetFiles(Path).Select(System.IO.Path.GetFileName).OrderBy(n => n).ToArray();
    public void Dispose() { Directory.Delete(Path, true); }
}

public class SessionInterfacesSessionStoreTests
{
    /// <summary>
    /// The expected file name: the time formatted by AD_Utils, "_", the provider's enum name and
    /// ".xml".
    /// </summary>
    private static string File(TS s) => AD_Utils.ConstructFileName(s.DateTimeGenerated) + "_" + s.Provider + ".xml";

    [Fact]
    public void SaveWritesAFilePerSession_LoadReadsThemBack()
    {
        using var dir = new SessionInterfacesTempDir();
        var a = TS.Make(1, eSessionProvider.espPen, SessionStatus.ssWarning);
        var b = TS.Make(2, eSessionProvider.espADCR);
        var manager = new SessionManager<TS>(dir.Path);
        manager.Add(a);
        manager.Add(b);
        manager.Save();
        // a (day 1) sorts before b (day 2).
        Assert.Equal(new[] { File(a), File(b) }, dir.Names());

        System.IO.File.WriteAllText(System.IO.Path.Combine(dir.Path, "broken_file.xml"), "no xml"); // Load skips it
        var loaded = new SessionManager<TS>(dir.Path);
        loaded.Load();
        // Load gives no order the test relies on, so sessions are sorted by day before comparison.
        Assert.Equal(new[] { "1 espPen ssWarning", "2 espADCR ssSuccess" }, loaded.SessionCollection.OfType<TS>()
            .OrderBy(s => s.Day).Select(s => s.Day + " " + s.Provider + " " + s.Status));
    }

    [Fact]
    public void RemoveRemoveAtAndClear_DeleteFilesOnSave_ReAddedSessionStays()
    {
        using var dir = new SessionInterfacesTempDir();
        var manager = new SessionManager<TS>(dir.Path);
        var s = Enumerable.Range(1, 4).Select(d => TS.Make(d)).ToList();
        s.ForEach(manager.Add);
        manager.Save();
        manager.Remove(s[0]);
        manager.RemoveAt(0); // s[1]
        manager.Remove(s[2]);
        manager.Add(s[2]);
        // s[0] and s[1] lose their files, while s[2], removed and added back before this Save,
        // keeps its file.
        manager.Save();
        Assert.Equal(new[] { File(s[2]), File(s[3]) }, dir.Names());

        manager.Clear();
        manager.Save();
        // Clear followed by Save deletes every file the manager wrote.
        Assert.Empty(dir.Names());
    }

    [Fact]
    public void SessionCollection_RaisesAddAndRemoveEvents()
    {
        var c = new SessionCollection<TS>();
        var log = new List<string>();
        c.AddEvent += (o, e) => log.Add("+" + e.Element.Day);
        c.RemoveEvent += (o, e) => log.Add("-" + e.Element.Day);
        var a = TS.Make(1);
        var b = TS.Make(2);
        c.Add(a);
        c.Add(b);
        // Adding the same instance again raises a second event and stores it twice: [a, b, a].
        c.Add(a);
        c.Remove(TS.Make(3)); // absent: still raised
        // Index 2 holds the second a, so this logs "-1".
        c.RemoveAt(2);
        ((ICollection<TS>)c).Remove(b); // no event on this path
        // Clear raises one remove event per element still held, here only a, which gives the final
        // "-1".
        c.Clear();
        Assert.Equal("+1 +2 +1 -3 -1 -1", string.Join(" ", log));
        Assert.Equal(0, c.Count);
    }
}
