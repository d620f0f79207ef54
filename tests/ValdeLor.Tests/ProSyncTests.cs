/*
 * Exercises folder sharing between two users of one database and share folder, through the Outlook
 * interop object model. Each test calls Share to start the Office test environment, register three
 * database folder names and load a folder configuration. It then switches between users A and B
 * with Office.Become, adds, edits or deletes local items and calls Sync. Results are checked in
 * three places: subjects in a local folder, rows in the Contacts table, and .dat files under the
 * share's OutlookShare directory, which Uid finds by subject. EditInDatabase stands in for another
 * user's edit by rewriting a file and stamping its row.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using ValdeLor;

namespace ValdeLor.Tests
{
	public class ProSyncTests
	{
		/// <summary>
		/// Each entry pairs an Outlook folder path with a bracketed database folder name that
		/// matches a row Share inserts into FolderNames; tests may append a mode such as " Read
		/// Only" or " Write Only".
		/// </summary>
		const string Mail = "Personal Folders|Inbox [Office mail]";
		const string Diary = "Personal Folders|Calendar [Office diary]";
		const string Tasks = "Personal Folders|Tasks [Office tasks]";

		static void Share(bool pro, params string[] folders)
		{
			// pro chooses whether Office.Start runs as professional; the last test passes false
			// and expects nothing to sync.
			Office.Start(pro);
			// All three folder names are inserted with SubOf 0 whatever is configured, so a test
			// can configure any subset of them.
			foreach (string db in new[] { "Office mail", "Office diary", "Office tasks" })
				Office.Sql("INSERT INTO FolderNames (FolderName, SubOf) VALUES (?, 0)", db);
			Configure(folders);
		}

		static void Configure(params string[] folders)
		{
			// NumFolders goes first, then Folder1 up to FolderN, counted from 1; three folders
			// give Folder1, Folder2 and Folder3.
			ELTETROForm.SetRegValue("NumFolders", folders.Length.ToString());
			for (int i = 0; i < folders.Length; i++)
				ELTETROForm.SetRegValue("Folder" + (i + 1), folders[i]);
			// A configuration that fails to load ends the test here rather than in a later
			// assertion.
			Assert.True(ELTETROForm.LoadConfiguration());
		}

		// Local edits count only when made more than a second after the last pass.
		static void Sync()
		{
			ELTETROForm.DoSynchronise(null, EventArgs.Empty);
			Thread.Sleep(1100);
		}

		static ItemBase[] In(string folder)
		{
			// Only the first store's top-level folders are searched, and First throws when no
			// folder has the given display name.
			Folders fs = new ApplicationClass().GetNamespace("MAPI").Folders.Item(1).Folders;
			Items items = Enumerable.Range(1, fs.Count).Select(i => fs.Item(i)).First(f => f.Name == folder).Items;
			// COM item collections count from 1, hence the range from 1 to Count.
			return Enumerable.Range(1, items.Count).Select(i => (ItemBase)items.Item(i)).ToArray();
		}

		static string Subjects(string folder)
		{
			// Subjects are sorted before joining, so creation order does not matter; an empty
			// folder gives "".
			return string.Join(",", In(folder).Select(i => i.Subject).OrderBy(s => s));
		}

		static void Add(OlItemType type, params string[] subjects)
		{
			foreach (string s in subjects)
			{
				// A new application object is created for each item, and each item is saved
				// separately; the tests then expect it in the Inbox, Calendar or Tasks folder for
				// its type.
				ItemBase item = (ItemBase)new ApplicationClass().CreateItem(type);
				item.Subject = s;
				item.Save();
			}
		}

		static void Edit(string folder, string subject, string to)
		{
			// Single throws unless exactly one item in the folder has the subject, so tests keep
			// subjects unique.
			ItemBase item = In(folder).Single(i => i.Subject == subject);
			item.Subject = to;
			item.Save();
		}

		static void Delete(string folder, string subject)
		{
			In(folder).Single(i => i.Subject == subject).Delete();
		}

		// The UID of the shared file holding the subject, 0 when none does.
		static int Uid(string subject)
		{
			// The whole line "Subject: X\n" must match, so "One" does not match a file whose
			// subject only starts with it; the file name without .dat is the UID, and
			// FirstOrDefault gives 0 when no file matches.
			return Directory.GetFiles(Path.Combine(Office.Share, "OutlookShare"), "*.dat")
				.Where(f => File.ReadAllText(f).Contains("Subject: " + subject + "\n"))
				.Select(f => int.Parse(Path.GetFileNameWithoutExtension(f))).FirstOrDefault();
		}

		static bool Deleted(string subject)
		{
			// A deletion marks the Contacts row; the row stays, so a deleted subject can still be
			// found through its file.
			return StaticSystem.StrToInt(Office.Single("SELECT Deleted FROM Contacts WHERE UID = ?", Uid(subject))) > 0;
		}

		// Another user's edit: a new event, the row stamped with it, the shared file rewritten.
		static void EditInDatabase(string subject, string to)
		{
			int uid = Uid(subject);
			string dat = Path.Combine(Office.Share, "OutlookShare", uid + ".dat");
			// The file is rewritten before the row is stamped; only the subject line changes.
			File.WriteAllText(dat, File.ReadAllText(dat).Replace("Subject: " + subject + "\n", "Subject: " + to + "\n"));
			// The event counter is raised first and the row takes the new value, so a LastEvent of
			// 7 becomes 8 and the row's LastMod becomes 8.
			Office.Sql("UPDATE Data SET DataValue = DataValue + 1 WHERE DataName = 'LastEvent'");
			Office.Sql("UPDATE Contacts SET LastMod = (SELECT DataValue FROM Data WHERE DataName = 'LastEvent') WHERE UID = ?", uid);
		}

		// Sets the rights of the person at this machine (one digit per right, as in Users.Rights).
		static void Rights(string rights)
		{
			Office.Sql("UPDATE Users SET Rights = ? WHERE User = ?", rights, Office.Me);
		}

		[Fact]
		public void MailIsSharedEditedAndDeleted()
		{
			Share(true, Mail);
			Add(OlItemType.olMailItem, "One", "Two");
			Sync();
			// Two mails saved by A give two Contacts rows after one pass.
			Assert.Equal("2", Office.Single("SELECT COUNT(*) FROM Contacts"));
			Office.Become("B");
			Sync();
			Assert.Equal("One,Two", Subjects("Inbox"));

			// B receives this change from the database alone, with no local edit on any machine.
			EditInDatabase("One", "Changed");
			Sync();
			Assert.Equal("Changed,Two", Subjects("Inbox"));

			Office.Become("A");
			Delete("Inbox", "Two");
			Sync();
			// A's local deletion marks the row, and B's next pass removes Two from its Inbox.
			Assert.True(Deleted("Two"));
			Office.Become("B");
			Sync();
			Assert.Equal("Changed", Subjects("Inbox"));
		}

		[Fact]
		public void ReadOnlyMailNeverWritesToTheDatabase()
		{
			Share(true, Mail);
			Add(OlItemType.olMailItem, "A1");
			Sync();
			Office.Become("B");
			// B switches to Read Only after it has received A1.
			Configure(Mail + " Read Only");
			Sync();
			Rights("0122011122122");	// may delete any mail: only the mode keeps A1
			Add(OlItemType.olMailItem, "B1");
			Delete("Inbox", "A1");
			Sync();
			// With Read Only, B1 gets no shared file, A1's row is not marked deleted, and A1
			// returns to B's Inbox next to B1.
			Assert.Equal(0, Uid("B1"));
			Assert.False(Deleted("A1"));
			Assert.Equal("A1,B1", Subjects("Inbox"));
		}

		[Fact]
		public void WriteOnlyMailNeverChangesTheLocalFolder()
		{
			Share(true, Mail);
			Add(OlItemType.olMailItem, "A1", "A2", "A3");
			Sync();
			Office.Become("B");
			Sync();
			Rights("0122011122122");	// may delete any mail: only the mode keeps A3
			Add(OlItemType.olMailItem, "B1");
			Sync();
			Office.Become("A");
			Delete("Inbox", "A2");
			Sync();
			// This edit and A's deletion of A2 are waiting in the database when B next syncs.
			EditInDatabase("A1", "Changed");
			Office.Become("B");
			// From here on B is Write Only: A's edit and deletion never reach B's Inbox, which
			// keeps A1 unchanged and A2.
			Configure(Mail + " Write Only");
			Delete("Inbox", "B1");
			Delete("Inbox", "A3");
			Sync();
			Assert.Equal("A1,A2", Subjects("Inbox"));
			Assert.True(Deleted("B1"));
			// B's deletion of its own B1 reaches the database, while A3, which A owns, stays
			// unmarked and is not restored locally.
			Assert.False(Deleted("A3"));
		}

		[Fact]
		public void DiaryIsSharedEditedAndDeleted()
		{
			ShareEditDelete(Diary, OlItemType.olAppointmentItem, "Calendar");
		}

		[Fact]
		public void TasksAreSharedEditedAndDeleted()
		{
			ShareEditDelete(Tasks, OlItemType.olTaskItem, "Tasks");
		}

		// A new item on A reaches B, then A's edit, then A's deletion.
		static void ShareEditDelete(string config, OlItemType type, string folder)
		{
			// Each step syncs A, then B, so the item, its new subject and its deletion each reach
			// B's folder in turn.
			Share(true, config);
			Add(type, "Meeting");
			Sync();
			Office.Become("B");
			Sync();
			Assert.Equal("Meeting", Subjects(folder));
			Office.Become("A");
			Edit(folder, "Meeting", "Lunch");
			Sync();
			Office.Become("B");
			Sync();
			Assert.Equal("Lunch", Subjects(folder));
			Office.Become("A");
			Delete(folder, "Lunch");
			Sync();
			Office.Become("B");
			Sync();
			Assert.Equal("", Subjects(folder));
		}

		// B's diary rights (Rights digits 8-10: create, modify, delete) go none, then owner only, then any.
		[Fact]
		public void DiaryRightsAreObeyed()
		{
			Share(true, Diary);
			Add(OlItemType.olAppointmentItem, "X", "Y");
			Sync();
			Office.Become("B");
			Add(OlItemType.olAppointmentItem, "Z", "W");
			Sync();

			// With all three diary digits at 0, N gets no file and B's edit of X and deletion of Y
			// are undone locally, while N stays on B's machine only.
			Rights("0122011000122");
			Add(OlItemType.olAppointmentItem, "N");
			Edit("Calendar", "X", "X2");
			Delete("Calendar", "Y");
			Sync();
			Assert.Equal(0, Uid("N"));
			Assert.Equal("N,W,X,Y,Z", Subjects("Calendar"));

			// With 2, B's changes go through only for its own items: Z2 and the deletion of W
			// reach the database, while X and Y are restored and N still gets no file.
			Rights("0122011222122");
			Edit("Calendar", "X", "X2");
			Edit("Calendar", "Z", "Z2");
			Delete("Calendar", "Y");
			Delete("Calendar", "W");
			Sync();
			Assert.Equal(0, Uid("N"));
			Assert.Equal("N,X,Y,Z2", Subjects("Calendar"));
			Assert.NotEqual(0, Uid("Z2"));
			Assert.True(Deleted("W"));

			// With 1, B may act on any item: N is now uploaded, X2 gets a file and Y's row is
			// marked deleted.
			Rights("0122011111122");
			Edit("Calendar", "X", "X2");
			Delete("Calendar", "Y");
			Sync();
			Assert.NotEqual(0, Uid("N"));
			Assert.NotEqual(0, Uid("X2"));
			Assert.True(Deleted("Y"));
		}

		// B holds a mail, an appointment and a task whose IDs the database no longer has, and may
		// create none of them: A's new items still reach B.
		[Fact]
		public void StaleIdsWithoutCreateRightsLeaveOtherRowsToSync()
		{
			Share(true, Mail, Diary, Tasks);
			Sync();
			Office.Become("B");
			Sync();
			// Create is refused for all three kinds of item, and each local item gets a CWOSID
			// user property of 99, an ID with no row.
			Rights("0122002022022");
			foreach (OlItemType type in new[] { OlItemType.olMailItem, OlItemType.olAppointmentItem, OlItemType.olTaskItem })
			{
				ItemBase item = (ItemBase)new ApplicationClass().CreateItem(type);
				item.Subject = "Stale";
				item.UserProperties.Add("CWOSID", OlUserPropertyType.olText).Value = "99";
				item.Save();
			}
			Office.Become("A");
			Add(OlItemType.olMailItem, "M");
			Add(OlItemType.olAppointmentItem, "D");
			Add(OlItemType.olTaskItem, "T");
			Sync();

			Office.Become("B");
			Sync();
			// The stale items stay in place, and each folder also receives A's new item.
			Assert.Equal(new[] { "M,Stale", "D,Stale", "Stale,T" }, new[] { Subjects("Inbox"), Subjects("Calendar"), Subjects("Tasks") });
		}

		// Another computer's insert lands straight after each of this one's.
		[Fact]
		public void ItemsKeepTheirOwnRowsWhenAnotherInsertFollowsAtOnce()
		{
			Share(true, Diary, Tasks);
			// Each insert this computer makes is followed at once by another computer's insert.
			Office.AnotherInsertFollowsEach();
			Add(OlItemType.olAppointmentItem, "D");
			Add(OlItemType.olTaskItem, "T");
			Sync();
			// Both rows found through their shared files carry Owner 1, so each item kept the row
			// it inserted rather than the one that followed it.
			Assert.Equal("1,1", Office.Single("SELECT Owner FROM Contacts WHERE UID = ?", Uid("D")) + "," + Office.Single("SELECT Owner FROM Contacts WHERE UID = ?", Uid("T")));
		}

		[Fact]
		public void WithoutProfessionalTheFoldersAreLeftAlone()
		{
			// Without professional, a pass writes no Contacts rows and gives no local item a
			// CWOSID property.
			Share(false, Mail, Diary, Tasks);
			Add(OlItemType.olMailItem, "M");
			Add(OlItemType.olAppointmentItem, "D");
			Add(OlItemType.olTaskItem, "T");
			Sync();
			Assert.Equal("0", Office.Single("SELECT COUNT(*) FROM Contacts"));
			Assert.All(In("Inbox").Concat(In("Calendar")).Concat(In("Tasks")), i => Assert.Null(i.UserProperties.Find("CWOSID")));
		}
	}
}
