// Stand-in for the maker's report tool autorun.exe, which cannot be had.
// ReportCreator starts it from the product folder as
//     autorun.exe /r <report path, each backslash doubled>\<managed object>
// and it writes the report of that managed object's stored sessions (date, result, error) to the path.
// Exit codes: 0 written, 1 is not used (ReportCreator takes it for a cancel), 2 nothing written.
using System;
using System.IO;
using System.Text;
using PENLib;

static class AutorunProgram
{
    static int Main(string[] args)
    {
        if (args.Length < 2 || !string.Equals(args[0], "/r", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("usage: autorun /r <report path>\\<managed object>");
            return 2;
        }
        // The arguments are not quoted, so a path with spaces arrives in several pieces.
        string arg = string.Join(" ", args, 1, args.Length - 1);

        string reportPath, managedObject;
        if (!Split(arg, out reportPath, out managedObject))
        {
            Console.Error.WriteLine("no stored sessions named in " + arg);
            return 2;
        }

        try
        {
            SessionManager manager = new SessionManager(managedObject);
            StringBuilder report = new StringBuilder();
            report.AppendLine("Managed object," + Quote(managedObject));
            report.AppendLine("Date,Result,Error");
            foreach (Session s in manager.Sessions)
                report.AppendLine(Quote(s.Date.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")) + "," + Quote(s.Result) + "," + Quote(s.Error));
            File.WriteAllText(reportPath, report.ToString(), Encoding.UTF8);
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }
    }

    /// <summary>
    /// The path's own backslashes come doubled and the separator alone (Windows keeps them as
    /// written). Mono's argument parsing takes a backslash as an escape: the doubled ones arrive
    /// single and the separator is lost; then the managed object is the longest tail of the
    /// argument that has stored sessions.
    /// </summary>
    static bool Split(string arg, out string reportPath, out string managedObject)
    {
        StringBuilder path = new StringBuilder();
        for (int i = 0; i < arg.Length; i++)
        {
            if (arg[i] != '\\')
                path.Append(arg[i]);
            else if (i + 1 < arg.Length && arg[i + 1] == '\\')
                path.Append(arg[++i]);
            else
            {
                reportPath = path.ToString();
                managedObject = arg.Substring(i + 1);
                return reportPath.Length > 0 && managedObject.Length > 0;
            }
        }
        for (int i = 1; i < arg.Length; i++)
        {
            if (new SessionManager(arg.Substring(i)).Sessions.Count > 0)
            {
                reportPath = arg.Substring(0, i);
                managedObject = arg.Substring(i);
                return true;
            }
        }
        reportPath = managedObject = null;
        return false;
    }

    static string Quote(string value)
    {
        return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
