/*
 * Checks LoadConfiguration against databases in different states: current, missing, old schemas,
 * and one written by a newer program. Each test starts a fresh office, shapes the database with
 * SQL and the registry with SetRegValue, then calls LoadConfiguration. Results are read back from
 * its return value, DBConnected, the static folder list, the Data table, and the message box
 * titles that Office collects in Shown.
 */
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
			Office.Sql("INSERT INTO FolderNames (FolderName, SubOf) VALUES ('Office mail', 0)");
			// SyncEvery "0" is expected to give 1800 seconds, and "15" gives 15 × 60 = 900.
			ELTETROForm.SetRegValue("SyncEvery", "0");
			ELTETROForm.SetRegValue("NumFolders", "4");
			// The name in brackets matches a FolderNames row despite different case. The suffix "
			// Read Only", " Write Only" or none gives Read, Write or Full.
			ELTETROForm.SetRegValue("Folder1", "Personal Folders|Contacts [office contacts] Read Only");
			ELTETROForm.SetRegValue("Folder2", "Personal Folders|Inbox [Office mail] Write Only");
			ELTETROForm.SetRegValue("Folder3", "Personal Folders|Tasks [Office contacts]");
			// "Not there" has no FolderNames row, so this entry is dropped with a message, leaving
			// three.
			ELTETROForm.SetRegValue("Folder4", "Personal Folders|Calendar [Not there]");

			Assert.True(ELTETROForm.LoadConfiguration());

			Assert.True(ELTETROForm.DBConnected);
			Assert.Equal(1800, ELTETROForm.CheckEverySeconds);
			Assert.Equal(3, ELTETROForm.arrFoldersToSync.Count);
			FolderToShare[] f = (FolderToShare[])ELTETROForm.arrFoldersToSync.ToArray(typeof(FolderToShare));
			Assert.Equal("Personal Folders|Contacts", f[0].FolderName);
			Assert.Equal(new[] { SyncMode.Read, SyncMode.Write, SyncMode.Full }, new[] { f[0].syncMode, f[1].syncMode, f[2].syncMode });
			// FolderIDs follow insert order: 1 for "Office contacts", 2 for "Office mail".
			Assert.Equal(new[] { 1, 2, 1 }, new[] { f[0].DBFolderNumber, f[1].DBFolderNumber, f[2].DBFolderNumber });
			Assert.Equal(new[] { "Shared folder does not exist" }, Office.Shown);

			ELTETROForm.SetRegValue("SyncEvery", "15");
			ELTETROForm.LoadConfiguration();
			Assert.Equal(900, ELTETROForm.CheckEverySeconds);
		}

		[Fact]
		public void AMissingDatabaseLeavesTheProgramOffline()
		{
			Office.Start(withDatabase: false);
			// With a share name but no database, loading still returns true, stays offline, and
			// creates no database file.
			Assert.True(ELTETROForm.LoadConfiguration());
			Assert.False(ELTETROForm.DBConnected);
			Assert.Equal(new[] { "Unable to open database." }, Office.Shown);
			Assert.False(File.Exists(Office.Database));

			ELTETROForm.SetRegValue("ShareName", "");
			// An empty share name makes loading return false.
			Assert.False(ELTETROForm.LoadConfiguration());
		}

		[Fact]
		public void AVersionOneDatabaseIsUpgradedToVersionFour()
		{
			Office.Start(withDatabase: false);
			File.WriteAllText(Office.Database, "");
			// Builds a version-one schema by hand in an empty file.
			Office.Sql("CREATE TABLE Users (UID INTEGER PRIMARY KEY AUTOINCREMENT, User VARCHAR(50) COLLATE NOCASE, LastUpdated DATETIME)");
			Office.Sql("CREATE TABLE FolderNames (FolderID INTEGER PRIMARY KEY AUTOINCREMENT, FolderName VARCHAR(50) COLLATE NOCASE)");
			Office.Sql("CREATE TABLE Contacts (UID INTEGER PRIMARY KEY AUTOINCREMENT, FolderID INTEGER, Owner INTEGER, Anniversary DATETIME, Birthday DATETIME, Gender INTEGER, LastMod DATETIME, Deleted VARCHAR(1))");
			Office.Sql("INSERT INTO Users (User) VALUES ('PC1/ANN')");
			Office.Sql("INSERT INTO Contacts (FolderID, Owner, Deleted) VALUES (1, 1, 'N')");
			Office.Sql("INSERT INTO Contacts (FolderID, Owner, Deleted) VALUES (1, 1, 'Y')");

			Assert.True(ELTETROForm.LoadConfiguration());

			Assert.Equal(new[] { "Updated version of Outlook Share detected", "Outlook Share Updated" }, Office.Shown);
			Assert.Equal("4", Office.Single("SELECT DataValue FROM Data WHERE DataName = 'DBVersion'"));
			Assert.Equal(ELTETROForm.Version, Office.Single("SELECT DataValue FROM Data WHERE DataName = 'OSVersion'"));
			// The test expects the 'N' row to come out with Deleted 0, no DeletedBy, Created and
			// LastMod 1, and LastModBy 0.
			Assert.Equal("1", Office.Single("SELECT COUNT(*) FROM Contacts WHERE Deleted = 0 AND DeletedBy IS NULL AND Created = 1 AND LastMod = 1 AND LastModBy = 0"));
			Assert.Equal(ELTETROForm.AdminDefaultRights, Office.Single("SELECT Rights FROM Users WHERE LastUpdatedEvent = 0"));
			Assert.Equal("0", Office.Single("SELECT COUNT(*) FROM FolderNames WHERE SubOf <> 0 OR DoCreate <> '' OR LocalName <> ''"));
		}

		[Fact]
		public void AVersionThreeDatabaseGetsRightsStrings()
		{
			Office.Start();
			// A version-three Users table has an Admin flag instead of Rights; 'Y' and 'N' map to
			// the admin and user default Rights strings.
			Office.Sql("ALTER TABLE Users DROP COLUMN Rights");
			Office.Sql("ALTER TABLE Users ADD Admin VARCHAR(1)");
			Office.Sql("INSERT INTO Users (User, Admin) VALUES ('PC1/ANN', 'Y')");
			Office.Sql("INSERT INTO Users (User, Admin) VALUES ('PC2/BOB', 'N')");
			Office.Sql("UPDATE Data SET DataValue = '3' WHERE DataName = 'DBVersion'");
			Office.Sql("UPDATE Data SET DataValue = '1.1' WHERE DataName = 'OSVersion'");

			Assert.True(ELTETROForm.LoadConfiguration());

			Assert.Equal(ELTETROForm.AdminDefaultRights, Office.Single("SELECT Rights FROM Users WHERE User = 'pc1/ann'"));
			Assert.Equal(ELTETROForm.UserDefaultRights, Office.Single("SELECT Rights FROM Users WHERE User = 'PC2/BOB'"));
			Assert.Equal("4", Office.Single("SELECT DataValue FROM Data WHERE DataName = 'DBVersion'"));
		}

		[Fact]
		public void ANewerDatabaseAsksToUpdateThisMachineAndCloses()
		{
			Office.Start();
			// An OSVersion of 9.0 marks the database as written by a newer program.
			Office.Sql("UPDATE Data SET DataValue = '9.0' WHERE DataName = 'OSVersion'");
			string setup = Path.Combine(Path.GetTempPath(), "ELTETROSetup.exe");
			// The file is deleted first, so the existence check proves that this call wrote it.
			File.Delete(setup);

			Assert.False(ELTETROForm.LoadConfiguration());

			Assert.Equal(new[] { "Update required" }, Office.Shown);
			Assert.True(File.Exists(setup));
			Assert.True(ELTETROForm.IsClosing);
			// The stored version is left as it was.
			Assert.Equal("9.0", Office.Single("SELECT DataValue FROM Data WHERE DataName = 'OSVersion'"));
		}
	}
}
