/*
 * Keeps Outlook contacts in step with a shared database on a network location, and holds the
 * handlers of the settings form. Each contact's dates, gender and audit fields go into a Contacts
 * row, while its text fields are packed into the shared static buffer RWDetails and written as an
 * encrypted <UID>.dat file beside the database. WriteContact and WriteENCString build that buffer,
 * and ReadContact and ReadENCString consume it in the same field order, so both sides must list
 * fields identically. A local item is linked to its row through User4 and the CWOSID user
 * property. The form handlers save options to the registry, rebuild the Folder1..FolderN list from
 * checked tree nodes, and open the chosen database to load the user's rights.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography; 
using Outlook=Microsoft.Office.Interop.Outlook;

namespace ValdeLor
{
	public partial class ELTETROForm : System.Windows.Forms.Form
	{
		#region private static bool TestField(string prevstr, string localstr, string DBstr, bool LocalPriority)
		/// <summary>
		/// ELTETROForm::TestField - A test to see whether the local version of a field should take priority over the database version
		/// </summary>
		private static bool TestField(string prevstr, string localstr, string DBstr, bool LocalPriority)
		{
			// Decides whether the local value wins. Equal local and database values need nothing,
			// and a local value unchanged since the last sync gives way. For example prev "A",
			// local "B", DB "A" means only the local copy changed, so true. With prev "A", local
			// "B", DB "C" both sides changed, and LocalPriority settles it.
			if (localstr == DBstr)
				return false;
			if (localstr == prevstr)
				return false;
			if (DBstr == prevstr)
				return true;
			if (LocalPriority)
				return true;
			return false;
		}
		#endregion
		#region private static string CopyContactFromDatabase(DBItemClass dbi, Outlook.MAPIFolder folder, Outlook.ContactItem contact)
		/// <summary>
		/// ELTETROForm::CopyContactFromDatabase - Copy a contact from the database and merge with local information
		/// </summary>
		private static string CopyContactFromDatabase(DBItemClass dbi, Outlook.MAPIFolder folder, Outlook.ContactItem contact)
		{
			// Marks an item created here, so that a failed read deletes it and a successful one
			// moves it into folder.
			bool NewContact=false;
			if (contact==null)
			{
				try
				{
					contact=(Outlook.ContactItem)objOutlook.CreateItem(Outlook.OlItemType.olContactItem);
					NewContact=true;
				}
				catch (System.Exception e)
				{
					// With IgnoreErrors set to "Y" the message box is skipped, but the error is
					// still logged; the same pattern recurs below.
					if (GetRegValue("IgnoreErrors") != "Y")
						MessageBox.Show(e.Message,"Unable to create new contact.");
					LogText("Unable to create new contact - "+e.Message,ErrorLevel.Critical);
					return "ERROR";
				}
			}
			// A failed read deletes a newly created item; an existing local contact that was passed
			// in is kept as it is.
			if (!ReadContact(contact,dbi.UID))
			{
				try
				{
					if (NewContact)
						contact.Delete();
				}
				catch
				{
				}
				return "ERROR";
			}
			// A date is copied only when it lies strictly between UnassignedDate and the year
			// 3000; otherwise the contact keeps its current value.
			if (dbi.Anniversary<new DateTime(3000,1,1,0,0,0,0) && dbi.Anniversary>StaticSystem.UnassignedDate)
				contact.Anniversary=dbi.Anniversary;
			if (dbi.Birthday<new DateTime(3000,1,1,0,0,0,0) && dbi.Birthday>StaticSystem.UnassignedDate)
				contact.Birthday=dbi.Birthday;
			// The database stores the gender as the integer that CopyContactToDatabase takes from
			// the OlGender enum, so this cast reverses it.
			contact.Gender=(Outlook.OlGender)dbi.Gender;
			// User4 carries the UID as text; ModifyDatabaseContact reads it back from here to find
			// the row and file.
			contact.User4=dbi.UID.ToString();
			try
			{
				// A failed move of a new item is ignored and the save still goes ahead.
				if (NewContact)
				{
					try
					{
						contact.Move(folder);
					}
					catch
					{
					}
				}
				else
				{
					// Folders are compared by Name only, so two folders with the same name in
					// different places count as the same and no move happens.
					Outlook.MAPIFolder CurrentFolder=(Outlook.MAPIFolder)contact.Parent;
					if (CurrentFolder.Name != folder.Name)
						contact.Move(folder);
				}
				
				// A failed save is reported and logged, but the method carries on and still
				// returns the name.
				contact.Save();
			}
			catch (System.Exception es)
			{
				if (GetRegValue("IgnoreErrors") != "Y")
					MessageBox.Show(es.Message,"Unable to save contact.");
				LogText("Unable to save contact - "+es.Message,ErrorLevel.Critical);
			}
			try
			{
				// The item was already saved above, so discarding on close drops nothing written
				// here.
				contact.Close(Outlook.OlInspectorClose.olDiscard);
			}
			catch
			{
			}
			// FullName is not read from the file; it reflects the name fields that ReadContact
			// set.
			return contact.FullName;
		}
		#endregion
		#region private static int CopyContactToDatabase(Outlook.ContactItem contact, int FolderNum)
		/// <summary>
		/// ELTETROForm::CopyContactToDatabase - Copy a contact to the database
		/// </summary>
		private static int CopyContactToDatabase(Outlook.ContactItem contact, int FolderNum)
		{
			// Every column and value piece starts with ", ", and Substring(2) strips the first
			// one; for example ", Anniversary, Birthday" becomes "Anniversary, Birthday".
			string fs="";
			string fv="";

			fs=fs+", Anniversary";
			// Dates go between # marks as date literals in the query text.
			fv=fv+", #"+StaticSystem.ConvertToSQLDate(contact.Anniversary)+"#";
			fs=fs+", Birthday";
			fv=fv+", #"+StaticSystem.ConvertToSQLDate(contact.Birthday)+"#";
			fs=fs+", Gender";
			fv=fv+", "+((int)contact.Gender).ToString();
			fs=fs+", LastMod, LastModBy, FolderID, Owner, Created";
			// thisEvent stamps both LastMod and Created, and UserID fills both LastModBy and
			// Owner.
			fv=fv+", "+thisEvent.ToString()+", "+UserID.ToString()+", "+FolderNum.ToString()+", "+UserID.ToString()+", "+thisEvent.ToString();

			if (fs!="")
			{
				OLEDBAccess.ExecuteQuery("INSERT INTO Contacts ("+fs.Substring(2)+") VALUES ( "+fv.Substring(2)+")");
			}
			// Takes the UID that the insert above gave on this connection, whatever other clients
			// insert meanwhile.
			int UID=OLEDBAccess.GetSingleInt("SELECT @@IDENTITY");
			// Returns 0 as the failure value when the encrypted file cannot be written.
			if (!WriteContact(contact,UID))
				return 0;
			IsUpdated=true;
			// Links the local item to the new row in two places, User4 and the CWOSID property,
			// and records the item's current LastModificationTime in CWOSModified.
			contact.User4=UID.ToString();
			SetProperties(contact.UserProperties,contact.LastModificationTime,UID);
			try
			{
				contact.Save();
			}
			catch (System.Exception es)
			{
				if (GetRegValue("IgnoreErrors") != "Y")
					MessageBox.Show(es.Message,"Unable to save modified contact.");
				LogText("Unable to save modified contact - "+es.Message,ErrorLevel.Critical);
			}
			// The new UID, which callers can keep for later updates.
			return UID;
		}
		#endregion
		#region private static string ModifyDatabaseContact(Outlook.ContactItem contact)
		/// <summary>
		/// ELTETROForm::ModifyDatabaseContact - Modify a contact in the database (from local version)
		/// </summary>
		private static string ModifyDatabaseContact(Outlook.ContactItem contact)
		{
			// Uses the same leading ", " scheme as the insert, removed by Substring(2) below.
			string fv="";
			fv=fv+", Anniversary = #"+StaticSystem.ConvertToSQLDate(contact.Anniversary)+"#";
			fv=fv+", Birthday = #"+StaticSystem.ConvertToSQLDate(contact.Birthday)+"#";
			fv=fv+", Gender = "+((int)contact.Gender).ToString();
			fv=fv+", LastMod = "+thisEvent.ToString()+", LastModBy = "+UserID.ToString();
			int UID=StaticSystem.StrToInt(contact.User4);
			try
			{
				// Keeps the current file as prev<UID>.dat (overwriting any older copy) before
				// WriteContact replaces it, so ReadContact with previous set can load the last
				// synced version. A failed copy, such as when no file exists yet, is ignored.
				System.IO.File.Copy(ShareName+"\\OutlookShare\\"+UID.ToString()+".dat",ShareName+"\\OutlookShare\\prev"+UID.ToString()+".dat",true);
			}
			catch
			{
			} 
			// Properties are stamped only once the file is written, so a failed write leaves the
			// local contact unmarked.
			if (!WriteContact(contact,UID))
				return "ERROR";
			SetProperties(contact.UserProperties,contact.LastModificationTime,UID);
			IsUpdated=true;

			if (fv!="")
			{
				// Runs only after the file was written, because a failed write returns earlier and
				// leaves the row untouched.
				OLEDBAccess.ExecuteQuery("UPDATE Contacts SET "+fv.Substring(2)+" WHERE UID = "+UID.ToString());
			}
			return contact.FullName;
		}
		#endregion
		#region private static ContactEntry FindContact(ArrayList arrContacts, int ContactID)
		/// <summary>
		/// Linear search returning the first entry with a matching ID, or null when none matches;
		/// every element must be a ContactEntry or the cast throws.
		/// </summary>
		private static ContactEntry FindContact(ArrayList arrContacts, int ContactID)
		{
			for (int i=0;i<arrContacts.Count;i++)
			{
				ContactEntry ce=(ContactEntry)arrContacts[i];
				if (ce.ID==ContactID)
					return ce;
			}
			return null;
		}
		#endregion
		#region private void treeView1_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		/// <summary>
		/// Node text has the form "name [shared folder] mode - kind". For example "Contacts [Team]
		/// Read Only - Email" parses to bef "Contacts", fol "Team", sync Read and aft " - Email".
		/// Checking a node opens a dialog to choose the shared folder, and unchecking resets it to
		/// NOT SHARED.
		/// </summary>
		private void treeView1_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Checks made in code while the tree is being filled must not open dialogs.
			if (LoadingFolders)
				return;
			string str=e.Node.Text+" ";
			string bef="";
			string fol="";
			string aft="";
			// Without "Write Only" or "Read Only" in the text, the mode stays Full.
			SyncMode sync=SyncMode.Full;
			int pos=str.IndexOf("[");
			if (pos>-1)
			{
				bef=str.Substring(0,pos).Trim();
				str=str.Substring(pos+1);
			}
			pos=str.IndexOf("]");
			if (pos>-1)
			{
				fol=str.Substring(0,pos).Trim();
				str=str.Substring(pos+1);
			}
			pos=str.IndexOf(" - ");
			if (pos>0)
			{	
				if (str.IndexOf("Write Only")>-1)
					sync=SyncMode.Write;
				if (str.IndexOf("Read Only")>-1)
					sync=SyncMode.Read;
				str=str.Substring(pos);
			}
			aft=str.TrimEnd(' ');
			// A node without a bracketed folder part cannot be checked at all.
			if (fol=="")
			{
				e.Cancel=true;
				return;
			}
			// Unchecking rewrites the text with NOT SHARED and drops the mode words; the uncheck
			// itself goes through.
			if (e.Node.Checked)
			{
				e.Node.Text=bef+" [NOT SHARED]"+aft;
				return;
			}
			// Nodes whose kind mentions Email get the dialog that also sets the sync mode; others
			// get the plain folder dialog.
			if (aft.IndexOf("Email")>-1)
			{
				ShareEmailFolder se=new ShareEmailFolder();
				se.syncMode=sync;
				se.FolderSelected=fol;
				if (se.ShowDialog()==DialogResult.OK)
				{
					string s1="";
					if (se.syncMode==SyncMode.Read)
						s1=" Read Only";
					if (se.syncMode==SyncMode.Write)
						s1=" Write Only";
					e.Node.Text=bef+" ["+se.FolderSelected+"]"+s1+aft;
					// Choosing NOT SHARED still updates the text but cancels the check, so the
					// node stays unchecked.
					if (se.FolderSelected=="NOT SHARED")
						e.Cancel=true;

				}
				else
					e.Cancel=true;
			}
			else
			{
				ShareFolder sh=new ShareFolder();
				sh.FolderSelected=fol;
				if (sh.ShowDialog()==DialogResult.OK)
				{
					e.Node.Text=bef+"["+sh.FolderSelected+"]"+aft;
					if (sh.FolderSelected=="NOT SHARED")
						e.Cancel=true;
				}
				else
					e.Cancel=true;
			}
		}
		#endregion
		private void treeView1_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Stores the form's settings in the registry and applies the log settings to the running
		/// process.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			ShareName="";
			if (this.cbLocation.SelectedIndex>-1)
				ShareName=this.cbLocation.Items[this.cbLocation.SelectedIndex].ToString();
			SetRegValue("ShareName",ShareName);
			SetRegValue("SyncEvery",this.upCheckPeriod.Value.ToString());
			if (this.cbStartUp.Checked!=GetStartUp())
				SetStartUp(this.cbStartUp.Checked);
			// The saved folder list is rebuilt only when the tree was loaded; otherwise the old
			// FolderN values are left as they were.
			if (FoldersLoaded)
			{
				// Removes each old FolderN value under the current user's Software key; passing
				// false stops a missing value from throwing.
				int nf=StaticSystem.StrToInt(GetRegValue("NumFolders"));
				for (int i=1;i<=nf;i++)
				{
					Microsoft.Win32.RegistryKey Swkey=Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software");
					Microsoft.Win32.RegistryKey CWKey=Swkey.CreateSubKey("Company Works");
					Microsoft.Win32.RegistryKey ELTETROKey=CWKey.CreateSubKey("OutlookShare");
					ELTETROKey.DeleteValue("Folder"+i.ToString(),false);
					ELTETROKey.Close();
					CWKey.Close();
					Swkey.Close();
				}
				// Numbering restarts at 1, so the new list has no gaps, whatever the old count
				// was.
				nf=0;
				for (int i=0;i<this.treeView1.Nodes.Count;i++)
				{
					AddFoldersRecurse(ref nf, treeView1.Nodes[i]);
				}
				SetRegValue("NumFolders",nf.ToString());
			}
			if (cbFullUpdate.Checked)
				SetRegValue("FullUpdate","Y");
			else
				SetRegValue("FullUpdate","N");
			if (this.cbSilentMode.Checked)
				SetRegValue("IgnoreErrors","Y");
			else
				SetRegValue("IgnoreErrors","N");
			SetRegValue("LogPath",this.tbLogFileName.Text);
			SetRegValue("LogLevel",this.cbLogLevel.SelectedIndex.ToString());
			SetRegValue("WriteLog",StaticSystem.BoolToStr(this.cbWriteLogFile.Checked));
			// LogPath is emptied when writing the log file is turned off, while the typed path is
			// still kept in the registry.
			LogPath=this.tbLogFileName.Text;
			LogLevel=this.cbLogLevel.SelectedIndex;
			if (!this.cbWriteLogFile.Checked)
				LogPath="";
		}
		/// <summary>
		/// Depth-first and parent before children, so a checked root and its checked child become
		/// Folder1 and Folder2. A checked node under an unchecked parent is still counted.
		/// </summary>
		private void AddFoldersRecurse(ref int foldnum, TreeNode parentNode)
		{
			if (parentNode.Checked)
			{
				foldnum++;
				SetRegValue("Folder"+foldnum.ToString(),FullNodeString(parentNode));
			}
			for (int i=0;i<parentNode.Nodes.Count;i++)
			{
				AddFoldersRecurse(ref foldnum, parentNode.Nodes[i]);
			}
		}
		private string FullNodeString(TreeNode tn)
		{
			return FullNodeString(tn,true);
		}
		/// <summary>
		/// Joins node texts from the root down with "|". Text after the last " - " is cut from
		/// every level, and only the lowest node keeps its bracketed folder. For example, parent
		/// "Mailbox [X] - Email" and child "Contacts [Team] Read Only - Contacts" give
		/// "Mailbox|Contacts [Team] Read Only".
		/// </summary>
		private string FullNodeString(TreeNode tn, bool Lowest)
		{
			if (tn==null)
				return "";
			string str=tn.Text;
			// Remove the email, not shared, read only, etc.
			int pos=str.LastIndexOf(" - ");
			if (pos>-1)
				str=str.Substring(0,pos).Trim();
			// If we are NOT looking at the lowest in the list, remove the folder name
			if (!Lowest)
			{
				pos=str.LastIndexOf("[");
				if (pos>-1)
					str=str.Substring(0,pos).Trim();
			}
			if (tn.Parent==null)
				return str;
			return FullNodeString(tn.Parent,false)+"|"+str;
		}
		/// <summary>
		/// A location without a database file is rejected; setting SelectedIndex to -1 raises this
		/// handler again, which then only updates the Administer button.
		/// </summary>
		private void cbLocation_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.cbLocation.SelectedIndex>-1)
			{
				string NewLocation=this.cbLocation.Items[this.cbLocation.SelectedIndex].ToString()+"\\OutlookShare\\valdelor.mdb";
				if (!System.IO.File.Exists(NewLocation))
				{
					MessageBox.Show("There is no Brightfield Outlook Share database on the computer you selected. To create a new database, use the 'Administration' tab.");
					this.cbLocation.SelectedIndex=-1;
					return;
				}
				
				// Save values to be shared
				tempShareName=this.cbLocation.Items[this.cbLocation.SelectedIndex].ToString();
				RefreshFolders=true;
				// The connection is reopened on the new database before GetRights, so the rights
				// come from the chosen location.
				OLEDBAccess.CloseConnection();
				OLEDBAccess.OpenConnection(tempShareName+"\\OutlookShare\\valdelor.mdb");
				GetRights();
			}
			this.btnAdminister.Enabled=(userRights.Admin==RightsValues.any);
		}
		/// <summary>
		/// Rights are looked up by "machine/user", with quotes doubled for the SQL literal. The
		/// Rights value holds one digit per right at the fixed positions 0 to 12 read below.
		/// </summary>
		private static void GetRights()
		{
			string user=System.Environment.MachineName+"/"+System.Environment.UserName;
			string rights=OLEDBAccess.GetSingleString("SELECT Rights FROM Users WHERE User = '"+user.Replace("'","''")+"'");
			userRights.Admin=GetSingleRight(rights,0);
			userRights.Create_contact=GetSingleRight(rights,1);
			userRights.Modify_contact=GetSingleRight(rights,2);
			userRights.Delete_contact=GetSingleRight(rights,3);
			userRights.Create_subfolder=GetSingleRight(rights,4);
			userRights.Create_email=GetSingleRight(rights,5);
			userRights.Delete_email=GetSingleRight(rights,6);
			userRights.Create_diary=GetSingleRight(rights,7);
			userRights.Modify_diary=GetSingleRight(rights,8);
			userRights.Delete_diary=GetSingleRight(rights,9);
			userRights.Create_task=GetSingleRight(rights,10);
			userRights.Modify_task=GetSingleRight(rights,11);
			userRights.Delete_task=GetSingleRight(rights,12);
		}
		/// <summary>
		/// A position beyond the string gives none; for example rights "21" at index 5 gives none.
		/// Otherwise the single digit is cast to RightsValues.
		/// </summary>
		private static RightsValues GetSingleRight(string allrights,int index)
		{
			if (index<0 || index>=allrights.Length)
				return RightsValues.none;
			return (RightsValues)StaticSystem.StrToInt(allrights.Substring(index,1));
		}
		private void tabControl1_TabIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Enables timer1 only when the second tab is shown and the folders have not yet been
			// loaded.
			if (this.tabControl1.SelectedIndex==1 && !FoldersLoaded)
				this.timer1.Enabled=true;
		}

		/// <summary>
		/// The create button is enabled only for a location that has no database yet.
		/// </summary>
		private void cbNewLocation_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnCreateDatabase.Enabled=false;
			if (this.cbNewLocation.SelectedIndex>-1)
			{
				string NewLocation=this.cbNewLocation.Items[this.cbNewLocation.SelectedIndex].ToString()+"\\OutlookShare\\valdelor.mdb";
				if (System.IO.File.Exists(NewLocation))
				{
					MessageBox.Show("There is already a Brightfield Outlook Share on '"+NewLocation+"'\nPlease select a different location.");
					this.cbNewLocation.SelectedIndex=-1;
					return;
				}
				btnCreateDatabase.Enabled=true;
			}
		}

		private void btnCreateDatabase_Click(object sender, System.EventArgs e)
		{
			string CreateDir=this.cbNewLocation.Items[this.cbNewLocation.SelectedIndex].ToString();
			if (!System.IO.Directory.Exists(CreateDir+"\\OutlookShare"))
			{
				try
				{
					System.IO.Directory.CreateDirectory(CreateDir+"\\OutlookShare");
				}
				catch
				{
					MessageBox.Show("Unable to create directory on '"+CreateDir+"'.\nPlease ensure you have administration rights on this location.");
					return;
				}
			}
			try
			{
				// File.Copy without overwrite fails if the target exists, so an existing database
				// is never replaced here.
				System.IO.File.Copy(CWD+"\\blankdb.mdb",CreateDir+"\\OutlookShare\\valdelor.mdb");
			}
			catch
			{
				MessageBox.Show("Unable to create database on '"+CreateDir+"'.\nPlease ensure you have administration rights on this location.");
				return;
			}
			// The copy must exist before the location is selected, because selecting it runs
			// cbLocation_SelectedIndexChanged, which rejects a location without a database file.
			// That handler reads rights before the user row below exists.
			int pos=this.cbLocation.FindStringExact(CreateDir);
			if (pos==-1)
			{
				this.cbLocation.Items.Add(CreateDir);
				pos=this.cbLocation.Items.Count-1;
			}
			this.cbLocation.SelectedIndex=pos;
			string user=System.Environment.MachineName+"/"+System.Environment.UserName;
			OLEDBAccess.OpenConnection(CreateDir+"\\OutlookShare\\valdelor.mdb");
			// The creator is added with the admin default rights. Their first digit is the admin
			// right, so the Administer button is enabled right away.
			OLEDBAccess.ExecuteQuery("INSERT INTO Users (User, LastUpdatedEvent, Rights) VALUES ('"+user.Replace("'","''")+"', 0, '"+AdminDefaultRights+"')");
			this.btnAdminister.Enabled=true;
			MessageBox.Show("A database has been created on '"+CreateDir+"'.\n\nTo share information using this database, set all users to look for the database on '"+CreateDir+"'.");
			btnCreateDatabase.Enabled=false;
			RefreshFolders=true;
		}

		/// <summary>
		/// A check period under 60 seconds is replaced by 1800 and shown in minutes, 1800/60 = 30.
		/// </summary>
		private void ELTETROForm_Load(object sender, System.EventArgs e)
		{
			this.cbLocation.SelectedIndex=cbLocation.FindStringExact(ShareName);
			if (CheckEverySeconds<60)
				CheckEverySeconds=1800;
			this.upCheckPeriod.Value=CheckEverySeconds/60;
			this.cbStartUp.Checked=GetStartUp();
			this.cbFullUpdate.Checked=(ELTETROForm.GetRegValue("FullUpdate")=="Y");
			// userRights is recreated, then filled only when a share is selected and its database
			// opens.
			userRights=new UserRights();

			// Get User rights
			if (this.cbLocation.SelectedIndex>-1)
			{
				if (OLEDBAccess.OpenConnection(ShareName+"\\OutlookShare\\valdelor.mdb"))
					GetRights();
			}
			this.btnAdminister.Enabled=(userRights.Admin==RightsValues.any);
		}
		/// <summary>
		/// Appends the length as five zero-padded digits, then the text; for example "Bob" gives
		/// "00003Bob". Null writes "00000", the same as empty. The text must stay under 100000
		/// characters for the five-digit prefix to hold.
		/// </summary>
		private static void WriteENCString(string text)
		{
			if (text==null)
			{
				RWDetails=RWDetails+"00000";
				return;
			}
			RWDetails=RWDetails+String.Format("{0:00000}",text.Length)+text;
		}
		private static bool WriteContact(Outlook.ContactItem contact, int ID)
		{
			RWDetails="";
			// An empty FileAs is filled from the FileAs setting: 0 gives "Lee, Ann", 1 gives "Ann
			// Lee", 2 the full name and 3 the company. Any other value leaves it empty, and with
			// no first or last name the company is used whatever the setting.
			int FA=StaticSystem.StrToInt(ELTETROForm.GetRegValue("FileAs"));
			string FirstName="";
			if (contact.FirstName!=null)
				FirstName=contact.FirstName;
			string LastName="";
			if (contact.LastName!=null)
				LastName=contact.LastName;
			string Company="";
			if (contact.CompanyName!=null)
				Company=contact.CompanyName;
			string FullName="";
			if (contact.FullName!=null)
				FullName=contact.FullName;
			bool GenerateFileAs=true;
			if (contact.FileAs!=null && contact.FileAs!="")
				GenerateFileAs=false;
			if (GenerateFileAs)
			{
				if (FirstName=="" && LastName=="")
					contact.FileAs=Company;
				else
				{
					switch (FA)
					{
						case 0:
						{
							if (FirstName=="")
								contact.FileAs=LastName;
							else if (LastName=="")
								contact.FileAs=FirstName;
							else
								contact.FileAs=LastName+", "+FirstName;
							break;
						}
						case 1:
						{
							contact.FileAs=FirstName+" "+LastName;
							contact.FileAs=contact.FileAs.Trim();
							break;
						}
						case 2:
						{
							contact.FileAs=FullName;
							break;
						}
						case 3:
						{
							contact.FileAs=Company;
							break;
						}
					}
				}
			}
			// This field order is the file format; ReadContact must read the same fields in the
			// same order.
			WriteENCString(contact.Account);
			WriteENCString(contact.AssistantName);
			WriteENCString(contact.AssistantTelephoneNumber);
			WriteENCString(contact.BillingInformation);
			WriteENCString(contact.Body);
			WriteENCString(contact.Business2TelephoneNumber);
			WriteENCString(contact.BusinessAddress);
			WriteENCString(contact.BusinessAddressCity);
			WriteENCString(contact.BusinessAddressCountry);
			WriteENCString(contact.BusinessAddressPostalCode);
			WriteENCString(contact.BusinessAddressPostOfficeBox);
			WriteENCString(contact.BusinessAddressState);
			WriteENCString(contact.BusinessAddressStreet);
			WriteENCString(contact.BusinessFaxNumber);
			WriteENCString(contact.BusinessHomePage);
			WriteENCString(contact.BusinessTelephoneNumber);
			WriteENCString(contact.CallbackTelephoneNumber);
			WriteENCString(contact.CarTelephoneNumber);
			WriteENCString(contact.Categories);
			WriteENCString(contact.Children);
			WriteENCString(contact.Companies);
			WriteENCString(contact.CompanyName);
			WriteENCString(contact.ComputerNetworkName);
			WriteENCString(contact.CustomerID);
			WriteENCString(contact.Department);
			WriteENCString(contact.Email1Address);
			WriteENCString(contact.Email1AddressType);
			WriteENCString(contact.Email2Address);
			WriteENCString(contact.Email2AddressType);
			WriteENCString(contact.Email3Address);
			WriteENCString(contact.Email3AddressType);
			WriteENCString(contact.FileAs);
			WriteENCString(contact.FirstName);
			WriteENCString(contact.FTPSite);
			WriteENCString(contact.FullName);
			WriteENCString(contact.GovernmentIDNumber);
			WriteENCString(contact.Hobby);
			WriteENCString(contact.Home2TelephoneNumber);
			WriteENCString(contact.HomeAddress);
			WriteENCString(contact.HomeAddressCity);
			WriteENCString(contact.HomeAddressCountry);
			WriteENCString(contact.HomeAddressPostalCode);
			WriteENCString(contact.HomeAddressPostOfficeBox);
			WriteENCString(contact.HomeAddressState);
			WriteENCString(contact.HomeAddressStreet);
			WriteENCString(contact.HomeFaxNumber);
			WriteENCString(contact.HomeTelephoneNumber);
			WriteENCString(contact.Initials);
			WriteENCString(contact.InternetFreeBusyAddress);
			WriteENCString(contact.ISDNNumber);
			WriteENCString(contact.JobTitle);
			WriteENCString(contact.Language);
			WriteENCString(contact.LastName);
			WriteENCString(contact.ManagerName);
			WriteENCString(contact.MessageClass);
			WriteENCString(contact.MiddleName);
			WriteENCString(contact.MobileTelephoneNumber);
			WriteENCString(contact.NetMeetingAlias);
			WriteENCString(contact.NetMeetingServer);
			WriteENCString(contact.NickName);
			WriteENCString(contact.OfficeLocation);
			WriteENCString(contact.OrganizationalIDNumber);
			WriteENCString(contact.OtherAddress);
			WriteENCString(contact.OtherAddressCity);
			WriteENCString(contact.OtherAddressCountry);
			WriteENCString(contact.OtherAddressPostalCode);
			WriteENCString(contact.OtherAddressPostOfficeBox);
			WriteENCString(contact.OtherAddressState);
			WriteENCString(contact.OtherAddressStreet);
			WriteENCString(contact.OtherFaxNumber);
			WriteENCString(contact.OtherTelephoneNumber);
			WriteENCString(contact.PagerNumber);
			WriteENCString(contact.PersonalHomePage);
			WriteENCString(contact.PrimaryTelephoneNumber);
			WriteENCString(contact.Profession);
			WriteENCString(contact.RadioTelephoneNumber);
			WriteENCString(contact.ReferredBy);
			WriteENCString(contact.Spouse);
			WriteENCString(contact.Subject);
			WriteENCString(contact.Suffix);
			WriteENCString(contact.TelexNumber);
			WriteENCString(contact.Title);
			WriteENCString(contact.TTYTDDTelephoneNumber);
			WriteENCString(contact.User1);
			WriteENCString(contact.User2);
			WriteENCString(contact.User3);
			WriteENCString(contact.UserCertificate);
			WriteENCString(contact.WebPage);
			WriteENCString(contact.YomiFirstName);
			WriteENCString(contact.YomiCompanyName);
			WriteENCString(contact.YomiLastName);
			System.IO.StreamWriter sw=null;
			System.IO.FileStream fs=null;
			System.Security.Cryptography.CryptoStream cs=null;
			try
			{
				// The key and IV come from OLEDBAccess, the same ones that ReadContact uses to
				// decrypt.
				ICryptoTransform tran=Rijndael.Create().CreateEncryptor(OLEDBAccess.GetKey(),OLEDBAccess.GetIV());
				if (tran==null)
				{
					LogText("Unable to access cryptotransform system.",ErrorLevel.Critical);
					return false;
				}

				// FileMode.Create truncates an existing file, which is why ModifyDatabaseContact
				// copies it to prev first.
				fs=new System.IO.FileStream(ShareName+"\\OutlookShare\\"+ID.ToString()+".dat",System.IO.FileMode.Create); 
				if (fs==null)
				{
					LogText("Unable to open file '"+ID.ToString()+".dat' for writing.",ErrorLevel.Critical);
					return false;
				}
				cs=new CryptoStream(fs,tran,System.Security.Cryptography.CryptoStreamMode.Write);
				if (cs==null)
				{
					LogText("Unable to open decrypytion stream.",ErrorLevel.Critical);
					return false;
				}
				sw=new System.IO.StreamWriter(cs); 
				sw.Write(RWDetails); 
				// Flush pushes the writer's text into the crypto stream, and FlushFinalBlock
				// writes the final padded block; without them the file would end early and fail to
				// decrypt.
				sw.Flush();
				cs.FlushFinalBlock();

			}
			catch (System.Exception ex)
			{
				if (GetRegValue("IgnoreErrors") != "Y")
					MessageBox.Show(ex.Message,"Error writing contact details");
				LogText("Error writing contact details - "+ex.Message,ErrorLevel.Critical);
				if (fs!=null)
					fs.Close();
				return false;
			}
			if (sw!=null)
				sw.Close();
			if (fs!=null)
				fs.Close();
			if (cs!=null)
				cs.Close();
			return true;
		}
		/// <summary>
		/// Takes one field off the front of RWDetails. "00003Bob00000" gives "Bob" and leaves
		/// "00000". Fewer than six characters gives "" and consumes nothing, and a length larger
		/// than the rest is clamped to what remains.
		/// </summary>
		private static string ReadENCString()
		{
			if (RWDetails.Length<6)
				return "";
			int pos=StaticSystem.StrToInt(RWDetails.Substring(0,5));
			string ret="";
			if (pos>0)
			{
				if (RWDetails.Length<pos+5)
					pos=RWDetails.Length-5;
				ret=RWDetails.Substring(5,pos);
			}
			if (RWDetails.Length<=pos+5)
				RWDetails="";
			else
				RWDetails=RWDetails.Substring(pos+5);
			return ret;
		}
		private static bool ReadContact(Outlook.ContactItem contact, int ID)
		{
			return ReadContact(contact,ID,false);
		}
		private static bool ReadContact(Outlook.ContactItem contact, int ID, bool previous)
		{
			// Reads <ID>.dat, or the last synced copy prev<ID>.dat, with the key, IV and field
			// order that WriteContact uses.
			string FileName=ShareName+"\\OutlookShare\\"+(previous ? "prev" : "")+ID.ToString()+".dat";
			try
			{
				ICryptoTransform tran=Rijndael.Create().CreateDecryptor(OLEDBAccess.GetKey(),OLEDBAccess.GetIV());
				using (System.IO.FileStream fs=new System.IO.FileStream(FileName,System.IO.FileMode.Open,System.IO.FileAccess.Read))
				using (CryptoStream cs=new CryptoStream(fs,tran,CryptoStreamMode.Read))
				using (System.IO.StreamReader sr=new System.IO.StreamReader(cs))
					RWDetails=sr.ReadToEnd();
			}
			catch (System.Exception ex)
			{
				LogText("Error reading contact details - "+ex.Message,ErrorLevel.Critical);
				return false;
			}
			// Every listed field is overwritten, including blank ones, so the file's values
			// replace the local ones. Data that ends early leaves the remaining fields empty.
			contact.Account=ReadENCString();
			contact.AssistantName=ReadENCString();
			contact.AssistantTelephoneNumber=ReadENCString();
			contact.BillingInformation=ReadENCString();
			contact.Body=ReadENCString();
			contact.Business2TelephoneNumber=ReadENCString();
			contact.BusinessAddress=ReadENCString();
			contact.BusinessAddressCity=ReadENCString();
			contact.BusinessAddressCountry=ReadENCString();
			contact.BusinessAddressPostalCode=ReadENCString();
			contact.BusinessAddressPostOfficeBox=ReadENCString();
			contact.BusinessAddressState=ReadENCString();
			contact.BusinessAddressStreet=ReadENCString();
			contact.BusinessFaxNumber=ReadENCString();
			contact.BusinessHomePage=ReadENCString();
			contact.BusinessTelephoneNumber=ReadENCString();
			contact.CallbackTelephoneNumber=ReadENCString();
			contact.CarTelephoneNumber=ReadENCString();
			contact.Categories=ReadENCString();
			contact.Children=ReadENCString();
			contact.Companies=ReadENCString();
			contact.CompanyName=ReadENCString();
			contact.ComputerNetworkName=ReadENCString();
			contact.CustomerID=ReadENCString();
			contact.Department=ReadENCString();
			contact.Email1Address=ReadENCString();
			contact.Email1AddressType=ReadENCString();
			contact.Email2Address=ReadENCString();
			contact.Email2AddressType=ReadENCString();
			contact.Email3Address=ReadENCString();
			contact.Email3AddressType=ReadENCString();
			contact.FileAs=ReadENCString();
			contact.FirstName=ReadENCString();
			contact.FTPSite=ReadENCString();
			// The value is still consumed so that the fields after it stay aligned.
			ReadENCString();	// FullName is derived from the name fields
			contact.GovernmentIDNumber=ReadENCString();
			contact.Hobby=ReadENCString();
			contact.Home2TelephoneNumber=ReadENCString();
			contact.HomeAddress=ReadENCString();
			contact.HomeAddressCity=ReadENCString();
			contact.HomeAddressCountry=ReadENCString();
			contact.HomeAddressPostalCode=ReadENCString();
			contact.HomeAddressPostOfficeBox=ReadENCString();
			contact.HomeAddressState=ReadENCString();
			contact.HomeAddressStreet=ReadENCString();
			contact.HomeFaxNumber=ReadENCString();
			contact.HomeTelephoneNumber=ReadENCString();
			contact.Initials=ReadENCString();
			contact.InternetFreeBusyAddress=ReadENCString();
			contact.ISDNNumber=ReadENCString();
			contact.JobTitle=ReadENCString();
			contact.Language=ReadENCString();
			contact.LastName=ReadENCString();
			contact.ManagerName=ReadENCString();
			contact.MessageClass=ReadENCString();
			contact.MiddleName=ReadENCString();
			contact.MobileTelephoneNumber=ReadENCString();
			contact.NetMeetingAlias=ReadENCString();
			contact.NetMeetingServer=ReadENCString();
			contact.NickName=ReadENCString();
			contact.OfficeLocation=ReadENCString();
			contact.OrganizationalIDNumber=ReadENCString();
			contact.OtherAddress=ReadENCString();
			contact.OtherAddressCity=ReadENCString();
			contact.OtherAddressCountry=ReadENCString();
			contact.OtherAddressPostalCode=ReadENCString();
			contact.OtherAddressPostOfficeBox=ReadENCString();
			contact.OtherAddressState=ReadENCString();
			contact.OtherAddressStreet=ReadENCString();
			contact.OtherFaxNumber=ReadENCString();
			contact.OtherTelephoneNumber=ReadENCString();
			contact.PagerNumber=ReadENCString();
			contact.PersonalHomePage=ReadENCString();
			contact.PrimaryTelephoneNumber=ReadENCString();
			contact.Profession=ReadENCString();
			contact.RadioTelephoneNumber=ReadENCString();
			contact.ReferredBy=ReadENCString();
			contact.Spouse=ReadENCString();
			contact.Subject=ReadENCString();
			contact.Suffix=ReadENCString();
			contact.TelexNumber=ReadENCString();
			contact.Title=ReadENCString();
			contact.TTYTDDTelephoneNumber=ReadENCString();
			contact.User1=ReadENCString();
			contact.User2=ReadENCString();
			contact.User3=ReadENCString();
			contact.UserCertificate=ReadENCString();
			contact.WebPage=ReadENCString();
			contact.YomiFirstName=ReadENCString();
			contact.YomiCompanyName=ReadENCString();
			contact.YomiLastName=ReadENCString();
			return true;
		}
		// The item's CWOSID user property holds its database UID; 0 or absent means never uploaded.
		private static int FindCWOSID(Outlook.UserProperties props)
		{
			Outlook.UserProperty prop=props.Find("CWOSID",true);
			if (prop==null || prop.Value==null)
				return 0;
			// The property value is read as text, so any value that StrToInt accepts becomes the
			// UID.
			return StaticSystem.StrToInt(prop.Value.ToString());
		}
		/// <summary>
		/// Reuses the named property if present, otherwise adds it as a text property; the true
		/// argument also adds it to the folder's fields. The value is always overwritten.
		/// </summary>
		private static void AddProps(Outlook.UserProperties props, string name, string value)
		{
			Outlook.UserProperty prop=props.Find(name,true);
			if (prop==null)
				prop=props.Add(name,Outlook.OlUserPropertyType.olText,true,Type.Missing);
			prop.Value=value;
		}
		private static void SetProperties(Outlook.UserProperties props, DateTime modified, int ID)
		{
			AddProps(props,"CWOSID",ID.ToString());
			// The modified time is stored as text in a fixed year-month-day and 24-hour layout,
			// independent of regional settings.
			AddProps(props,"CWOSModified",modified.ToString("yyyy-MM-dd HH:mm:ss"));
		}
	}
}
