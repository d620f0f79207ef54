using System;
using System.IO;
using Xunit;
using ValdeLor;

namespace ValdeLor.Tests
{
	public class DatabaseTests
	{
		[Fact]
		public void LoadConfigurationConnectsAndReadsTheFolders()
		{
			Office.Start();
			Office.Sql("INSERT INTO FolderNames (FolderName, SubOf) VALUES ('Office contacts', 0)");
			ELTETROForm.SetRegValue("SyncEvery", "0");
			ELTETROForm.SetRegValue("NumFolders", "2");
			ELTETROForm.SetRegValue("Folder1", "Personal Folders|Contacts [office contacts] Read Only");
			ELTETROForm.SetRegValue("Folder2", "Personal Folders|Inbox [Not there]");

			Assert.True(ELTETROForm.LoadConfiguration());

			Assert.True(ELTETROForm.DBConnected);
			Assert.Equal(1800, ELTETROForm.CheckEverySeconds);
			FolderToShare fts = Assert.IsType<FolderToShare>(Assert.Single(ELTETROForm.arrFoldersToSync));
			Assert.Equal("Personal Folders|Contacts", fts.FolderName);
			Assert.Equal(SyncMode.Read, fts.syncMode);
			Assert.Equal(new[] { "Shared folder does not exist" }, Office.Shown);
		}
	}
}
