using System;
using System.IO;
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
			Outlook.Folders folders = new Outlook.ApplicationClass().GetNamespace("MAPI").Folders.Item(1).Folders;
			for (int i = 1; i <= folders.Count; i++)
				if (folders.Item(i).Name == "Contacts")
					return folders.Item(i);
			return null;
		}

		private static Outlook.ContactItem AddContact(string first, string last)
		{
			Outlook.ContactItem c = (Outlook.ContactItem)new Outlook.ApplicationClass().CreateItem(Outlook.OlItemType.olContactItem);
			c.FirstName = first;
			c.LastName = last;
			c.Save();
			return c;
		}

		private static void Sync()
		{
			// Local edits count only when made more than a second after the last pass.
			Thread.Sleep(1100);
			ELTETROForm.DoSynchronise(null, EventArgs.Empty);
		}

		[Fact]
		public void NewContactOnAReachesB()
		{
			ShareContacts();
			AddContact("Ann", "Archer");
			Sync();

			Assert.Equal("1", Office.Single("SELECT COUNT(*) FROM Contacts WHERE Owner = 1"));
			Assert.True(File.Exists(Path.Combine(Office.Share, "OutlookShare", "1.dat")));
			Assert.Equal("Successful", ELTETROForm.stat.LSResult);

			Office.Become("B");
			Sync();
			Outlook.ContactItem got = (Outlook.ContactItem)Contacts().Items.Item(1);
			Assert.Equal("Ann Archer", got.FullName);
			Assert.Equal("1", got.User4);
		}
	}
}
