/*
 * Windows form for database administration. On load it lists every row of the Users table, splits
 * each stored name at its first slash into computer and user, shows rights as User, Admin or
 * Custom, and reads the RemoveDeleted flag into the checkbox. Buttons restore or permanently
 * remove contacts marked deleted, clear the lock value, delete a user or open EditRights for one,
 * and each action goes straight to the database through OLEDBAccess. The caller sets UserID before
 * showing the form, because the selection handler compares it with the ID column.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace ValdeLor
{
	/// <summary>
	/// Summary description for Administer.
	/// </summary>
	public class Administer : System.Windows.Forms.Form
	{
		/// <summary>
		/// LoadUsers compares a row's Rights string whole against these two constants. Only an
		/// exact match shows as Admin or User, and any other value, including one with a single
		/// character changed, shows as Custom.
		/// </summary>
		public const string AdminDefaultRights = "1122112122122";
		public const string UserDefaultRights = "0122012122122";
		private System.Windows.Forms.CheckBox cbRemoveDeleted;
		private System.Windows.Forms.Button btnRemoveDeleted;
		private System.Windows.Forms.Button btnRestoreDeleted;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnClearDBLock;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ListView lvUsers;
		private System.Windows.Forms.Button btnEditRights;
		private System.Windows.Forms.Button btnDeleteUser;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays 0 unless the caller sets it. The list row whose ID equals this value never gets
		/// Delete User enabled, and the value is passed on to EditRights.
		/// </summary>
		public int UserID = 0;

		public Administer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.BackgroundImage = ELTETROForm.bmpBack;			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Administer));
			this.btnClearDBLock = new System.Windows.Forms.Button();
			this.btnRestoreDeleted = new System.Windows.Forms.Button();
			this.cbRemoveDeleted = new System.Windows.Forms.CheckBox();
			this.btnRemoveDeleted = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.lvUsers = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.btnEditRights = new System.Windows.Forms.Button();
			this.btnDeleteUser = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnClearDBLock
			// 
			this.btnClearDBLock.BackColor = System.Drawing.SystemColors.Control;
			this.btnClearDBLock.Location = new System.Drawing.Point(136, 240);
			this.btnClearDBLock.Name = "btnClearDBLock";
			this.btnClearDBLock.Size = new System.Drawing.Size(96, 32);
			this.btnClearDBLock.TabIndex = 4;
			this.btnClearDBLock.Text = "Clear database lock";
			this.btnClearDBLock.Click += new System.EventHandler(this.btnClearDBLock_Click);
			// 
			// btnRestoreDeleted
			// 
			this.btnRestoreDeleted.BackColor = System.Drawing.SystemColors.Control;
			this.btnRestoreDeleted.Location = new System.Drawing.Point(264, 240);
			this.btnRestoreDeleted.Name = "btnRestoreDeleted";
			this.btnRestoreDeleted.Size = new System.Drawing.Size(96, 32);
			this.btnRestoreDeleted.TabIndex = 3;
			this.btnRestoreDeleted.Text = "Restore deleted items";
			this.btnRestoreDeleted.Click += new System.EventHandler(this.btnRestoreDeleted_Click);
			// 
			// cbRemoveDeleted
			// 
			this.cbRemoveDeleted.BackColor = System.Drawing.Color.Transparent;
			this.cbRemoveDeleted.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbRemoveDeleted.Location = new System.Drawing.Point(16, 208);
			this.cbRemoveDeleted.Name = "cbRemoveDeleted";
			this.cbRemoveDeleted.Size = new System.Drawing.Size(296, 24);
			this.cbRemoveDeleted.TabIndex = 2;
			this.cbRemoveDeleted.Text = "Remove deleted items from database automatically";
			// 
			// btnRemoveDeleted
			// 
			this.btnRemoveDeleted.BackColor = System.Drawing.SystemColors.Control;
			this.btnRemoveDeleted.Location = new System.Drawing.Point(8, 240);
			this.btnRemoveDeleted.Name = "btnRemoveDeleted";
			this.btnRemoveDeleted.Size = new System.Drawing.Size(96, 32);
			this.btnRemoveDeleted.TabIndex = 1;
			this.btnRemoveDeleted.Text = "Remove deleted items";
			this.btnRemoveDeleted.Click += new System.EventHandler(this.btnRemoveDeleted_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(120, 288);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(128, 32);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// lvUsers
			this.lvUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.columnHeader1,
																					  this.columnHeader2,
																					  this.columnHeader3,
																					  this.columnHeader4});
			this.lvUsers.FullRowSelect = true;
			this.lvUsers.GridLines = true;
			this.lvUsers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvUsers.Location = new System.Drawing.Point(8, 24);
			this.lvUsers.MultiSelect = false;
			this.lvUsers.Name = "lvUsers";
			this.lvUsers.Size = new System.Drawing.Size(352, 136);
            this.lvUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvUsers.TabIndex = 5;
			this.lvUsers.View = System.Windows.Forms.View.Details;
			this.lvUsers.SelectedIndexChanged += new System.EventHandler(this.lvUsers_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Computer";
			this.columnHeader1.Width = 100;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "User";
			this.columnHeader2.Width = 111;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Rights";
			this.columnHeader3.Width = 84;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "ID";
			this.columnHeader4.Width = 31;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 24);
			this.label1.TabIndex = 6;
			this.label1.Text = "Users";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnEditRights
			// 
			this.btnEditRights.BackColor = System.Drawing.SystemColors.Control;
			this.btnEditRights.Enabled = false;
			this.btnEditRights.Location = new System.Drawing.Point(256, 168);
			this.btnEditRights.Name = "btnEditRights";
			this.btnEditRights.Size = new System.Drawing.Size(96, 24);
			this.btnEditRights.TabIndex = 7;
			this.btnEditRights.Text = "Edit Rights";
			this.btnEditRights.Click += new System.EventHandler(this.btnEditRights_Click);
			// 
			// btnDeleteUser
			// 
			this.btnDeleteUser.BackColor = System.Drawing.SystemColors.Control;
			this.btnDeleteUser.Enabled = false;
			this.btnDeleteUser.Location = new System.Drawing.Point(144, 168);
			this.btnDeleteUser.Name = "btnDeleteUser";
			this.btnDeleteUser.Size = new System.Drawing.Size(96, 24);
			this.btnDeleteUser.TabIndex = 8;
			this.btnDeleteUser.Text = "Delete User";
			this.btnDeleteUser.Click += new System.EventHandler(this.btnDeleteUser_Click);
			// 
			// Administer
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 327);
			this.Controls.Add(this.btnDeleteUser);
			this.Controls.Add(this.btnEditRights);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lvUsers);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnClearDBLock);
			this.Controls.Add(this.btnRestoreDeleted);
			this.Controls.Add(this.btnRemoveDeleted);
			this.Controls.Add(this.cbRemoveDeleted);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Administer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Administer Database";
			this.Load += new System.EventHandler(this.Administer_Load);
			this.Closed += new System.EventHandler(this.Administer_Closed);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The list is filled when the form loads. A failed query closes the form from inside this
		/// handler.
		/// </summary>
		private void Administer_Load(object sender, System.EventArgs e)
		{
			LoadUsers();
		}

		/// <summary>
		/// Runs on load and again after a user is deleted or rights are edited, so it clears the
		/// list before refilling it.
		/// </summary>
		private void LoadUsers()
		{
			//load users and rights
			lvUsers.Items.Clear();
			bool Success = false;
			DataSet DS = OLEDBAccess.GetDataSet("SELECT * FROM Users", out Success);
			if(Success == false)
			{
				// Closing writes no settings back now: on the first load the checkbox was never read.
				this.Closed -= new System.EventHandler(this.Administer_Closed);
				MessageBox.Show("Unable to retrieve users list.", "Database error");
				Close();
				return;
			}
			for(int i = 0; i < DS.Tables[0].Rows.Count; i++)
			{
				DataRow DR = DS.Tables[0].Rows[i];
				string Num = OLEDBAccess.GetString(DR, "UID");
				string User = OLEDBAccess.GetString(DR, "User");
				string Computer = "";
				// The name is split at the first slash only. For example, 'HOST/name' gives
				// Computer 'HOST' and User 'name', and 'A/B/C' gives 'A' and 'B/C'. A name with no
				// slash keeps Computer empty and the whole name as User.
				int s = User.IndexOf("/");
				if(s > -1)
				{
					Computer = User.Substring(0, s);
					User = User.Substring(s + 1);
				}
				string Rights = OLEDBAccess.GetString(DR, "Rights");
				string sRights = "Custom";
				if(Rights == UserDefaultRights){sRights = "User";}
				if(Rights == AdminDefaultRights){sRights = "Admin";}
				// The subitem order is computer 0, user 1, rights 2 and UID 3. The selection,
				// delete and edit handlers read these back by index, so reordering them would
				// break those handlers.
				ListViewItem Item = new ListViewItem(Computer);
				Item.SubItems.Add(User);
				Item.SubItems.Add(sRights);
				Item.SubItems.Add(Num);
				lvUsers.Items.Add(Item);
			}

			//load database settings
			cbRemoveDeleted.Checked = StaticSystem.StrToBool(OLEDBAccess.GetSingleString("SELECT DataValue FROM Data WHERE DataName = 'RemoveDeleted'"));
		}

		/// <summary>
		/// The setting is written every time the window closes, even when the checkbox was not
		/// changed; a failed users query takes this handler off first.
		/// </summary>
		private void Administer_Closed(object sender, System.EventArgs e)
		{
			//save database settings
			OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = '" + StaticSystem.BoolToStr(cbRemoveDeleted.Checked) + "' WHERE DataName = 'RemoveDeleted'");
		}

		private void btnRestoreDeleted_Click(object sender, System.EventArgs e)
		{
			if(MessageBox.Show("Are you sure you want to restore all items marked as deleted in the database?\n\nNB: This operation will not restore items permanently deleted by the 'Remove Deleted Items' button or by the 'remove deleted items automatically' option.", "Confirm restore", MessageBoxButtons.YesNo) != DialogResult.Yes)
			{ return; }

			// Each restored contact gets a Created value one above the highest LastUpdatedEvent of
			// any user. For example, a maximum of 41 stores 42, which is greater than every user's
			// recorded event.
			int NewCreated = 1 + OLEDBAccess.GetSingleInt("SELECT MAX(LastUpdatedEvent) AS LastEvent FROM USERS");
			int Restored = OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = 0, Created = " + NewCreated.ToString() + " WHERE Deleted > 0");
			MessageBox.Show("Operation successful - " + Restored.ToString() + " deleted contact(s) restored.");
		}

		private void btnRemoveDeleted_Click(object sender, System.EventArgs e)
		{
			int NewestDeletion = OLEDBAccess.GetSingleInt("SELECT MAX(Deleted) FROM Contacts");
			int OldestSync = OLEDBAccess.GetSingleInt("SELECT MIN(LastUpdatedEvent) FROM Users");
			DialogResult Res;
			// The longer warning appears when the newest Deleted value is above the lowest
			// LastUpdatedEvent. For example, a maximum Deleted of 50 and a minimum event of 45
			// shows it, while 40 against 45 shows the short prompt.
			if(NewestDeletion > OldestSync){Res = MessageBox.Show("One or more items have been deleted since some users have synchronised OutlookShare. If you delete these items, they will re-appear on the database when the relevant users synchronise. To avoid this, you should synchronise all computers and then press 'Remove deleted items' again.\n\nAre you sure you want to permanently delete all items marked as deleted in the database?", "Confirm permanent delete", MessageBoxButtons.YesNo);}
			else{Res = MessageBox.Show("Are you sure you want to permanently delete all items marked as deleted in the database?", "Confirm permanent delete", MessageBoxButtons.YesNo);}
			if(Res != DialogResult.Yes){return;}
			//remove master files for deleted contacts
			bool Success = false;
			DataSet DS = OLEDBAccess.GetDataSet("SELECT UID FROM Contacts WHERE Deleted > 0", out Success);
			if(Success == false){MessageBox.Show("Unable to read deleted contacts from database", "Delete Error"); return;}
			// For each contact, both UID.dat and prevUID.dat under the share's OutlookShare folder
			// are deleted before the rows are. File.Delete does nothing for a missing file, but
			// any IO exception ends the handler before the DELETE query runs.
			for(int i = 0; i < DS.Tables[0].Rows.Count; i++)
			{
				int UID = OLEDBAccess.GetInt(DS.Tables[0].Rows[i], "UID");				
				System.IO.File.Delete(ELTETROForm.ShareName + @"\OutlookShare\" + UID.ToString() + ".dat");
				System.IO.File.Delete(ELTETROForm.ShareName + @"\OutlookShare\prev" + UID.ToString() + ".dat");
			}
			DS.Dispose();
			int Deleted = OLEDBAccess.ExecuteQuery("DELETE FROM Contacts WHERE Deleted > 0");
			MessageBox.Show("Operation successful - " + Deleted.ToString() + " contact(s) deleted.");
		}

		/// <summary>
		/// Left empty because the button's DialogResult of OK already closes the form when it is
		/// shown with ShowDialog.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
		}

		private void btnClearDBLock_Click(object sender, System.EventArgs e)
		{
			// Sets the LockUser value to -1 and shows the confirmation message without looking at
			// the query's result.
			OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = '-1' WHERE DataName = 'LockUser'");
			MessageBox.Show("Database lock has been cleared.");
		}

		private void lvUsers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lvUsers.SelectedIndices.Count > 0)
			{
				ListViewItem Item = lvUsers.SelectedItems[0];
				int SelectedID = StaticSystem.StrToInt(Item.SubItems[3].Text);
				// Delete User stays disabled when the selected row's ID equals UserID. Edit Rights
				// is enabled for any selected row.
				btnDeleteUser.Enabled = (SelectedID != UserID);
				btnEditRights.Enabled = true;
			}
			else{btnDeleteUser.Enabled = false; btnEditRights.Enabled = false;}
		}

		private void btnDeleteUser_Click(object sender, System.EventArgs e)
		{
			if(lvUsers.SelectedIndices.Count == 0){return;}
			ListViewItem Item = lvUsers.SelectedItems[0];
			int SelectedID = StaticSystem.StrToInt(Item.SubItems[3].Text);
			string sUser = Item.SubItems[1].Text;
			string sComp = Item.SubItems[0].Text;
			if(MessageBox.Show("Are you sure you wish to delete user " + sUser + " on computer " + sComp + "\n\nIf this user re-synchronises, they will automatically be added again.", "Confirm delete", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// After the row is deleted, the list reloads from the database and both buttons
				// are disabled again until a new row is selected.
				OLEDBAccess.ExecuteQuery("DELETE FROM Users WHERE UID = " + SelectedID);
				LoadUsers();
				btnDeleteUser.Enabled = false;
				btnEditRights.Enabled = false;
			}
		}

		private void btnEditRights_Click(object sender, System.EventArgs e)
		{
			if(lvUsers.SelectedIndices.Count == 0){return;}
			ListViewItem Item = lvUsers.SelectedItems[0];
			int SelectedID = StaticSystem.StrToInt(Item.SubItems[3].Text);
			EditRights f = new EditRights();
			f.UserID = UserID;
			// If LoadDetails returns false, the dialog is disposed without being shown. The list
			// reloads only when the dialog returns OK.
			if(!f.LoadDetails(SelectedID)){f.Dispose(); return;}
			if(f.ShowDialog() == DialogResult.OK)
			{
				LoadUsers();
				btnDeleteUser.Enabled = false;
				btnEditRights.Enabled = false;
			}
			f.Dispose();
		}
	}
}
