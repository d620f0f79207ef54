using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace ValdeLor
{
	/// <summary>
	/// Edits one user's Rights string, one choice per right in the string's order.
	/// </summary>
	public class EditRights : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbAdmin;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbCreateContact;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbModifyContact;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cbDeleteContact;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cbCreateSubfolder;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbCreateEmail;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cbDeleteEmail;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox cbCreateDiary;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.ComboBox cbModifyDiary;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ComboBox cbDeleteDiary;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ComboBox cbCreateTask;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ComboBox cbModifyTask;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.ComboBox cbDeleteTask;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		public int UserID = 0;
		private int EditUID = 0;
		private ComboBox[] Combos;

		public EditRights()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.BackgroundImage = ELTETROForm.bmpBack;
			Combos = new ComboBox[] {cbAdmin, cbCreateContact, cbModifyContact, cbDeleteContact, cbCreateSubfolder, cbCreateEmail, cbDeleteEmail, cbCreateDiary, cbModifyDiary, cbDeleteDiary, cbCreateTask, cbModifyTask, cbDeleteTask};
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
			this.lblUser = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cbAdmin = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbCreateContact = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbModifyContact = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cbDeleteContact = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cbCreateSubfolder = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cbCreateEmail = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cbDeleteEmail = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.cbCreateDiary = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.cbModifyDiary = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.cbDeleteDiary = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.cbCreateTask = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.cbModifyTask = new System.Windows.Forms.ComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.cbDeleteTask = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblUser
			// 
			this.lblUser.BackColor = System.Drawing.Color.Transparent;
			this.lblUser.Location = new System.Drawing.Point(8, 8);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(416, 24);
			this.lblUser.TabIndex = 0;
			this.lblUser.Text = "Rights for";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Administrator";
			// 
			// cbAdmin
			// 
			this.cbAdmin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAdmin.Items.AddRange(new object[] {"None", "Any"});
			this.cbAdmin.Location = new System.Drawing.Point(120, 40);
			this.cbAdmin.Name = "cbAdmin";
			this.cbAdmin.Size = new System.Drawing.Size(88, 21);
			this.cbAdmin.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(8, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Create contacts";
			// 
			// cbCreateContact
			// 
			this.cbCreateContact.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCreateContact.Items.AddRange(new object[] {"None", "Any"});
			this.cbCreateContact.Location = new System.Drawing.Point(120, 68);
			this.cbCreateContact.Name = "cbCreateContact";
			this.cbCreateContact.Size = new System.Drawing.Size(88, 21);
			this.cbCreateContact.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(8, 100);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "Modify contacts";
			// 
			// cbModifyContact
			// 
			this.cbModifyContact.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbModifyContact.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbModifyContact.Location = new System.Drawing.Point(120, 96);
			this.cbModifyContact.Name = "cbModifyContact";
			this.cbModifyContact.Size = new System.Drawing.Size(88, 21);
			this.cbModifyContact.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(8, 128);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Delete contacts";
			// 
			// cbDeleteContact
			// 
			this.cbDeleteContact.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDeleteContact.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbDeleteContact.Location = new System.Drawing.Point(120, 124);
			this.cbDeleteContact.Name = "cbDeleteContact";
			this.cbDeleteContact.Size = new System.Drawing.Size(88, 21);
			this.cbDeleteContact.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Location = new System.Drawing.Point(8, 156);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(112, 16);
			this.label5.TabIndex = 9;
			this.label5.Text = "Create subfolders";
			// 
			// cbCreateSubfolder
			// 
			this.cbCreateSubfolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCreateSubfolder.Items.AddRange(new object[] {"None", "Any"});
			this.cbCreateSubfolder.Location = new System.Drawing.Point(120, 152);
			this.cbCreateSubfolder.Name = "cbCreateSubfolder";
			this.cbCreateSubfolder.Size = new System.Drawing.Size(88, 21);
			this.cbCreateSubfolder.TabIndex = 10;
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Location = new System.Drawing.Point(8, 184);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(112, 16);
			this.label6.TabIndex = 11;
			this.label6.Text = "Create emails";
			// 
			// cbCreateEmail
			// 
			this.cbCreateEmail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCreateEmail.Items.AddRange(new object[] {"None", "Any"});
			this.cbCreateEmail.Location = new System.Drawing.Point(120, 180);
			this.cbCreateEmail.Name = "cbCreateEmail";
			this.cbCreateEmail.Size = new System.Drawing.Size(88, 21);
			this.cbCreateEmail.TabIndex = 12;
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Location = new System.Drawing.Point(8, 212);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(112, 16);
			this.label7.TabIndex = 13;
			this.label7.Text = "Delete emails";
			// 
			// cbDeleteEmail
			// 
			this.cbDeleteEmail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDeleteEmail.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbDeleteEmail.Location = new System.Drawing.Point(120, 208);
			this.cbDeleteEmail.Name = "cbDeleteEmail";
			this.cbDeleteEmail.Size = new System.Drawing.Size(88, 21);
			this.cbDeleteEmail.TabIndex = 14;
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Location = new System.Drawing.Point(224, 44);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(112, 16);
			this.label8.TabIndex = 15;
			this.label8.Text = "Create appointments";
			// 
			// cbCreateDiary
			// 
			this.cbCreateDiary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCreateDiary.Items.AddRange(new object[] {"None", "Any"});
			this.cbCreateDiary.Location = new System.Drawing.Point(336, 40);
			this.cbCreateDiary.Name = "cbCreateDiary";
			this.cbCreateDiary.Size = new System.Drawing.Size(88, 21);
			this.cbCreateDiary.TabIndex = 16;
			// 
			// label9
			// 
			this.label9.BackColor = System.Drawing.Color.Transparent;
			this.label9.Location = new System.Drawing.Point(224, 72);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(112, 16);
			this.label9.TabIndex = 17;
			this.label9.Text = "Modify appointments";
			// 
			// cbModifyDiary
			// 
			this.cbModifyDiary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbModifyDiary.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbModifyDiary.Location = new System.Drawing.Point(336, 68);
			this.cbModifyDiary.Name = "cbModifyDiary";
			this.cbModifyDiary.Size = new System.Drawing.Size(88, 21);
			this.cbModifyDiary.TabIndex = 18;
			// 
			// label10
			// 
			this.label10.BackColor = System.Drawing.Color.Transparent;
			this.label10.Location = new System.Drawing.Point(224, 100);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(112, 16);
			this.label10.TabIndex = 19;
			this.label10.Text = "Delete appointments";
			// 
			// cbDeleteDiary
			// 
			this.cbDeleteDiary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDeleteDiary.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbDeleteDiary.Location = new System.Drawing.Point(336, 96);
			this.cbDeleteDiary.Name = "cbDeleteDiary";
			this.cbDeleteDiary.Size = new System.Drawing.Size(88, 21);
			this.cbDeleteDiary.TabIndex = 20;
			// 
			// label11
			// 
			this.label11.BackColor = System.Drawing.Color.Transparent;
			this.label11.Location = new System.Drawing.Point(224, 128);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(112, 16);
			this.label11.TabIndex = 21;
			this.label11.Text = "Create tasks";
			// 
			// cbCreateTask
			// 
			this.cbCreateTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCreateTask.Items.AddRange(new object[] {"None", "Any"});
			this.cbCreateTask.Location = new System.Drawing.Point(336, 124);
			this.cbCreateTask.Name = "cbCreateTask";
			this.cbCreateTask.Size = new System.Drawing.Size(88, 21);
			this.cbCreateTask.TabIndex = 22;
			// 
			// label12
			// 
			this.label12.BackColor = System.Drawing.Color.Transparent;
			this.label12.Location = new System.Drawing.Point(224, 156);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(112, 16);
			this.label12.TabIndex = 23;
			this.label12.Text = "Modify tasks";
			// 
			// cbModifyTask
			// 
			this.cbModifyTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbModifyTask.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbModifyTask.Location = new System.Drawing.Point(336, 152);
			this.cbModifyTask.Name = "cbModifyTask";
			this.cbModifyTask.Size = new System.Drawing.Size(88, 21);
			this.cbModifyTask.TabIndex = 24;
			// 
			// label13
			// 
			this.label13.BackColor = System.Drawing.Color.Transparent;
			this.label13.Location = new System.Drawing.Point(224, 184);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(112, 16);
			this.label13.TabIndex = 25;
			this.label13.Text = "Delete tasks";
			// 
			// cbDeleteTask
			// 
			this.cbDeleteTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDeleteTask.Items.AddRange(new object[] {"None", "Owner only", "Any"});
			this.cbDeleteTask.Location = new System.Drawing.Point(336, 180);
			this.cbDeleteTask.Name = "cbDeleteTask";
			this.cbDeleteTask.Size = new System.Drawing.Size(88, 21);
			this.cbDeleteTask.TabIndex = 26;
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(112, 248);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 32);
			this.btnOK.TabIndex = 27;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(224, 248);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 32);
			this.btnCancel.TabIndex = 28;
			this.btnCancel.Text = "Cancel";
			// 
			// EditRights
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(432, 290);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbDeleteTask);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.cbModifyTask);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.cbCreateTask);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.cbDeleteDiary);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.cbModifyDiary);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.cbCreateDiary);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.cbDeleteEmail);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.cbCreateEmail);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.cbCreateSubfolder);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cbDeleteContact);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cbModifyContact);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbCreateContact);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbAdmin);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblUser);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditRights";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit Rights";
			this.ResumeLayout(false);
		}
		#endregion

		// The Rights digit of each choice: None / Any, or None / Owner only / Any.
		private static string ChoiceDigits(ComboBox cb)
		{
			return (cb.Items.Count == 2) ? "01" : "021";
		}

		public bool LoadDetails(int uid)
		{
			bool Success = false;
			DataSet DS = OLEDBAccess.GetDataSet("SELECT User, Rights FROM Users WHERE UID = ?", out Success, uid);
			if(Success == false || DS.Tables[0].Rows.Count == 0){return false;}
			DataRow DR = DS.Tables[0].Rows[0];
			EditUID = uid;
			lblUser.Text = "Rights for " + OLEDBAccess.GetString(DR, "User");
			string Rights = OLEDBAccess.GetString(DR, "Rights");
			for(int i = 0; i < Combos.Length; i++)
			{
				// A missing or unknown digit shows as None.
				int n = (i < Rights.Length) ? ChoiceDigits(Combos[i]).IndexOf(Rights[i]) : 0;
				Combos[i].SelectedIndex = Math.Max(n, 0);
			}
			// Admins cannot change their own Admin right.
			cbAdmin.Enabled = (uid != UserID);
			return true;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string Rights = "";
			for(int i = 0; i < Combos.Length; i++)
			{
				Rights += ChoiceDigits(Combos[i])[Combos[i].SelectedIndex];
			}
			OLEDBAccess.ExecuteQuery("UPDATE Users SET Rights = ? WHERE UID = ?", Rights, EditUID);
		}
	}
}
