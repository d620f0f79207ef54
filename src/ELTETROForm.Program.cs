/*
 * Runs as a system-tray program that keeps chosen Outlook contact folders in step with a shared
 * .mdb database kept under a network folder, with all shared state held in static fields of
 * ELTETROForm. Main runs three stages in order: DoFirstLoadProcedures checks the licence and
 * builds the tray icon and menu, ConnectToDB loads the registry settings and brings the database
 * schema up to date, and ReadyToRoll ticks once a second, calling Synchronise when the countdown
 * reaches zero. Each Synchronise takes a row lock in the Data table so one user syncs at a time,
 * numbers the pass with a shared event counter, adds folders created by other users, syncs each
 * configured folder, records new local subfolders and purges deletions every user has already
 * passed. Menu handlers run from the loop's DoEvents call on the same thread and adjust the
 * countdown.
 */
namespace ValdeLor
{
    using System;
    using System.Data;
    using System.Net;
    using System.Collections;
    using System.Drawing;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public partial class ELTETROForm : Form
    {
        /// <summary>
        /// Set from the licence's IntCode in DoFirstLoadProcedures; it stays false when IntCode is
        /// neither "1" nor "0".
        /// </summary>
        public static bool ProVersion;
        /// <summary>
        /// One Status dialog is reused for the whole run; Synchronise and ResultsToStatus write its
        /// LSTime, LSLength and LSResult before ShowStatus displays it.
        /// </summary>
        public static Status stat = new Status();
        /// <summary>
        /// An empty path turns LogText into a no-op; it is filled only when the WriteLog registry
        /// value is true.
        /// </summary>
        public static string LogPath = "";
        /// <summary>
        /// Highest LogText level that gets written; it is re-read from the registry at each
        /// Synchronise, so a change takes effect without a restart.
        /// </summary>
        public static int LogLevel;
        /// <summary>
        /// True while the last attempt to open the database succeeded; Synchronise compares it with
        /// the new result to detect a lost or regained connection and swap the tray icon.
        /// </summary>
        public static bool DBConnected;
        /// <summary>
        /// Set when a pass could not run (no database, lock held by another user, Outlook
        /// unavailable); ReadyToRoll then waits 30 seconds instead of the full interval and clears
        /// it.
        /// </summary>
        public static bool quickSync;
        /// <summary>
        /// The Outlook session objects live only during a Synchronise pass; ClearUpConnection logs
        /// off and drops them.
        /// </summary>
        public static Outlook.ApplicationClass objOutlook;
        public static Outlook.NameSpace objNS;
        /// <summary>
        /// Result text handed to ResultsToStatus at the end of a pass; reset to "Successful" at the
        /// start of each pass.
        /// </summary>
        public static string finalResult;
        /// <summary>
        /// Resume point for the folder loop: when SynchroniseFolder returns null, the index of that
        /// folder is kept here and the next pass starts from it; it goes back to 0 only after a
        /// pass finishes. The pair 0 and 1 marks a pass that starts from the very beginning.
        /// </summary>
        public static int LastFolderIndex = 0;
        public static int LastItemIndex = 1;
        /// <summary>
        /// The part of MACHINE/USER after the slash, set in Synchronise.
        /// </summary>
        public static string ShortUserName;
        public static ArrayList arrApps = new ArrayList();
        /// <summary>
        /// Synchronise checks its Create_subfolder value before registering this user's new
        /// subfolders in the database.
        /// </summary>
        public static UserRights userRights = new UserRights();

        /// <summary>
        /// STAThread gives this thread the single-threaded apartment that the WinForms dialogs and
        /// the Outlook COM objects used on it run in.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The licence check and the tray menu must exist before ConnectToDB, which enables
            // miSynchronise and may open the configuration dialog; a cancelled licence dialog ends
            // the program here.
            if (!DoFirstLoadProcedures())
            {
                return;
            }
            ConnectToDB();
            // ConnectToDB leaves IsClosing set when no database is configured or the schema update
            // is refused, so the loop must not start.
            if (IsClosing)
            {
                return;
            }
            // No Application.Run is called; ReadyToRoll's own loop, through its
            // Application.DoEvents calls, pumps the tray icon's messages until IsClosing is set.
            ReadyToRoll();
        }

        public static bool DoFirstLoadProcedures()
        {
            // LogPath is filled only when WriteLog parses as true, so every LogText call stays
            // silent otherwise.
            if (StaticSystem.StrToBool(GetRegValue("WriteLog")))
            {
                LogPath = GetRegValue("LogPath");
            }
            else
            {
                LogPath = "";
            }
            LogLevel = StaticSystem.StrToInt(GetRegValue("LogLevel"));
            LogText("CW Outlook Share starting...", 1);
            LogText("...checking licence file", 3);
            // IsRegistered decides whether the dialog is needed; when it is shown, any result but
            // OK disposes it and makes Main return before a tray icon exists.
            Licence checkLicence = new Licence();
            if (!checkLicence.IsRegistered())
            {
                if (checkLicence.ShowDialog() != DialogResult.OK)
                {
                    checkLicence.Dispose();
                    return false;
                }
            }
            // stat carries the serial and registration codes for the status dialog.
            stat.Serial = checkLicence.serialCode;
            if (checkLicence.regCode != "0000000000000000")
            {
                stat.Registration = checkLicence.regCode;
            }

            // ForceFullUpdate starts true here and is set true again after each configuration
            // change in OpenConfigure.
            IsClosing = false;
            ForceFullUpdate = true;
            if (checkLicence.IntCode == "1")
            {
                ProVersion = true;
            }
            if (checkLicence.IntCode == "0")
            {
                ProVersion = false;
            }
            // Must be created before ConnectToDB, because LoadConfiguration clears and refills
            // this list rather than creating it.
            arrFoldersToSync = new ArrayList();
            // This strips bin, debug and release folders so the .ico files are found both when
            // installed and when run from a build folder. The path is lower-cased first so the
            // replacements match; a network path keeps its leading \\.
            CWD = Application.StartupPath + @"\";
            CWD = CWD.Substring(0, 2) + CWD.Substring(2).Replace(@"\\", @"\");
            CWD = CWD.ToLower();
            // For example, a start-up path of C:\App\bin\Debug becomes c:\app\bin\debug\, then
            // c:\app\debug\, then c:\app\, the folder the icons are loaded from.
            CWD = CWD.Replace("\\bin\\", "\\");
            CWD = CWD.Replace("\\debug\\", "\\");
            CWD = CWD.Replace("\\release\\", "\\");

            LogText("...adding to system tray", 3);
            ELTETROIcon = new NotifyIcon();
            ELTETROMenu = new ContextMenu();
            miConfigure = new MenuItem();
            miSynchronise = new MenuItem();
            miClose = new MenuItem();
            miUpdate = new MenuItem();
            miStatus = new MenuItem();
            miHelp = new MenuItem();

            ELTETROIcon.ContextMenu = ELTETROMenu;
            // The icon shows offline.ico until Synchronise first reaches the database.
            ELTETROIcon.Icon = new Icon(CWD + "offline.ico");
            ELTETROIcon.Text = "Fabrikam Outlook Share";
            ELTETROIcon.Visible = true;
            // Double-clicking the tray icon does the same as the default Configure item.
            ELTETROIcon.DoubleClick += new EventHandler(OpenConfigure);

            // The array order matches the Index values set below, so the menu reads Configure,
            // Synchronise, Check for updates, Status, View Help File, Close.
            ELTETROMenu.MenuItems.AddRange(new MenuItem[6] { miConfigure, miSynchronise, miUpdate, miStatus, miHelp, miClose });

            miConfigure.DefaultItem = true;
            miConfigure.Index = 0;
            miConfigure.Text = "Configure";
            miConfigure.Click += new EventHandler(OpenConfigure);

            miSynchronise.Index = 1;
            miSynchronise.Text = "Synchronise";
            miSynchronise.Click += new EventHandler(DoSynchronise);
            // Kept disabled until ConnectToDB or Synchronise finds the database reachable.
            miSynchronise.Enabled = false;

            miUpdate.Index = 2;
            miUpdate.Text = "Check for updates";
            miUpdate.Click += new EventHandler(CheckUpdate);

            miStatus.Index = 3;
            miStatus.Text = "Status";
            miStatus.Click += new EventHandler(ShowStatus);

            miHelp.Index = 4;
            miHelp.Text = "View Help File";
            miHelp.Click += new EventHandler(ViewHelp);

            miClose.Index = 5;
            miClose.Text = "Close";
            miClose.Click += new EventHandler(CloseUp);

            return true;
        }

        public static bool ConnectToDB()
        {
            LogText("...loading configuration", 3);
            // LoadConfiguration returns false only when no ShareName is set or the schema update
            // failed. The second case has already called CloseUp, so IsClosing is checked before
            // offering the dialog. A share that is set but unreachable still counts as configured,
            // which is why DBConnected, not LoadConfiguration's result, is returned.
            if (!LoadConfiguration())
            {
                if (IsClosing)
                {
                    return false;
                }
                // Opens the settings dialog modally; OpenConfigure reloads the configuration
                // itself, and the second call here checks whether a share is now set, shutting
                // down the same way CloseUp does if not.
                OpenConfigure(null, new EventArgs());
                if (!LoadConfiguration())
                {
                    MessageBox.Show("You have not set a database to synchronise with. CW Outlook Share will now close.\n\nTo set up a database, run CW Outlook Share again", "No database set");
                    ELTETROIcon.Dispose();
                    ELTETROIcon = null;
                    IsClosing = true;
                    Thread.Sleep(1000);
                    Application.Exit();
                }
            }
            miSynchronise.Enabled = DBConnected;
            return DBConnected;
        }

        public static void ReadyToRoll()
        {

            LogText("Configuration Loaded.", 3);

            LogText("CW Outlook share started.", 3);

            // Starting at 1 makes the first pass run about one second after start-up.
            countdown = 1;
            while (!IsClosing)
            {
                // Each loop turn takes roughly one second, so countdown counts the seconds until
                // the next pass.
                Thread.Sleep(1000);
                countdown--;
                if (countdown == 0)
                {
                    LogText("Beginning synchronisation", 1);
                    Synchronise();
                    // A pass normally schedules the next one after CheckEverySeconds; a pass that
                    // set quickSync retries after 30 seconds instead, e.g. 30 rather than 1800
                    // when another user held the lock.
                    countdown = CheckEverySeconds;
                    if (quickSync)
                    {
                        countdown = 30;
                        quickSync = false;
                    }
                    LogText("Synchronisation completed.", 1);
                    // Reloading rebuilds arrFoldersToSync from the registry, which is why
                    // Synchronise writes new folders back with UpdateFoldersList;
                    // LoadConfiguration opens the database to do so, so the connection is closed
                    // again right after.
                    if (DBConnected)
                    {
                        // reload config 
                        LoadConfiguration();
                        OLEDBAccess.CloseConnection();
                    }
                }
                // Lets menu clicks and the tray double-click run between ticks; their handlers
                // execute here, on this thread.
                Application.DoEvents();
            }
            arrFoldersToSync = null;
        }

        public static bool UpdateDatabase()
        {
            bool UpdateSystem = false;
            // Data holds OSVersion, the program version that last updated the database, and
            // DBVersion, its schema number. False is returned when the program must close: this
            // copy is older (whether or not the user accepts the update), the user cancels, or a
            // migration read fails.
            string OSVersion = OLEDBAccess.GetSingleString("SELECT DataValue FROM Data WHERE DataName = 'OSVersion'");
            double OSVersionNumber = StaticSystem.StrToDouble(OSVersion);
            double ThisVersion = StaticSystem.StrToDouble(Version);

            if (ThisVersion < OSVersionNumber)
            {
                if (MessageBox.Show("This computer is running an older version of Fabrikam Outlook Share than other computers using the same database.\n\nClick the 'OK' button to update this computer to the latest version, or click 'Cancel' to close this program", "Update required", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    return false;
                }
                // After Update runs, false is still returned, so LoadConfiguration calls CloseUp
                // and this copy exits.
                new Update().DoUpdate();
                return false;
            }

            // A newer copy migrates the shared database, so the user first confirms that no other
            // machines are running it.
            if (ThisVersion > OSVersionNumber)
            {
                if (MessageBox.Show("You have updated the version of Outlook Share on this machine. To complete this update, please follow the steps below:\n\n\n1 - Ensure that no other computers are running Outlook Share\n\n2 - Press 'OK' to complete the update to this machine\n\n\nOther computers running Outlook Share can be started as soon as the update is complete. You will automatically be prompted to update them.\n\n\nPress 'OK' to update this machine, or 'Cancel' to abort", "Updated version of Outlook Share detected", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    return false;
                }
                UpdateSystem = true;
            }

            // The migration blocks below are cumulative: a database at version 1 or lower runs all
            // three, one at 2 runs the last two, and one at 3 only the last. For example, version
            // 2 creates Appointments and then drops it again in the next block.
            int DBVersion = OLEDBAccess.GetSingleInt("SELECT DataValue FROM Data WHERE DataName = 'DBVersion'");
            if (DBVersion <= 1)
            {
                // Builds the Data table with its starting settings and reshapes Contacts, Users
                // and FolderNames; existing contacts get LastMod and Created of 1, rows flagged
                // 'Y' in the old Deleted column are removed, and every existing user becomes an
                // admin.
                OLEDBAccess.ExecuteQuery("CREATE TABLE Data (DataName VARCHAR(20), DataValue VARCHAR(20) NULL)");
                OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('LastEvent', '1')");
                OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('DBVersion', '2')");
                OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('AnyDelete', 'Y')");
                OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('RemoveDeleted', 'Y')");
                OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('AddSubFolders', 'Y')");
                OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('AddUsers', 'Y')");

                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts DROP COLUMN LastMod");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts ADD LastMod INTEGER");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts ADD Created INTEGER");
                OLEDBAccess.ExecuteQuery("UPDATE Contacts SET LastMod = 1");
                OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Created = 1");
                OLEDBAccess.ExecuteQuery("DELETE FROM Contacts WHERE Deleted = 'Y'");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts DROP COLUMN Deleted");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts ADD Deleted INTEGER");
                OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = 0");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Users ADD LastUpdatedEvent INTEGER");
                OLEDBAccess.ExecuteQuery("UPDATE Users SET LastUpdatedEvent = 0");
                OLEDBAccess.ExecuteQuery("ALTER TABLE FolderNames ADD SubOf INTEGER");
                OLEDBAccess.ExecuteQuery("UPDATE FolderNames SET SubOf = 0");
                OLEDBAccess.ExecuteQuery("ALTER TABLE FolderNames ADD DoCreate VARCHAR(1) NULL");
                OLEDBAccess.ExecuteQuery("ALTER TABLE FolderNames ADD LocalName VARCHAR(20) NULL");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Users ADD Admin VARCHAR(1)");
                OLEDBAccess.ExecuteQuery("UPDATE Users SET Admin = 'Y'");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts ADD LastModBy INTEGER");
                OLEDBAccess.ExecuteQuery("UPDATE Contacts SET LastModBy = 0");

                UpdateSystem = true;
            }
            if (DBVersion <= 2)
            {
                OLEDBAccess.ExecuteQuery("CREATE TABLE Appointments (AppID INTEGER, Owner INTEGER, Created INTEGER, Modified INTEGER, Deleted INTEGER)");

                UpdateSystem = true;
            }
            if (DBVersion <= 3)
            {
                OLEDBAccess.ExecuteQuery("DROP TABLE Appointments");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Contacts ADD DeletedBy INTEGER");

                // The Admin flags must be read before the Admin column is dropped, because each
                // user's new Rights string is chosen from them.
                bool Success;
                ArrayList arrAdmins = new ArrayList();
                DataSet ds = OLEDBAccess.GetDataSet("SELECT * FROM Users", out Success);
                if (!Success)
                {
                    MessageBox.Show("Failed to update database. Please contact support@fabrikam.example for more details", "Failed to update");
                    return false;
                }
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DBUpdate db = new DBUpdate();
                    db.UID = OLEDBAccess.GetInt(ds.Tables[0].Rows[i], "UID");
                    db.Value = OLEDBAccess.GetString(ds.Tables[0].Rows[i], "Admin");
                    arrAdmins.Add(db);
                }
                ds = null;

                OLEDBAccess.ExecuteQuery("ALTER TABLE Users DROP COLUMN Admin");
                OLEDBAccess.ExecuteQuery("ALTER TABLE Users ADD Rights VARCHAR(20) NULL");

                for (int i = 0; i < arrAdmins.Count; i++)
                {
                    DBUpdate db = (DBUpdate)arrAdmins[i];
                    string DefaultString = UserDefaultRights;
                    // Users flagged 'Y' get AdminDefaultRights; any other value gets
                    // UserDefaultRights.
                    if (db.Value == "Y")
                    {
                        DefaultString = AdminDefaultRights;
                    }
                    OLEDBAccess.ExecuteQuery("UPDATE Users SET Rights = '" + DefaultString + "' WHERE UID = " + db.UID.ToString());
                }
                UpdateSystem = true;
            }

            // Any migration or a newer program version stamps schema 4 and records this program's
            // Version as OSVersion, so older copies see it and are told to update.
            if (UpdateSystem)
            {
                OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = '4' WHERE DataName = 'DBVersion'");
                // An empty result is treated as a missing row, so it is inserted rather than
                // updated.
                if (OSVersion == "")
                {
                    OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataValue, DataName) VALUES ('" + Version + "', 'OSVersion')");
                }
                else
                {
                    OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = '" + Version + "' WHERE DataName = 'OSVersion'");
                }
                MessageBox.Show("Fabrikam Outlook Share has been updated on this machine. You may now restart Outlook Share on other machines - they will be prompted to update automatically", "Outlook Share Updated");
            }



            return true;
        }

        /// <summary>
        /// Any failure, including a missing key (OpenSubKey gives null) or a missing value
        /// (GetValue gives null), comes back as an empty string, which callers treat as not set.
        /// </summary>
        public static string GetRegValue(string dataname)
        {
            try
            {
                using (RegistryKey theKey = Registry.CurrentUser.OpenSubKey(@"Software\Company Works\OutlookShare"))
                    return theKey.GetValue(dataname).ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static void SetRegValue(string dataname, string Value)
        {
            // CreateSubKey opens each level or creates it if absent, so the first write works on a
            // machine with no settings yet; the keys are closed innermost first.
            RegistryKey software = Registry.CurrentUser.CreateSubKey("Software");
            RegistryKey drarenor = software.CreateSubKey("Company Works");
            RegistryKey outlookshare = drarenor.CreateSubKey("OutlookShare");
            outlookshare.SetValue(dataname, Value);
            outlookshare.Close();
            drarenor.Close();
            software.Close();
        }

        public static void OpenConfigure(object sender, System.EventArgs e)
        {
            ELTETROForm cwosform = new ELTETROForm();
            cwosform.ShowDialog();
            // Reloading makes new folders and a new interval apply at once. If the new interval is
            // shorter than the time still to wait, the countdown is cut to it; e.g. with 1500
            // seconds left and a new 10-minute interval, the next pass starts in 600 seconds.
            LoadConfiguration();
            if (countdown > CheckEverySeconds)
            {
                countdown = CheckEverySeconds;
            }
            ForceFullUpdate = true;
        }

        public static void DoSynchronise(object sender, System.EventArgs e)
        {
            Synchronise();
            // A manual pass restarts the full wait, so an automatic pass does not follow right
            // after it.
            countdown = CheckEverySeconds;
        }

        /// <summary>
        /// Disposing the icon removes it from the tray; IsClosing ends ReadyToRoll's loop, and Main
        /// returns after Application.Exit.
        /// </summary>
        public static void CloseUp(object sender, System.EventArgs e)
        {
            ELTETROIcon.Dispose();
            ELTETROIcon = null;
            IsClosing = true;
            Thread.Sleep(1000);
            Application.Exit();
        }

        public static void ViewHelp(object sender, System.EventArgs e)
        {
            // The help PDF is expected in the folder StaticSystem.GetCWD returns, and is
            // downloaded there only if it is missing and the user agrees.
            string FilePath = Path.Combine(StaticSystem.GetCWD(), "ELTETRO_man.pdf");
            if (!File.Exists(FilePath))
            {
                if (MessageBox.Show("The help file for this software is not on your computer.\n\nWould you like to download it now?", "Help file not found", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
                WebClient Client = new WebClient();
                try
                {
                    Client.DownloadFile("http://www.fabrikam.example/Files/ELTETRO_man.pdf", FilePath);

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to download help file. The error was:\n\n" + ex.Message, "Download failed");
                    return;
                }
            }
            try
            {
                // Mono's Process.Start fails on a document instead of handing it to the desktop's opener.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", "\"" + FilePath + "\"");
                }
                else
                {
                    // On Windows, starting a document path opens it with its registered viewer.
                    Process.Start(FilePath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to show help file. The error was:\n\n" + ex.Message, "Help file failed to open");
                return;
            }
        }

        public static void ShowStatus(object sender, System.EventArgs e)
        {
            stat.ShowDialog();
        }

        public static void CheckUpdate(object sender, System.EventArgs e)
        {
            Update u = new Update();
            // An Abort result from the update dialog shuts the program down through CloseUp.
            if (u.ShowDialog() == DialogResult.Abort)
            {
                CloseUp(sender, e);
            }
        }

        public static bool LoadConfiguration()
        {
            // Returns false only when ShareName is empty or UpdateDatabase fails; an unreachable
            // database still returns true with DBConnected false, so the tray keeps retrying.
            ShareName = GetRegValue("ShareName");
            if (ShareName == "")
            {
                return false;
            }

            // SyncEvery holds minutes; e.g. 15 gives 900 seconds, while a value under one minute,
            // such as 0, falls back to 1800 seconds.
            CheckEverySeconds = 60 * StaticSystem.StrToInt(GetRegValue("SyncEvery"));
            if (CheckEverySeconds < 60)
            {
                CheckEverySeconds = 1800;
            }
            if (!OLEDBAccess.OpenConnection(ShareName + @"\OutlookShare\valdelor.mdb"))
            {
                // Setting IgnoreErrors to Y suppresses the message box; the failure is still
                // recorded in DBConnected.
                if (GetRegValue("IgnoreErrors") != "Y")
                {
                    MessageBox.Show("Unable to open database. Please contact your system administrator.", "Unable to open database.");
                }
                DBConnected = false;
                return true;
            }

            DBConnected = true;
            if (!UpdateDatabase())
            {
                CloseUp(null, new System.EventArgs());
                return false;
            }

            // The list is rebuilt from the registry on each load, so folders added in memory
            // survive only if UpdateFoldersList has written them back.
            arrFoldersToSync.Clear();
            int noFolders = StaticSystem.StrToInt(GetRegValue("NumFolders"));
            for (int i = 1; i <= noFolders; i++)
            {
                string folder = GetRegValue("Folder" + i.ToString());
                // Each FolderN value reads "outlook path [database folder name] mode", split at
                // the last '['. For example, "Contacts|Work [Shared Work] Read Only" gives
                // FolderName "Contacts|Work", database name "Shared Work" and Read mode; an entry
                // without '[' is skipped.
                int syncModeIndex = folder.LastIndexOf("[");
                if (syncModeIndex > -1)
                {
                    FolderToShare fts = new FolderToShare();
                    fts.FolderName = folder.Substring(0, syncModeIndex).Trim();
                    string foldersync = folder.Substring(syncModeIndex + 1);
                    string foldersyncmode = "";
                    int syncEndIndex = foldersync.IndexOf("]");
                    // When ']' is missing or comes straight after '[', no mode text is split off,
                    // the mode stays Full and the whole remainder is looked up as the name.
                    if (syncEndIndex > 0)
                    {
                        foldersyncmode = foldersync.Substring(syncEndIndex);
                        foldersync = foldersync.Substring(0, syncEndIndex);
                    }
                    fts.syncMode = SyncMode.Full;
                    // Read Only is tested last, so text containing both phrases ends up as Read.
                    if (foldersyncmode.IndexOf("Write Only") > -1)
                    {
                        fts.syncMode = SyncMode.Write;
                    }
                    if (foldersyncmode.IndexOf("Read Only") > -1)
                    {
                        fts.syncMode = SyncMode.Read;
                    }
                    // Only folders whose name is in FolderNames with a positive FolderID are
                    // synchronised; others are reported and left out.
                    fts.DBFolderNumber = OLEDBAccess.GetSingleInt("SELECT FolderID FROM FolderNames WHERE FolderName = '" + foldersync.Replace("'", "''") + "'");
                    if (fts.DBFolderNumber > 0)
                    {
                        arrFoldersToSync.Add(fts);
                    }
                    else
                    {
                        MessageBox.Show("Folder '" + foldersync + "' does not exist in database.\n\nPlease contact your system administrator.", "Shared folder does not exist");
                    }
                }
            }
            return true;
        }

        private static void LogText(string text, int level)
        {
            // Level 1 is SUMMARY, 2 DETAIL, 3 ACTION, 4 DEBUG and anything else ERROR. A line is
            // written only when its level is at most LogLevel, so with LogLevel 2 summary and
            // detail lines are kept and action lines dropped.
            if (LogPath != "")
            {
                if (level <= LogLevel)
                {
                    string txtText = "ERROR: ";
                    if (level == 1)
                    {
                        txtText = " SUMMARY: ";
                    }
                    if (level == 2)
                    {
                        txtText = "  DETAIL: ";
                    }
                    if (level == 3)
                    {
                        txtText = "   ACTION: ";
                    }
                    if (level == 4)
                    {
                        txtText = "    DEBUG: ";
                    }

                    try
                    {
                        // The file is opened in append mode and closed for every line; write
                        // failures are swallowed so logging cannot stop a pass.
                        StreamWriter sw = new StreamWriter(LogPath, true);
                        sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + txtText + text);
                        sw.Flush();
                        sw.Close();
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        public static void ResultsToStatus(string result)
        {
            // Measured from the startTime set at the beginning of Synchronise; e.g. 90.5 minutes
            // shows as 01:30:30, and whole days are not shown.
            TimeSpan ts = DateTime.Now - startTime;
            stat.LSLength = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
            stat.LSResult = result;
        }

        public static void UnlockDB()
        {
            // -1 is neither 0 nor a positive user ID, so the next pass treats the lock as free and
            // updates the existing rows.
            OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = '-1' WHERE DataName = 'LockUser'");
        }

        public static void ClearUpConnection()
        {
            // Called at the end of every Synchronise path past the lock check. Logoff errors are
            // ignored; the Outlook reference is dropped and a garbage collection forced, and the
            // database connection is closed as well.
            if (objNS != null)
            {
                try
                {
                    objNS.Logoff();
                }
                catch (Exception)
                { }
                objNS = null;
            }
            if (objOutlook != null)
            {
                objOutlook = null;
                GC.Collect();
            }
            OLEDBAccess.CloseConnection();
        }

        private static void Synchronise()
        {
            // Opening the database on each pass is how a lost share is noticed and a returning one
            // picked up; only a change of state swaps the icon and the menu item.
            bool Previous = DBConnected;
            DBConnected = OLEDBAccess.OpenConnection(ShareName + @"\OutlookShare\valdelor.mdb");
            if (!Previous && DBConnected)
            {
                LogText("Reconnected to database", 3);
                ELTETROIcon.Icon = new Icon(CWD + "wait.ico");
                miSynchronise.Enabled = true;
            }
            if (Previous && !DBConnected)
            {
                LogText("Connection to database lost", 3);
                ELTETROIcon.Icon = new Icon(CWD + "offline.ico");
                miSynchronise.Enabled = false;
            }
            // Without a connection the pass is skipped and retried after 30 seconds through
            // quickSync.
            if (!DBConnected)
            {
                quickSync = true;
                return;
            }
            ELTETROIcon.Icon = new Icon(CWD + "sync.ico");
            ELTETROIcon.Visible = false;
            ELTETROIcon.Visible = true;

            // startTime is the base ResultsToStatus measures the pass length from.
            startTime = DateTime.Now;

            stat.LSTime = startTime.ToString("dd MMM yyyy HH:mm:ss");
            stat.LSLength = "processing...";
            stat.LSResult = "processing...";

            // get name
            string SystemPathString = System.Environment.MachineName + "/" + System.Environment.UserName;
            // Users are keyed by MACHINE/USER in upper case, with quotes doubled for the SQL
            // literal. ShortUserName keeps the part after the slash, e.g. "PC01/jsmith" gives
            // "jsmith"; if the slash were the last character the whole string would be kept.
            UserID = OLEDBAccess.GetSingleInt("SELECT UID FROM Users WHERE User = '" + SystemPathString.ToUpper().Replace("'", "''") + "'");
            ShortUserName = SystemPathString;
            int slashloc = ShortUserName.IndexOf("/");
            if (slashloc > -1 && slashloc < ShortUserName.Length - 1)
            {
                ShortUserName = ShortUserName.Substring(slashloc + 1);
            }
            // A first-time user is added with LastUpdatedEvent 0 and default rights. Since the
            // deletion purge uses the lowest LastUpdatedEvent, nothing deleted is purged until
            // this user completes a full pass.
            if (UserID == 0)
            {
                // Get User's PC/username
                OLEDBAccess.ExecuteQuery("INSERT INTO Users (User, LastUpdated, LastUpdatedEvent, Rights) VALUES ('" + SystemPathString.ToUpper().Replace("'", "''") + "', #" + StaticSystem.UnassignedDate.ToString("MM/dd/yyyy HH:mm:ss") + "#, 0, '" + UserDefaultRights + "')");
                // The new user's UID is the one this insert was given on this connection.
                UserID = OLEDBAccess.GetSingleInt("SELECT @@IDENTITY");
                LogText("New user '" + SystemPathString + "' added to database.", 2);
            }

            GetRights();

            // LockUser and LockTime in Data act as a shared lock. Another user's lock counts only
            // if taken less than 30 minutes ago; e.g. a lock from 10:00 blocks a pass at 10:20 but
            // is taken over at 10:31. A lock held by this same user, 0 or -1 never blocks.
            int LockedBy = OLEDBAccess.GetSingleInt("SELECT DataValue FROM Data WHERE DataName = 'LockUser'");
            bool IsLocked = false;
            if (LockedBy > 0 && LockedBy != UserID)
            {
                // lock check
                DateTime Locked = OLEDBAccess.GetSingleDateTime("SELECT DataValue FROM Data WHERE DataName = 'LockTime'");
                if (Locked > DateTime.Now.AddMinutes(-30))
                {
                    IsLocked = true;
                }
            }

            if (IsLocked)
            {
                ResultsToStatus("Waiting to sync");
                quickSync = true;
                ELTETROIcon.Icon = new Icon(CWD + "wait.ico");
                ClearUpConnection();
                return;
            }
            else
            {
                // A zero result is treated as missing rows, so they are inserted; any other value,
                // including -1 after UnlockDB or a stale lock, is overwritten with this user and
                // the current time.
                if (LockedBy != 0)
                {
                    OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = " + UserID.ToString() + " WHERE DataName = 'LockUser'");
                    OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = #" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "# WHERE DataName = 'LockTime'");
                }
                else
                {
                    OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('LockUser', '" + UserID.ToString() + "')");
                    OLEDBAccess.ExecuteQuery("INSERT INTO Data (DataName, DataValue) VALUES ('LockTime', #" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "#)");
                }
            }

            // A pending FullUpdate flag is cleared here; the end of the pass sets it again from
            // IsUpdated.
            if (StaticSystem.StrToBool(GetRegValue("FullUpdate")))
            {
                SetRegValue("FullUpdate", StaticSystem.BoolToStr(false));
            }
            LogLevel = StaticSystem.StrToInt(GetRegValue("LogLevel"));
            // Each pass takes the next number from the shared LastEvent counter, e.g. 41 becomes
            // 42, and writes it back while the lock is held.
            thisEvent = 1 + OLEDBAccess.GetSingleInt("SELECT DataValue FROM Data WHERE DataName = 'LastEvent'");
            OLEDBAccess.ExecuteQuery("UPDATE Data SET DataValue = '" + thisEvent.ToString() + "' WHERE DataName = 'LastEvent'");
            LogText("Starting synchronisation - event number " + thisEvent.ToString(), 2);

            IsUpdated = false;
            try
            {
                objOutlook = new Outlook.ApplicationClass();
                objNS = objOutlook.GetNamespace("MAPI");
                // Logs on to the default MAPI profile without a dialog. On failure the lock is
                // released and the pass retried after 30 seconds.
                objNS.Logon("", "", false, false);
            }
            catch (System.Exception ex)
            {
                if (GetRegValue("IgnoreErrors") != "Y")
                {
                    MessageBox.Show(ex.Message, "Unable to open connection with Microsoft Outlook");
                }
                LogText("Unable to open connection with Microsoft Outlook.", ErrorLevel.Critical);
                ResultsToStatus("Terminated with error");
                UnlockDB();
                ClearUpConnection();
                ELTETROIcon.Icon = new Icon(CWD + "wait.ico");
                quickSync = true;
                return;
            }

            bool CreatedNewFolder = false;
            LogText("Checking for new folders to be synchronised - from other users...", 2);
            bool Success;
            // FolderNames rows with DoCreate 'Y' are folders other users registered; each is
            // created as a contacts folder under its parent if missing. Created folders are
            // appended to arrFoldersToSync at once, so a later row whose parent was created
            // earlier in this loop still finds it.
            DataSet ds = OLEDBAccess.GetDataSet("SELECT * FROM FolderNames WHERE DoCreate = 'Y' ORDER BY SubOf", out Success);
            if (Success)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    string NewFolderName = OLEDBAccess.GetString(dr, "LocalName");
                    string ExpectedFolderName = OLEDBAccess.GetString(dr, "FolderName");
                    int SubOf = OLEDBAccess.GetInt(dr, "SubOf");
                    int FolderID = OLEDBAccess.GetInt(dr, "FolderID");

                    // get parent folder
                    FolderToShare fts = GetFolder(SubOf);
                    // A row whose parent is not in this user's list is skipped, as is one whose
                    // parent Outlook folder cannot be found.
                    if (fts != null)
                    {
                        string checkPath = fts.FolderName + "|" + NewFolderName;
                        // check if folder exists already
                        if (FindOutlookFolder(checkPath) == null)
                        {
                            Outlook.MAPIFolder parentFol = FindOutlookFolder(fts.FolderName);
                            if (parentFol == null)
                            {
                                continue;
                            }
                            parentFol.Folders.Add(NewFolderName, Outlook.OlDefaultFolders.olFolderContacts);
                            FolderToShare newFTS = new FolderToShare();
                            newFTS.FolderName = checkPath;
                            newFTS.DBFolderNumber = FolderID;
                            arrFoldersToSync.Add(newFTS);
                            IsUpdated = true;
                            LogText("Adding folder '" + newFTS.FolderName + "'", 2);
                            CreatedNewFolder = true;
                        }
                    }
                }
            }
            ds.Dispose();
            ds = null;

            finalResult = "Successful";
            bool Finished = true;
            // FromStart is true only for a pass that begins at folder 0 with item index 1, not one
            // resuming an earlier unfinished pass.
            bool FromStart = LastFolderIndex == 0 && LastItemIndex == 1;
            // Count is read on every turn, so subfolders appended below are synchronised later in
            // this same pass.
            for (int i = LastFolderIndex; i < arrFoldersToSync.Count; i++)
            {
                FolderToShare fts = (FolderToShare)arrFoldersToSync[i];
                LogText("Working on folder '" + fts.FolderName + "'", 2);
                Outlook.MAPIFolder f = SynchroniseFolder(fts);
                // A null result stops the loop by pushing i past the end; the folder's index is
                // kept so the next pass resumes there, and Finished stays false.
                if (f == null)
                {
                    LastFolderIndex = i;
                    i = arrFoldersToSync.Count;
                    Finished = false;
                }
                else
                {
                    if (userRights.Create_subfolder != RightsValues.none)
                    {
                        // Check for new folders to add to database
                        LogText("Checking for new folders to synchronise - from this user...", 2);
                        // Outlook's Folders collection is 1-based, hence j + 1. A subfolder not
                        // yet in FolderNames under this parent is inserted with DoCreate 'Y' so
                        // other users create it, and it joins this pass's list.
                        for (int j = 0; j < f.Folders.Count; j++)
                        {
                            Outlook.MAPIFolder subfol = f.Folders.Item(j + 1);
                            int FolderNumber = OLEDBAccess.GetSingleInt("SELECT FolderID FROM FolderNames WHERE FolderName = '" + subfol.Name.Replace("'", "''") + "' AND SubOf = " + fts.DBFolderNumber.ToString());
                            if (FolderNumber <= 0)
                            {
                                OLEDBAccess.ExecuteQuery("INSERT INTO FolderNames (FolderName, SubOf, DoCreate, LocalName) VALUES ('" + subfol.Name.Replace("'", "''") + "', " + fts.DBFolderNumber.ToString() + ", 'Y', '" + subfol.Name.Replace("'", "''") + "')");
                                FolderToShare newFTS = new FolderToShare();
                                newFTS.FolderName = fts.FolderName + "|" + subfol.Name;
                                // The new folder's ID is the one the insert above was given on
                                // this connection.
                                newFTS.DBFolderNumber = OLEDBAccess.GetSingleInt("SELECT @@IDENTITY");
                                arrFoldersToSync.Add(newFTS);
                                IsUpdated = true;
                                LogText("Adding folder '" + newFTS.FolderName + "'", 2);
                                CreatedNewFolder = true;
                            }
                        }
                    }
                }
            }
            // ReadyToRoll reloads the folder list from the registry after the pass, so newly added
            // folders must be written back there or they would be dropped.
            if (CreatedNewFolder)
            {
                UpdateFoldersList();
            }
            // Update user info, only after a pass that went through every folder from the start
            if (Finished && FromStart)
            {
                LogText("Updaing user information on database...", 2);
                OLEDBAccess.ExecuteQuery("UPDATE Users SET LastUpdated = #" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "#, LastUpdatedEvent = " + thisEvent.ToString() + " WHERE UID = " + UserID.ToString());
            }
            // handle deletions
            if (OLEDBAccess.GetSingleString("SELECT DataValue FROM Data WHERE DataName = 'RemoveDeleted'") == "Y")
            {
                // The lowest LastUpdatedEvent is the latest pass every user has completed.
                // Contacts deleted at or before it are removed with their .dat files; e.g. with
                // users at events 40 and 45, a contact deleted at event 38 is purged, while one
                // deleted at 42 waits until the first user passes it.
                int MinLastSync = OLEDBAccess.GetSingleInt("SELECT MIN(LastUpdatedEvent) FROM Users");
                Success = false;
                ds = OLEDBAccess.GetDataSet("SELECT UID FROM Contacts WHERE Deleted > 0 AND Deleted <= " + MinLastSync.ToString(), out Success);
                if (Success)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        int DelUID = OLEDBAccess.GetInt(ds.Tables[0].Rows[i], "UID");
                        string filename = ShareName + @"\OutlookShare\" + DelUID.ToString() + ".dat";
                        File.Delete(filename);
                    }
                    ds.Dispose();
                }
                int rows = OLEDBAccess.ExecuteQuery("DELETE FROM Contacts WHERE Deleted > 0 AND Deleted <= " + MinLastSync.ToString());
                if (rows > 0)
                {
                    LogText("Removed " + rows.ToString() + " item(s) from database.", 2);
                }
            }

            // FullUpdate is left as Y when IsUpdated was set during this pass, for example by a
            // created folder.
            if (IsUpdated)
            {
                SetRegValue("FullUpdate", "Y");
            }
            else
            {
                SetRegValue("FullUpdate", "N");
            }
            LogText("Update complete.", 1);
            if (ELTETROIcon != null)
            {
                ELTETROIcon.Icon = new Icon(CWD + "wait.ico");
            }
            ResultsToStatus(finalResult);
            // Only a pass that reached the last folder resets the resume point.
            if (Finished)
            {
                LastFolderIndex = 0;
            }

            // The lock is released and Outlook and the database let go whether or not every folder
            // was done.
            UnlockDB();
            ClearUpConnection();
        }

        public static Outlook.AppointmentItem FindDiaryEntry(string idstring)
        {
            // Linear search of arrApps for the first appointment whose NetShowURL equals idstring;
            // null when none matches.
            for (int i = 0; i < arrApps.Count; i++)
            {
                Outlook.AppointmentItem ai = (Outlook.AppointmentItem)arrApps[i];
                if (ai.NetShowURL == idstring)
                {
                    return ai;
                }
            }
            return null;
        }

        public static FolderToShare GetFolder(int foldernum)
        {
            // Returns the first entry with that DBFolderNumber, or null; Synchronise uses it to
            // find a parent folder from a SubOf value.
            for (int i = 0; i < arrFoldersToSync.Count; i++)
            {
                FolderToShare fts = (FolderToShare)arrFoldersToSync[i];
                if (fts.DBFolderNumber == foldernum)
                {
                    return fts;
                }
            }
            return null;
        }

        public static void UpdateFoldersList()
        {
            // Rewrites the FolderN values in the format LoadConfiguration parses. Old values from
            // 1 to the stored NumFolders are removed first, missing ones ignored, then one is
            // written per list entry with the database name read by FolderID and a " Read Only" or
            // " Write Only" suffix; Full mode gets none.
            int noFolders = StaticSystem.StrToInt(GetRegValue("NumFolders"));
            for (int i = 1; i <= noFolders; i++)
            {
                RegistryKey software = Registry.CurrentUser.CreateSubKey("Software");
                RegistryKey drarenor = software.CreateSubKey("Company Works");
                RegistryKey outlookshare = drarenor.CreateSubKey("OutlookShare");
                outlookshare.DeleteValue("Folder" + i.ToString(), false);
            }
            noFolders = 1;
            for (int i = 0; i < arrFoldersToSync.Count; i++)
            {
                FolderToShare fts = (FolderToShare)arrFoldersToSync[i];
                string foldername = OLEDBAccess.GetSingleString("SELECT FolderName FROM FolderNames WHERE FolderID = " + fts.DBFolderNumber);
                string foldersyncmode = "";
                if (fts.syncMode == SyncMode.Read)
                {
                    foldersyncmode = " Read Only";
                }
                if (fts.syncMode == SyncMode.Write)
                {
                    foldersyncmode = " Write Only";
                }
                SetRegValue("Folder" + noFolders.ToString(), fts.FolderName + " [" + foldername + "]" + foldersyncmode);
                noFolders++;
            }
            // noFolders ends one past the last number written, so the decrement leaves the count;
            // an empty list stores 0.
            noFolders--;
            SetRegValue("NumFolders", noFolders.ToString());
        }
    }
}
