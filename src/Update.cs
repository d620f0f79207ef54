using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

namespace ValdeLor
{
	/// <summary>
	/// Compares this version with the latest one on the vendor's web site, and downloads and
	/// starts the setup of the latest one.
	/// </summary>
	public class Update : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblThisVersion;
		private System.Windows.Forms.Label lblLatestVersion;
		private System.Windows.Forms.Label lblResult;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.Container components = null;

		public Update()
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
			this.lblThisVersion = new System.Windows.Forms.Label();
			this.lblLatestVersion = new System.Windows.Forms.Label();
			this.lblResult = new System.Windows.Forms.Label();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblThisVersion
			// 
			this.lblThisVersion.BackColor = System.Drawing.Color.Transparent;
			this.lblThisVersion.Location = new System.Drawing.Point(8, 8);
			this.lblThisVersion.Name = "lblThisVersion";
			this.lblThisVersion.Size = new System.Drawing.Size(304, 20);
			this.lblThisVersion.TabIndex = 0;
			this.lblThisVersion.Text = "This version:";
			this.lblThisVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblLatestVersion
			// 
			this.lblLatestVersion.BackColor = System.Drawing.Color.Transparent;
			this.lblLatestVersion.Location = new System.Drawing.Point(8, 32);
			this.lblLatestVersion.Name = "lblLatestVersion";
			this.lblLatestVersion.Size = new System.Drawing.Size(304, 20);
			this.lblLatestVersion.TabIndex = 1;
			this.lblLatestVersion.Text = "";
			this.lblLatestVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblResult
			// 
			this.lblResult.BackColor = System.Drawing.Color.Transparent;
			this.lblResult.Location = new System.Drawing.Point(8, 56);
			this.lblResult.Name = "lblResult";
			this.lblResult.Size = new System.Drawing.Size(304, 32);
			this.lblResult.TabIndex = 2;
			this.lblResult.Text = "";
			// 
			// btnUpdate
			// 
			this.btnUpdate.BackColor = System.Drawing.SystemColors.Control;
			this.btnUpdate.Enabled = false;
			this.btnUpdate.Location = new System.Drawing.Point(72, 96);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(80, 28);
			this.btnUpdate.TabIndex = 3;
			this.btnUpdate.Text = "Update now";
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnClose
			// 
			this.btnClose.BackColor = System.Drawing.SystemColors.Control;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(168, 96);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(80, 28);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Close";
			// 
			// Update
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(320, 136);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.lblResult);
			this.Controls.Add(this.lblLatestVersion);
			this.Controls.Add(this.lblThisVersion);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Update";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Check for updates";
			this.Load += new System.EventHandler(this.Update_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void Update_Load(object sender, System.EventArgs e)
		{
			lblThisVersion.Text = "This version: " + ELTETROForm.Version;
			string Latest;
			try
			{
				WebClient Client = new WebClient();
				Latest = Client.DownloadString("http://www.fabrikam.example/Files/version.txt").Trim();
			}
			catch (Exception)
			{
				lblResult.Text = "Unable to reach the Fabrikam web site. Cannot check for updates.";
				return;
			}
			lblLatestVersion.Text = "Latest version: " + Latest;
			if (StaticSystem.StrToDouble(Latest) > StaticSystem.StrToDouble(ELTETROForm.Version))
			{
				lblResult.Text = "A newer version is available.";
				btnUpdate.Enabled = true;
			}
			else
			{
				lblResult.Text = "This is the latest version.";
			}
		}

		/// <summary>
		/// Abort tells the caller that the setup has started and this program should close.
		/// </summary>
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			if (DoUpdate())
			{
				this.DialogResult = DialogResult.Abort;
			}
		}

		/// <summary>
		/// Downloads the setup to the temporary folder and starts it. False, after telling the
		/// user why, when either step fails.
		/// </summary>
		public bool DoUpdate()
		{
			string SetupPath = Path.Combine(Path.GetTempPath(), "ELTETROSetup.exe");
			try
			{
				WebClient Client = new WebClient();
				Client.DownloadFile("http://www.fabrikam.example/Files/ELTETROSetup.exe", SetupPath);
				Process.Start(SetupPath);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unable to update. The error was:\n\n" + ex.Message, "Update failed");
				return false;
			}
			return true;
		}
	}
}
