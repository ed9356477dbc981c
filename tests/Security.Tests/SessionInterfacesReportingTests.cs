using System.Diagnostics;
using System.IO;
using System.Threading;
using EllaVanLib;
using sessioninterfaces;
using Xunit;

namespace Security.Tests
{
    public class SessionInterfacesReportingTests
    {
        [Fact]
        public void ReportFilePath_BuildsFolderProviderFile_CreatingTheFolderOnlyWhenAsked()
        {
            using (var dir = new SessionInterfacesTempDir())
            {
                string file = "r" + Reporting.GetReportFileNameExtension(eSessionProvider.espPen);
                Assert.Equal(Path.Combine(dir.Path, "NoCreate", "r.csv"), Reporting.ReportFilePath(dir.Path, "NoCreate", file, false));
                Assert.False(Directory.Exists(Path.Combine(dir.Path, "NoCreate")));
                Assert.Equal(Path.Combine(dir.Path, "Pen", "r.csv"), Reporting.ReportFilePath(dir.Path, "Pen", file));
                Assert.True(Directory.Exists(Path.Combine(dir.Path, "Pen")));
                Assert.Equal(".elm", Reporting.GetReportFileNameExtension(eSessionProvider.espEventManager));
                Assert.Equal("Ellavan Eventlog Manager NLR Filter", ELM_Methods.GetNativeFilterName(ELMSubProducts.spNLR));
            }
        }

        [Fact]
        public void ReportViewApplicationRun_OpensANonElmReportThroughTheShell()
        {
            // On Linux without a desktop the shell runs an executable file itself: the "report" records that it was opened.
            using (var dir = new SessionInterfacesTempDir())
            {
                string report = Path.Combine(dir.Path, "report.csv"), marker = Path.Combine(dir.Path, "opened");
                File.WriteAllText(report, "#!/bin/sh\necho yes > '" + marker + "'\n");
                Process.Start("chmod", "+x '" + report + "'").WaitForExit();
                Reporting.ReportViewApplicationRun(report);
                for (int i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(50);
                Assert.True(File.Exists(marker));
            }
        }

        [Fact]
        public void GetConfigurationRepositary_FreeEditionAndMissingInstallationHelperGiveTheDefaultPath()
        {
            string expected = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "EllaVan", "Repository");
            Assert.Equal(expected, Repository.GetConfigurationRepositary(false));
            Assert.Equal(expected, Repository.GetConfigurationRepositary(true)); // NCM_Installation.dll is not installed
        }

        [Fact]
        public void Credentials_XmlKeepsThePasswordOnlyEncoded()
        {
            var creds = new Credentials { Login = "corp\\svc", Password = "S3cret!", UseCreds = true };
            string xml = XmlUtility.Obj2XmlStr(creds);
            Assert.DoesNotContain("S3cret!", xml);
            Assert.Contains(AD_Utils.EncodeString("S3cret!"), xml);
            var back = XmlUtility.XmlStr2Obj<Credentials>(xml);
            Assert.Equal(new object[] { "corp\\svc", "S3cret!", true }, new object[] { back.Login, back.Password, back.UseCreds });
            Assert.Equal("", XmlUtility.XmlStr2Obj<Credentials>(xml.Replace(creds.CryptedPassword, "!!not encoded!!")).Password);
        }

        [Fact]
        public void ImagesLibrary_SharedStore_MissingKeyGivesNull()
        {
            string key = "si-test-" + System.Guid.NewGuid();
            Assert.Null(ImagesLibrary.GetValue(key));
            ImagesLibrary.Add(key, "icon");
            Assert.True(ImagesLibrary.ContainsKey(key));
            Assert.Equal("icon", ImagesLibrary.GetValue(key));
            Assert.Throws<System.ArgumentException>(() => ImagesLibrary.Add(key, "again"));
            ImagesLibrary.icons.Remove(key);
        }

        [Fact]
        public void ResourcesEx_GivesTheTextsOfTheLibrary()
        {
            Assert.Equal(new[] { "Success", "Warning", "Error", "Session" },
                new[] { ResourcesEx.SuccessStatus, ResourcesEx.WarningStatus, ResourcesEx.ErrorStatus, ResourcesEx.SessionLabel });
            foreach (string text in new[] { ResourcesEx.MessageBoxCaption, ResourcesEx.CannotOpenDialogMessage, ResourcesEx.CannotRunCommandMessage, ResourcesEx.DatesNotFall, ResourcesEx.EMCInstallationDateRegKey })
                Assert.False(string.IsNullOrEmpty(text));
            Assert.Null(ResourcesEx.Success); // art is left out
        }
    }
}
