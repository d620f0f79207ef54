using System;
using System.Runtime.InteropServices;

namespace ValdeLor
{
	/// <summary>
	/// One digit of a Rights string: 0 none, 1 any, 2 only the user's own items.
	/// </summary>
	public enum RightsValues
	{
		none = 0,
		any = 1,
		owner_only = 2
	}

	/// <summary>
	/// A user's rights, filled by GetRights from the Rights string by position 0..12.
	/// </summary>
	public class UserRights
	{
		public RightsValues Admin;
		public RightsValues Create_contact;
		public RightsValues Modify_contact;
		public RightsValues Delete_contact;
		public RightsValues Create_subfolder;
		public RightsValues Create_email;
		public RightsValues Delete_email;
		public RightsValues Create_diary;
		public RightsValues Modify_diary;
		public RightsValues Delete_diary;
		public RightsValues Create_task;
		public RightsValues Modify_task;
		public RightsValues Delete_task;
	}

	public enum SyncMode
	{
		Full,
		Read,
		Write
	}

	public class FolderToShare
	{
		// Outlook path joined with '|', for example "Personal Folders|Contacts".
		public string FolderName;
		public int DBFolderNumber;
		public SyncMode syncMode;
	}

	public class DBItemClass
	{
		public int UID;
		public int Created;
		public int Deleted;
		public int DeletedBy;
		public int LastMod;
		public int LastModBy;
		public int Owner;
		public int Gender;
		public DateTime Anniversary;
		public DateTime Birthday;
		public string ShortUser;
	}

	public enum ContactAction
	{
		NoChange,
		Add_To_DB,
		Delete_DB,
		Delete_Local,
		Modify_DB,
		Modify_Local,
		Merge_DB_Priority,
		Merge_Local_Priority,
		Reinstate
	}

	/// <summary>
	/// Log levels as LogText takes them; 0 is the error level.
	/// </summary>
	public class ErrorLevel
	{
		public const int Critical = 0;
	}

	public class ContactEntry
	{
		public int ID;
	}

	public class DBUpdate
	{
		public int UID;
		public string Value;
	}

	/// <summary>
	/// The Windows NETRESOURCE structure, filled by WNetEnumResource.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class NetResource
	{
		public int dwScope;
		public int dwType;
		public int dwDisplayType;
		public int dwUsage;
		public string lpLocalName;
		public string lpRemoteName;
		public string lpComment;
		public string lpProvider;
	}
}
