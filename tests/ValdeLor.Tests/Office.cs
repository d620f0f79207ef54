using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ValdeLor;

// The tests share the program's static state, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ValdeLor.Tests
{
	/// <summary>
	/// A small office in a temporary folder: a share holding a new database, and Outlook
	/// profiles for two users. The program is started behind the licence check by setting
	/// what DoFirstLoadProcedures sets after it.
	/// </summary>
	public static class Office
	{
		public static string Root, Share;
		public static readonly string Me = (Environment.MachineName + "/" + Environment.UserName).ToUpper();
		public static readonly List<string> Shown = new List<string>();
		public static readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
		public static Func<Form, bool> OnDialog;
		private static Timer answerer;

		public static void Start(bool pro = false, bool withDatabase = true)
		{
			// Lets a message loop run once, which clears an Application.Exit left by an earlier test.
			Application.DoEvents();
			if (Root != null)
				Directory.Delete(Root, true);
			Root = Path.Combine(Path.GetTempPath(), "valdelor-" + Guid.NewGuid().ToString("N"));
			Share = Path.Combine(Root, "share");
			Directory.CreateDirectory(Path.Combine(Share, "OutlookShare"));
			if (withDatabase)
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blankdb.mdb"), Database);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Company Works\OutlookShare", false);
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").DeleteValue("OutlookShare", false);
			ELTETROForm.SetRegValue("ShareName", Share);
			Environment.SetEnvironmentVariable("VALDELOR_OUTLOOK", Path.Combine(Root, "outlook-A"));
			Shown.Clear();
			Answers.Clear();
			OnDialog = null;

			ELTETROForm.LogPath = "";
			ELTETROForm.IsClosing = false;
			ELTETROForm.ForceFullUpdate = true;
			ELTETROForm.ProVersion = pro;
			ELTETROForm.arrFoldersToSync = new ArrayList();
			ELTETROForm.LastFolderIndex = 0;
			ELTETROForm.LastItemIndex = 1;
			ELTETROForm.quickSync = false;
			ELTETROForm.CWD = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
			ELTETROForm.ELTETROIcon = new NotifyIcon();
			ELTETROForm.miSynchronise = new MenuItem();
			if (answerer == null)
			{
				answerer = new Timer();
				answerer.Interval = 50;
				answerer.Tick += Answer;
				answerer.Start();
			}
		}

		public static string Database
		{
			get { return Path.Combine(Share, "OutlookShare", "valdelor.mdb"); }
		}

		// Answers each message box with the next queued answer (OK when none is queued), and
		// hands other modal windows to OnDialog.
		private static void Answer(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (!f.Visible || !f.Modal)
					continue;
				if (f.GetType().Name == "MessageBoxForm")
				{
					Shown.Add(f.Text);
					f.DialogResult = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.OK;
					return;
				}
				if (OnDialog != null && OnDialog(f))
					return;
			}
		}

		/// <summary>
		/// Acts as another person: switches the Outlook profile, and gives this machine's user name
		/// in the Users table to that person's row, parking the other one.
		/// </summary>
		public static void Become(string who)
		{
			Environment.SetEnvironmentVariable("VALDELOR_OUTLOOK", Path.Combine(Root, "outlook-" + who));
			if (!OLEDBAccess.OpenConnection(Database))
				return;
			OLEDBAccess.ExecuteQuery("UPDATE Users SET User = 'PARKED/' || ? WHERE User = ?", who == "A" ? "B" : "A", Me);
			OLEDBAccess.ExecuteQuery("UPDATE Users SET User = ? WHERE User = ?", Me, "PARKED/" + who);
			OLEDBAccess.CloseConnection();
		}

		// Another computer's insert lands straight after each insert of this one's (Owner > 0).
		public static void AnotherInsertFollowsEach()
		{
			Sql("CREATE TRIGGER Other AFTER INSERT ON Contacts WHEN NEW.Owner > 0 BEGIN INSERT INTO Contacts (FolderID, Owner, Created, Deleted) VALUES (NEW.FolderID, 0, NEW.Created, 0); END");
		}

		public static void Sql(string sql, params object[] values)
		{
			OLEDBAccess.OpenConnection(Database);
			OLEDBAccess.ExecuteQuery(sql, values);
			OLEDBAccess.CloseConnection();
		}

		public static string Single(string sql, params object[] values)
		{
			OLEDBAccess.OpenConnection(Database);
			string s = OLEDBAccess.GetSingleString(sql, values);
			OLEDBAccess.CloseConnection();
			return s;
		}
	}
}
