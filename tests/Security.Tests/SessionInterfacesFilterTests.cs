/*
 * Tests the reflective session filter. Each clause names a session property and gives a value, a
 * comparison and an optional And/Or operand, and Filter returns the sessions of a collection that
 * pass. A fixed five-session collection and a helper that prints the surviving days let each case
 * state its expected result as a short string such as "2,4".
 */
using System;
using System.Linq;
using sessioninterfaces;
using sessioninterfaces.Filter;
using sessioninterfaces.Session;
using sessioninterfaces.Sessions;
using Xunit;
using TS = Security.Tests.SessionInterfacesTestSession;

namespace Security.Tests;

public class SessionInterfacesFilterTests
{
    /// <summary>
    /// Days 1 to 5 with providers pen, ADCR, pen, ADCR, pen and statuses success, error, error,
    /// success, success, which the expected strings below rely on.
    /// </summary>
    private static SessionCollection<TS> Five()
    {
        var c = new SessionCollection<TS>();
        c.Add(TS.Make(1));
        c.Add(TS.Make(2, eSessionProvider.espADCR, SessionStatus.ssError));
        c.Add(TS.Make(3, eSessionProvider.espPen, SessionStatus.ssError));
        c.Add(TS.Make(4, eSessionProvider.espADCR));
        c.Add(TS.Make(5));
        return c;
    }

    private static string Days(SessionCollection<TS> c) => string.Join(",", c.OfType<TS>().Select(s => s.Day));

    /// <summary>
    /// Each action adds one clause to a new filter, which runs on a new collection, so no case sees
    /// another case's clauses.
    /// </summary>
    private static string Run(params Action<SessionFilter<TS>>[] clauses)
    {
        var f = new SessionFilter<TS>();
        foreach (var add in clauses) add(f);
        return Days(f.Filter(Five()));
    }

    [Fact]
    public void SessionManagerFilter_KeepsMatchingSessions()
    {
        var manager = new SessionManager<TS>(System.IO.Path.GetTempPath());
        foreach (TS s in Five()) manager.Add(s);
        var filter = new SessionFilter<TS>();
        filter.AddFilter("Provider", eSessionProvider.espPen, FilterClause.Equals);
        Assert.Equal("1,3,5", Days(manager.Filter(filter)));
    }

    [Fact]
    public void Clauses_CompareAndCombineAsTheRunnerCommentSays()
    {
        DateTime d1 = TS.Make(1).DateTimeGenerated, d4 = TS.Make(4).DateTimeGenerated, d5 = TS.Make(5).DateTimeGenerated;
        // Only the two ADCR sessions, days 2 and 4, are not pen.
        Assert.Equal("2,4", Run(f => f.AddFilter("Provider", eSessionProvider.espPen, FilterClause.IsNotEqualTo)));
        // Greater than day 1 And Less than day 4 keeps days 2 and 3: both bounds are strict.
        Assert.Equal("2,3", Run(f => f.AddFilter("DateTimeGenerated", d1, FilterClause.Greater, FilterOperand.And),
                                f => f.AddFilter("DateTimeGenerated", d4, FilterClause.Less, FilterOperand.And)));
        // With no operand given, the error sessions (days 2, 3) and the day-5 match are united,
        // giving 2,3,5.
        Assert.Equal("2,3,5", Run(f => f.AddFilter("Status", SessionStatus.ssError, FilterClause.Equals),
                                  f => f.AddFilter("DateTimeGenerated", d5, FilterClause.Equals)));
        // A(And) true then B(Or) false rejects (day 4); A(And) false then B(Or) true keeps (day 3).
        Assert.Equal("2,3", Run(f => f.AddFilter("Provider", eSessionProvider.espADCR, FilterClause.Equals, FilterOperand.And),
                                f => f.AddFilter("Status", SessionStatus.ssError, FilterClause.Equals, FilterOperand.Or)));
    }

    [Fact]
    public void NoClausesGiveTheSameCollection_NullCollectionThrowsItsMessage()
    {
        var all = Five();
        // With no clauses, Filter hands back the same instance, not a copy.
        Assert.Same(all, new SessionFilter<TS>().Filter(all));
        var filter = new ReflectiveFilter<TS, SessionCollection<TS>>();
        filter.AddFilter("Provider", eSessionProvider.espPen, FilterClause.Equals);
        // A null collection raises NullReferenceException with this message, not
        // ArgumentNullException.
        Assert.Equal("The collection given is null.", Assert.Throws<NullReferenceException>(() => filter.Filter(null)).Message);
    }
}
