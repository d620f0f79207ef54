-- The blank shared database that a new location is given (made into blankdb.mdb by the build).
-- Text is compared without regard to case, as the Access engine does.
CREATE TABLE Users (UID INTEGER PRIMARY KEY AUTOINCREMENT, User VARCHAR(50) COLLATE NOCASE, LastUpdated DATETIME, LastUpdatedEvent INTEGER, Rights VARCHAR(20) COLLATE NOCASE NULL);
CREATE TABLE FolderNames (FolderID INTEGER PRIMARY KEY AUTOINCREMENT, FolderName VARCHAR(50) COLLATE NOCASE, SubOf INTEGER, DoCreate VARCHAR(1) COLLATE NOCASE NULL, LocalName VARCHAR(20) COLLATE NOCASE NULL);
CREATE TABLE Contacts (UID INTEGER PRIMARY KEY AUTOINCREMENT, FolderID INTEGER, Owner INTEGER, Anniversary DATETIME, Birthday DATETIME, Gender INTEGER, LastMod INTEGER, LastModBy INTEGER, Created INTEGER, Deleted INTEGER, DeletedBy INTEGER);
CREATE TABLE Data (DataName VARCHAR(20) COLLATE NOCASE, DataValue VARCHAR(20) COLLATE NOCASE NULL);
INSERT INTO Data (DataName, DataValue) VALUES ('LastEvent', '1');
INSERT INTO Data (DataName, DataValue) VALUES ('DBVersion', '4');
INSERT INTO Data (DataName, DataValue) VALUES ('AnyDelete', 'Y');
INSERT INTO Data (DataName, DataValue) VALUES ('RemoveDeleted', 'Y');
INSERT INTO Data (DataName, DataValue) VALUES ('AddSubFolders', 'Y');
INSERT INTO Data (DataName, DataValue) VALUES ('AddUsers', 'Y');
INSERT INTO Data (DataName, DataValue) VALUES ('OSVersion', '1.15');
