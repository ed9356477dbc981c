// Stand-in for the Windows container browser (DsBrowseForContainer) as the maker's EllaVanLib wraps
// it (that library cannot be had): a small modal window where the container's path is typed. Only
// the members PENLib calls, written from its callers.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EllaVanLib.DirectoryObjectPicker;

namespace EllaVanLib.DsBrowseForContainer
{
    public struct DSBrowseInfo
    {
        public IntPtr dlgOwner;
        public string caption;
        public string title;
        public int flags;
        public IntPtr rootPath;
        public string objectClass;
    }
}

/// <summary>
/// Called by its bare name from PENLib.Utils.SelectOUChild, whose usings reach only the namespace
/// EllaVanLib (where a class of this name would clash with the namespace above), so it lives in the
/// global namespace.
/// </summary>
public static class DsBrowseForContainer
{
    /// <summary>
    /// Shows the window; on OK gives the typed path in adsPath, the object class read from its
    /// first component in bi.objectClass, and returns 1. Cancel returns 2 with both empty.
    /// </summary>
    public static int ShowDialog(ref EllaVanLib.DsBrowseForContainer.DSBrowseInfo bi, out string adsPath)
    {
        adsPath = string.Empty;
        bi.objectClass = string.Empty;
        using (var dlg = new DirectoryObjectPickerDialog())
        {
            dlg.Text = bi.caption ?? string.Empty;
            if (!string.IsNullOrEmpty(bi.title))
                dlg.Prompt = bi.title;
            if (bi.rootPath != IntPtr.Zero)
                dlg.InitialPath = Marshal.PtrToStringAuto(bi.rootPath);
            if (dlg.ShowDialog(Control.FromHandle(bi.dlgOwner)) != DialogResult.OK)
                return 2;
            adsPath = dlg.SelectedObjects[0].Path;
        }
        string dn = adsPath.Substring(adsPath.LastIndexOf('/') + 1);
        string rdnType = dn.Split('=')[0].Trim().ToUpperInvariant();
        bi.objectClass = rdnType == "OU" ? "organizationalUnit" : rdnType == "DC" ? "domainDNS" : rdnType == "CN" ? "container" : string.Empty;
        return 1;
    }
}
