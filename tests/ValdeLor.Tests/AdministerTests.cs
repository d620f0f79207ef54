/*
 * Drives the Administer window end to end. The constructor fills the Users, Contacts and Data
 * tables through Office.Sql and writes empty .dat files. Each test opens the window through the
 * Administer helper, which sets Office.OnDialog: on the first call for the window it queues the
 * test's script on that window, and calls for any other form go to the test's dialog handler. The
 * helper also gathers message box texts into texts while the window is open. After ShowDialog
 * returns, tests check the database through Office.Single, the gathered texts or the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ValdeLor;

namespace ValdeLor.Tests
{
	public class AdministerTests
	{
		/// <summary>
		/// Message box texts in the order they appeared. Entry 0 is a blank placeholder added when
		/// the script is queued, so texts.Last() always works and real texts start at index 1.
		/// </summary>
		private readonly List<string> texts = new List<string>();

		// Three users (1 is this admin; BOB has not synced since event 7, CAROL since 4), contact
		// 10 live, 11 and 12 deleted at events 5 and 6, and a lock held by BOB.
		public AdministerTests()
		{
			Office.Start();
			Office.Sql("INSERT INTO Users (UID, User, LastUpdatedEvent, Rights) VALUES (1, ?, 9, ?), (2, 'PC2/BOB', 7, ?), (3, 'PC3/CAROL', 4, '012201212211')",
				Office.Me, ELTETROForm.AdminDefaultRights, ELTETROForm.UserDefaultRights);
			Office.Sql("INSERT INTO Contacts (UID, Created, Deleted) VALUES (10, 1, 0), (11, 2, 5), (12, 3, 6)");
			Office.Sql("INSERT INTO Data (DataName, DataValue) VALUES ('LockUser', '2')");
			// prev11 goes with contact 11, so the removal test can check that a deleted contact's
			// extra file is removed along with its own file.
			foreach (string f in new[] { "10", "11", "prev11", "12" })
				File.WriteAllText(Dat(f), "");
			ELTETROForm.LoadConfiguration();
		}

		private static string Dat(string name)
		{
			return Path.Combine(Office.Share, "OutlookShare", name + ".dat");
		}

		/// <summary>
		/// The search covers nested controls. Single throws unless exactly one control has the
		/// name, so a renamed or duplicated control fails the test.
		/// </summary>
		private static T C<T>(Form f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true).Single();
		}

		// Opens the window as the Configure window's Administer button does, runs the script on
		// it, and keeps the text of each message box shown.
		private void Administer(Action<Form> script, Func<Form, bool> dialogs = null)
		{
			OLEDBAccess.OpenConnection(Office.Database);
			Administer a = new Administer();
			a.UserID = 1;
			Exception failed = null;
			Office.OnDialog = f =>
			{
				if (f != a)
				{
					// A null dialogs handler throws here, so any unexpected extra form is recorded
					// as a failure and closed. Only the first failure is kept.
					try { return dialogs(f); }
					catch (Exception ex) { failed = failed ?? ex; f.Close(); return true; }
				}
				// The first call for the window queues the script with BeginInvoke so that it runs
				// on the window's own message loop. Closing the window afterwards ends ShowDialog.
				if (texts.Count == 0)
				{
					texts.Add("");
					a.BeginInvoke((MethodInvoker)delegate
					{
						try { script(a); }
						catch (Exception ex) { failed = ex; }
						a.Close();
					});
				}
				// Reads each open message box's private msgbox_text field by reflection. A text is
				// added only when it differs from the last one, so repeated calls while the same
				// box stays open add it once.
				foreach (Form m in Application.OpenForms.Cast<Form>().Where(m => m.GetType().Name == "MessageBoxForm"))
				{
					string s = (string)m.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);
					if (texts.Last() != s)
						texts.Add(s);
				}
				return false;
			};
			a.ShowDialog();
			OLEDBAccess.CloseConnection();
			// Any failure is rethrown only after ShowDialog has returned and the connection is
			// closed, wrapped so the original exception stays inner.
			if (failed != null)
				throw new Exception("In the Administer window", failed);
		}

		/// <summary>
		/// Each row becomes its subitem texts joined by commas, for example "PC2,BOB,User,2". The
		/// rows are sorted, so the list's own order does not matter.
		/// </summary>
		private static string[] Rows(ListView lv)
		{
			return lv.Items.Cast<ListViewItem>().Select(i => string.Join(",", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).OrderBy(s => s).ToArray();
		}

		private static void Select(Form a, string id)
		{
			C<ListView>(a, "lvUsers").Items.Cast<ListViewItem>().Single(i => i.SubItems[3].Text == id).Selected = true;
		}

		[Fact]
		public void ListShowsUsersWithRolesAndTheAdminsOwnRowCannotBeDeleted()
		{
			Administer(a =>
			{
				string[] me = Office.Me.Split('/');
				// The role comes from the stored rights. The admin default string shows Admin and
				// the user default shows User, so CAROL's '012201212211', which matches neither,
				// shows Custom.
				Assert.Equal(new[] { me[0] + "," + me[1] + ",Admin,1", "PC2,BOB,User,2", "PC3,CAROL,Custom,3" }.OrderBy(s => s), Rows(C<ListView>(a, "lvUsers")));
				Select(a, "1");
				Assert.False(C<Button>(a, "btnDeleteUser").Enabled);
				Assert.True(C<Button>(a, "btnEditRights").Enabled);
				Select(a, "2");
				Assert.True(C<Button>(a, "btnDeleteUser").Enabled);
			});
		}

		[Fact]
		public void EditRightsWritesTheRightsAndTheListShowsTheNewRole()
		{
			Administer(a =>
			{
				Select(a, "2");
				C<Button>(a, "btnEditRights").PerformClick();
				Assert.Contains("PC2,BOB,Admin,2", Rows(C<ListView>(a, "lvUsers")));
			}, d =>
			{
				// The test expects these two choices alone to turn BOB's user rights into exactly
				// the admin default string.
				C<ComboBox>(d, "cbAdmin").SelectedItem = "Any";
				C<ComboBox>(d, "cbCreateSubfolder").SelectedItem = "Any";
				C<Button>(d, "btnOK").PerformClick();
				return true;
			});
			Assert.Equal(ELTETROForm.AdminDefaultRights, Office.Single("SELECT Rights FROM Users WHERE UID = 2"));
		}

		[Fact]
		public void RightsDigitsMapToChoicesAndTheAdminKeepsHisOwnAdminRight()
		{
			bool adminLocked = false;
			Administer(a =>
			{
				Select(a, "3");
				C<Button>(a, "btnEditRights").PerformClick();
				Select(a, "1");
				C<Button>(a, "btnEditRights").PerformClick();
			}, d =>
			{
				if (C<Label>(d, "lblUser").Text.EndsWith("CAROL"))
				{
					// The expected saved string is CAROL's twelve digits with a thirteenth '2'
					// appended. So cbDeleteTask reads a position her shorter string lacks, shows
					// it as None, and Owner only is written as 2.
					Assert.Equal(new[] { "None", "Any", "Owner only", "Any", "None" },
						new[] { "cbAdmin", "cbCreateContact", "cbModifyContact", "cbModifyTask", "cbDeleteTask" }.Select(n => C<ComboBox>(d, n).SelectedItem));
					C<ComboBox>(d, "cbDeleteTask").SelectedItem = "Owner only";
				}
				else
					adminLocked = !C<ComboBox>(d, "cbAdmin").Enabled;
				C<Button>(d, "btnOK").PerformClick();
				return true;
			});
			Assert.Equal("0122012122112", Office.Single("SELECT Rights FROM Users WHERE UID = 3"));
			Assert.Equal(ELTETROForm.AdminDefaultRights, Office.Single("SELECT Rights FROM Users WHERE UID = 1"));
			Assert.True(adminLocked);
		}

		[Fact]
		public void DeleteUserRemovesTheRow()
		{
			Office.Answers.Enqueue(DialogResult.Yes);
			Administer(a =>
			{
				Select(a, "2");
				C<Button>(a, "btnDeleteUser").PerformClick();
				Assert.Equal(2, C<ListView>(a, "lvUsers").Items.Count);
			});
			Assert.Equal("", Office.Single("SELECT User FROM Users WHERE UID = 2"));
		}

		[Fact]
		public void ClearDatabaseLockSetsLockUserToMinusOne()
		{
			Administer(a => C<Button>(a, "btnClearDBLock").PerformClick());
			Assert.Equal("-1", Office.Single("SELECT DataValue FROM Data WHERE DataName = 'LockUser'"));
		}

		[Fact]
		public void RestoreDeletedItemsMakesThemNewerThanEveryUsersLastSync()
		{
			Office.Answers.Enqueue(DialogResult.Yes);
			Administer(a => C<Button>(a, "btnRestoreDeleted").PerformClick());
			// Contacts 11 and 12 get Created 10, above every user's LastUpdatedEvent (9, 7, 4), so
			// each user's next sync sees them as new. Contact 10 keeps 1.
			Assert.Equal("1,10,10", Office.Single("SELECT group_concat(Created) FROM (SELECT Created FROM Contacts WHERE Deleted = 0 ORDER BY UID)"));
		}

		[Fact]
		public void RemoveDeletedItemsWarnsUntilAllHaveSyncedThenDeletesRowsAndFiles()
		{
			// Answers are taken in order. The first click meets BOB (7) and CAROL (4), who have
			// not synced past the deletions at events 5 and 6, so it warns, and No stops it. After
			// every user is set to 9, the second click asks, and Yes removes rows 11 and 12 and
			// their files.
			Office.Answers.Enqueue(DialogResult.No);
			Office.Answers.Enqueue(DialogResult.Yes);
			Administer(a =>
			{
				C<Button>(a, "btnRemoveDeleted").PerformClick();
				OLEDBAccess.ExecuteQuery("UPDATE Users SET LastUpdatedEvent = 9");
				C<Button>(a, "btnRemoveDeleted").PerformClick();
			});
			Assert.Contains("re-appear", texts[1]);
			Assert.StartsWith("Are you sure", texts[2]);
			Assert.Equal("10", Office.Single("SELECT group_concat(UID) FROM Contacts"));
			Assert.Equal(new[] { true, false, false, false }, new[] { "10", "11", "prev11", "12" }.Select(f => File.Exists(Dat(f))));
		}

		[Fact]
		public void AFailedUsersQueryClosesTheWindowWithAMessage()
		{
			// Without the Users table the window's user query fails. The test expects one
			// "Database error" box, no exception reaching Application.ThreadException, and the
			// RemoveDeleted setting left at Y.
			Office.Sql("DROP TABLE Users");
			// An error in the window's Load handler reaches the program's unhandled-error handler.
			Exception thrown = null;
			// The handler is removed right after the window closes, so later tests are not
			// affected by it.
			System.Threading.ThreadExceptionEventHandler caught = (o, e) => thrown = e.Exception;
			Application.ThreadException += caught;
			Administer(a => { });
			Application.ThreadException -= caught;
			Assert.Null(thrown);
			Assert.Equal(new[] { "Database error" }, Office.Shown);
			Assert.Equal("Y", Office.Single("SELECT DataValue FROM Data WHERE DataName = 'RemoveDeleted'"));
		}

		[Fact]
		public void AutomaticRemovalIsSavedWhenTheWindowCloses()
		{
			Administer(a =>
			{
				Assert.True(C<CheckBox>(a, "cbRemoveDeleted").Checked);
				// The change is made while the window is open. The script's Close then ends the
				// window, and the assertion checks that N was stored.
				C<CheckBox>(a, "cbRemoveDeleted").Checked = false;
			});
			Assert.Equal("N", Office.Single("SELECT DataValue FROM Data WHERE DataName = 'RemoveDeleted'"));
		}
	}
}
