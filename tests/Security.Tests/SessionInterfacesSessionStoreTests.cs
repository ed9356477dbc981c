using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EllaVanLib;
using sessioninterfaces;
using sessioninterfaces.Sessions;
using Xunit;

namespace Security.Tests
{
    // A session as a product keeps it: public and XML-serializable.
    // (SessionCollection.CopyTo is not implemented, so tests read collections with foreach/OfType, not ToList.)
    public class SessionInterfacesTestSession : ISession
    {
        public DateTime DateTimeGenerated { get; set; }
        public SessionStatus Status { get; set; }
        public eSessionProvider Provider { get; set; }
        public string Name { get; set; }

        public static SessionInterfacesTestSession Make(int day, eSessionProvider p, SessionStatus s = SessionStatus.ssSuccess)
        {
            return new SessionInterfacesTestSession { DateTimeGenerated = new DateTime(2024, 3, day, 10, 0, 0), Provider = p, Status = s, Name = "s" + day };
        }
    }

    public sealed class SessionInterfacesTempDir : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "si_" + Guid.NewGuid().ToString("N"));
        public SessionInterfacesTempDir() { Directory.CreateDirectory(Path); }
        public string[] Names(string pattern = "*") { return Directory.GetFiles(Path, pattern).Select(System.IO.Path.GetFileName).OrderBy(n => n).ToArray(); }
        public void Dispose() { if (Directory.Exists(Path)) Directory.Delete(Path, true); }
    }

    public class SessionInterfacesSessionStoreTests
    {
        [Fact]
        public void Save_WritesOneXmlFilePerSession_AndLoadReadsThemBack()
        {
            using (var dir = new SessionInterfacesTempDir())
            {
                var a = SessionInterfacesTestSession.Make(1, eSessionProvider.espPen, SessionStatus.ssWarning);
                var b = SessionInterfacesTestSession.Make(2, eSessionProvider.espADCR);
                var manager = new SessionManager<SessionInterfacesTestSession>(dir.Path);
                manager.Add(a);
                manager.Add(b);
                manager.Save();
                Assert.Equal(new[] { AD_Utils.ConstructFileName(a.DateTimeGenerated) + "_espPen.xml", AD_Utils.ConstructFileName(b.DateTimeGenerated) + "_espADCR.xml" }, dir.Names());

                File.WriteAllText(System.IO.Path.Combine(dir.Path, "broken_file.xml"), "not xml"); // skipped by Load
                var loaded = new SessionManager<SessionInterfacesTestSession>(dir.Path);
                loaded.Load();
                var list = loaded.SessionCollection.OfType<SessionInterfacesTestSession>().OrderBy(s => s.DateTimeGenerated).ToList();
                Assert.Equal(2, list.Count);
                Assert.Equal(new object[] { a.DateTimeGenerated, eSessionProvider.espPen, SessionStatus.ssWarning, "s1" }, new object[] { list[0].DateTimeGenerated, list[0].Provider, list[0].Status, list[0].Name });
                Assert.Equal(eSessionProvider.espADCR, list[1].Provider);
            }
        }

        [Fact]
        public void RemoveRemoveAtAndClear_DeleteFilesOnSave_AndReAddWins()
        {
            using (var dir = new SessionInterfacesTempDir())
            {
                var manager = new SessionManager<SessionInterfacesTestSession>(dir.Path);
                var sessions = Enumerable.Range(1, 4).Select(d => SessionInterfacesTestSession.Make(d, eSessionProvider.espPen)).ToList();
                sessions.ForEach(manager.Add);
                manager.Save();
                Assert.Equal(4, dir.Names().Length);

                manager.Remove(sessions[0]);
                manager.RemoveAt(0); // now sessions[1]
                manager.Remove(sessions[2]);
                manager.Add(sessions[2]); // removed then added again: stays
                manager.Save();
                Assert.Equal(new[] { sessions[3], sessions[2] }, manager.SessionCollection.Cast<SessionInterfacesTestSession>());
                Assert.Equal(new[] { AD_Utils.ConstructFileName(sessions[2].DateTimeGenerated) + "_espPen.xml", AD_Utils.ConstructFileName(sessions[3].DateTimeGenerated) + "_espPen.xml" }, dir.Names());

                manager.Clear();
                manager.Save();
                Assert.Empty(dir.Names());
                Assert.Equal(0, manager.SessionCollection.Count);
            }
        }

        [Fact]
        public void SessionCollection_RaisesAddAndRemoveEvents()
        {
            var collection = new SessionCollection<SessionInterfacesTestSession>();
            var log = new List<string>();
            collection.AddEvent += (s, e) => log.Add("add " + e.Element.Name);
            collection.RemoveEvent += (s, e) => log.Add("remove " + e.Element.Name);
            var a = SessionInterfacesTestSession.Make(1, eSessionProvider.espPen);
            var b = SessionInterfacesTestSession.Make(2, eSessionProvider.espPen);
            var absent = SessionInterfacesTestSession.Make(3, eSessionProvider.espPen);

            collection.Add(a);
            collection.Add(b);
            collection.Add(a);
            collection.Remove(absent);
            collection.RemoveAt(2);
            ((ICollection<SessionInterfacesTestSession>)collection).Remove(b); // interface path: no event
            collection.Clear();

            Assert.Equal(new[] { "add s1", "add s2", "add s1", "remove s3", "remove s1", "remove s1" }, log);
            Assert.Equal(0, collection.Count);
        }
    }
}
