/*
 * Sets up the configuration dialog for sharing Outlook folders through a valdelor.mdb database
 * kept under an OutlookShare folder on a local drive or network share. The constructor loads the
 * artwork and title, fills the two location lists by walking the network, and restores saved
 * options from the registry. When the timer fires, LoadFoldersList connects to Outlook over MAPI,
 * opens the chosen database and builds a checkbox tree of folders. A folder is marked shared when
 * its pipe-joined path matches an entry in arrFoldersToSync. RefreshFolders and LoadingFolders
 * gate when that tree is rebuilt, and the Administer button reopens the database to check rights.
 */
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
		/// <summary>
		/// Appended to the window title by the constructor, for example "V 1.15".
		/// </summary>
		public const string Version = "1.15";

		/// <summary>
		/// Each rights string has thirteen digits, and the two differ only in their first and fifth
		/// characters.
		/// </summary>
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
		/// <summary>
		/// Set true only after LoadFoldersList has built the whole tree; the constructor resets it
		/// to false.
		/// </summary>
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
		/// <summary>
		/// The constructor copies ShareName into tempShareName, and btnAdminister_Click builds its
		/// database path from tempShareName.
		/// </summary>
		public static string ShareName;
		public static string tempShareName;
		public static int CheckEverySeconds;
		/// <summary>
		/// Holds FolderToShare entries that GetShare searches one by one, matching on full folder
		/// path.
		/// </summary>
		public static ArrayList arrFoldersToSync;
		public static int UserID;
		private System.Windows.Forms.CheckBox cbStartUp;
		private System.Windows.Forms.Label lblWaiting;
		private static string RWDetails;
		/// <summary>
		/// True while LoadFoldersList is building the tree, and cleared on every return after it is
		/// set.
		/// </summary>
		private bool LoadingFolders;
		private System.Windows.Forms.CheckBox cbFullUpdate;
		private System.Windows.Forms.CheckBox cbSilentMode;

		/// <summary>
		/// GetDriveTypeA returns the drive's type code, which GetLocalDrives tests against 3 and 4.
		/// </summary>
		[ DllImport( "kernel32.dll" ) ] 
		private static extern Int32 GetDriveTypeA( String nDrive ) ;

		/// <summary>
		/// Fills the volume and file system names for a root path into the given buffers.
		/// </summary>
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

		/// <summary>
		/// RecurseEnumNetwork opens an enumeration handle with this, starting at the container
		/// described by netResource.
		/// </summary>
		[DllImport("mpr.dll")]
		private static extern uint WNetOpenEnum(uint dwScope,uint dwType,uint dwUsage,NetResource netResource,ref IntPtr lpHEnum);

		/// <summary>
		/// Reads the next entries of an open enumeration into lpBuffer and returns 0 on success.
		/// </summary>
		[DllImport("mpr.dll")]
		private static extern int WNetEnumResource(IntPtr hEnum, ref uint lpcCount, IntPtr lpBuffer, ref uint lpBufferCount);

		/// <summary>
		/// Closes the handle that WNetOpenEnum opened.
		/// </summary>
		[DllImport("Mpr.dll")]
		private static extern int WNetCloseEnum(IntPtr hEnum);

		private System.Windows.Forms.CheckBox cbWriteLogFile;
		private System.Windows.Forms.TextBox tbLogFileName;
		private System.Windows.Forms.Button btnBrowseLog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Button btnAdminister;
		private System.Windows.Forms.Label label7;
		/// <summary>
		/// LoadFoldersList returns at once while this is false; it starts true and is cleared after
		/// a successful load.
		/// </summary>
		private bool RefreshFolders;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.ComboBox cbLogLevel;
		private System.Windows.Forms.Timer timer1;

		public ELTETROForm()
		{
			// InitializeComponent must run first, because every later line touches controls it
			// creates.
			InitializeComponent();
			using (FileStream fs = File.OpenRead(CWD + "\\shortback.bmp"))
				bmpBack = new Bitmap(Image.FromStream(fs));
			this.BackgroundImage = bmpBack;
			tabOptions.BackgroundImage = bmpBack;
			tabFolders.BackgroundImage = bmpBack;
			tabAdmin.BackgroundImage = bmpBack;
			
			if (ProVersion)
			{
				// With ProVersion the title ends in "Professional V 1.15", otherwise in "V 1.15".
				this.Text += "Professional ";
			}
			
			this.Text += "V " + Version;			

			LoadingFolders = false;
			RefreshFolders = true;
			tempShareName = ShareName;
			LoadShareList();
			// Only the exact value "Y" ticks these boxes; any other stored value leaves them
			// clear.
			cbFullUpdate.Checked = GetRegValue("FullUpdate") == "Y";
			cbSilentMode.Checked = GetRegValue("IgnoreErrors") == "Y";
			tbLogFileName.Text = GetRegValue("LogPath");
			// The list holds five levels, so the stored number must be 0 to 4 (or -1); ComboBox
			// rejects any other index.
			cbLogLevel.SelectedIndex = StaticSystem.StrToInt(GetRegValue("LogLevel"));
			cbWriteLogFile.Checked = StaticSystem.StrToBool(GetRegValue("WriteLog"));
			// Setting Checked raises CheckedChanged only when the value changes, so the handler is
			// called directly to sync the log controls in every case.
			cbWriteLogFile_CheckedChanged(this, new EventArgs());
			FoldersLoaded = false;
		}

		/// <summary>
		/// Builds the folder tree, one top-level node per Outlook store, and runs only while
		/// RefreshFolders is true.
		/// </summary>
		private void LoadFoldersList()
		{
			if (!RefreshFolders) return;

			treeView1.Nodes.Clear();

			// With no database chosen, the tree is hidden and the no-database notice is shown
			// instead.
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
				objNS      = objOutlook.GetNamespace("MAPI");
				// Logs on with an empty profile and no dialog, reusing any session already open.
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

			// The database must be open, because GetNodeText looks up share names in its
			// FolderNames table.
			if (!OLEDBAccess.OpenConnection(DBPath + "\\OutlookShare\\valdelor.mdb"))
			{
				LoadingFolders = false;
				ClearUpConnection();
				return;
			}

			// Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
			for (int FolderCount = 1; FolderCount <= objNS.Folders.Count; FolderCount++)
			{
				bool FolderExists = false;
				Outlook.MAPIFolder StoreFolder = null;
				try
				{
					StoreFolder = objNS.Folders.Item(FolderCount);
					FolderExists = true;
				}
				catch (Exception ex)
				{
					// A store that cannot be read is reported and skipped, and the loop carries on
					// with the next one.
					MessageBox.Show(ex.Message, "Unable to create folder list.");
				}
				if (FolderExists)
				{
					// The Pro branch labels contact, mail, appointment and task folders; the other
					// branch labels only contact folders.
					if (ProVersion)
					{
						string DisplayName = StoreFolder.Name;
						bool IsChecked = false;

						string ItemType = "";
		
						if (StoreFolder.DefaultItemType == Outlook.OlItemType.olContactItem)
						{
							ItemType = "Contact";
						}
						
						if (StoreFolder.DefaultItemType == Outlook.OlItemType.olMailItem)
						{
							ItemType = "Email";
						}
						
						if (StoreFolder.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
						{
							ItemType = "Diary";
						}
						
						if (StoreFolder.DefaultItemType == Outlook.OlItemType.olTaskItem)
						{
							ItemType = "Task";
						}

						if (ItemType != "")
						{
							DisplayName = GetNodeText(StoreFolder, ref IsChecked) + " - " + ItemType;
						}
						int MainNodeIndex = treeView1.Nodes.Add(new TreeNode(DisplayName, 0, 0));
						treeView1.Nodes[MainNodeIndex].Checked = IsChecked;
						// A store node is removed whenever nothing beneath it is shareable, even
						// if the store itself has a shareable type.
						if (!LoadFoldersListRecurse(treeView1.Nodes[MainNodeIndex], StoreFolder))
						{
							treeView1.Nodes.RemoveAt(MainNodeIndex);
						}
					}
					else
					{
						string DisplayName = StoreFolder.Name;
						bool IsChecked = false;
												
						if (StoreFolder.DefaultItemType == Outlook.OlItemType.olContactItem)
						{
							DisplayName =GetNodeText(StoreFolder, ref IsChecked);
						}
						int MainNodeIndex = treeView1.Nodes.Add(new TreeNode(DisplayName, 0, 0));
						treeView1.Nodes[MainNodeIndex].Checked = IsChecked;
						if (!LoadFoldersListRecurse(treeView1.Nodes[MainNodeIndex], StoreFolder))
						{
							treeView1.Nodes.RemoveAt(MainNodeIndex);
						}
					}
				}
			}
			// The database and Outlook are released only after every node has been built.
			OLEDBAccess.CloseConnection();
			ClearUpConnection();
			treeView1.Visible = true;
			lblWaiting.Visible = false;	
			LoadingFolders = false;
			RefreshFolders = false;
			FoldersLoaded = true;

			treeView1.ExpandAll();
		}

		/// <summary>
		/// Returns the label for a shareable folder and reports through IsChecked whether it is
		/// already shared. For example, a Contacts folder shared read-only into a share named Team
		/// gives "Contacts [Team] Read Only", and an unshared one gives "Contacts [NOT SHARED]".
		/// </summary>
		private string GetNodeText(Outlook.MAPIFolder folder, ref bool IsChecked)
		{
			FolderToShare FTS = GetShare(GetFolderFullName(folder));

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

			// Any sync mode other than Read or Write adds no suffix.
			if (FTS.syncMode == SyncMode.Write)
			{
				ExtraName = " Write Only";
			}

			string ShareLocalName = OLEDBAccess.GetSingleString("SELECT FolderName FROM FolderNames WHERE FolderID = " + FTS.DBFolderNumber.ToString());
			return folder.Name + " [" + ShareLocalName + "]" + ExtraName;
		}

		/// <summary>
		/// Returns the first entry whose FolderName equals the path exactly, or null if none does.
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
		/// Builds a pipe-separated path from the store down, for example "Personal
		/// Folders|Contacts". When the parent cannot be cast to a folder, the catch returns just
		/// this folder's name, which ends the path there.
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
		/// Adds each subfolder as a child node and recurses into it. A child is kept when it is
		/// shareable itself or its own recursion returns true. The result is true only when a
		/// direct child has a shareable type, so a child kept only because of deeper folders does
		/// not set it.
		/// </summary>
		private bool LoadFoldersListRecurse(TreeNode parentNode, Outlook.MAPIFolder parentFolder)
		{
			// A false result here makes the caller drop the node, unless that node is shareable.
			if (parentNode == null) return false;
			if (parentFolder == null) return false;
	
			bool IsContactFolderOrPrecedes = false;
			for (int FolderCount = 1; FolderCount <= parentFolder.Folders.Count; FolderCount++)
			{
				bool IsFolderContact = false;
				Outlook.MAPIFolder SubFolder = parentFolder.Folders.Item(FolderCount);

				string DisplayName = SubFolder.Name;
				bool IsChecked = false;

				if (ProVersion)
				{
					string ItemType = "";
		
					if (SubFolder.DefaultItemType == Outlook.OlItemType.olContactItem)
					{
						ItemType = "Contact";
					}
						
					if (SubFolder.DefaultItemType == Outlook.OlItemType.olMailItem)
					{
						ItemType = "Email";
					}
						
					if (SubFolder.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
					{
						ItemType = "Diary";
					}
						
					if (SubFolder.DefaultItemType == Outlook.OlItemType.olTaskItem)
					{
						ItemType = "Task";
					}

					if (ItemType != "")
					{
						IsContactFolderOrPrecedes = true;
						IsFolderContact = true;
						DisplayName = GetNodeText(SubFolder, ref IsChecked) + " - " + ItemType;
					}
					int MainNodeIndex = parentNode.Nodes.Add(new TreeNode(DisplayName, 0, 0));
					parentNode.Nodes[MainNodeIndex].Checked = IsChecked;
					if (!LoadFoldersListRecurse(parentNode.Nodes[MainNodeIndex], SubFolder))
					{
						if (!IsFolderContact)
						{
							parentNode.Nodes.RemoveAt(MainNodeIndex);
						}
					}
				}
				else
				{
					if (SubFolder.DefaultItemType == Outlook.OlItemType.olContactItem)
					{				
						IsContactFolderOrPrecedes = true;
						IsFolderContact = true;
						DisplayName = GetNodeText(SubFolder, ref IsChecked);
					}
					int MainNodeIndex = parentNode.Nodes.Add(new TreeNode(DisplayName, 0, 0));
					parentNode.Nodes[MainNodeIndex].Checked = IsChecked;
					if (!LoadFoldersListRecurse(parentNode.Nodes[MainNodeIndex], SubFolder))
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

		/// <summary>
		/// Starting from an empty NetResource makes the enumeration begin at the top of the
		/// network.
		/// </summary>
		private void LoadShareList()
		{
			cbLocation.Items.Clear();
			cbNewLocation.Items.Clear();
			RecurseEnumNetwork(new NetResource());
		}

		/// <summary>
		/// Lists fixed and network drives. A drive that already holds the database goes into
		/// cbLocation, and any other drive goes into cbNewLocation, for example "C:\" listed as
		/// "C:".
		/// </summary>
		public void GetLocalDrives()
		{
			string[] drives = Directory.GetLogicalDrives(); 
			for (int i = 0; i < drives.Length; i++ ) 
			{ 
				Int32 ret = GetDriveTypeA( drives[i]) ;
				if (ret == 3 || ret == 4) // 3 = Local , 4 = Network
				{
					
					// Skips drives that are not ready, such as an empty removable drive.
					if (Directory.Exists(drives[i])) 
					{
						Int32  serial = 0 ;
						Int32  maximumComponentLength = 0 ;
						Int32  fileSystemFlags = 0 ;
						Int32  fileSystemNameSize = 255 ;
						Int32  volumeNameBufferSize = 255 ;
						System.Text.StringBuilder  fileSystemName = new System.Text.StringBuilder( 256 ) ;
						System.Text.StringBuilder  volumeName = new System.Text.StringBuilder( 256 ) ;
						try
						{
							// Exceptions from the call are swallowed, so a drive whose volume
							// cannot be read is still listed.
							GetVolumeInformationA(drives[i], volumeName, volumeNameBufferSize ,ref serial ,ref maximumComponentLength ,ref fileSystemFlags ,fileSystemName , fileSystemNameSize ) ;
						}
						catch (Exception)
						{
						}
						// The drive is listed by its path, as the network shares are: the chosen
						// entry becomes the share name that the database path is built from.
						string DriveName = drives[i].TrimEnd('\\');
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

		/// <summary>
		/// Reports true when the Run key holds a non-empty "OutlookShare" value; an absent value
		/// reads as "" and gives false.
		/// </summary>
		private bool GetStartUp()
		{
			using (RegistryKey RunKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
			{
				if (RunKeys.GetValue("OutlookShare", "").ToString() != "")
				{
					return true;
				}
			}
			return false;
		}

		private void SetStartUp(bool start)
		{
			if (start)
			{
				RegistryKey RunKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
				// The value is CWD followed directly by the file name, in quotes, so CWD is
				// expected to end with a separator.
				RunKeys.SetValue("OutlookShare", "\"" + CWD + @"ValdeLor.exe""");
				RunKeys.Close();
			}
			else
			{
				RegistryKey RunKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
				// Passing false means no exception is thrown when the value is already absent.
				RunKeys.DeleteValue("OutlookShare", false);
				RunKeys.Close();
			}
		}

		/// <summary>
		/// Walks the network tree of disk resources from the given container. Containers are walked
		/// recursively, and each share is listed by whether it already holds the database.
		/// </summary>
		private void RecurseEnumNetwork(NetResource netResource)
		{
			uint dwResult,dwResultEnum;
			uint bufferSize=0x8000;//32k Buffer
			// Asks for one resource per call, which is then read from the start of the buffer.
			uint cEntries=1;
			IntPtr ptrBuffer =Marshal.AllocHGlobal(0x8000);//Get a 32k buffer on the heap
			IntPtr ptrEnum=IntPtr.Zero;

			// Begin enumeration of NetWork
			dwResult = WNetOpenEnum(0x00000002,0x00000001,0x00000000,netResource,ref ptrEnum);
			// A container that cannot be opened is skipped silently after its buffer is freed.
			if (dwResult != 0) {
				Marshal.FreeHGlobal(ptrBuffer);
				return;
			}
			bool loopFlag=false;
			while (!loopFlag) 
			{
				dwResultEnum=0;
				try
				{
					dwResultEnum = (uint)WNetEnumResource(ptrEnum, ref cEntries, ptrBuffer, ref bufferSize);
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "Unable to find computers on network");
					dwResultEnum = 1;
				}
				// Any non-zero result, including the end-of-list code, stops the loop.
				if (dwResultEnum != 0) {
					loopFlag=true;
				}
				else
				{
					// The entry is copied into the same object passed in, which is then handed on
					// to the recursive call for containers.
					Marshal.PtrToStructure(ptrBuffer,netResource);
					bool ISCONTAINER=false;
					
					// Usage bit 0x2 marks a container, which is walked rather than listed.
					if ((netResource.dwUsage & 0x00000002) == 0x00000002)
					{
						ISCONTAINER = true;
					}

					if (!ISCONTAINER)
					{
						
						string NetworkDriveName = netResource.lpRemoteName;
						// Only the first character keeps its case, so "\\SERVER\Data" becomes
						// "\\server\data".
						NetworkDriveName = NetworkDriveName.Substring(0,1).ToUpper()+NetworkDriveName.Substring(1).ToLower();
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
			// The handle is closed before the buffer it filled is freed.
			WNetCloseEnum(ptrEnum);			
			Marshal.FreeHGlobal(ptrBuffer);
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabOptions = new System.Windows.Forms.TabPage();
			this.label5 = new System.Windows.Forms.Label();
			this.cbLocation = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.upCheckPeriod = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.cbStartUp = new System.Windows.Forms.CheckBox();
			this.cbFullUpdate = new System.Windows.Forms.CheckBox();
			this.cbSilentMode = new System.Windows.Forms.CheckBox();
			this.cbWriteLogFile = new System.Windows.Forms.CheckBox();
			this.tbLogFileName = new System.Windows.Forms.TextBox();
			this.btnBrowseLog = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.cbLogLevel = new System.Windows.Forms.ComboBox();
			this.tabFolders = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.lblNoDatabase = new System.Windows.Forms.Label();
			this.lblWaiting = new System.Windows.Forms.Label();
			this.tabAdmin = new System.Windows.Forms.TabPage();
			this.label6 = new System.Windows.Forms.Label();
			this.cbNewLocation = new System.Windows.Forms.ComboBox();
			this.btnCreateDatabase = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.btnAdminister = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnHelp = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.upCheckPeriod)).BeginInit();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabOptions);
			this.tabControl1.Controls.Add(this.tabFolders);
			this.tabControl1.Controls.Add(this.tabAdmin);
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(354, 272);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			this.tabControl1.TabIndexChanged += new System.EventHandler(this.tabControl1_TabIndexChanged);
			// 
			// tabOptions
			// 
			this.tabOptions.Controls.Add(this.label5);
			this.tabOptions.Controls.Add(this.cbLocation);
			this.tabOptions.Controls.Add(this.label2);
			this.tabOptions.Controls.Add(this.upCheckPeriod);
			this.tabOptions.Controls.Add(this.label3);
			this.tabOptions.Controls.Add(this.cbStartUp);
			this.tabOptions.Controls.Add(this.cbFullUpdate);
			this.tabOptions.Controls.Add(this.cbSilentMode);
			this.tabOptions.Controls.Add(this.cbWriteLogFile);
			this.tabOptions.Controls.Add(this.tbLogFileName);
			this.tabOptions.Controls.Add(this.btnBrowseLog);
			this.tabOptions.Controls.Add(this.label4);
			this.tabOptions.Controls.Add(this.cbLogLevel);
			this.tabOptions.Location = new System.Drawing.Point(4, 22);
			this.tabOptions.Name = "tabOptions";
			this.tabOptions.Size = new System.Drawing.Size(346, 246);
			this.tabOptions.TabIndex = 0;
			this.tabOptions.Text = "Options";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Location = new System.Drawing.Point(8, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(328, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "Database location:";
			// 
			// cbLocation
			// 
			this.cbLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLocation.Location = new System.Drawing.Point(8, 24);
			this.cbLocation.Name = "cbLocation";
			this.cbLocation.Size = new System.Drawing.Size(328, 21);
			this.cbLocation.TabIndex = 1;
			this.cbLocation.SelectedIndexChanged += new System.EventHandler(this.cbLocation_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "Synchronise every";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// upCheckPeriod
			// 
			this.upCheckPeriod.Location = new System.Drawing.Point(112, 56);
			this.upCheckPeriod.Maximum = new System.Decimal(new int[] {
																		  1440,
																		  0,
																		  0,
																		  0});
			this.upCheckPeriod.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			this.upCheckPeriod.Name = "upCheckPeriod";
			this.upCheckPeriod.Size = new System.Drawing.Size(56, 20);
			this.upCheckPeriod.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(176, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 20);
			this.label3.TabIndex = 4;
			this.label3.Text = "minutes";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbStartUp
			// 
			this.cbStartUp.BackColor = System.Drawing.Color.Transparent;
			this.cbStartUp.Location = new System.Drawing.Point(8, 84);
			this.cbStartUp.Name = "cbStartUp";
			this.cbStartUp.Size = new System.Drawing.Size(328, 20);
			this.cbStartUp.TabIndex = 5;
			this.cbStartUp.Text = "Start with Windows";
			// 
			// cbFullUpdate
			// 
			this.cbFullUpdate.BackColor = System.Drawing.Color.Transparent;
			this.cbFullUpdate.Location = new System.Drawing.Point(8, 106);
			this.cbFullUpdate.Name = "cbFullUpdate";
			this.cbFullUpdate.Size = new System.Drawing.Size(328, 20);
			this.cbFullUpdate.TabIndex = 6;
			this.cbFullUpdate.Text = "Full update at next synchronisation";
			// 
			// cbSilentMode
			// 
			this.cbSilentMode.BackColor = System.Drawing.Color.Transparent;
			this.cbSilentMode.Location = new System.Drawing.Point(8, 128);
			this.cbSilentMode.Name = "cbSilentMode";
			this.cbSilentMode.Size = new System.Drawing.Size(328, 20);
			this.cbSilentMode.TabIndex = 7;
			this.cbSilentMode.Text = "Silent mode (ignore errors)";
			// 
			// cbWriteLogFile
			// 
			this.cbWriteLogFile.BackColor = System.Drawing.Color.Transparent;
			this.cbWriteLogFile.Location = new System.Drawing.Point(8, 156);
			this.cbWriteLogFile.Name = "cbWriteLogFile";
			this.cbWriteLogFile.Size = new System.Drawing.Size(328, 20);
			this.cbWriteLogFile.TabIndex = 8;
			this.cbWriteLogFile.Text = "Write log file";
			this.cbWriteLogFile.CheckedChanged += new System.EventHandler(this.cbWriteLogFile_CheckedChanged);
			// 
			// tbLogFileName
			// 
			this.tbLogFileName.Location = new System.Drawing.Point(8, 180);
			this.tbLogFileName.Name = "tbLogFileName";
			this.tbLogFileName.Size = new System.Drawing.Size(296, 20);
			this.tbLogFileName.TabIndex = 9;
			// 
			// btnBrowseLog
			// 
			this.btnBrowseLog.Location = new System.Drawing.Point(304, 179);
			this.btnBrowseLog.Name = "btnBrowseLog";
			this.btnBrowseLog.Size = new System.Drawing.Size(32, 22);
			this.btnBrowseLog.TabIndex = 10;
			this.btnBrowseLog.Text = "...";
			this.btnBrowseLog.Click += new System.EventHandler(this.btnBrowseLog_Click);
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(8, 210);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 21);
			this.label4.TabIndex = 11;
			this.label4.Text = "Log level:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbLogLevel
			// 
			this.cbLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLogLevel.Items.AddRange(new object[] {
															"Errors",
															"Summary",
															"Detail",
															"Actions",
															"Debug"});
			this.cbLogLevel.Location = new System.Drawing.Point(72, 210);
			this.cbLogLevel.Name = "cbLogLevel";
			this.cbLogLevel.Size = new System.Drawing.Size(120, 21);
			this.cbLogLevel.TabIndex = 12;
			// 
			// tabFolders
			// 
			this.tabFolders.Controls.Add(this.label1);
			this.tabFolders.Controls.Add(this.treeView1);
			this.tabFolders.Controls.Add(this.lblNoDatabase);
			this.tabFolders.Controls.Add(this.lblWaiting);
			this.tabFolders.Location = new System.Drawing.Point(4, 22);
			this.tabFolders.Name = "tabFolders";
			this.tabFolders.Size = new System.Drawing.Size(346, 246);
			this.tabFolders.TabIndex = 1;
			this.tabFolders.Text = "Folders";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(328, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Tick the Outlook folders to share:";
			// 
			// treeView1
			// 
			this.treeView1.CheckBoxes = true;
			this.treeView1.Location = new System.Drawing.Point(8, 28);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(328, 210);
			this.treeView1.TabIndex = 1;
			this.treeView1.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeCheck);
			this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
			// 
			// lblNoDatabase
			// 
			this.lblNoDatabase.BackColor = System.Drawing.Color.Transparent;
			this.lblNoDatabase.Location = new System.Drawing.Point(8, 28);
			this.lblNoDatabase.Name = "lblNoDatabase";
			this.lblNoDatabase.Size = new System.Drawing.Size(328, 32);
			this.lblNoDatabase.TabIndex = 2;
			this.lblNoDatabase.Text = "No database has been selected. Choose the database location on the Options tab.";
			this.lblNoDatabase.Visible = false;
			// 
			// lblWaiting
			// 
			this.lblWaiting.BackColor = System.Drawing.Color.Transparent;
			this.lblWaiting.Location = new System.Drawing.Point(8, 28);
			this.lblWaiting.Name = "lblWaiting";
			this.lblWaiting.Size = new System.Drawing.Size(328, 16);
			this.lblWaiting.TabIndex = 3;
			this.lblWaiting.Text = "Loading folders, please wait...";
			this.lblWaiting.Visible = false;
			// 
			// tabAdmin
			// 
			this.tabAdmin.Controls.Add(this.label6);
			this.tabAdmin.Controls.Add(this.cbNewLocation);
			this.tabAdmin.Controls.Add(this.btnCreateDatabase);
			this.tabAdmin.Controls.Add(this.label7);
			this.tabAdmin.Controls.Add(this.btnAdminister);
			this.tabAdmin.Location = new System.Drawing.Point(4, 22);
			this.tabAdmin.Name = "tabAdmin";
			this.tabAdmin.Size = new System.Drawing.Size(346, 246);
			this.tabAdmin.TabIndex = 2;
			this.tabAdmin.Text = "Administration";
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Location = new System.Drawing.Point(8, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(328, 16);
			this.label6.TabIndex = 0;
			this.label6.Text = "Create a new database on:";
			// 
			// cbNewLocation
			// 
			this.cbNewLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNewLocation.Location = new System.Drawing.Point(8, 24);
			this.cbNewLocation.Name = "cbNewLocation";
			this.cbNewLocation.Size = new System.Drawing.Size(328, 21);
			this.cbNewLocation.TabIndex = 1;
			this.cbNewLocation.SelectedIndexChanged += new System.EventHandler(this.cbNewLocation_SelectedIndexChanged);
			// 
			// btnCreateDatabase
			// 
			this.btnCreateDatabase.Enabled = false;
			this.btnCreateDatabase.Location = new System.Drawing.Point(8, 52);
			this.btnCreateDatabase.Name = "btnCreateDatabase";
			this.btnCreateDatabase.Size = new System.Drawing.Size(120, 28);
			this.btnCreateDatabase.TabIndex = 2;
			this.btnCreateDatabase.Text = "Create database";
			this.btnCreateDatabase.Click += new System.EventHandler(this.btnCreateDatabase_Click);
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Location = new System.Drawing.Point(8, 100);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(328, 32);
			this.label7.TabIndex = 3;
			this.label7.Text = "Users, rights and deleted items of the selected database (administrators only):";
			// 
			// btnAdminister
			// 
			this.btnAdminister.Enabled = false;
			this.btnAdminister.Location = new System.Drawing.Point(8, 136);
			this.btnAdminister.Name = "btnAdminister";
			this.btnAdminister.Size = new System.Drawing.Size(120, 28);
			this.btnAdminister.TabIndex = 4;
			this.btnAdminister.Text = "Administer";
			this.btnAdminister.Click += new System.EventHandler(this.btnAdminister_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(184, 288);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(84, 32);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(278, 288);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(84, 32);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// btnHelp
			// 
			this.btnHelp.Location = new System.Drawing.Point(8, 288);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(84, 32);
			this.btnHelp.TabIndex = 3;
			this.btnHelp.Text = "Help";
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "Log files (*.log)|*.log|All files (*.*)|*.*";
			this.saveFileDialog1.OverwritePrompt = false;
			// 
			// ELTETROForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(370, 327);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnHelp);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ELTETROForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fabrikam Outlook Share ";
			this.Load += new System.EventHandler(this.ELTETROForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.upCheckPeriod)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void cbWriteLogFile_CheckedChanged(object sender, System.EventArgs e)
		{
			tbLogFileName.Enabled = cbWriteLogFile.Checked;
			btnBrowseLog.Enabled = cbWriteLogFile.Checked;
			cbLogLevel.Enabled = cbWriteLogFile.Checked;
		}

		/// <summary>
		/// Opens the dialog at the current name; OverwritePrompt is off, so picking an existing log
		/// gives no warning.
		/// </summary>
		private void btnBrowseLog_Click(object sender, System.EventArgs e)
		{
			saveFileDialog1.FileName = tbLogFileName.Text;
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				tbLogFileName.Text = saveFileDialog1.FileName;
			}
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Disabled first, so each enabling runs at most one load, even while LoadFoldersList
			// blocks.
			timer1.Enabled = false;
			LoadFoldersList();
		}

		private void btnAdminister_Click(object sender, System.EventArgs e)
		{
			if (!OLEDBAccess.OpenConnection(tempShareName + "\\OutlookShare\\valdelor.mdb"))
			{
				MessageBox.Show("Unable to open the database on '" + tempShareName + "'.", "Database error");
				return;
			}
			// Rights are read afresh: a database just created has made this user its admin.
			GetRights();
			// Only a user whose Admin right equals any reaches the dialog; everyone else returns
			// without a message.
			if (userRights.Admin != RightsValues.any) return;
			// Administer is told who is using it, so that it does not offer to delete that user.
			int uid = OLEDBAccess.GetSingleInt("SELECT UID FROM Users WHERE User = ?", System.Environment.MachineName + "/" + System.Environment.UserName);
			Administer a = new Administer();
			a.UserID = uid;
			// ShowDialog blocks until the administration window closes.
			a.ShowDialog();
		}

		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			// Passes the button's sender and arguments on to ViewHelp.
			ViewHelp(sender, e);
		}

	}
}
