using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace ValdeLor
{
	/// <summary>
	/// Picks the database folder name that a local folder is shared as, or NOT SHARED.
	/// </summary>
	public class ShareFolder : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox lbFolders;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbNewFolder;
		private System.Windows.Forms.Button btnAdd;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		public string FolderSelected = "NOT SHARED";

		public ShareFolder()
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
			this.label1 = new System.Windows.Forms.Label();
			this.lbFolders = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbNewFolder = new System.Windows.Forms.TextBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(264, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Share this folder as:";
			// 
			// lbFolders
			// 
			this.lbFolders.Location = new System.Drawing.Point(8, 24);
			this.lbFolders.Name = "lbFolders";
			this.lbFolders.Size = new System.Drawing.Size(264, 134);
			this.lbFolders.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(8, 168);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(264, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "New shared folder name:";
			// 
			// tbNewFolder
			// 
			this.tbNewFolder.Location = new System.Drawing.Point(8, 186);
			this.tbNewFolder.Name = "tbNewFolder";
			this.tbNewFolder.Size = new System.Drawing.Size(192, 20);
			this.tbNewFolder.TabIndex = 3;
			this.tbNewFolder.Text = "";
			// 
			// btnAdd
			// 
			this.btnAdd.BackColor = System.Drawing.SystemColors.Control;
			this.btnAdd.Location = new System.Drawing.Point(208, 184);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(64, 24);
			this.btnAdd.TabIndex = 4;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(40, 224);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 32);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(144, 224);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 32);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// ShareFolder
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(280, 266);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.tbNewFolder);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lbFolders);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShareFolder";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Share Folder";
			this.Load += new System.EventHandler(this.ShareFolder_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void ShareFolder_Load(object sender, System.EventArgs e)
		{
			// The Configure window has closed the database once the folder tree is loaded.
			OLEDBAccess.OpenConnection(ELTETROForm.tempShareName + "\\OutlookShare\\valdelor.mdb");
			lbFolders.Items.Add("NOT SHARED");
			bool Success = false;
			DataSet DS = OLEDBAccess.GetDataSet("SELECT FolderName FROM FolderNames WHERE SubOf = 0", out Success);
			for(int i = 0; Success && i < DS.Tables[0].Rows.Count; i++)
			{
				lbFolders.Items.Add(OLEDBAccess.GetString(DS.Tables[0].Rows[i], "FolderName"));
			}
			lbFolders.SelectedIndex = lbFolders.Items.IndexOf(FolderSelected);
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			string NewName = tbNewFolder.Text.Trim();
			if(NewName == ""){return;}
			// A name already in the list is selected, not added a second time.
			if(lbFolders.Items.IndexOf(NewName) < 0)
			{
				OLEDBAccess.ExecuteQuery("INSERT INTO FolderNames (FolderName, SubOf) VALUES (?, 0)", NewName);
				lbFolders.Items.Add(NewName);
			}
			lbFolders.SelectedItem = NewName;
			tbNewFolder.Text = "";
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if(lbFolders.SelectedIndex > -1){FolderSelected = lbFolders.SelectedItem.ToString();}
		}
	}
}
