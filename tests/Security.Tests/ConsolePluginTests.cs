using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PENLib;
using sessioninterfaces;
using Xunit;

/// <summary>
/// The management console's calls into PENLib: SessionsNMC lists and deletes a managed object's
/// stored sessions, ReportCreator runs autorun.exe (copied beside the tests) for one of them.
/// </summary>
public class ConsolePluginTests : IDisposable
{
    readonly string mo = "consoleplugin-" + Guid.NewGuid().ToString("N");
    readonly string dir = AppDomain.CurrentDomain.BaseDirectory;
    readonly List<string> made = new List<string>();

    public void Dispose()
    {
        foreach (string f in made.Concat(new[] { Path.Combine(dir, ConstNames.SESSIONS_ALL_DIR, mo + ".xml") }))
            if (File.Exists(f)) File.Delete(f);
        string sessions = Path.Combine(dir, ConstNames.SESSIONS_ALL_DIR);
        if (Directory.Exists(sessions) && !Directory.EnumerateFileSystemEntries(sessions).Any())
            Directory.Delete(sessions);
    }

    SessionsNMC Provider(params string[] results)
    {
        SessionManager store = new SessionManager(mo);
        DateTime start = DateTime.UtcNow.AddDays(-results.Length);
        for (int i = 0; i < results.Length; i++)
            store.Sessions.Add(new Session { Date = start.AddDays(i).AddTicks(i + 1), Result = results[i], Error = results[i] == "Error" ? "no server" : null });
        Assert.True(store.Save());
        SessionsNMC provider = new SessionsNMC();
        provider.Initialize(dir, mo, eSessionProvider.espPen);
        return provider;
    }

    ReportCreator Runner(string report, List<SessionReportRunnerStatus> seen)
    {
        IChangeReporterSession session = Provider("Success", "Error").Sessions[1];
        made.Add(report);
        ReportCreator runner = new ReportCreator();
        runner.OnChangeStatus += seen.Add;
        runner.Initialize(session, session, report, DateTime.Now.AddDays(-7), DateTime.Now, session.ProviderInnerObject);
        return runner;
    }

    [Fact]
    public void Sessions_AreMappedNamedFoundAndDeletedFromTheStore()
    {
        SessionsNMC provider = Provider("Success", "Error", "Warning");
        List<IChangeReporterSession> sessions = provider.Sessions;

        Assert.Equal("ssSuccess,ssError,ssWarning", string.Join(",", sessions.Select(s => s.Status)));
        Assert.Equal(new[] { "", "no server", "" }, sessions.Select(s => s.ErrorText));
        DateTime local = sessions[1].DateTimeGenerated;
        Assert.Equal(DateTimeKind.Local, local.Kind);
        Assert.Equal(local.ToLongDateString() + " " + local.ToLongTimeString(), sessions[1].Name);
        Assert.Same(sessions[1], provider.GetSessionByName(sessions[1].Name));

        provider.DeleteSession(dir, mo, new ForeignSession());
        Assert.Equal(3, provider.Sessions.Count);

        provider.DeleteSession(dir, mo, sessions[1]);
        Assert.Equal(2, provider.Sessions.Count);
        Assert.Null(provider.GetSessionByName(sessions[1].Name));
        Assert.Equal(new[] { "Success", "Warning" }, new SessionManager(mo).Sessions.Select(s => s.Result));
    }

    [Fact]
    public void Run_ReplacesAnOldReportWithTheToolsReport_AndStopRemovesIt()
    {
        string report = Path.Combine(dir, mo + ".csv");
        File.WriteAllText(report, "stale report");
        List<SessionReportRunnerStatus> seen = new List<SessionReportRunnerStatus>();
        ReportCreator runner = Runner(report, seen);

        runner.Run();

        Assert.Equal("rsRunning,rsCompleted", string.Join(",", seen));
        Assert.Equal(SessionReportRunnerStatus.rsCompleted, runner.Status);
        string text = File.ReadAllText(report);
        Assert.DoesNotContain("stale", text);
        Assert.Contains(mo, text);
        Assert.Contains("\"Success\",\"\"", text);
        Assert.Contains("\"Error\",\"no server\"", text);

        runner.Stop();
        Assert.Equal(SessionReportRunnerStatus.rsStopped, seen.Last());
        Assert.False(File.Exists(report));
    }

    [Fact]
    public void Run_Fails_WhenTheToolWritesNothing_OrIsAbsent()
    {
        string report = Path.Combine(dir, "missing-" + mo, "report.csv");
        List<SessionReportRunnerStatus> seen = new List<SessionReportRunnerStatus>();
        ReportCreator runner = Runner(report, seen);
        runner.Run();
        Assert.Equal("rsRunning,rsFailed", string.Join(",", seen));
        Assert.Equal("Cannot create report " + report.Replace("\\", "\\\\") + "\\" + mo, runner.errorText);

        string tool = Path.Combine(dir, "autorun.exe");
        File.Move(tool, tool + ".away");
        try
        {
            seen.Clear();
            runner.Run();
        }
        finally
        {
            File.Move(tool + ".away", tool);
        }
        Assert.Equal("rsRunning,rsFailed", string.Join(",", seen));
        Assert.StartsWith("Failed to run", runner.errorText);
    }

    class ForeignSession : IChangeReporterSession
    {
        public string Name { get { return null; } }
        public eSessionProvider Provider { get { return eSessionProvider.espADCR; } }
        public string Description { get { return null; } }
        public SessionStatus Status { get; set; }
        public string ErrorText { get { return null; } }
        public string ManagedObjectType { get { return "AD"; } }
        public DateTime DateTimeGenerated { get { return DateTime.MinValue; } }
        public ProviderParameterStyle ParameterStyle { get { return ProviderParameterStyle.ppsDefault; } }
        public object ProviderInnerObject { get; set; }
    }
}
