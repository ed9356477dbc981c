/*
 * Saves three sessions to a temporary folder as XML files, reads them into a second store through
 * Load, filters them on two properties, then removes the failed one and saves again.
 * NotificationSession is the element type, and the filter names its properties by string. The
 * folder is deleted at the end.
 */
using System;
using System.IO;
using sessioninterfaces;
using sessioninterfaces.Filter;
using sessioninterfaces.Session;
using sessioninterfaces.Sessions;

// A product's session: public and XML-serializable, so SessionManager can store it.
public class NotificationSession : ISession
{
    public DateTime DateTimeGenerated { get; set; }
    public SessionStatus Status { get; set; }
    public eSessionProvider Provider { get; set; }
    public int UsersNotified { get; set; }
}

public static class Program
{
    public static void Main()
    {
        string folder = Path.Combine(Path.GetTempPath(), "SessionStoreExample");
        Directory.CreateDirectory(folder);

        // Store three sessions: one XML file each, named from the date and the provider.
        var store = new SessionManager<NotificationSession>(folder);
        store.Add(new NotificationSession { DateTimeGenerated = new DateTime(2024, 6, 1, 8, 0, 0), Provider = eSessionProvider.espPen, Status = SessionStatus.ssSuccess, UsersNotified = 12 });
        store.Add(new NotificationSession { DateTimeGenerated = new DateTime(2024, 6, 2, 8, 0, 0), Provider = eSessionProvider.espPen, Status = SessionStatus.ssError, UsersNotified = 0 });
        store.Add(new NotificationSession { DateTimeGenerated = new DateTime(2024, 6, 3, 8, 0, 0), Provider = eSessionProvider.espPen, Status = SessionStatus.ssWarning, UsersNotified = 7 });
        store.Save();
        Console.WriteLine("Saved {0} sessions in {1}:", store.SessionCollection.Count, folder);
        string[] files = Directory.GetFiles(folder, "*.xml");
        // Directory.GetFiles does not promise any order, so the names are sorted to make the
        // listing stable.
        Array.Sort(files);
        foreach (string file in files)
            Console.WriteLine("  " + Path.GetFileName(file));

        // Read them back in a new store.
        var reread = new SessionManager<NotificationSession>(folder);
        reread.Load();
        Console.WriteLine("Loaded {0} sessions.", reread.SessionCollection.Count);

        // Sessions that did not fail and notified someone.
        var filter = new SessionFilter<NotificationSession>();
        // Both clauses are joined by And. The June 2 session fails both (ssError, 0 users). June 1
        // (ssSuccess, 12) and June 3 (ssWarning, 7) pass, so two lines print.
        filter.AddFilter("Status", SessionStatus.ssError, FilterClause.IsNotEqualTo, FilterOperand.And);
        filter.AddFilter("UsersNotified", 0, FilterClause.Greater, FilterOperand.And);
        Console.WriteLine("Sessions that notified users:");
        foreach (NotificationSession s in reread.Filter(filter))
            Console.WriteLine("  {0:yyyy-MM-dd HH:mm}  {1,-9}  {2} users", s.DateTimeGenerated, s.Status, s.UsersNotified);

        // Drop the failed session; Save deletes its file.
        for (int i = reread.SessionCollection.Count - 1; i >= 0; i--)
            if (reread.SessionCollection[i].Status == SessionStatus.ssError)
                reread.RemoveAt(i);
        reread.Save();
        Console.WriteLine("After removing the failed session: {0} files.", Directory.GetFiles(folder, "*.xml").Length);

        // The recursive flag removes the two remaining XML files along with the folder. Without
        // it, Delete throws because the folder is not empty.
        Directory.Delete(folder, true);
    }
}
