using System;
using System.Linq;
using sessioninterfaces;
using sessioninterfaces.Filter;
using sessioninterfaces.Session;
using sessioninterfaces.Sessions;
using Xunit;

namespace Security.Tests
{
    public class SessionInterfacesFilterTests
    {
        private static SessionCollection<SessionInterfacesTestSession> Five()
        {
            var c = new SessionCollection<SessionInterfacesTestSession>();
            c.Add(SessionInterfacesTestSession.Make(1, eSessionProvider.espPen));
            c.Add(SessionInterfacesTestSession.Make(2, eSessionProvider.espADCR, SessionStatus.ssError));
            c.Add(SessionInterfacesTestSession.Make(3, eSessionProvider.espPen, SessionStatus.ssError));
            c.Add(SessionInterfacesTestSession.Make(4, eSessionProvider.espADCR));
            c.Add(SessionInterfacesTestSession.Make(5, eSessionProvider.espPen));
            return c;
        }

        private static string Days(SessionCollection<SessionInterfacesTestSession> c)
        {
            return string.Join(",", c.Cast<SessionInterfacesTestSession>().Select(s => s.DateTimeGenerated.Day));
        }

        private static DateTime Day(int d) { return new DateTime(2024, 3, d, 10, 0, 0); }

        [Fact]
        public void SessionManagerFilter_EqualsAndIsNotEqualTo()
        {
            var manager = new SessionManager<SessionInterfacesTestSession>(System.IO.Path.GetTempPath());
            foreach (SessionInterfacesTestSession s in Five()) manager.Add(s);
            var pen = new SessionFilter<SessionInterfacesTestSession>();
            pen.AddFilter("Provider", eSessionProvider.espPen, FilterClause.Equals);
            Assert.Equal("1,3,5", Days(manager.Filter(pen)));

            var notPen = new SessionFilter<SessionInterfacesTestSession>();
            notPen.AddFilter("Provider", eSessionProvider.espPen, FilterClause.IsNotEqualTo);
            Assert.Equal("2,4", Days(manager.Filter(notPen)));
        }

        [Fact]
        public void AndClausesNarrow_OrClausesWiden_AsTheRunnerCommentSays()
        {
            var range = new SessionFilter<SessionInterfacesTestSession>();
            range.AddFilter("DateTimeGenerated", Day(1), FilterClause.Greater, FilterOperand.And);
            range.AddFilter("DateTimeGenerated", Day(4), FilterClause.Less, FilterOperand.And);
            Assert.Equal("2,3", Days(range.Filter(Five())));

            var either = new SessionFilter<SessionInterfacesTestSession>();
            either.AddFilter("Status", SessionStatus.ssError, FilterClause.Equals);
            either.AddFilter("DateTimeGenerated", Day(5), FilterClause.Equals);
            Assert.Equal("2,3,5", Days(either.Filter(Five())));

            // A(And) true then B(Or) false rejects; A(And) false then B(Or) true keeps.
            var mixed = new SessionFilter<SessionInterfacesTestSession>();
            mixed.AddFilter("Provider", eSessionProvider.espADCR, FilterClause.Equals, FilterOperand.And);
            mixed.AddFilter("Status", SessionStatus.ssError, FilterClause.Equals, FilterOperand.Or);
            Assert.Equal("2,3", Days(mixed.Filter(Five())));
        }

        [Fact]
        public void NoClausesReturnsTheSameCollection_NullCollectionThrowsItsMessage()
        {
            var all = Five();
            Assert.Same(all, new SessionFilter<SessionInterfacesTestSession>().Filter(all));

            var filter = new ReflectiveFilter<SessionInterfacesTestSession, SessionCollection<SessionInterfacesTestSession>>();
            filter.AddFilter("Provider", eSessionProvider.espPen, FilterClause.Equals);
            var ex = Assert.Throws<NullReferenceException>(() => filter.Filter(null));
            Assert.Equal("The collection given is null.", ex.Message);
        }
    }
}
