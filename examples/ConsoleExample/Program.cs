// Does the management console's part, and no more: the console loads PENLib, lists a managed
// object's sessions through SessionsNMC, runs a report for one through ReportCreator, and deletes one.
using System;
using System.IO;
using EllaVanLib;
using PENLib;
using sessioninterfaces;

static class ConsoleExample
{
    static void Main()
    {
        string managedObject = "corp.example.com";
        string productFolder = HelperFunc.GetPath(Program.Productcode);

        // What pen.exe runs leave behind: one stored session per run.
        SessionManager store = new SessionManager(managedObject);
        // Clearing before adding keeps sessions from earlier runs out of the saved store, so the
        // indexes 2 and 1 used below refer to these three.
        store.Sessions.Clear();
        // One timestamp serves both the sessions and the report window. That window runs from now
        // minus 7 days to now, so it covers the sessions dated now-2, now-1 and now.
        DateTime now = DateTime.UtcNow;
        store.Sessions.Add(new Session { Date = now.AddDays(-2), Result = "Success" });
        store.Sessions.Add(new Session { Date = now.AddDays(-1), Result = "Error", Error = "The SMTP server did not answer" });
        store.Sessions.Add(new Session { Date = now, Result = "Warning" });
        store.Save();

        SessionsNMC provider = new SessionsNMC();
        provider.Initialize(productFolder, managedObject, eSessionProvider.espPen);
        Console.WriteLine("Sessions of " + managedObject + ":");
        foreach (IChangeReporterSession s in provider.Sessions)
            Console.WriteLine("  " + s.Name + "  " + s.Status + "  " + s.ErrorText);

        IChangeReporterSession last = provider.GetSessionByName(provider.Sessions[2].Name);
        string reportPath = Path.Combine(productFolder, "SessionsReport.csv");
        ReportCreator runner = new ReportCreator();
        runner.OnChangeStatus += status => Console.WriteLine("Report status: " + status);
        runner.Initialize(last, last, reportPath, now.AddDays(-7), now, last.ProviderInnerObject);
        runner.Run();
        Console.WriteLine("Report " + runner.Status + ": " + reportPath + " " + runner.errorText);
        // The file is checked first because Run may fail before writing it; the status and
        // errorText printed above give the reason.
        if (File.Exists(reportPath))
            Console.Write(File.ReadAllText(reportPath));

        provider.DeleteSession(productFolder, managedObject, provider.Sessions[1]);
        // A fresh SessionManager is used so that the stored count comes from the store as saved,
        // not from the instance filled above.
        Console.WriteLine("After deleting the failed session: " + provider.Sessions.Count + " listed, "
            + new SessionManager(managedObject).Sessions.Count + " stored");
    }
}
