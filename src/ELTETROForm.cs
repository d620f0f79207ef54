using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValdeLor
{
	public partial class ELTETROForm : System.Windows.Forms.Form
	{
		public const string Version = "1.15";

		public const string AdminDefaultRights = "1122112122122";
		public const string UserDefaultRights  = "0122012122122";

		public static NotifyIcon ELTETROIcon;
		private System.ComponentModel.IContainer components;
		public static ContextMenu ELTETROMenu;
		public static MenuItem miConfigure;
		public static MenuItem miSynchronise;
		public static MenuItem miClose;
		public static MenuItem miUpdate;
		public static MenuItem miHelp;
		public static MenuItem miStatus;
		public static string CWD;
		public static bool IsClosing;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label label1;
		public  static int countdown;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown upCheckPeriod;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cbLocation;
		private System.Windows.Forms.TabPage tabFolders;
		private System.Windows.Forms.TabPage tabOptions;
		private System.Windows.Forms.TabPage tabAdmin;
		public  bool FoldersLoaded = false;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Label lblNoDatabase;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbNewLocation;
		private System.Windows.Forms.Button btnCreateDatabase;
		public  static bool IsUpdated;
		public static int thisEvent;
		public static DateTime startTime;
		public static bool ForceFullUpdate;
		public static Bitmap bmpBack;
		public static string ShareName;
		public static string tempShareName;
		public static int CheckEverySeconds;
		public static ArrayList arrFoldersToSync;
		public static int UserID;
		private System.Windows.Forms.CheckBox cbStartUp;
		private System.Windows.Forms.Label lblWaiting;
		private static string RWDetails;
		private bool LoadingFolders;
		private System.Windows.Forms.CheckBox cbFullUpdate;
		private System.Windows.Forms.CheckBox cbSilentMode;

		[ DllImport( "kernel32.dll" ) ] 
		private static extern Int32 GetDriveTypeA( String nDrive ) ;

		[ DllImport( "kernel32.dll" ) ]
		private static extern Int32 GetVolumeInformationA
			(
			String          RootPathName,
			System.Text.StringBuilder  VolumeNameBuffer,
			Int32           VolumeNameBufferSize,
			ref Int32       VolumeSerialNumber,
			ref Int32       MaximumComponentLength,
			ref Int32       FileSystemFlags,
			System.Text.StringBuilder  FileSystemNameBuffer,
			Int32           FileSystemNameSize
			) ;

		[DllImport("mpr.dll")]
		private static extern uint WNetOpenEnum(uint dwScope,uint dwType,uint dwUsage,NetResource netResource,ref IntPtr lpHEnum);

		[DllImport("mpr.dll")]
		private static extern int WNetEnumResource(IntPtr hEnum, ref uint lpcCount, IntPtr lpBuffer, ref uint lpBufferCount);

		[DllImport("Mpr.dll")]
		private static extern int WNetCloseEnum(IntPtr hEnum);

		private System.Windows.Forms.CheckBox cbWriteLogFile;
		private System.Windows.Forms.TextBox tbLogFileName;
		private System.Windows.Forms.Button btnBrowseLog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Button btnAdminister;
		private System.Windows.Forms.Label label7;
		private bool RefreshFolders;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.ComboBox cbLogLevel;
		private System.Windows.Forms.Timer timer1;

		public ELTETROForm()
		{
			InitializeComponent();
			// CWD must be set before the form is built; the bitmap is loaded from that folder.
			bmpBack = new Bitmap(CWD + "\\shortback.bmp");
			this.BackgroundImage = bmpBack;
			tabOptions.BackgroundImage = bmpBack;
			tabFolders.BackgroundImage = bmpBack;
			tabAdmin.BackgroundImage = bmpBack;
			
			if (ProVersion)
			{
				this.Text += "Professional ";
			}
			
			this.Text += "V " + Version;			

			LoadingFolders = false;
			RefreshFolders = true;
			// Edits work on tempShareName, so ShareName stays unchanged until it is confirmed.
			tempShareName = ShareName;
			LoadShareList();
			cbFullUpdate.Checked = GetRegValue("FullUpdate") == "Y";
			cbSilentMode.Checked = GetRegValue("IgnoreErrors") == "Y";
			tbLogFileName.Text = GetRegValue("LogPath");
			// The stored log level is used directly as a list index, so it must be within the
			// range of cbLogLevel's items.
			cbLogLevel.SelectedIndex = StaticSystem.StrToInt(GetRegValue("LogLevel"));
			cbWriteLogFile.Checked = StaticSystem.StrToBool(GetRegValue("WriteLog"));
			// Called directly so that the log controls match the loaded checkbox state.
			cbWriteLogFile_CheckedChanged(this, new EventArgs());
			FoldersLoaded = false;
		}

		private void LoadFoldersList()
		{
			// Runs only when RefreshFolders is set. An empty selection shows the no-database label
			// instead of the tree.
			if (!RefreshFolders) return;

			treeView1.Nodes.Clear();

			if (cbLocation.SelectedIndex == -1)
			{
				treeView1.Visible = false;
				lblNoDatabase.Visible = true;
				return;
			}

			LoadingFolders = true;	
			treeView1.Visible = false;
			lblWaiting.Visible = true;	
			lblNoDatabase.Visible = false;

			try
			{
				objOutlook = new Outlook.ApplicationClass();
				objNS      = (Outlook.NameSpace)objOutlook.GetNamespace("MAPI");
				objNS.Logon("","",false,false);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Unable to connect to Microsoft Outlook.");
				LoadingFolders = false;
				ClearUpConnection();
				return;
			}

			string DBPath = "";
			if (cbLocation.SelectedIndex > -1)
			{
				DBPath = cbLocation.Items[cbLocation.SelectedIndex].ToString();
			}

			if (!OLEDBAccess.OpenConnection(DBPath + "\\OutlookShare\\valdelor.mdb"))
			{
				LoadingFolders = false;
				ClearUpConnection();
				return;
			}

			// Outlook collections are 1-based, so the count runs from 1 to Count inclusive.
			for (int FolderCount = 1; FolderCount <= objNS.Folders.Count; FolderCount++)
			{
				bool FolderExists = false;
				Outlook.MAPIFolder x = null;
				try
				{
					// A store that cannot be opened is reported and skipped, and the rest are
					// still listed.
					x = objNS.Folders.Item(FolderCount);
					FolderExists = true;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Unable to create folder list.");
				}
				if (FolderExists)
				{
					if (ProVersion)
					{
						string DisplayName = x.Name;
						bool IsChecked = false;

						string ItemType = "";
		
						if (x.DefaultItemType == Outlook.OlItemType.olContactItem)
						{
							ItemType = "Contact";
						}
						
						if (x.DefaultItemType == Outlook.OlItemType.olMailItem)
						{
							ItemType = "Email";
						}
						
						if (x.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
						{
							ItemType = "Diary";
						}
						
						if (x.DefaultItemType == Outlook.OlItemType.olTaskItem)
						{
							ItemType = "Task";
						}

						if (ItemType != "")
						{
							// Only folders whose default item type is contact, mail, appointment
							// or task get a sharing state and a type suffix. Any other folder
							// shows its plain name.
							DisplayName = GetNodeText(x, ref IsChecked) + " - " + ItemType;
						}
						int MainNodeIndex = treeView1.Nodes.Add(new TreeNode(DisplayName, 0, 0));
						treeView1.Nodes[MainNodeIndex].Checked = IsChecked;
						// A top-level store is kept only if something beneath it is shareable. The
						// store itself is not counted, because the recursion only looks at its
						// children.
						if (!LoadFoldersListRecurse(treeView1.Nodes[MainNodeIndex], x))
						{
							treeView1.Nodes.RemoveAt(MainNodeIndex);
						}
					}
					else
					{
						string DisplayName = x.Name;
						bool IsChecked = false;
												
						// Without ProVersion, only contact folders are treated as shareable.
						if (x.DefaultItemType == Outlook.OlItemType.olContactItem)
						{
							DisplayName =GetNodeText(x, ref IsChecked);
						}
						int MainNodeIndex = treeView1.Nodes.Add(new TreeNode(DisplayName, 0, 0));
						treeView1.Nodes[MainNodeIndex].Checked = IsChecked;
						if (!LoadFoldersListRecurse(treeView1.Nodes[MainNodeIndex], x))
						{
							treeView1.Nodes.RemoveAt(MainNodeIndex);
						}
					}
				}
			}
			// The database and the Outlook session are released only after every node text has
			// been read, because GetNodeText queries the database.
			OLEDBAccess.CloseConnection();
			ClearUpConnection();
			treeView1.Visible = true;
			lblWaiting.Visible = false;	
			LoadingFolders = false;
			// Clearing this makes later calls do nothing until RefreshFolders is set again. This
			// keeps Outlook from being queried again when the tab is revisited.
			RefreshFolders = false;
			FoldersLoaded = true;

			treeView1.ExpandAll();
		}

		/// <summary>
		/// Checks the node when the folder has a sharing entry. The label then carries the shared
		/// folder name read from the database. A database connection must be open before this is
		/// called.
		/// </summary>
		private string GetNodeText(Outlook.MAPIFolder folder, ref bool IsChecked)
		{
			string FolderFullName = GetFolderFullName(folder);
			FolderToShare FTS = GetShare(FolderFullName);

			if (FTS == null)
			{
				IsChecked = false;
				return folder.Name + " [NOT SHARED]";
			}
			
			IsChecked = true;
			string ExtraName = "";
			
			if (FTS.syncMode == SyncMode.Read)
			{
				ExtraName = " Read Only";
			}

			if (FTS.syncMode == SyncMode.ReadWrite)
			{
				ExtraName = " Write Only";
			}

			// FolderID is taken from the numeric DBFolderNumber, so only digits are joined into
			// the query.
			string ShareLocalName = OLEDBAccess.GetSingleString("SELECT FolderName FROM FolderNames WHERE FolderID = " + FTS.DBFolderNumber.ToString());
			return folder.Name + " [" + ShareLocalName + "]" + ExtraName;
		}

		/// <summary>
		/// Linear search by full path; the first match wins if a path appears more than once.
		/// Returns null when the folder is not shared.
		/// </summary>
		private FolderToShare GetShare(string FolderFullName)
		{
			for (int i = 0; i < arrFoldersToSync.Count; i++)
			{
				if (((FolderToShare)arrFoldersToSync[i]).FolderName == FolderFullName)
				{
					return ((FolderToShare)arrFoldersToSync[i]);
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a path from the root, such as "Mailbox|Inbox|Clients". This must match
		/// FolderToShare.FolderName exactly for GetShare to find it. If the parent cannot be cast
		/// to a folder, as at store level, only the folder's own name is returned.
		/// </summary>
		private string GetFolderFullName(Outlook.MAPIFolder currentFolder)
		{
			if (currentFolder == null) return "ERROR";
			if (currentFolder.Parent == null) return currentFolder.Name;

			try
			{
				return GetFolderFullName((Outlook.MAPIFolder)currentFolder.Parent)  + "|" + currentFolder.Name;
			}
			catch
			{
				return currentFolder.Name;
			}
		}
		
		/// <summary>
		/// Returns true if any descendant is a shareable folder. A non-shareable branch with no
		/// shareable descendants is removed, but a shareable folder is always kept, even with no
		/// shareable children.
		/// </summary>
		private bool LoadFoldersListRecurse(TreeNode parentNode, Outlook.MAPIFolder parentFolder)
		{
			if (parentNode == null) return false;
			if (parentFolder == null) return false;
	
			bool IsContactFolderOrPrecedes = false;
			for (int FolderCount = 1; FolderCount <= parentFolder.Folders.Count; FolderCount++)
			{
				bool IsFolderContact = false;
				Outlook.MAPIFolder y = parentFolder.Folders.Item(FolderCount);

				string DisplayName = y.Name;
				bool IsChecked = false;

				if (ProVersion)
				{
					string ItemType = "";
		
					if (y.DefaultItemType == Outlook.OlItemType.olContactItem)
					{
						ItemType = "Contact";
					}
						
					if (y.DefaultItemType == Outlook.OlItemType.olMailItem)
					{
						ItemType = "Email";
					}
						
					if (y.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
					{
						ItemType = "Diary";
					}
						
					if (y.DefaultItemType == Outlook.OlItemType.olTaskItem)
					{
						ItemType = "Task";
					}

					if (ItemType != "")
					{
						IsContactFolderOrPrecedes = true;
						IsFolderContact = true;
						DisplayName = GetNodeText(y, ref IsChecked) + " - " + ItemType;
					}
					int MainNodeIndex = parentNode.Nodes.Add(new TreeNode(DisplayName, 0, 0));
					parentNode.Nodes[MainNodeIndex].Checked = IsChecked;
					if (!LoadFoldersListRecurse(parentNode.Nodes[MainNodeIndex], y))
					{
						if (!IsFolderContact)
						{
							parentNode.Nodes.RemoveAt(MainNodeIndex);
						}
					}
				}
				else
				{
					if (y.DefaultItemType == Outlook.OlItemType.olContactItem)
					{				
						IsContactFolderOrPrecedes = true;
						IsFolderContact = true;
						DisplayName = GetNodeText(y, ref IsChecked);
					}
					int MainNodeIndex = parentNode.Nodes.Add(new TreeNode(DisplayName, 0, 0));
					parentNode.Nodes[MainNodeIndex].Checked = IsChecked;
					if (!LoadFoldersListRecurse(parentNode.Nodes[MainNodeIndex], y))
					{
						if (!IsFolderContact)
						{
							parentNode.Nodes.RemoveAt(MainNodeIndex);
						}
					}
				}
			}
			return IsContactFolderOrPrecedes;
		}

		private void LoadShareList()
		{
			cbLocation.Items.Clear();
			cbNewLocation.Items.Clear();
			NetResource n = new NetResource();
			RecurseEnumNetwork(n);
		}

		public void GetLocalDrives()
		{
			string[] drives = Directory.GetLogicalDrives(); 
			for (int i = 0; i < drives.Length; i++ ) 
			{ 
				// The ANSI API expects a root such as "C:\", which is the form GetLogicalDrives
				// returns.
				Int32 ret = GetDriveTypeA( drives[i]) ;
				if (ret == 3 || ret == 4) // 3 = Local , 4 = Network
				{
					
					if (Directory.Exists(drives[i])) 
					{
						Int32  serial = 0 ;
						Int32  maximumComponentLength = 0 ;
						Int32  fileSystemFlags = 0 ;
						// The sizes are one below the StringBuilder capacity of 256, which leaves
						// room for the terminator.
						Int32  fileSystemNameSize = 255 ;
						Int32  volumeNameBufferSize = 255 ;
						System.Text.StringBuilder  fileSystemName = new System.Text.StringBuilder( 256 ) ;
						System.Text.StringBuilder  volumeName = new System.Text.StringBuilder( 256 ) ;
						try
						{
							// A failure here leaves the volume name empty, and the drive is still
							// listed.
							GetVolumeInformationA(drives[i], volumeName, volumeNameBufferSize ,ref serial ,ref maximumComponentLength ,ref fileSystemFlags ,fileSystemName , fileSystemNameSize ) ;
						}
						catch (Exception)
						{
						}
						// The database path is built from the display name including the "
						// [label]" suffix. The file check is made against that combined string.
						string DriveName = drives[i] + " [" + volumeName + "]";
						if (File.Exists(DriveName + @"\OutlookShare\valdelor.mdb")) 
						{
							cbLocation.Items.Add(DriveName);
						}
						else
						{
							cbNewLocation.Items.Add(DriveName);
						}
					}
				} 
			} 
		}

		private bool GetStartUp()
		{
			RegistryKey RunKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			// Any non-empty value counts as enabled, whatever path it holds.
			if (RunKeys.GetValue("OutlookShare", "").ToString() != "")
			{
				return true;
			}
			return false;
		}

		private void SetStartUp(bool start)
		{
			if (start)
			{
				RegistryKey RunKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
				// The path is quoted so that a CWD containing spaces still starts. CWD is expected
				// to end with a backslash.
				RunKeys.SetValue("OutlookShare", "\"" + CWD + @"ValdeLor.exe""");
				RunKeys.Close();
			}
			else
			{
				RegistryKey RunKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
				// Passing false means removing an entry that is not there does not throw.
				RunKeys.DeleteValue("OutlookShare", false);
			}
		}

		private void RecurseEnumNetwork(NetResource netResource)
		{
			uint dwResult,dwResultEnum;
			// The size is passed by reference, so WNetEnumResource can overwrite it; the buffer
			// itself is fixed at 32k by the allocation below.
			uint bufferSize=0x8000;//32k Buffer
			// Entries are requested one at a time, so each successful call leaves exactly one
			// NetResource at the start of the buffer.
			uint cEntries=1;
			IntPtr ptrBuffer =Marshal.AllocHGlobal(0x8000);//Get a 32k buffer on the heap
			IntPtr ptrEnum=IntPtr.Zero;

			// Begin enumeration of NetWork
			dwResult = WNetOpenEnum(0x00000002,0x00000001,0x00000000,netResource,ref ptrEnum);
			if (dwResult != 0) {
				return;
			}
			bool loopFlag=false;
			while (!loopFlag) 
			{
				dwResultEnum=0;
				try
				{
					// Any non-zero result, including the one that marks the end of the list, ends
					// the loop. An exception is forced to 1 so that it ends the loop the same way.
					dwResultEnum = (uint)WNetEnumResource(ptrEnum, ref cEntries, ptrBuffer, ref bufferSize);
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "Unable to find computers on network");
					dwResultEnum = 1;
				}
				if (dwResultEnum != 0) {
					loopFlag=true;
				}
				else
				{
					// The same NetResource object is reused for every entry. It is also handed to
					// the recursive call, so its fields are overwritten after that call returns.
					Marshal.PtrToStructure(ptrBuffer,netResource);
					bool ISCONTAINER=false;
					
					// Entries with the container usage bit, such as domains or servers, are walked
					// recursively. Only the remaining entries, the shares, are probed for a
					// database.
					if ((netResource.dwUsage & 0x00000002) == 0x00000002)
					{
						ISCONTAINER = true;
					}

					if (!ISCONTAINER)
					{
						
						string NetworkDriveName = netResource.lpRemoteName;
						// The first character is upper-cased and the rest lower-cased, so
						// "\\SERVER\Data" becomes "\\server\data". Assumes lpRemoteName has at
						// least one character.
						NetworkDriveName = NetworkDriveName.Substring(0,1).ToUpper()+NetworkDriveName.Substring(1).ToLower();
						// A share that already holds the database is offered for connection. Any
						// other share is offered as a place to create a new database.
						if (File.Exists(NetworkDriveName + @"\OutlookShare\valdelor.mdb")) 
						{
							cbLocation.Items.Add(NetworkDriveName);
						}
						else
						{
							cbNewLocation.Items.Add(NetworkDriveName);
						}
					}
					else
					{
						RecurseEnumNetwork(netResource);
					}
				}
			}
			WNetCloseEnum(ptrEnum);			
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	}
}
