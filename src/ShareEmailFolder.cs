using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ValdeLor
{
	/// <summary>
	/// Picks the database folder name that a local email folder is shared as, or NOT SHARED,
	/// and how it is synchronised. It is the ShareFolder dialog with the mode added.
	/// </summary>
	public class ShareEmailFolder : ShareFolder
	{
		private System.Windows.Forms.RadioButton rbFull;
		private System.Windows.Forms.RadioButton rbRead;
		private System.Windows.Forms.RadioButton rbWrite;
		public SyncMode syncMode = SyncMode.Full;

		public ShareEmailFolder()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.rbFull = new System.Windows.Forms.RadioButton();
			this.rbRead = new System.Windows.Forms.RadioButton();
			this.rbWrite = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// rbFull
			// 
			this.rbFull.BackColor = System.Drawing.Color.Transparent;
			this.rbFull.Location = new System.Drawing.Point(8, 216);
			this.rbFull.Name = "rbFull";
			this.rbFull.Size = new System.Drawing.Size(88, 24);
			this.rbFull.TabIndex = 7;
			this.rbFull.Text = "Full";
			// 
			// rbRead
			// 
			this.rbRead.BackColor = System.Drawing.Color.Transparent;
			this.rbRead.Location = new System.Drawing.Point(96, 216);
			this.rbRead.Name = "rbRead";
			this.rbRead.Size = new System.Drawing.Size(88, 24);
			this.rbRead.TabIndex = 8;
			this.rbRead.Text = "Read Only";
			// 
			// rbWrite
			// 
			this.rbWrite.BackColor = System.Drawing.Color.Transparent;
			this.rbWrite.Location = new System.Drawing.Point(184, 216);
			this.rbWrite.Name = "rbWrite";
			this.rbWrite.Size = new System.Drawing.Size(88, 24);
			this.rbWrite.TabIndex = 9;
			this.rbWrite.Text = "Write Only";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(40, 256);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(144, 256);
			// 
			// ShareEmailFolder
			// 
			this.ClientSize = new System.Drawing.Size(280, 298);
			this.Controls.Add(this.rbWrite);
			this.Controls.Add(this.rbRead);
			this.Controls.Add(this.rbFull);
			this.Name = "ShareEmailFolder";
			this.Text = "Share Email Folder";
			this.Load += new System.EventHandler(this.ShareEmailFolder_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void ShareEmailFolder_Load(object sender, System.EventArgs e)
		{
			rbFull.Checked = (syncMode == SyncMode.Full);
			rbRead.Checked = (syncMode == SyncMode.Read);
			rbWrite.Checked = (syncMode == SyncMode.Write);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			syncMode = SyncMode.Full;
			if(rbRead.Checked){syncMode = SyncMode.Read;}
			if(rbWrite.Checked){syncMode = SyncMode.Write;}
		}
	}
}
