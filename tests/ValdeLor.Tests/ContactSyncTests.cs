/*
 * Tests contact synchronisation between two simulated people, A and B, who use one database and
 * one share folder. ShareContacts maps Outlook's Contacts folder to the FolderNames row "Office
 * contacts", Office.Become switches the Outlook profile and the Users row this machine owns, and
 * Sync runs one DoSynchronise pass. Assertions cover the Contacts table, the per-contact .dat
 * files in the share, the Outlook items and stat.LSResult. A change reaches the other person only
 * after the changer syncs and then the other person syncs. Edit waits more than a second after the
 * last pass, so that its save counts as a local change.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;
using ValdeLor;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValdeLor.Tests
{
	public class ContactSyncTests
	{
		// Shares each person's Contacts folder as "Office contacts".
		private static void ShareContacts()
		{
			Office.Start();
			Office.Sql("INSERT INTO FolderNames (FolderName, SubOf) VALUES ('Office contacts', 0)");
			ELTETROForm.SetRegValue("NumFolders", "1");
			ELTETROForm.SetRegValue("Folder1", "Personal Folders|Contacts [Office contacts]");
			ELTETROForm.LoadConfiguration();
		}

		private static Outlook.MAPIFolder Contacts()
		{
			// Opens Outlook's MAPI namespace, takes the first store and searches its top-level
			// folders by name; Outlook collections start at 1, and the method returns null if no
			// folder matches.
			Outlook.Folders folders = new Outlook.ApplicationClass().GetNamespace("MAPI").Folders.Item(1).Folders;
			for (int i = 1; i <= folders.Count; i++)
				if (folders.Item(i).Name == "Contacts")
					return folders.Item(i);
			return null;
		}

		private static Outlook.ContactItem AddContact(string first, string last)
		{
			// CreateItem followed by Save puts the contact in the default Contacts folder.
			Outlook.ContactItem c = (Outlook.ContactItem)new Outlook.ApplicationClass().CreateItem(Outlook.OlItemType.olContactItem);
			c.FirstName = first;
			c.LastName = last;
			c.Save();
			return c;
		}

		private static void Sync()
		{
			// Called as the menu handler, with a null sender.
			ELTETROForm.DoSynchronise(null, EventArgs.Empty);
		}

		private static Outlook.ContactItem Item(int i)
		{
			return (Outlook.ContactItem)Contacts().Items.Item(i);
		}

		// Local edits count only when made more than a second after the last pass: this changes
		// the first contact after that second.
		private static void Edit(Action<Outlook.ContactItem> change)
		{
			Thread.Sleep(1100);
			Outlook.ContactItem c = Item(1);
			change(c);
			c.Save();
		}

		/// <summary>
		/// Changes the Rights of the row that currently carries this machine's name, so it affects
		/// whoever was made active last by Become.
		/// </summary>
		private static void Rights(string rights)
		{
			Office.Sql("UPDATE Users SET Rights = ? WHERE User = ?", rights, Office.Me);
		}

		/// <summary>
		/// Reads one value from the Data name/value table, such as LockUser or LastEvent.
		/// </summary>
		private static string Data(string name)
		{
			return Office.Single("SELECT DataValue FROM Data WHERE DataName = ?", name);
		}

		// A makes Ann Archer (UID 1, event 2) and B fetches her (event 3); B is left active.
		private static void AnnOnAAndB()
		{
			ShareContacts();
			AddContact("Ann", "Archer");
			Sync();
			Office.Become("B");
			Sync();
		}

		[Fact]
		public void NewContactOnAReachesB()
		{
			ShareContacts();
			AddContact("Ann", "Archer");
			Sync();

			// The row belongs to A's user row (Owner 1), and its shared data file is named after
			// the contact UID.
			Assert.Equal("1", Office.Single("SELECT COUNT(*) FROM Contacts WHERE Owner = 1"));
			Assert.True(File.Exists(Path.Combine(Office.Share, "OutlookShare", "1.dat")));
			Assert.Equal("Successful", ELTETROForm.stat.LSResult);

			Office.Become("B");
			Sync();
			Outlook.ContactItem got = (Outlook.ContactItem)Contacts().Items.Item(1);
			Assert.Equal("Ann Archer", got.FullName);
			// User4 links the Outlook item to its database UID.
			Assert.Equal("1", got.User4);
		}

		[Fact]
		public void EditOnAReachesB()
		{
			AnnOnAAndB();
			Office.Become("A");
			Edit(c => c.CompanyName = "Acme");
			Sync();
			// Events run 2 (Ann created) and 3 (B fetched), so A's edit is event 4.
			Assert.Equal("4", Office.Single("SELECT LastMod FROM Contacts WHERE UID = 1"));

			Office.Become("B");
			Sync();
			// The edit updates the existing item and does not add a copy.
			Assert.Equal(1, Contacts().Items.Count);
			Assert.Equal("Acme", Item(1).CompanyName);
		}

		[Fact]
		public void EditsOnBothComputersMergeFieldByField()
		{
			AnnOnAAndB();
			Rights("0112012122122");	// B may modify any contact
			// B is still active after AnnOnAAndB, so B edits first.
			Edit(c => { c.LastName = "Bowman"; c.CompanyName = "B Ltd"; });
			Office.Become("A");
			Edit(c => { c.FirstName = "Anna"; c.CompanyName = "A Ltd"; });
			Sync();

			// Against the last synced copy (prev1.dat) A changed FirstName and B LastName; both
			// changed CompanyName, and the computer merging (B) keeps its own.
			Office.Become("B");
			Sync();
			Assert.Equal("Anna Bowman, B Ltd", Item(1).FullName + ", " + Item(1).CompanyName);

			Office.Become("A");
			// A's next pass picks up the result merged on B.
			Sync();
			Assert.Equal("Anna Bowman, B Ltd", Item(1).FullName + ", " + Item(1).CompanyName);
		}

		[Fact]
		public void TestFieldGivesTheDatabaseValueWhenBothChangedWithoutLocalPriority()
		{
			// No pass merges with database priority, so this branch is reached directly.
			MethodInfo testField = typeof(ELTETROForm).GetMethod("TestField", BindingFlags.NonPublic | BindingFlags.Static);
			// Both later strings differ from "old" and the flag is false; the test expects false.
			Assert.False((bool)testField.Invoke(null, new object[] { "old", "mine", "theirs", false }));
		}

		[Fact]
		public void DeletionOnAReachesBAndIsPurgedOnceAllHaveSynced()
		{
			AnnOnAAndB();
			Office.Become("A");
			Item(1).Delete();
			Sync();
			// Deleted holds the event number of the deletion (4), and the shared file stays until
			// the other user has synced.
			Assert.Equal("4", Office.Single("SELECT Deleted FROM Contacts WHERE UID = 1"));
			Assert.True(File.Exists(Path.Combine(Office.Share, "OutlookShare", "1.dat")));

			Office.Become("B");
			Sync();
			Assert.Equal(0, Contacts().Items.Count);
			Assert.Equal("0", Office.Single("SELECT COUNT(*) FROM Contacts"));
			// Once B has synced, the row and 1.dat are both purged.
			Assert.False(File.Exists(Path.Combine(Office.Share, "OutlookShare", "1.dat")));
		}

		[Fact]
		public void WithoutCreateRightsANewContactIsNotUploaded()
		{
			ShareContacts();
			Sync();
			// With the Rights replaced after the first pass, the new contact stays local: no row
			// is added and User4 stays empty.
			Rights("0022012122122");
			AddContact("Ann", "Archer");
			Sync();

			Assert.Equal("0", Office.Single("SELECT COUNT(*) FROM Contacts"));
			Assert.Equal("", Item(1).User4);
		}

		[Fact]
		public void AStaleIdWithoutCreateRightsLeavesOtherRowsToSync()
		{
			ShareContacts();
			Sync();
			Office.Become("B");
			Sync();
			Rights("0022012122122");
			Outlook.ContactItem old = AddContact("Old", "Stale");
			// User4 points at UID 99, which has no row; B's pass must still go on to fetch A's
			// contact.
			old.User4 = "99";
			old.Save();
			Office.Become("A");
			AddContact("Ann", "Archer");
			Sync();

			Office.Become("B");
			Sync();
			Assert.Equal(2, Contacts().Items.Count);
			Assert.Equal("Ann Archer", Item(2).FullName);
		}

		[Fact]
		public void AnUnreadableSharedFileKeepsTheLocalContact()
		{
			AnnOnAAndB();
			Office.Become("A");
			Edit(c => c.CompanyName = "Acme");
			Sync();
			// The file holding A's edit is removed, so B cannot read it and keeps its current
			// copy.
			File.Delete(Path.Combine(Office.Share, "OutlookShare", "1.dat"));

			Office.Become("B");
			Sync();
			Assert.Equal("Ann Archer", Item(1).FullName);
		}

		[Fact]
		public void AContactKeepsItsOwnRowWhenAnotherInsertFollowsAtOnce()
		{
			ShareContacts();
			// A foreign row lands right after each of this computer's inserts, so the pass must
			// keep the UID of its own row: 1, not 2.
			Office.AnotherInsertFollowsEach();
			AddContact("Ann", "Archer");
			Sync();

			Assert.Equal("1", Item(1).User4);
			Assert.True(File.Exists(Path.Combine(Office.Share, "OutlookShare", "1.dat")));
			Assert.False(File.Exists(Path.Combine(Office.Share, "OutlookShare", "2.dat")));
		}

		[Fact]
		public void AFolderThatFailsLeavesThePassUnrecordedForThisUser()
		{
			ShareContacts();
			ELTETROForm.SetRegValue("NumFolders", "2");
			// "Gone" does not exist in Outlook, so that folder fails; Contacts still uploads, but
			// the user's LastUpdatedEvent stays 0.
			ELTETROForm.SetRegValue("Folder2", "Personal Folders|Gone [Office contacts]");
			ELTETROForm.LoadConfiguration();
			AddContact("Ann", "Archer");
			Sync();

			Assert.Equal("Terminated with errors", ELTETROForm.stat.LSResult);
			Assert.Equal("1", Office.Single("SELECT COUNT(*) FROM Contacts"));
			Assert.Equal("0", Office.Single("SELECT LastUpdatedEvent FROM Users WHERE User = ?", Office.Me));
		}

		[Fact]
		public void OwnerOnlyModifyRevertsAnEditOfAnothersContact()
		{
			AnnOnAAndB();
			// AnnOnAAndB leaves B active, editing A's contact; the pass reverts the edit and
			// LastMod stays 2.
			Edit(c => c.CompanyName = "Acme");
			Sync();

			Assert.Equal("", Item(1).CompanyName);
			Assert.Equal("2", Office.Single("SELECT LastMod FROM Contacts WHERE UID = 1"));
		}

		[Fact]
		public void WithoutDeleteRightsADeletedContactComesBack()
		{
			ShareContacts();
			AddContact("Ann", "Archer");
			Sync();
			// With the Rights replaced after the upload, the local delete is undone and no row is
			// marked deleted.
			Rights("0120012122122");
			Item(1).Delete();
			Sync();

			Assert.Equal("Ann Archer", Item(1).FullName);
			Assert.Equal("0", Office.Single("SELECT COUNT(*) FROM Contacts WHERE Deleted > 0"));
		}

		[Fact]
		public void AFreshLockMakesThePassWaitAnOldOneIsTakenOver()
		{
			ShareContacts();
			Sync();
			// After a finished pass the lock is released (-1) and LastEvent is 2.
			Assert.Equal("-1", Data("LockUser"));
			Assert.Equal("2", Data("LastEvent"));
			// A lock by user 7 taken 29 minutes ago makes the pass wait: it sets quickSync and
			// uploads nothing.
			Office.Sql("UPDATE Data SET DataValue = '7' WHERE DataName = 'LockUser'");
			Office.Sql("UPDATE Data SET DataValue = ? WHERE DataName = 'LockTime'", DateTime.Now.AddMinutes(-29).ToString("yyyy-MM-dd HH:mm:ss"));
			AddContact("Ann", "Archer");
			ELTETROForm.quickSync = false;
			Sync();

			Assert.Equal("Waiting to sync", ELTETROForm.stat.LSResult);
			Assert.True(ELTETROForm.quickSync);
			Assert.Equal("0", Office.Single("SELECT COUNT(*) FROM Contacts"));
			Assert.Equal("2", Data("LastEvent"));

			// At 31 minutes the lock is taken over and the pass completes, ending at event 3.
			Office.Sql("UPDATE Data SET DataValue = ? WHERE DataName = 'LockTime'", DateTime.Now.AddMinutes(-31).ToString("yyyy-MM-dd HH:mm:ss"));
			Sync();

			Assert.Equal("Successful", ELTETROForm.stat.LSResult);
			Assert.Equal("1", Office.Single("SELECT COUNT(*) FROM Contacts"));
			Assert.Equal("-1", Data("LockUser"));
			Assert.Equal("3", Data("LastEvent"));
			Assert.Equal("3", Office.Single("SELECT LastUpdatedEvent FROM Users WHERE User = ?", Office.Me));
		}

		[Fact]
		public void AnItemSavedWithinASecondOfThePassIsNotPushed()
		{
			ShareContacts();
			AddContact("Ann", "Archer");
			Sync();
			Outlook.ContactItem c = Item(1);
			c.CompanyName = "Acme";
			c.Save();
			// The last pass is taken to have ended in the same second as the save.
			Office.Sql("UPDATE Users SET LastUpdated = ?", c.LastModificationTime.ToString("yyyy-MM-dd HH:mm:ss"));
			Sync();

			// LastMod stays at event 2, so the edit was not uploaded.
			Assert.Equal("2", Office.Single("SELECT LastMod FROM Contacts WHERE UID = 1"));
		}

		[Fact]
		public void ASubfolderMadeOnAIsCreatedOnB()
		{
			ShareContacts();
			Sync();
			Rights("0122112122122");
			// Adds a contact-type subfolder under the shared Contacts folder.
			Contacts().Folders.Add("Clients", Outlook.OlDefaultFolders.olFolderContacts);
			Sync();
			// The row is created under FolderID 1 ("Office contacts") with DoCreate 'Y'.
			Assert.Equal("Y", Office.Single("SELECT DoCreate FROM FolderNames WHERE FolderName = 'Clients' AND SubOf = 1"));

			// B's computer still shares only the top folder.
			Office.Become("B");
			ELTETROForm.SetRegValue("NumFolders", "1");
			ELTETROForm.LoadConfiguration();
			Sync();
			// B's pass creates the subfolder, although B's configuration lists only the top
			// folder.
			Assert.Equal("Clients", Contacts().Folders.Item(1).Name);
		}
	}
}
