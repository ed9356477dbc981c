/*
 * A modal WinForms dialog for editing a list of directory object names. The caller passes in an
 * ArrayList, and the list view starts with its non-empty strings. Add opens SelectOUChild for the
 * domain, Exchange server, CA and computer types, and the directory object picker for the rest.
 * Import reads a text file of account names, or of domain names for ExchangeServers. OK rewrites
 * the caller's ArrayList from the list view text, and Paths collects the ADsPath of each object
 * added through the picker.
 */
using System;
using EllaVanLib.DirectoryObjectPicker;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.DirectoryServices;
using PENLib.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using EllaVanLib;

namespace PENLib.Utils
{
	/// <summary>
	/// Summary description for OUSelection.
	/// </summary>
	public class OUSelection : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.ColumnHeader columnHeader0;
		private System.Windows.Forms.Button btnImport;

		/// <summary>
		/// The caller's own ArrayList, not a copy. Import appends SIDs to it straight away, even if
		/// the dialog is later cancelled, and OK clears it and refills it with the displayed names.
		/// </summary>
		private ArrayList list;
		SelectionDialogType selectionDialogType;
		public List<string> Paths = new List<string>();
		string productDispName = string.Empty;

		/// <summary>
		/// Same as the five-argument constructor with an empty root. It also stores the product
		/// name used as the caption of this form's message boxes.
		/// </summary>
		public OUSelection(ArrayList items, string prodDisplName, SelectionDialogType type,string title, string text):this(items, type, title, text, string.Empty)
		{
			this.productDispName = prodDisplName;
		}

		private string DefaultRoot = string.Empty;
		public OUSelection(ArrayList items, SelectionDialogType type, string title, string text, string root)
		{			
			InitializeComponent();
			if (type == SelectionDialogType.Computers)
			{
				this.btnImport.Visible = true;
			}
			this.list = items;
			this.selectionDialogType = type;
			// A null root leaves DefaultRoot empty, so configureDialog skips the domain lookup and
			// Add passes an empty root to SelectOUChild.
			if (root == null)
			{
				root = string.Empty;
			}
			else
			{
				this.DefaultRoot = root;
			}
			
			//Add elements to the dependencies list
			foreach (string item in list)
			{
				if (!String.IsNullOrEmpty(item))
					listView1.Items.Add(item);
			}
			this.Text = title;
			lblText.Text = text;
			// The column header comes from the dialog type, replacing the designer's "Objects".
			listView1.Columns[0].Text = selectionDialogType.getSelectionDialogTypeTitle();
			buttonDelete.Enabled = false;
		}

		/// <summary>
		/// Write-only; call it after construction to override the visibility the constructor chose
		/// from the dialog type.
		/// </summary>
		public bool ShowImportButton
		{
			set { this.btnImport.Visible = value; }
		}

		private void configureDialog(DirectoryObjectPickerDialog dlg, SelectionDialogType objSelectionTypes)
		{		
			// Setting locations for search. 
			dlg.AllowedLocations  = (Locations.All);
			dlg.DefaultLocations  = (Locations.JoinedDomain);
			dlg.MultiSelect       = (false);
			// With a root set, the picker's TargetComputer becomes the distinguishedName of the
			// first domainDNS object found under it. Any failure, including FindOne returning
			// null, is swallowed and the picker's default target is kept.
			if (!string.IsNullOrEmpty(this.DefaultRoot))
			{
				try
				{
					
					DirectoryEntry rootEntry = new DirectoryEntry(this.DefaultRoot);

					DirectorySearcher Searcher = new DirectorySearcher(rootEntry, @"(ObjectClass = domainDNS)");					

					SearchResult result = Searcher.FindOne();

					dlg.TargetComputer = result.Properties[@"distinguishedName"][0].ToString();					
				}
				catch { }
			}
		
			// Each case sets the allowed and default object types to the same set; other types
			// leave the picker's defaults.
			switch (objSelectionTypes)
			{
				case SelectionDialogType.Groups:
				{
					dlg.AllowedObjectTypes   = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
					dlg.DefaultObjectTypes   = ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
					break;
				}
				case SelectionDialogType.Users:
				{
					dlg.AllowedObjectTypes   = ObjectTypes.Users;
					dlg.DefaultObjectTypes   = ObjectTypes.Users;
					break;
				}
				case SelectionDialogType.UsersAndGroups:
				{
					dlg.AllowedObjectTypes   = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
					dlg.DefaultObjectTypes   = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
					break;
				}
				case SelectionDialogType.Computers:
				{
					dlg.AllowedObjectTypes = ObjectTypes.Computers;
					dlg.DefaultObjectTypes = ObjectTypes.Computers;
					break;
				}
			}
			
		}
		private void ClearSelection()
		{
			foreach(int selected in listView1.SelectedIndices)
			{
				listView1.Items[selected].Selected = false;
			}	
		}
		
		private void Delete_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems.Count > 0)
			{
				foreach(System.Windows.Forms.ListViewItem selected in listView1.SelectedItems)
				{
					listView1.Items.Remove(selected);
				}
				// Reselecting the first remaining row returns focus to the list and, through
				// listView1_ItemSelectionChanged, keeps Delete enabled.
				if (listView1.Items.Count > 0)
				{
					listView1.Items[0].Selected = true;
					listView1.FocusedItem = listView1.Items[0];
				}
				listView1.Select();
			}
		}

		private void Ok_Click(object sender, System.EventArgs e)
		{			
			// Empty texts are skipped and repeats are dropped by the Contains check, so rows "A",
			// "A", "" leave the list as ["A"].
			list.Clear();
			foreach(System.Windows.Forms.ListViewItem selected in listView1.Items)
			{
				if (selected.Text!=string.Empty && !list.Contains(selected.Text))
					list.Add(selected.Text);
			}
			
			Close();
		}

		/// <summary>
		/// Replaces the filter's special characters backslash, '*', '(', ')' and NUL with a
		/// backslash and two hex digits, so "a*b" becomes "a\2ab" and matches literally. Null is
		/// returned unchanged.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (value == null)
				return value;
			StringBuilder escaped = new StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': escaped.Append(@"\5c"); break;
					case '*': escaped.Append(@"\2a"); break;
					case '(': escaped.Append(@"\28"); break;
					case ')': escaped.Append(@"\29"); break;
					case '\0': escaped.Append(@"\00"); break;
					default: escaped.Append(c); break;
				}
			}
			return escaped.ToString();
		}

		private SecurityIdentifier AccNameToSID(string account)
		{
			SecurityIdentifier result = null;
			DirectoryEntry entry = new DirectoryEntry();
			// An entry with no path binds the default domain root. Its distinguishedName is only
			// used in the error message, and because it is read outside the try, a failure here
			// reaches the caller.
			string ldapPrefix = (string) entry.Properties["distinguishedName"][0];
			entry.Dispose();
						
			try
			{
				string filt = string.Format(@"(SAMAccountName={0})", EscapeLdapFilterValue(account));
				DirectorySearcher ds = new DirectorySearcher(filt);

				SearchResult sr = ds.FindOne();
				ds.Dispose();
				// No match (sr null), a missing systemFlags value, or a value of zero or less all
				// end in the catch below, which shows a message and returns null.
				if (Int32.Parse(sr.Properties["systemFlags"][0].ToString()) <= 0)
				{
					throw new Exception("Specified account not found!");
				}

				result = new SecurityIdentifier((byte[]) sr.Properties["objectSID"][0], 0);
			}
			catch (Exception e)
			{
				Trace.TraceWarning("AccNameToSID: " + e);
				string message = string.Format(ResourceStrings.GetText155(), ldapPrefix, account );
				MessageBox.Show(message, productDispName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return result;
		}

		private string SIDToAccName(string sidText)
		{
			SecurityIdentifier sid = null;
			NTAccount acc = null;
			string result = string.Empty;

			try
			{
				sid = new SecurityIdentifier(sidText);
				Trace.TraceInformation("SIDToAccName: will be translated SID = " + sid);
				acc = sid.Translate(typeof(NTAccount)) as NTAccount;
				Trace.TraceInformation("SIDToAccName: The NT account for the SID is: " + acc.Value);
				result = acc.Value;
				// A trailing "$" is stripped, so a computer account "DOM\PC01$" shows as
				// "DOM\PC01". If translation fails, the SID text itself is returned.
				if (result.EndsWith("$"))
				{
					result = result.Remove(result.Length-1);
				}

			}
			catch (Exception e)
			{
				Trace.TraceWarning("SIDToAccName: " + e);
				result = sidText;
			}

			return result;
		}

		private IEnumerable<string> GetSIDsFromText(string text)
		{
			string[] delimiter = new string[1];
			delimiter[0] = Environment.NewLine;

			// Lines are split on Environment.NewLine only and are not trimmed, so any spaces stay
			// part of the account name searched for.
			string[] candidatesForSID =  text.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
			List<string> SIDs = new List<string>();

			try
			{
			
				// An unresolved line gives a null SID; AccNameToSID has shown its error and the line
				// is skipped, so the other lines are still imported.
				foreach (string accountName in candidatesForSID)
				{
					SecurityIdentifier accountSID = AccNameToSID(accountName);
					if (accountSID != null)
						SIDs.Add(accountSID.ToString());
				}
			}
			catch (Exception e)
			{
				// Reached only by exceptions AccNameToSID does not catch itself, such as its root
				// lookup. Any SIDs gathered so far are then discarded.
				Trace.TraceWarning("GetSIDsFromText: " + e);
				return new List<string>();
			}

			return SIDs;
		}

		private void Import_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
			
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				using (StreamReader sr = new StreamReader(dlg.FileName, System.Text.Encoding.Default)) 
				{
					// This branch reads the file again with File.ReadAllLines. The first non-blank
					// row without a '.' stops the import, and rows added before it stay in the
					// list.
					if (this.selectionDialogType == SelectionDialogType.ExchangeServers)
					{
						string[] lines = File.ReadAllLines(dlg.FileName, System.Text.Encoding.Default);
						foreach (var item in lines)
						{
							var domain = item.Trim();
							// Blank rows are skipped.
							if (string.IsNullOrEmpty(domain))
								continue;
							if (!string.IsNullOrEmpty(domain) && !domain.Contains(@"."))
							{
								var messageIncorrectDomains = "Incorrect rows detected and ignored. The domain name can't contains symbols '.'";
								MessageBox.Show(messageIncorrectDomains, productDispName, MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}
							bool isContains = false;
							foreach (ListViewItem lvi in listView1.Items)
							{
								if (lvi.Text.Equals(domain))
									isContains = true;
							}
							if (!isContains)
								listView1.Items.Add(domain);
						}
						return;
					}
					// For every other type, each resolved SID goes into the caller's list even
					// when its account name is already shown; the name is added to the view only
					// once.
					string fileText = sr.ReadToEnd();
					List<string> sids = (List<string>) GetSIDsFromText(fileText);
					string sAccountName = string.Empty;
				
					foreach (string sid in sids)
					{
						list.Add(sid);
						sAccountName = SIDToAccName(sid);
						bool isListItemContains = false;
						foreach (ListViewItem lvi in listView1.Items)
						{
							if (lvi.Text.Equals(sAccountName))
								isListItemContains = true;
						}
						if (!isListItemContains)
							listView1.Items.Add(sAccountName);
					}
				}
			}
		}

	
		/// <summary>
		/// Delete is enabled only while at least one row is selected.
		/// </summary>
		private void listView1_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
		{
			if (this.listView1.SelectedIndices.Count > 0)
			{
				this.buttonDelete.Enabled = true; 
			}
			else
			{
				this.buttonDelete.Enabled = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is disposed only on an explicit Dispose, not from the finalizer path.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader0 = new System.Windows.Forms.ColumnHeader();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.lblText = new System.Windows.Forms.Label();
			this.btnImport = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(193, 197);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.Ok_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(274, 197);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader0});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(12, 42);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(256, 149);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView1_ItemSelectionChanged);
			// 
			// columnHeader0
			// 
			this.columnHeader0.Text = "Objects";
			this.columnHeader0.Width = 229;
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new System.Drawing.Point(274, 42);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 2;
			this.buttonAdd.Text = "Add...";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler((object sender, EventArgs e) => 
			{
				try 
				{	
					if (this.selectionDialogType == SelectionDialogType.OneDomain)
					{
						SelectOUChild f = new SelectOUChild(listView1, false, this.DefaultRoot, this.productDispName);
						f.Icon = this.Icon;
						f.ShowIcon = this.ShowIcon;
						f.ShowDialog(this);
					}
					else if (this.selectionDialogType == SelectionDialogType.ExchangeServers)
					{
						SelectOUChild f = new SelectOUChild(listView1, true, this.DefaultRoot, this.productDispName);
						f.Icon = this.Icon;
						f.ShowIcon = this.ShowIcon;
						f.ShowDialog(this);
					}
					else if (this.selectionDialogType == SelectionDialogType.RootExchangeBridgeCAs)
					{
						SelectOUChild f = new SelectOUChild(listView1, true, this.DefaultRoot, ResourceStrings.GetText184(), ResourceStrings.GetText185(), this.selectionDialogType, this.productDispName);
						f.Icon = this.Icon;
						f.ShowIcon = this.ShowIcon;
						f.ShowDialog(this);
					}
					else if (this.selectionDialogType == SelectionDialogType.SubordinateBridgeCAs)
					{
						SelectOUChild f = new SelectOUChild(listView1, true, this.DefaultRoot, ResourceStrings.GetText180(), ResourceStrings.GetText181(), this.selectionDialogType, this.productDispName);
						f.Icon = this.Icon;
						f.ShowIcon = this.ShowIcon;
						f.ShowDialog(this);
					}
					else if (this.selectionDialogType == SelectionDialogType.Computers)
					{
						SelectOUChild f = new SelectOUChild(listView1, true, this.DefaultRoot, ResourceStrings.GetText180(), ResourceStrings.GetText181(), this.selectionDialogType, this.productDispName);
						f.Icon = this.Icon;
						f.ShowIcon = this.ShowIcon;
						f.ShowDialog(this);
					}
					else
					{
						DirectoryObjectPickerDialog dlg = new DirectoryObjectPickerDialog();
						this.configureDialog(dlg, this.selectionDialogType);

						DialogResult res = dlg.ShowDialog(this);
						if(res != DialogResult.OK)
							return;

						string str_path = string.Empty; 

						DirectoryObject[] selectedObjects = dlg.SelectedObjects;

						DirectoryEntry ent = new DirectoryEntry(selectedObjects[0].Path);
						if(ent == null)
							return;

						string[] attributeNames = new string[]{"msExchRecipientDisplayType", "msExchUserAccountControl"};
						ent.RefreshCache(attributeNames);

						if(ent.Properties.Contains(attributeNames[0]) && ent.Properties.Contains(attributeNames[1]))
						{
							string domainName = ent.Properties[attributeNames[1]][0].ToString();
							domainName = domainName.Remove(domainName.IndexOf('/'));
							domainName = @"LDAP://CN=Partitions,CN=Configuration" +  domainName.Replace(@"DC=", @",DC=");
							string netBiosName = EllaVanLib.AD_Utils.GetDomainNetBiosName(domainName);
							if (string.IsNullOrEmpty(netBiosName))
							{
								MessageBox.Show(ent.Properties[attributeNames[1]][0].ToString() + " - the domain is not correct.", ResourceStrings.GetText215(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							else
							{
								str_path = EllaVanLib.AD_Utils.GetDomainNetBiosName(domainName) + @"\" + ent.Properties[attributeNames[0]][0].ToString();
							}
						}
						if (!string.IsNullOrEmpty(str_path))
						{
							foreach (ListViewItem item in listView1.Items)
							{
								if (str_path.Equals(item.Text))
								{
									string caption = ResourceStrings.GetText215();
									if (!string.IsNullOrEmpty(productDispName))
										caption = productDispName;
									MessageBox.Show(this, ResourceStrings.GetText177(), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
									return;
								}
							}
							listView1.Items.Add(str_path);
							this.Paths.Add(selectedObjects[0].Path);
						}
					}
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.TraceError("AddButton_Click: Error: " + ex.Message);
					System.Diagnostics.Trace.TraceError("AddButton_Click: Trace: " + ex.StackTrace);
					MessageBox.Show(this, ex.Message, productDispName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Enabled = true;
				}
			});
			// 
			// buttonDelete
			// 
			this.buttonDelete.Location = new System.Drawing.Point(274, 71);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(75, 23);
			this.buttonDelete.TabIndex = 3;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.Delete_Click);
			// 
			// lblText
			// 
			this.lblText.Location = new System.Drawing.Point(12, 9);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(337, 30);
			this.lblText.TabIndex = 0;
			this.lblText.Text = "label1";
			// 
			// btnImport
			// 
			this.btnImport.Location = new System.Drawing.Point(274, 100);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(75, 23);
			this.btnImport.TabIndex = 6;
			this.btnImport.Text = "Import...";
			this.btnImport.UseVisualStyleBackColor = true;
			this.btnImport.Visible = false;
			this.btnImport.Click += new System.EventHandler(this.Import_Click);
			// 
			// OUSelection
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(361, 232);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.lblText);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OUSelection";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "label1";
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

	}
}
