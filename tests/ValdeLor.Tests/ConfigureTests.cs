/*
 * Drives the Configure window through its real controls and checks what OK or Cancel leaves in the
 * registry and in the program's static state. Each test builds a temporary network with Network,
 * seeds registry values, and calls Configure. Configure sets Office.OnDialog so that the first
 * sighting of the Configure form posts the test script onto it, and every other modal window goes
 * to the test's dialogs callback. Exceptions thrown inside the window are caught, the window is
 * closed, and the exception is rethrown once OpenConfigure returns, so a failed assertion inside
 * the window fails the test. Assertions placed after Configure check what was persisted.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ValdeLor;

namespace ValdeLor.Tests
{
	public class ConfigureTests
	{
		/// <summary>
		/// HKLM Run key that holds the "OutlookShare" start-up value; the tests seed it and read it
		/// directly.
		/// </summary>
		const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

		// The network: server "srv" with share "main" (holding the database) and share "empty".
		private static void Network(bool pro = false)
		{
			Office.Start(pro);
			// Office.Start builds the share at Root/share. This moves it to Root/net/srv/main, so
			// the network root holds one server folder with the shares "main" and "empty".
			string srv = Path.Combine(Office.Root, "net", "srv");
			Directory.CreateDirectory(Path.Combine(srv, "empty"));
			// The move has to come before Office.Share is re-pointed, because Office.Database is
			// derived from Office.Share.
			Directory.Move(Office.Share, Path.Combine(srv, "main"));
			Office.Share = Path.Combine(srv, "main");
			ELTETROForm.SetRegValue("ShareName", Office.Share);
			// The first test expects both location combos to be filled from the folders found
			// under this network root.
			Environment.SetEnvironmentVariable("VALDELOR_NETWORK", Path.Combine(Office.Root, "net"));
			// This row makes "Office" available in the share dialogs next to "NOT SHARED".
			Office.Sql("INSERT INTO FolderNames (FolderName, SubOf) VALUES ('Office', 0)");
		}

		private static T C<T>(Form f, string name) where T : Control
		{
			// Searches child controls at every depth; Single throws when the name is missing or
			// duplicated, so a renamed control fails the test instead of yielding null.
			return (T)f.Controls.Find(name, true).Single();
		}

		// Opens the Configure window as the tray menu does and runs the script on it; other
		// windows go to dialogs.
		private static void Configure(Action<ELTETROForm> script, Func<Form, bool> dialogs = null)
		{
			// Loads the seeded registry values into static state before the window reads them.
			ELTETROForm.LoadConfiguration();
			bool started = false;
			Exception failed = null;
			// The 50 ms timer in Office calls this hook for each visible modal form; returning
			// true stops that tick from looking at further forms.
			Office.OnDialog = f =>
			{
				// The timer keeps seeing the Configure form on every tick while it is open, so
				// started keeps the script from being posted twice.
				if (f is ELTETROForm && !started)
				{
					started = true;
					// BeginInvoke queues the script on the form's thread, so it runs after the
					// current tick has returned.
					f.BeginInvoke((MethodInvoker)delegate
					{
						// Closing the form lets OpenConfigure return, so the captured exception
						// can be rethrown.
						try { script((ELTETROForm)f); }
						catch (Exception ex) { failed = ex; f.Close(); }
					});
				}
				// The Configure form itself gets false so the timer moves on to other forms. On a
				// callback exception, the script's earlier failure is kept if there is one.
				try { return !(f is ELTETROForm) && dialogs != null && dialogs(f); }
				catch (Exception ex) { failed = failed ?? ex; f.Close(); return true; }
			};
			// The tray menu handler is called with a null sender and returns once the Configure
			// window has closed.
			ELTETROForm.OpenConfigure(null, EventArgs.Empty);
			if (failed != null)
				throw new Exception("In the Configure window", failed);
		}

		private static TreeNode Folders(ELTETROForm f)
		{
			// Selecting tab index 1 is what the loop then waits on. It pumps messages for up to 10
			// seconds until FoldersLoaded is set, and the tree must then hold exactly one store
			// node.
			C<TabControl>(f, "tabControl1").SelectedIndex = 1;
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!f.FoldersLoaded && DateTime.Now < end)
				Application.DoEvents();
			return C<TreeView>(f, "treeView1").Nodes.Cast<TreeNode>().Single();
		}

		private static string Reg(string name)
		{
			return ELTETROForm.GetRegValue(name);
		}

		[Fact]
		public void OptionsAreShownFromAndSavedToTheRegistry()
		{
			Network();
			// A copy of the database on "other" makes it a valid location. "empty" has none, so
			// the test expects it only in cbNewLocation.
			string other = Path.Combine(Office.Root, "net", "srv", "other");
			Directory.CreateDirectory(Path.Combine(other, "OutlookShare"));
			File.Copy(Office.Database, Path.Combine(other, "OutlookShare", "valdelor.mdb"));
			string log = Path.Combine(Office.Root, "new.log");
			// Each entry is split at '=' into a registry name and its value.
			foreach (var v in new[] { "SyncEvery=15", "FullUpdate=Y", "IgnoreErrors=N", "LogPath=old.log", "LogLevel=2", "WriteLog=N" })
				ELTETROForm.SetRegValue(v.Split('=')[0], v.Split('=')[1]);
			Configure(f =>
			{
				ComboBox loc = C<ComboBox>(f, "cbLocation");
				// The list is sorted before comparing, so the order in which the shares are listed
				// is not part of the check.
				Assert.Equal(new[] { Office.Share, other }, loc.Items.Cast<string>().OrderBy(s => s));
				Assert.Equal(new object[] { Path.Combine(Office.Root, "net", "srv", "empty") }, C<ComboBox>(f, "cbNewLocation").Items.Cast<object>());
				Assert.Equal(Office.Share, loc.SelectedItem);
				Assert.Equal(15, C<NumericUpDown>(f, "upCheckPeriod").Value);
				Assert.True(C<CheckBox>(f, "cbFullUpdate").Checked);
				Assert.False(C<CheckBox>(f, "cbSilentMode").Checked || C<CheckBox>(f, "cbStartUp").Checked);
				Assert.Equal(2, C<ComboBox>(f, "cbLogLevel").SelectedIndex);
				Assert.Equal("old.log", C<TextBox>(f, "tbLogFileName").Text);
				// With WriteLog=N, the log name, browse button and level are all disabled.
				Assert.False(C<TextBox>(f, "tbLogFileName").Enabled || C<Button>(f, "btnBrowseLog").Enabled || C<ComboBox>(f, "cbLogLevel").Enabled);

				// The database on "other" has gone since the list was made.
				File.Delete(Path.Combine(other, "OutlookShare", "valdelor.mdb"));
				// Selecting a location whose database has gone is refused: the selection falls
				// back to -1 and a message box is raised, which the test records as an empty
				// title.
				loc.SelectedItem = other;
				Assert.Equal(-1, loc.SelectedIndex);
				loc.SelectedItem = Office.Share;

				C<CheckBox>(f, "cbWriteLogFile").Checked = true;
				Assert.True(C<TextBox>(f, "tbLogFileName").Enabled && C<Button>(f, "btnBrowseLog").Enabled && C<ComboBox>(f, "cbLogLevel").Enabled);
				// Browse opens a "Save As" window, which the dialogs callback fills with log.
				C<Button>(f, "btnBrowseLog").PerformClick();
				Assert.Equal(log, C<TextBox>(f, "tbLogFileName").Text);
				C<ComboBox>(f, "cbLogLevel").SelectedIndex = 4;
				// 20 minutes is stored as CheckEverySeconds 20 × 60 = 1200.
				C<NumericUpDown>(f, "upCheckPeriod").Value = 20;
				C<CheckBox>(f, "cbStartUp").Checked = true;
				C<CheckBox>(f, "cbFullUpdate").Checked = false;
				C<CheckBox>(f, "cbSilentMode").Checked = true;
				C<Button>(f, "btnOK").PerformClick();
			}, d =>
			{
				if (d.Text != "Save As")
					return false;
				// The file name box is taken to be the first combo that is exactly a ComboBox, not
				// a subclass, with the editable DropDown style.
				d.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = log;
				d.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
				return true;
			});

			Assert.Equal(new[] { "" }, Office.Shown);	// no database on "other"
			Assert.Equal(Office.Share, Reg("ShareName"));
			Assert.Equal(1200, ELTETROForm.CheckEverySeconds);
			// Ticking start-up writes the quoted executable path under CWD into the Run key.
			Assert.Equal("\"" + ELTETROForm.CWD + "ValdeLor.exe\"", Registry.LocalMachine.OpenSubKey(Run).GetValue("OutlookShare"));
			// cbSilentMode was ticked and is expected back as IgnoreErrors=Y; the unticked
			// cbFullUpdate gives N.
			Assert.Equal(new[] { "N", "Y", log, "4", "Y" }, new[] { "FullUpdate", "IgnoreErrors", "LogPath", "LogLevel", "WriteLog" }.Select(Reg));
			Assert.Equal(log, ELTETROForm.LogPath);
		}

		[Fact]
		public void FoldersTabSharesContactFolders()
		{
			Network();
			// A registry folder entry has the form "store|folder [shared name]".
			ELTETROForm.SetRegValue("NumFolders", "1");
			ELTETROForm.SetRegValue("Folder1", "Personal Folders|Contacts [Office]");
			Configure(f =>
			{
				TreeNode store = Folders(f);
				TreeNode contacts = store.Nodes.Cast<TreeNode>().Single();
				Assert.Equal("Personal Folders", store.Text);
				Assert.Equal("Contacts [Office]", contacts.Text);
				Assert.True(contacts.Checked);
				// A store node cannot be shared, so checking it is undone at once.
				store.Checked = true;
				Assert.False(store.Checked);
				contacts.Checked = false;
				Assert.Equal("Contacts [NOT SHARED]", contacts.Text);
				// Re-checking opens the share dialog; the callback adds "Clients", and the node
				// label then has no space before the bracket.
				contacts.Checked = true;
				Assert.Equal("Contacts[Clients]", contacts.Text);
				Assert.True(contacts.Checked);
				C<Button>(f, "btnOK").PerformClick();
			}, d =>
			{
				ListBox names = C<ListBox>(d, "lbFolders");
				Assert.Equal(new[] { "NOT SHARED", "Office" }, names.Items.Cast<string>());
				Assert.Equal("NOT SHARED", names.SelectedItem);
				C<TextBox>(d, "tbNewFolder").Text = "Clients";
				C<Button>(d, "btnAdd").PerformClick();
				C<Button>(d, "btnOK").PerformClick();
				return true;
			});

			Assert.Equal("1", Reg("NumFolders"));
			Assert.Equal("Personal Folders|Contacts[Clients]", Reg("Folder1"));
			FolderToShare fts = (FolderToShare)Assert.Single(ELTETROForm.arrFoldersToSync);
			// The sync entry keeps only "store|folder", without the bracketed share name.
			Assert.Equal("Personal Folders|Contacts", fts.FolderName);
			// Adding a name in the dialog creates a top-level FolderNames row (SubOf 0), and the
			// entry points at its FolderID.
			Assert.Equal(Office.Single("SELECT FolderID FROM FolderNames WHERE FolderName = 'Clients' AND SubOf = 0"), fts.DBFolderNumber.ToString());
		}

		[Fact]
		public void ProFoldersTabSharesMailCalendarAndTasksWithModes()
		{
			Network(true);
			ELTETROForm.SetRegValue("NumFolders", "1");
			ELTETROForm.SetRegValue("Folder1", "Personal Folders|Calendar [Office] Write Only");
			Configure(f =>
			{
				TreeNode store = Folders(f);
				// In the pro edition every label also carries the mode and " - type"; the store
				// shows the type of its own items.
				Assert.Equal("Personal Folders [NOT SHARED] - Email", store.Text);
				Assert.Equal(new[] { "Calendar [Office] Write Only - Diary", "Contacts [NOT SHARED] - Contact", "Inbox [NOT SHARED] - Email", "Tasks [NOT SHARED] - Task" },
					store.Nodes.Cast<TreeNode>().Select(n => n.Text));
				// Checking Inbox opens ShareEmailFolder, where the callback picks "Office" and
				// read mode, which gives "Read Only".
				store.Nodes[2].Checked = true;
				Assert.Equal("Inbox [Office] Read Only - Email", store.Nodes[2].Text);
				store.Nodes[3].Checked = true;	// left NOT SHARED in the dialog
				Assert.False(store.Nodes[3].Checked);
				C<Button>(f, "btnOK").PerformClick();
			}, d =>
			{
				if (d is ShareEmailFolder)
				{
					C<ListBox>(d, "lbFolders").SelectedItem = "Office";
					C<RadioButton>(d, "rbRead").Checked = true;
				}
				// Any other dialog, here the Tasks one, is confirmed as it stands, which leaves
				// its default selection.
				C<Button>(d, "btnOK").PerformClick();
				return true;
			});

			// Entries are saved in tree order and NumFolders is the count.
			Assert.Equal(new[] { "2", "Personal Folders|Calendar [Office] Write Only", "Personal Folders|Inbox [Office] Read Only" },
				new[] { "NumFolders", "Folder1", "Folder2" }.Select(Reg));
			Assert.Equal(new[] { SyncMode.Write, SyncMode.Read }, ELTETROForm.arrFoldersToSync.Cast<FolderToShare>().Select(s => s.syncMode).ToArray());
		}

		[Fact]
		public void CancelInTheShareDialogsLeavesTheFolderUnshared()
		{
			Network(true);
			Configure(f =>
			{
				TreeNode store = Folders(f);
				store.Nodes[1].Checked = true;	// Contacts: ShareFolder
				store.Nodes[2].Checked = true;	// Inbox: ShareEmailFolder
				Assert.Equal(new[] { "Contacts [NOT SHARED] - Contact", "Inbox [NOT SHARED] - Email" }, new[] { 1, 2 }.Select(i => store.Nodes[i].Text));
				Assert.False(store.Nodes[1].Checked || store.Nodes[2].Checked);
				C<Button>(f, "btnOK").PerformClick();
			}, d =>
			{
				// "Office" is selected before Cancel, so only Cancel explains the folder being
				// left unshared.
				C<ListBox>(d, "lbFolders").SelectedItem = "Office";
				C<Button>(d, "btnCancel").PerformClick();
				return true;
			});

			// Folder1 was never written, and the test expects it to read back as an empty string.
			Assert.Equal(new[] { "0", "" }, new[] { "NumFolders", "Folder1" }.Select(Reg));
			Assert.Empty(ELTETROForm.arrFoldersToSync);
			Assert.Empty(Office.Shown);
		}

		[Fact]
		public void OkLeavesTheStartUpValueAsItWasWhenTheBoxIsUnchanged()
		{
			Network();
			string other = "\"C:\\Other\\ValdeLor.exe\"";
			// A Run value that points at another executable still shows cbStartUp as ticked.
			Registry.LocalMachine.OpenSubKey(Run, true).SetValue("OutlookShare", other);
			Configure(f =>
			{
				Assert.True(C<CheckBox>(f, "cbStartUp").Checked);
				// OK with the box untouched must not overwrite that value with this program's
				// path.
				C<Button>(f, "btnOK").PerformClick();
			});
			Assert.Equal(other, Registry.LocalMachine.OpenSubKey(Run).GetValue("OutlookShare"));
		}

		[Fact]
		public void AdminTabCreatesADatabaseAndOpensAdministerForAdminsOnly()
		{
			Network();
			// Default user rights leave btnAdminister disabled until a database of the user's own
			// is created.
			Office.Sql("INSERT INTO Users (User, LastUpdatedEvent, Rights) VALUES (?, 0, ?)", Office.Me, ELTETROForm.UserDefaultRights);
			string empty = Path.Combine(Office.Root, "net", "srv", "empty");
			bool administered = false;
			Configure(f =>
			{
				C<TabControl>(f, "tabControl1").SelectedIndex = 2;
				Assert.False(C<Button>(f, "btnAdminister").Enabled);
				C<ComboBox>(f, "cbNewLocation").SelectedItem = empty;
				C<Button>(f, "btnCreateDatabase").PerformClick();
				// Creating a database in "empty" switches the current location to it, and the test
				// expects Administer to open afterwards.
				Assert.Equal(empty, C<ComboBox>(f, "cbLocation").SelectedItem);
				C<Button>(f, "btnAdminister").PerformClick();
				Assert.True(administered);
				C<Button>(f, "btnOK").PerformClick();
			}, d =>
			{
				administered = d is Administer;
				d.Close();
				return true;
			});

			// Office.Share is re-pointed so that Single queries the new database, where the
			// creator's row holds AdminDefaultRights.
			Office.Share = empty;
			Assert.Equal(ELTETROForm.AdminDefaultRights, Office.Single("SELECT Rights FROM Users WHERE User = ?", Office.Me));
			Assert.Equal(empty, Reg("ShareName"));
		}

		[Fact]
		public void CancelLeavesTheRegistryAsItWas()
		{
			Network(true);
			// Takes a snapshot of every value under the program's HKCU key, sorted by name and
			// joined, plus the Run value, so any write at all changes the string.
			Func<string> all = () =>
			{
				RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Company Works\OutlookShare");
				return string.Join(";", k.GetValueNames().OrderBy(n => n).Select(n => n + "=" + k.GetValue(n))) + Registry.LocalMachine.OpenSubKey(Run).GetValue("OutlookShare");
			};
			string before = all();
			Configure(f =>
			{
				C<NumericUpDown>(f, "upCheckPeriod").Value = 5;
				C<CheckBox>(f, "cbStartUp").Checked = true;
				C<CheckBox>(f, "cbWriteLogFile").Checked = true;
				// The folder share is confirmed with OK in its dialog, yet Cancel on the window
				// must still discard it.
				Folders(f).Nodes[1].Checked = true;
				C<Button>(f, "btnCancel").PerformClick();
			}, d =>
			{
				C<ListBox>(d, "lbFolders").SelectedItem = "Office";
				C<Button>(d, "btnOK").PerformClick();
				return true;
			});
			Assert.Equal(before, all());
		}
	}
}
