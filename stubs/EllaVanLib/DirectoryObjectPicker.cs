// Stand-in for the Windows object picker as the maker's EllaVanLib.DirectoryObjectPicker wraps it
// (that library cannot be had): a small modal window where the object's path is typed. Only the
// members PENLib calls, written from its callers.
using System;
using System.Windows.Forms;

namespace EllaVanLib.DirectoryObjectPicker
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 0x1,
        Groups = 0x2,
        BuiltInGroups = 0x4,
        Computers = 0x8
    }

    [Flags]
    public enum Locations
    {
        None = 0,
        JoinedDomain = 0x1,
        All = ~0
    }

    public enum SelectionDialogType
    {
        Users,
        Groups,
        UsersAndGroups,
        Computers,
        OneDomain,
        ExchangeServers,
        RootExchangeBridgeCAs,
        SubordinateBridgeCAs,
        files_and_folders,
        services,
        computers
    }

    public static class SelectionDialogTypeExtensions
    {
        /// <summary>
        /// The column title of a list of items of this type.
        /// </summary>
        public static string getSelectionDialogTypeTitle(this SelectionDialogType type)
        {
            switch (type)
            {
                case SelectionDialogType.Users: return "User";
                case SelectionDialogType.Groups: return "Group";
                case SelectionDialogType.UsersAndGroups: return "User or group";
                case SelectionDialogType.Computers: return "Computer";
                case SelectionDialogType.OneDomain: return "Organizational unit";
                case SelectionDialogType.ExchangeServers: return "Domain";
                case SelectionDialogType.RootExchangeBridgeCAs: return "Root bridgehead certification authority";
                case SelectionDialogType.SubordinateBridgeCAs: return "Subordinate bridgehead certification authority";
                case SelectionDialogType.files_and_folders: return "File or folder";
                case SelectionDialogType.services: return "Service";
                case SelectionDialogType.computers: return "Computer";
                default: return type.ToString();
            }
        }
    }

    public class DirectoryObject
    {
        public DirectoryObject(string path)
        {
            Path = path;
            string first = path.Split(',')[0];
            Name = first.Substring(first.LastIndexOfAny(new[] { '=', '/' }) + 1);
        }

        public string Path { get; private set; }
        public string Name { get; private set; }
    }

    public class DirectoryObjectPickerDialog : Form
    {
        private readonly Label labelPrompt = new Label();
        private readonly TextBox textPath = new TextBox();
        private readonly Button buttonOK = new Button();
        private readonly Button buttonCancel = new Button();

        public DirectoryObjectPickerDialog()
        {
            labelPrompt.Name = "labelPrompt";
            labelPrompt.Text = "Object path:";
            labelPrompt.SetBounds(12, 12, 400, 16);
            textPath.Name = "textPath";
            textPath.SetBounds(12, 32, 400, 20);
            buttonOK.Name = "buttonOK";
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(256, 62, 75, 23);
            buttonOK.Click += (sender, e) => SelectedObjects = new[] { new DirectoryObject(textPath.Text) };
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(337, 62, 75, 23);
            Controls.Add(labelPrompt);
            Controls.Add(textPath);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Text = "Select object";
            ClientSize = new System.Drawing.Size(424, 97);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            SelectedObjects = new DirectoryObject[0];
        }

        /// <summary>
        /// In this stub, these settings are stored but never read. The window accepts any typed
        /// path and always yields exactly one object. The Windows object picker, by contrast, uses
        /// the object types, locations and target computer to limit what can be chosen, and it
        /// allows several objects when MultiSelect is set.
        /// </summary>
        public ObjectTypes AllowedObjectTypes { get; set; }
        public ObjectTypes DefaultObjectTypes { get; set; }
        public Locations AllowedLocations { get; set; }
        public Locations DefaultLocations { get; set; }
        public bool MultiSelect { get; set; }
        public string TargetComputer { get; set; }

        /// <summary>
        /// After OK, the one object whose path was typed.
        /// </summary>
        public DirectoryObject[] SelectedObjects { get; private set; }

        internal string Prompt
        {
            set { labelPrompt.Text = value; }
        }

        internal string InitialPath
        {
            set { textPath.Text = value; }
        }
    }
}
