/*
 * Tests the report path helpers, opening a report through the shell, the default configuration
 * repository folder, and the XML form of credentials, whose password must appear only encoded.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using EllaVanLib;
using sessioninterfaces;
using Xunit;

namespace Security.Tests;

public class SessionInterfacesReportingTests
{
    [Fact]
    public void ReportFilePath_CreatesTheProviderFolderOnlyWhenAsked()
    {
        using var dir = new SessionInterfacesTempDir();
        // The pen report extension is ".csv", so file is "r.csv".
        string file = "r" + Reporting.GetReportFileNameExtension(eSessionProvider.espPen);
        // With false as the last argument the path is only built and the folder is not created.
        Assert.Equal(Path.Combine(dir.Path, "X", "r.csv"), Reporting.ReportFilePath(dir.Path, "X", file, false));
        Assert.False(Directory.Exists(Path.Combine(dir.Path, "X")));
        // Without that argument the provider folder is created.
        Assert.Equal(Path.Combine(dir.Path, "Pen", "r.csv"), Reporting.ReportFilePath(dir.Path, "Pen", file));
        Assert.True(Directory.Exists(Path.Combine(dir.Path, "Pen")));
        Assert.Equal(".elm", Reporting.GetReportFileNameExtension(eSessionProvider.espEventManager));
        Assert.Equal("Ellavan Eventlog Manager NLR Filter", ELM_Methods.GetNativeFilterName(ELMSubProducts.spNLR));
    }

    [Fact]
    public void ReportViewApplicationRun_OpensACsvReportThroughTheShell()
    {
        // Without a desktop Mono's shell runs an executable file itself: this "report" leaves a mark.
        using var dir = new SessionInterfacesTempDir();
        string report = Path.Combine(dir.Path, "report.csv"), mark = Path.Combine(dir.Path, "opened");
        File.WriteAllText(report, "#!/bin/sh\ntouch '" + mark + "'\n");
        // The shell runs the file only if it has the executable bit.
        Process.Start("chmod", "+x '" + report + "'").WaitForExit();
        Reporting.ReportViewApplicationRun(report);
        // The opened program may run after the call returns, so the mark is polled for up to 100 ×
        // 50 ms = 5 s.
        for (int i = 0; i < 100 && !File.Exists(mark); i++) Thread.Sleep(50);
        Assert.True(File.Exists(mark));
    }

    [Fact]
    public void GetConfigurationRepositary_FreeEditionOrNoInstallationHelperGiveTheDefault()
    {
        string expected = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Repository");
        // Both arguments resolve to the same local application data folder here.
        Assert.Equal(expected, Repository.GetConfigurationRepositary(false));
        Assert.Equal(expected, Repository.GetConfigurationRepositary(true)); // NCM_Installation.dll is absent
    }

    [Fact]
    public void Credentials_XmlKeepsThePasswordOnlyEncoded()
    {
        var creds = new Credentials { Login = "corp\\svc", Password = "S3cret!", UseCreds = true };
        string xml = XmlUtility.Obj2XmlStr(creds);
        // The serialized XML never holds the plain password.
        Assert.DoesNotContain("S3cret!", xml);
        var back = XmlUtility.XmlStr2Obj<Credentials>(xml);
        // Reading the XML back decodes the password and restores it exactly.
        Assert.Equal(new object[] { "corp\\svc", "S3cret!", true }, new object[] { back.Login, back.Password, back.UseCreds });
        // A password value that is not valid encoding loads as an empty string instead of
        // throwing.
        Assert.Equal("", XmlUtility.XmlStr2Obj<Credentials>(xml.Replace(creds.CryptedPassword, "!not encoded!")).Password);
    }
}
