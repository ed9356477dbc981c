/*
 * Tests the changes manager: it saves a value under a name built from a date and a product suffix
 * and reads it back, also while another handle holds the file open. It also lists the dates of one
 * product's changes files and narrows that list to a date range that includes both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sessioninterfaces;
using Xunit;
using CM = sessioninterfaces.ChangesManager.ChangesManager;

namespace Security.Tests;

public class SessionInterfacesChangesManagerTests
{
    [Fact]
    public void SaveAndReadChanges_AlsoWhileAnotherReaderHasTheFile_MissingFileGivesDefault()
    {
        using var dir = new SessionInterfacesTempDir();
        var cm = new CM(dir.Path, eSessionProvider.espPen, CM.DefaultExtension);
        string dump = cm.ConstructChangesFileName(new DateTime(2024, 5, 6, 7, 8, 9), "pen");
        cm.SaveChanges(new List<string> { "a changed", "b added" }, dump);
        // SaveChanges writes exactly one file, the given name plus ".changes", so the extension
        // passed as CM.DefaultExtension is ".changes".
        Assert.Equal(new[] { dump + ".changes" }, dir.Names());
        Assert.Equal(new List<string> { "a changed", "b added" }, cm.ReadChanges<List<string>>(dump));
        // This second read happens while a plain read handle is still open, so ReadChanges opens
        // the file with sharing that lets another reader in.
        using (File.OpenRead(Path.Combine(dir.Path, dump + ".changes")))
            Assert.Equal(new List<string> { "a changed", "b added" }, cm.ReadChanges<List<string>>(dump));
        // A name with no file returns the default value, null for a list, instead of throwing.
        Assert.Null(cm.ReadChanges<List<string>>("absent"));
    }

    [Fact]
    public void AvailableChanges_AreTheDatesOfTheProductsFiles_RangeIsInclusive()
    {
        using var dir = new SessionInterfacesTempDir();
        var cm = new CM(dir.Path, eSessionProvider.espPen, ".chg");
        var dates = new[] { new DateTime(2024, 1, 1), new DateTime(2024, 1, 2, 3, 4, 5), new DateTime(2024, 1, 3) };
        foreach (var d in dates)
            cm.SaveChanges(1, cm.ConstructChangesFileName(d, "pen"));
        // This name has no date part and must be skipped.
        File.WriteAllText(Path.Combine(dir.Path, "notadate_pen.chg"), "");
        // This file has the same date as dates[0] but the adcr suffix, so the "_pen" filter has to
        // drop it.
        File.WriteAllText(Path.Combine(dir.Path, cm.ConstructChangesFileName(dates[0], "adcr") + ".chg"), "");

        List<DateTime> found = cm.GetAvailableChanges(dir.Path, "_pen");
        // The directory listing has no guaranteed order, so the dates are sorted before the
        // comparison.
        found.Sort();
        Assert.Equal(dates, found);
        // Both ends are kept: dates[1] itself passes although the range starts at that exact
        // instant.
        Assert.Equal(new[] { dates[1], dates[2] }, cm.GetfromDatetoDateChanges(found, dates[1], dates[2]));
    }
}
