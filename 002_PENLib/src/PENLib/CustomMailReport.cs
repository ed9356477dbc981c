using System.IO;
using System.Text.RegularExpressions;

namespace PENLib
{
    /// <summary>
    /// The subject and header of a user template file: the subject is the page title and the header
    /// is the body of the page. Both stay empty when custom templates are not used (the free
    /// edition) or the file is missing, so the callers fall back to the built-in texts.
    /// </summary>
    public class CustomMailReport
    {
        public string Subject = string.Empty;
        public string Header = string.Empty;

        public CustomMailReport(string templatePath, bool fullVersion)
        {
            if (!fullVersion || !File.Exists(templatePath))
                return;
            string text = File.ReadAllText(templatePath);
            Subject = Regex.Match(text, @"<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            Header = Regex.Match(text, @"<body>(.*?)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        }
    }
}
