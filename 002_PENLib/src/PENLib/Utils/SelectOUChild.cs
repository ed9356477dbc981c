/*
 * Dialog that lets the user pick one entry and appends it to a caller-owned ListView, refusing
 * text that already matches an item exactly. The SelectionDialogType given to the main constructor
 * picks the mode: paths typed or chosen in the directory container browser, local service display
 * names from a combo box or typed by hand, or typed computer names. In path mode Browse turns the
 * chosen ADsPath into a distinguished name, and OK checks it for a separator and against the root
 * container before adding. The ListView, root ADsPath and mode are fields read by the click
 * handlers.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;
using EllaVanLib;
using SelectionDialogType = EllaVanLib.DirectoryObjectPicker.SelectionDialogType;
using DSBrowseInfo = EllaVanLib.DsBrowseForContainer.DSBrowseInfo;

namespace PENLib.Utils
{
	public partial class SelectOUChild : Form
	{
		/// <summary>
		/// Caller's list that receives accepted entries; the dialog adds to it directly and scans
		/// it for duplicates.
		/// </summary>
		private ListView lvListView;
		/// <summary>
		/// Raw ADsPath behind the distinguished name that Browse last put in the text box.
		/// </summary>
		private string selectedPath;
		/// <summary>
		/// When false, Browse keeps reopening the picker until an organizationalUnit is chosen or
		/// the picker is cancelled.
		/// </summary>
		private bool allTypesAllowed;
		/// <summary>
		/// Mode read by the OK handler at click time; assigned only at the end of the main
		/// constructor.
		/// </summary>
		private SelectionDialogType selectionDialogType;
		private IContainer components = null;
		private Button btn_Ok;
		private Button btn_Cancel;
		private Label label1;
		private TextBox txtBoxPath;
		private Button btBrowse;
		private Label lblError;
		private CheckBox chbShowList;
		private ComboBox cmbServiceAccounts;

		/// <summary>
		/// Path-mode shortcut: keeps the default label and title and only adds the caption used by
		/// message boxes.
		/// </summary>
		public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath, string productDisplayNameTitle)
			: this(lvList, allTypesAllowed, rootADsPath, null, null, SelectionDialogType.files_and_folders)
		{
			_productDisplayNameTitle = productDisplayNameTitle;
		}
        /// <summary>
        /// Same as the six-argument constructor, then sets the message-box caption, which stays
        /// empty when that constructor is called directly.
        /// </summary>
        public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath, string strText, string strTitle, SelectionDialogType type, string productDisplayNameTitle)
            : this(lvList, allTypesAllowed, rootADsPath, strText, strTitle, type)
        {
            _productDisplayNameTitle = productDisplayNameTitle;
        }
        string _productDisplayNameTitle = string.Empty;
        string _rootADsPath = string.Empty;
		/// <summary>
		/// Builds all controls in code, wires the OK, Cancel and Browse handlers, then reshapes the
		/// layout for the chosen mode; strText and strTitle replace the label and window title only
		/// when not null.
		/// </summary>
		public SelectOUChild(ListView lvList, bool allTypesAllowed, string rootADsPath, string strText, string strTitle, SelectionDialogType type)
		{
            _rootADsPath = rootADsPath;
			this.btn_Ok = new Button();
			this.btn_Cancel = new Button();
			this.label1 = new Label();
			this.txtBoxPath = new TextBox();
			this.btBrowse = new Button();
			this.lblError = new Label();
			this.chbShowList = new CheckBox();
			this.cmbServiceAccounts = new ComboBox();
			this.SuspendLayout();

			this.btn_Ok.Location = new System.Drawing.Point(238, 71);
			this.btn_Ok.Name = "btn_Ok";
			this.btn_Ok.Size = new System.Drawing.Size(75, 23);
			this.btn_Ok.TabIndex = 6;
			this.btn_Ok.Text = @"OK";
			this.btn_Ok.UseVisualStyleBackColor = true;
			this.btn_Ok.Click += new EventHandler(
				delegate(object sender, EventArgs e)
				{
					// Nothing happens unless the text box or combo holds something; in computers
					// mode the combo is hidden and empty, so the text box decides.
					if (!string.IsNullOrEmpty(txtBoxPath.Text) || !string.IsNullOrEmpty((string)cmbServiceAccounts.SelectedItem))
					{
                        if (selectionDialogType == SelectionDialogType.files_and_folders)
                        {
                            // A path must contain a directory separator of either kind; text
                            // without one gets an error message and is not added.
                            if (txtBoxPath.Text.Contains(Path.DirectorySeparatorChar.ToString()) || txtBoxPath.Text.Contains(Path.AltDirectorySeparatorChar.ToString()))
                            {
                                // Rejects the root container itself followed by a separator or
                                // UNC-style prefix; see CheckValueForAds.
                                if (CheckValueForAds(txtBoxPath.Text))
                                {
                                    // Falls back to the window title when no product caption was
                                    // given.
                                    string prodName = string.IsNullOrEmpty(_productDisplayNameTitle) ? this.Text : _productDisplayNameTitle;
                                    MessageBox.Show(ResourceStrings.GetText040(), prodName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    return;
                                }
                                //check for change list
                                bool findCopy = false;
                                // The duplicate check is exact and case-sensitive against each
                                // item's Text.
                                foreach (ListViewItem lvi in lvListView.Items)
                                {
                                    if (lvi.Text == txtBoxPath.Text)
                                    {
                                        findCopy = true;
                                        break;
                                    }
                                }
                                if (!findCopy)
                                {
                                    lvListView.Items.Add(txtBoxPath.Text);
                                    // Only path mode closes the dialog after a successful add; the
                                    // other modes leave it open for further entries.
                                    Close();
                                }
                                else
                                {
                                    findCopy = false;
                                    MessageBox.Show(this, ResourceStrings.GetText173(), _productDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show(this, ResourceStrings.GetText174(), _productDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
						else if (selectionDialogType == SelectionDialogType.services)
						{
							string account = string.Empty;
							// Checked means the user typed the account by hand; unchecked means
							// the combo selection is used.
							if (chbShowList.Checked)
							{
								account = txtBoxPath.Text;
							}
							else
							{
								// If nothing is selected this is null.
								account = (string)cmbServiceAccounts.SelectedItem;
							}
							// An empty or null entry is not added.
							if (string.IsNullOrEmpty(account))
								return;
							bool findCopy = false;
							foreach (ListViewItem lvi in lvListView.Items)
							{
								if (account == lvi.Text)
								{
									findCopy = true;
									break;
								}
							}
							if (!findCopy)
							{
								lvListView.Items.Add(account);
							}
							else
							{
								findCopy = false;
								MessageBox.Show(ResourceStrings.GetText183(), _productDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
						}
						else if (selectionDialogType == SelectionDialogType.computers)
						{
							// No further validation: any non-empty text is accepted once it is not
							// a duplicate.
							string account = txtBoxPath.Text;
							bool findCopy = false;
							foreach (ListViewItem lvi in lvListView.Items)
							{
								if (account == lvi.Text)
								{
									findCopy = true;
									break;
								}
							}
							if (!findCopy)
							{
								lvListView.Items.Add(account);
							}
							else
							{
								findCopy = false;
								MessageBox.Show(ResourceStrings.GetText183(), _productDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
						}
					}
				}
				);

			// Together with CancelButton below, Escape also ends the dialog with a Cancel result.
			this.btn_Cancel.DialogResult = DialogResult.Cancel;
			this.btn_Cancel.Location = new System.Drawing.Point(319, 71);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.TabIndex = 7;
			this.btn_Cancel.Text = Resource.AC_TAB_CNCL;
			this.btn_Cancel.UseVisualStyleBackColor = true;
			this.btn_Cancel.Click += new EventHandler(btnCancel_Click);

			this.lblError.Location = new System.Drawing.Point(2, 51);
			this.lblError.Name = "lblError";
			this.lblError.Size = new System.Drawing.Size(351, 17);
			this.lblError.TabIndex = 4;
			this.lblError.Text = @"Incorrect value";

			this.txtBoxPath.Location = new System.Drawing.Point(5, 27);
			this.txtBoxPath.Margin = new Padding(0, 3, 3, 3);
			this.txtBoxPath.Name = "txtBoxPath";
			this.txtBoxPath.Size = new System.Drawing.Size(308, 20);
			this.txtBoxPath.TabIndex = 2;

			this.btBrowse.AutoSize = true;
			this.btBrowse.Location = new System.Drawing.Point(319, 25);
			this.btBrowse.Name = "btBrowse";
			this.btBrowse.Size = new System.Drawing.Size(75, 23);
			this.btBrowse.TabIndex = 3;
			this.btBrowse.Text = Resource.STR_BROWSE;
			this.btBrowse.UseVisualStyleBackColor = true;
			this.btBrowse.Click += new EventHandler(
				delegate(object sender, EventArgs e)
				{
				    // Opens the directory container picker; status 1 means a container was chosen,
				    // -1 gets an error message, and anything other than 1 ends the handler without
				    // changes.
				    DSBrowseInfo bi = new DSBrowseInfo();
					bi.dlgOwner = this.Handle;
					bi.caption = ResourceStrings.GetText175();
					bi.title = ResourceStrings.GetText176();

					// Base flags for the picker; an extra set of flags is OR-ed in when no root
					// path limits the tree.
					bi.flags = 0x1000000;
					if (!string.IsNullOrEmpty(_rootADsPath))
					{
						// Memory from StringToHGlobalAuto must be released with FreeHGlobal; it is
						// freed once the browser is closed.
						bi.rootPath = Marshal.StringToHGlobalAuto(_rootADsPath);
					}
					else
					{
						bi.flags |= 0x90000;
					}

					string adsPath = string.Empty;
					int status = DsBrowseForContainer.ShowDialog(ref bi, out adsPath);

					// With allTypesAllowed false, choosing an object whose class is not
					// organizationalUnit shows a warning and reopens the picker with one more flag
					// set; cancelling leaves the loop with a status other than 1.
					if (!allTypesAllowed)
					{
						while (!bi.objectClass.Equals(@"organizationalUnit") && status == 1)
						{
							MessageBox.Show(this, ResourceStrings.GetText176(), _productDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							bi.flags |= 0x40000;
							status = DsBrowseForContainer.ShowDialog(ref bi, out adsPath);
						}
					}
					// Freed only if the root string was allocated above, and only after every
					// picker pass, so the retry loop can keep using it.
					if (bi.rootPath != IntPtr.Zero)
						Marshal.FreeHGlobal(bi.rootPath);

					if (status == -1)
					{
						MessageBox.Show(@"Internal error in ADSI", _productDisplayNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					if (status != 1)
					{
						return;
					}

					if (!string.IsNullOrEmpty(adsPath))
					{
                        // The text box shows the distinguished name, not the ADsPath; if the
                        // lookup fails or returns empty, the text box is left unchanged.
                        string distinguishedName = GetOuNameFromADsPath(adsPath);
						if (!string.IsNullOrEmpty(distinguishedName))
						{
							txtBoxPath.Text = distinguishedName;
							selectedPath = adsPath;
						}
					}
				});

            lvListView = lvList;
            this.allTypesAllowed = allTypesAllowed;
            
			this.label1.Location = new System.Drawing.Point(2, 8);
			this.label1.Margin = new Padding(0, 0, 3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(310, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Container or Object Path:";
			this.chbShowList.AutoSize = true;
			this.chbShowList.Location = new System.Drawing.Point(5, 75);
			this.chbShowList.Name = "chbShowList";
			this.chbShowList.Size = new System.Drawing.Size(152, 17);
			this.chbShowList.TabIndex = 5;
			this.chbShowList.Text = Resource.type_manually;
			this.chbShowList.UseVisualStyleBackColor = true;
			this.chbShowList.Visible = false;
			// Toggling swaps which of the combo and the text box is visible; see
			// chbShowList_CheckedChanged.
			this.chbShowList.CheckedChanged += new EventHandler(chbShowList_CheckedChanged);

			this.cmbServiceAccounts.FormattingEnabled = true;
			this.cmbServiceAccounts.Location = new System.Drawing.Point(12, 27);
			this.cmbServiceAccounts.Name = "cmbServiceAccounts";
			this.cmbServiceAccounts.Size = new System.Drawing.Size(263, 21);
			this.cmbServiceAccounts.TabIndex = 1;
			this.cmbServiceAccounts.Visible = false;

			// Enter triggers OK and Escape triggers Cancel.
			this.AcceptButton = this.btn_Ok;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new System.Drawing.Size(399, 100);
			this.Controls.Add(this.chbShowList);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btBrowse);
			this.Controls.Add(this.txtBoxPath);
			this.Controls.Add(this.lblError);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Ok);
			this.Controls.Add(this.cmbServiceAccounts);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectOUChild";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = @"Select container";
			this.ResumeLayout(false);
			this.PerformLayout();

			// Mode-specific setup runs after the shared layout so it can override visibility and
			// text.
			if (type == SelectionDialogType.files_and_folders)
			{
				this.lblError.Text = ResourceStrings.GetText179();
			}
			else if (type == SelectionDialogType.services)
			{
				this.chbShowList.Visible = true;
				this.cmbServiceAccounts.Visible = true;
				this.txtBoxPath.Visible = false;
				// Lists the display names of every service on the local machine in the order
				// returned; manual entry stays available through the checkbox.
				ServiceController[] services = ServiceController.GetServices();
				foreach (ServiceController service in services)
				{
					this.cmbServiceAccounts.Items.Add(service.DisplayName);
				}
			}
			else if (type == SelectionDialogType.computers)
			{
				this.chbShowList.Visible = false;
				this.cmbServiceAccounts.Visible = false;
				this.txtBoxPath.Visible = true;
				this.lblError.Visible = false;
			}

			if (strText != null)
			{
				this.label1.Text = strText;
			}
			if (strTitle != null)
			{
				this.Text = strTitle;
			}
			this.AcceptButton = this.btn_Ok;
			this.CancelButton = this.btn_Cancel;

            // Modes without browsing hide Browse and the error label, move the bottom row up by 18
            // pixels and shrink the form by the same amount, e.g. OK's top goes from 71 to 53.
            if (type == SelectionDialogType.services || type == SelectionDialogType.computers)
            {
                this.btBrowse.Visible = false;
                this.lblError.Visible = false;
                this.txtBoxPath.Width = 307;
                this.cmbServiceAccounts.Width = 307;
                this.btn_Ok.Text = Resource.STR_OK;
                this.btn_Cancel.Text = Resource.AC_TAB_CNCL;
                this.Height = this.Height - 18;
                this.btn_Ok.Top = this.btn_Ok.Top - 18;
                this.btn_Cancel.Top = this.btn_Cancel.Top - 18;
                this.chbShowList.Top = this.chbShowList.Top - 18;
            }

			// Set last; the OK handler reads this field, not the constructor argument.
			selectionDialogType = type;
			this.txtBoxPath.Select();
		}

		/// <summary>
		/// Looks up one directory object by ADsPath and returns its distinguishedName. Returns an
		/// empty string for empty input, when the result lacks adspath or distinguishedName, or on
		/// any exception, which is swallowed.
		/// </summary>
		private string GetOuNameFromADsPath(string adsPath)
		{
			string[] propsList = null;
			string distinguishedName = string.Empty;
			if (!string.IsNullOrEmpty(adsPath))
			{
				try
				{
					DirectoryEntry de = new DirectoryEntry(adsPath);
					propsList = new string[3];
					propsList[0] = "distinguishedName";
					propsList[1] = "objectClass";
					propsList[2] = "adspath";
					string filter = "(objectClass=*)";
					// Base scope searches only the object at adsPath itself, and the filter
					// matches any class.
					DirectorySearcher deSearch = new DirectorySearcher(de, filter, propsList, SearchScope.Base);
					SearchResult result = deSearch.FindOne();
					if (result != null
						&& result.Properties.Contains(@"adspath")
						&& result.Properties.Contains(@"distinguishedName"))
					{
						distinguishedName = result.Properties["distinguishedName"][0].ToString();
					}
					deSearch.Dispose();
					de.Dispose();
				}
				catch
				{
				}
			}
			return distinguishedName;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// True when adsPath equals, ignoring case, the root's distinguished name followed by one
		/// of the suffixes. E.g. root DN OU=Sales,DC=corp rejects ou=sales,dc=corp\ through the
		/// separator suffix; with no root or a failed lookup the DN is empty, so a bare \\ or \\?\
		/// is rejected.
		/// </summary>
		private bool CheckValueForAds(string adsPath)
		{
			// The root is looked up again on every OK click in path mode that reaches this check.
			string rootDistinguishedName = GetOuNameFromADsPath(_rootADsPath);
			string[] stringsForCompare = new string[] {
				@"\\",       //\\Server
				"\\\\?\\",   //\\?\C:\   
                "\\\\?\\UNC\\",	//\\?\UNC\Server
                Path.DirectorySeparatorChar.ToString()
			};

			foreach (string s in stringsForCompare)
			{
				// Uppercasing both sides with the invariant culture makes the comparison
				// case-insensitive.
				if (adsPath.ToUpperInvariant() == (rootDistinguishedName + s).ToUpperInvariant())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Disposes the component container only when one exists, then lets Form dispose the child
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Checked shows the text box for manual entry and hides the combo, and unchecked does the
		/// reverse; the box starts unchecked, so the combo shows first.
		/// </summary>
		private void chbShowList_CheckedChanged(object sender, EventArgs e)
		{
			cmbServiceAccounts.Visible = !chbShowList.Checked;
			txtBoxPath.Visible = chbShowList.Checked;
		}
	}
}
