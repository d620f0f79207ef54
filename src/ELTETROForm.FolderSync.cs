using System;
using System.Collections;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValdeLor
{
	#region GenericCode
	// ************* START GENERIC CODE ***************** //

	public partial class ELTETROForm : System.Windows.Forms.Form
    {
		#region Application-specific Code
					
		#region Local Functions

		#region Outlook Functions

		// Find folder from base folder
		private static Outlook.MAPIFolder FindSubFolder(Outlook.MAPIFolder parentFolder, string FolderName)
		{
			// Outlook collections are 1-based. FolderName must already be upper case, because only
			// the folder's own name is upper-cased before comparing.
			Outlook.Folders MyFolders;

			// A null parent means a search of the top-level stores in the session, so a path's
			// first segment names a store.
			if (parentFolder == null)
			{
				MyFolders = objNS.Folders;				
			}
			else
			{
				MyFolders = parentFolder.Folders;
			}
			
			for (int Index = 1; Index <= MyFolders.Count; ++Index)
			{
				Outlook.MAPIFolder ThisFolder = MyFolders.Item(Index);

				if (ThisFolder.Name.ToUpper() == FolderName)
				{
					return ThisFolder;
				}
			}
			// Also reached when there are no subfolders. The first match wins if names differ only
			// by case.
			return null;
		}

		// Find folder from POP3 account root folder
		private static Outlook.MAPIFolder FindOutlookFolder(string FolderName)
		{
			// The path is split on '|', one level per segment. For example "A|B|C" looks up store
			// A, then B inside it, then C inside B.
			string fullFolder = FolderName;
			Outlook.MAPIFolder currentFolder = null;
	
			// An empty FolderName skips the loop and returns null. A trailing '|' leaves an empty
			// last segment, which matches no folder and gives null.
			while (fullFolder != "")
			{
				string accessFolder = "";
				int index = fullFolder.IndexOf("|");
				if (index > -1)
				{
					accessFolder = fullFolder.Substring(0, index);
					fullFolder = fullFolder.Substring(index + 1);
				}
				else
				{
					accessFolder = fullFolder;
					fullFolder = "";
				}

				// Each lookup starts from the folder found one level up. The first pass has
				// currentFolder null, so it searches the stores.
				currentFolder = FindSubFolder(currentFolder, accessFolder.ToUpper());
				if (currentFolder == null)
				{
					// If any segment is missing, the walk stops and the whole path resolves to
					// null rather than to a partial folder.
					fullFolder = "";
				}
			}
			
			return currentFolder;
		}
			
		#endregion

		#region Synchronisation
		#region Synchronisation Base Function

		// The big synchronisation function - find local folder, check DB, check local items, synchronise each find as they come
		// With so many different types involved, we don't really have a lot of choice
		private static Outlook.MAPIFolder SynchroniseFolder(FolderToShare fts)
		{
			// The folder lookup runs before the abort check, so a user abort is reported even when
			// the path is invalid.
			Outlook.MAPIFolder currentFolder = FindOutlookFolder(fts.FolderName);
			Application.DoEvents();

			// First check the global 1-time switch to see if we've been aborted
			if (IsClosing)
			{
				LogText("Synchronisation aborted by user", ErrorLevel.Critical);
				finalResult = "Aborted by user";
				// Resetting the indices makes the next run start from the first folder and first
				// item, not resume where it stopped.
				LastFolderIndex = 0;
				LastItemIndex = 1;
				return null;
			}
	
			// Check we've actually specified a folder and Outlook can find it
			if (currentFolder == null)
			{
				LogText("Unable to find folder '" + fts.FolderName + "'", ErrorLevel.Critical);
				finalResult = "Terminated with errors";
				LastFolderIndex = 0;
				LastItemIndex = 1;
				return null;
			}

			// Get the most recent event in the local folder
			int lastModEvent = OLEDBAccess.GetSingleInt("SELECT MAX(LastMod) AS LastModEvent FROM Contacts WHERE FolderID = " + fts.DBFolderNumber.ToString());
			int lastCheckedEvent = OLEDBAccess.GetSingleInt("SELECT LastUpdatedEvent FROM Users WHERE UID = " + UserID.ToString());
			DateTime lastCheckedTime = OLEDBAccess.GetSingleDateTime("SELECT LastUpdated FROM Users WHERE UID = " + UserID.ToString());
			LogText("Folder: " + currentFolder.Name + ", lastModEvent = " + lastModEvent.ToString() + ", lastCheckedEvent = " + lastCheckedEvent.ToString() + ", lastCheckedTime = " + lastCheckedTime.ToString("dd/MM/yyyy HH:mm:ss"), 4);

			// Load all db items into local array, for speed of access
			LogText("Loading items from database...", 2);
			ArrayList arrDBItems = new ArrayList();
			bool aOK;
			System.Data.DataSet ds = OLEDBAccess.GetDataSet("SELECT * FROM Contacts WHERE FolderID = " + fts.DBFolderNumber.ToString(), out aOK);
			// A query that reports success but returns no table is treated the same as a failed
			// open. LastItemIndex is left as it was on this path.
			if (aOK && ds.Tables.Count == 0)
			{
				aOK = false;
			}
			if (!aOK)
			{
				LogText("FATAL ERROR: Unable to open database", ErrorLevel.Critical);
				finalResult = "Terminated with errors";
				return null;
			}
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				Application.DoEvents();
				if (IsClosing)
				{
					LogText("Synchronisation aborted by user", ErrorLevel.Critical);
					finalResult = "Aborted by user";
					return null;
				}
				System.Data.DataRow dr = ds.Tables[0].Rows[i];
				DBItemClass singleDBI = new DBItemClass();
				singleDBI.UID = OLEDBAccess.GetInt(dr,"UID");
				singleDBI.Created = OLEDBAccess.GetInt(dr,"Created");
				singleDBI.Deleted = OLEDBAccess.GetInt(dr,"Deleted");
				singleDBI.DeletedBy = OLEDBAccess.GetInt(dr,"DeletedBy");
				singleDBI.LastMod = OLEDBAccess.GetInt(dr,"LastMod");
				singleDBI.LastModBy = OLEDBAccess.GetInt(dr,"LastModBy");
				singleDBI.Owner = OLEDBAccess.GetInt(dr,"Owner");
				singleDBI.Anniversary = OLEDBAccess.GetDateTime(dr,"Anniversary");
				singleDBI.Birthday = OLEDBAccess.GetDateTime(dr,"Birthday");
				singleDBI.Gender = OLEDBAccess.GetInt(dr,"Gender");
				// This runs one query per row to fetch the owner's user name.
				string shortUser = OLEDBAccess.GetSingleString("SELECT User FROM Users WHERE UID = " + singleDBI.Owner);
				// We just want the User bit
				int slashPos = shortUser.IndexOf("/");
				if (slashPos > -1 && slashPos < shortUser.Length - 1)
				{
					shortUser = shortUser.Substring(slashPos + 1);
				}
				singleDBI.ShortUser = shortUser;
				arrDBItems.Add(singleDBI);
			}
			ds.Dispose();
			ds = null;

			// If Contacts type, synchronise contacts
			if (currentFolder.DefaultItemType == Outlook.OlItemType.olContactItem)
			{
				if (!SynchroniseContacts(currentFolder, arrDBItems, lastCheckedTime, lastCheckedEvent, fts))
				{
					return null;
				}
			}
			// If Mail type, synchronise email 
			if (ProVersion)
			{
				if (currentFolder.DefaultItemType == Outlook.OlItemType.olMailItem)
				{
					if (!SynchroniseEmail(currentFolder, arrDBItems, lastCheckedTime, lastCheckedEvent, fts))
					{
						return null;
					}
				}
			}
			// If AppointmentItem type, synchronise Appointments 
			if (ProVersion)
			{
				if (currentFolder.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
				{
					if (!SynchroniseDiary(currentFolder, arrDBItems, lastCheckedTime, lastCheckedEvent, fts))
					{
						return null;
					}
				}
			}
			// If Task type, synchronise Tasks 
			if (ProVersion)
			{
				if (currentFolder.DefaultItemType == Outlook.OlItemType.olTaskItem)
				{
					if (!SynchroniseTasks(currentFolder, arrDBItems, lastCheckedTime, lastCheckedEvent, fts))
					{
						return null;
					}
				}
			}

			return currentFolder;
		}

		#endregion

		#region Task Synchronisation

		// Synchronise all the tasks in this folder
		private static bool SynchroniseTasks(Outlook.MAPIFolder currentFolder, ArrayList arrDBItems, DateTime lastCheckedTime, int lastCheckedEvent, FolderToShare fts)
		{
			LogText("Checking items in folder " + fts.FolderName, 2);
			int folderItemCount = 0;
			try
			{
				folderItemCount = currentFolder.Items.Count;
			}
			catch (Exception e)
			{
				LogText("FATAL ERROR: " + e.Message, ErrorLevel.Critical);
				finalResult = "Terminated with errors";
				return false;
			} 

			Outlook.TaskItem singleTask = null;
			// The loop starts at LastItemIndex so a run that stopped on a bad item can resume
			// there. The value is reset to 1 only after the whole folder completes.
			for (int j = LastItemIndex; j <= folderItemCount; j++)
			{
				Application.DoEvents();
				if (IsClosing)
				{
					LogText("Synchronisation aborted by user", ErrorLevel.Critical);
					finalResult = "Aborted by user";
					return false;
				}

				bool deleteLocal = false;
				try
				{
					singleTask = (Outlook.TaskItem)currentFolder.Items.Item(j);
				} 
				catch (Exception e)
				{
					LogText("FATAL ERROR: " + e.Message + " (index:" + j + ")", ErrorLevel.Critical);
					finalResult = "Terminated with errors";
					// The failing index is kept and quickSync is set so the next run picks up at
					// this item instead of rescanning the folder.
					LastItemIndex = j;
					quickSync = true;
					singleTask = null;
					return false;
				} 

				if (!deleteLocal)
				{
					ContactAction contactAction = ContactAction.NoChange;

					// A CWOSID of 0 means the item was never uploaded. That covers an item with no
					// such property and one deliberately reset to "0".
					int thisCWOSID = FindCWOSID(singleTask.UserProperties);
					DBItemClass dbi = null;
					if (LogLevel > 2)
					{
						LogText("Checking task #" + thisCWOSID + " (" + singleTask.Subject + ")", 3);
					}
					if (thisCWOSID == 0)
					{
						LogText("Task has no ID set - must be new.", 4);
						if (userRights.Create_task == RightsValues.any)
						{
							contactAction = ContactAction.Add_To_DB;
						}
						else
						{
							LogText("User does not have rights to create tasks. NOT uploaded to database.", 4);
						}
					}
					else
					{
						//Find the corresponding record in the database
						bool foundRecord = false;
						int i = 0;
						// This is a linear search of the remaining database rows. Rows are removed
						// once handled, so later searches get shorter.
						while (i < arrDBItems.Count && !foundRecord)
						{
							dbi = (DBItemClass)arrDBItems[i];
							if (dbi.UID == thisCWOSID)
							{
								foundRecord = true;
							}
							else
							{
								i++;
							}
						}
						if (foundRecord)
						{
							//We've found the DB record - 

							LogText("Appointment is in database, last updated event " + dbi.LastMod + " by user " + dbi.LastModBy + ". Owned by " + dbi.Owner, 4);
							LogText("Last updated in Outlook on " + singleTask.LastModificationTime.ToString("dd/MM/yy HH:mm:ss") + ", this user last synchronisation was " + lastCheckedTime.ToString("dd/MM/yy HH:mm:ss"), 4);
							// A deletion made by this same user is undone, because the item still
							// exists locally. Another user's deletion is applied locally.
							if (dbi.Deleted > 0)
							{
								if (dbi.DeletedBy == UserID)
								{
									contactAction = ContactAction.Reinstate;
								}
								else
								{
									contactAction = ContactAction.Delete_Local;
								}
							}
							else
							{
								bool canWrite = false;
								bool canRead = false;

								// Was it updated from Outlook?
								DateTime taskUpdated = singleTask.LastModificationTime;
								// A one-second margin stops an item saved during the previous sync
								// from counting as a fresh local edit. For example, with the last
								// sync at 10:00:00, a save at 10:00:01 is ignored and one at
								// 10:00:02 counts.
								if (taskUpdated > lastCheckedTime.AddSeconds(1))
								{
									canWrite = true;
								}

								// Was it updated from another user?
								if (dbi.LastMod > lastCheckedEvent)
								{
									canRead = true;
								}

								// If rights of this user to modify are down, then revert to original version of db
								if (canWrite)
								{
									if (userRights.Modify_task == RightsValues.none)
									{
										canWrite = false;
									}
									if (userRights.Modify_task == RightsValues.owner_only && dbi.Owner != UserID)
									{
										canWrite = false;
									}
									if (!canWrite)
									{
										LogText("User does not have rights to update this task. Reverting to database version.", 4);
										// Without modify rights, a local edit is overwritten from
										// the database rather than merely skipped.
										canRead = true;
									}
								}
 								
								// When both sides changed, the database version wins, so another
								// user's change overwrites this user's local edit.
								if (canRead)
								{
									contactAction = ContactAction.Modify_Local;
								}
								else if (canWrite)
								{
									contactAction = ContactAction.Modify_DB;
								}
							}
						}
						else
						{
							LogText("Task has an ID that is not on the database.", 4);
							// dbi is left on the last row searched, which belongs to another item.
							dbi = null;
							// The stale ID is cleared before uploading so the item gets a fresh
							// database record and ID.
							AddProps(singleTask.UserProperties, "CWOSID", "0");
							if (userRights.Create_task == RightsValues.any)
							{
								contactAction = ContactAction.Add_To_DB;
							}
							else
							{
								LogText("User does not have rights to create tasks. NOT uploaded to database.", 4);
							}
						}
					}
	
					switch (contactAction)
					{
						case ContactAction.Add_To_DB:				// Add to database
							thisCWOSID = CopyTaskToDatabase(singleTask, fts.DBFolderNumber);
							LogText("Task #" + thisCWOSID + " (" + singleTask.Subject + ") added to database.", 2);
							break;
						case ContactAction.Delete_DB:				// Delete directly from database
							LogText("Task #" + thisCWOSID + " (unknown) deleted from database.", 2);
							SetDeleted(thisCWOSID, thisEvent, UserID);
							// Every handled row is removed from arrDBItems, so anything left after
							// the loop exists only in the database.
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Delete_Local:				// Delete directly from folder
							LogText("Task #" + thisCWOSID + " (" + singleTask.Subject + ") deleted from local user.", 2);
							singleTask.Delete();
							singleTask = null;
							arrDBItems.Remove(dbi);
							// The local item is removed and later items shift down by one, so the
							// same index is read again and the upper bound shrinks.
							j--;
							folderItemCount--;
							break;
						case ContactAction.Modify_DB:				// Changes this user made in folder to database
							LogText("Task #" + thisCWOSID + " (" + singleTask.Subject + " ) updated to database.", 2);
							ModifyDatabaseTask(singleTask, thisCWOSID);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Modify_Local:				// Changes someone else made in database to folder
							LogText("Task #" + thisCWOSID + " (" + singleTask.Subject + ", 2) updated from database.", 2);
							CopyTaskFromDatabase(dbi, currentFolder, singleTask);
							arrDBItems.Remove(dbi);
							// CopyTaskFromDatabase deletes the old item and moves a re-created one
							// into the folder. Stepping back covers the removal, and the lowered
							// count keeps the added copy out of this pass.
							j--;
							folderItemCount--;
							break;
						case ContactAction.NoChange:				// No changes
							LogText("Task #" + thisCWOSID + " (" + singleTask.Subject + ") unmodified.", 3);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Reinstate:				// Undo deletion
							LogText("Task #" + thisCWOSID + " reinstated.", 3);
							ModifyDatabaseTask(singleTask, thisCWOSID);
							// Setting Created to the current event makes other users treat the
							// item as new, so they pull it back rather than delete it.
							OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = 0, DeletedBy = 0, Created = " + thisEvent + " WHERE UID = " + dbi.UID);
							arrDBItems.Remove(dbi);
							break;
						default:
							break;
					}
	
					// Tasks are forcibly closed, otherwise the same item can get synchronised twice in the same operation
					try
					{
						if (singleTask != null)
						{
							singleTask.Close(Outlook.OlInspectorClose.olDiscard);
						}
					}
					catch (Exception)
					{
					}
					// Forces release of COM references to Outlook items held by the runtime.
					GC.Collect();
				}
			}
				
			// Any remaining items in the DB are either deleted on 1 system, or waiting to be added to this one
			for (int i = 0; i < arrDBItems.Count; i++)
			{
				DBItemClass dbi = (DBItemClass)arrDBItems[i];
				LogText("Task #" + dbi.UID + " in database, but not on user's computer.", 4);
				if (dbi.Deleted == 0)
				{
					bool deleteDB = true;
					// A row created or reinstated after this user's last sync has never reached
					// this computer, so it is pulled down rather than treated as a local deletion.
					if (dbi.Created > lastCheckedEvent)
					{
						deleteDB = false;			// Don't delete items in database that have been changed since this user last checked the database
					}
					// Without delete rights, a local deletion is undone by copying the item back
					// from the database.
					if (deleteDB)
					{
						if (userRights.Delete_task == RightsValues.none)
						{
							deleteDB = false;
						}
						if (userRights.Delete_task == RightsValues.owner_only && dbi.Owner != UserID)
						{
							deleteDB = false;
						}
						if (!deleteDB)
						{
							LogText("User does not have rights to delete this task. Reinstating from database", 4);
						}
					}
					if (deleteDB)
					{
						LogText("Task #" + dbi.UID + " deleted from database.", 2);
						SetDeleted(dbi.UID, thisEvent, UserID);
					}
					else
					{
						LogText("Task #" + dbi.UID + " added from database.", 2);
						CopyTaskFromDatabase(dbi, currentFolder, null);
					}
				}
				else
				{
					LogText("Task has already been deleted on database",4);
				}
			}
			// Reset so the next folder, or the next run, starts from its first item.
			LastItemIndex = 1;

			return true;
		}

		// Copy task from user's computer to database
		private static int CopyTaskToDatabase(Outlook.TaskItem task, int FolderNum)
		{
			string dbFields = "";
			string dbValues = "";

			// Every item type is stored in the Contacts table and told apart by FolderID. The
			// creating user becomes the Owner, and LastMod and Created are both the current event.
			dbFields += "LastMod, LastModBy, FolderID, Owner, Created";
			dbValues += thisEvent + ", " + UserID + ", " + FolderNum + ", " + UserID + ", " + thisEvent;

			// Create the record content
			if (dbFields != "")
			{
				OLEDBAccess.ExecuteQuery("INSERT INTO Contacts (" + dbFields + ") VALUES ( " + dbValues + ")");
			}

			// Get the UID this insert was given on our connection, and store it on the item
			int ID = OLEDBAccess.GetSingleInt("SELECT @@IDENTITY");
			// The ID is stored on the item before Save, so the shared file carries the CWOSID
			// property that other users read.
			SetProperties(task.UserProperties, task.LastModificationTime, ID);

			// Write this resource to a file for other users to read
			task.Save();
			WriteTask(task, ID);
			return ID;
		}

		// Write actual file containing Outlook task item for other local users to read
		private static void WriteTask(Outlook.TaskItem task, int ID)
		{
			RWDetails = "";
			// Stored as an Outlook MSG file named after the database ID, for example ID 42 becomes
			// ShareName\OutlookShare\42.dat, whatever the item type.
			task.SaveAs(ShareName + "\\OutlookShare\\" + ID + ".dat", Outlook.OlSaveAsType.olMSG);
		}

		// Modify task in database to match user's version
		private static void ModifyDatabaseTask(Outlook.TaskItem task, int ID)
		{
			// Only the change stamp is written to the database; the item content travels in the
			// shared file rewritten below.
			OLEDBAccess.ExecuteQuery("UPDATE Contacts SET " +
				"LastMod = " + thisEvent + ", " +
				"LastModBy = " + UserID + " " +
				"WHERE UID = " + ID);
			SetProperties(task.UserProperties, task.LastModificationTime, ID);

			WriteTask(task, ID);
		}

		// Complete synchronisation operation opposite way, while synchronising two folders - copy from database file back to 
		// user's version
		private static void CopyTaskFromDatabase(DBItemClass dbi, Outlook.MAPIFolder folder, Outlook.TaskItem task)
		{
			// If task is non-null, ReadTask deletes it first, so it must not be used after this
			// call.
			Outlook.TaskItem createdTask = ReadTask(task, dbi.UID, folder);			// Open file as task item

			// Reading and reassigning Body forces the content to load from the file before the
			// save.
			string body = createdTask.Body;
			createdTask.Body = body;	// An odd but vital step because body doesn't seem to be retrieved until accessed
			createdTask.Save();	// Needs both this and the 'Move' body to work for some reason

			// Move to appropriate folder
			try
			{
				// A failed move is only logged and the sync carries on.
				createdTask.Move(folder);
			}
			catch (Exception e)
			{
				LogText("Unable to create task - " + e.Message, ErrorLevel.Critical);
			}
			try
			{
				createdTask.Close(Outlook.OlInspectorClose.olDiscard);
			}
			catch (Exception)
			{
			}
		}

		// Read item from file into given task item
		private static Outlook.TaskItem ReadTask(Outlook.TaskItem task, int ID, Outlook.MAPIFolder folder)
		{
			// The existing local copy is deleted before the replacement is created. Failures are
			// ignored so a missing or locked item does not stop the replacement.
			if (task != null)
			{
				try
				{
					task.Delete();
					task.Close(Outlook.OlInspectorClose.olDiscard);
				}
				catch (Exception)
				{
				}
			}

			// Instead of opening normal task item, open as 'msg' file
			return (Outlook.TaskItem)objOutlook.CreateItemFromTemplate(ShareName + "\\OutlookShare\\" + ID + ".dat", folder);
		}

		#endregion
		#region Appointment Synchronisation

		// Synchronise all appointments in this folder
		private static bool SynchroniseDiary(Outlook.MAPIFolder currentFolder, ArrayList arrDBItems, DateTime lastCheckedTime, int lastCheckedEvent, FolderToShare fts)
		{
				LogText("Checking items in this folder...", 2);
				int folderItemCount = 0;
				try
				{
					folderItemCount = currentFolder.Items.Count;
				}
				catch (Exception e)
				{
					LogText("FATAL ERROR: " + e.Message, ErrorLevel.Critical);
					finalResult = "Terminated with errors";
					return false;
				} 

				Outlook.AppointmentItem appoint = null;
				// The same resume and reset rules for LastItemIndex as in task synchronisation
				// apply here.
				for (int j = LastItemIndex; j <= folderItemCount; j++)
				{
					Application.DoEvents();
					if (IsClosing)
					{
						LogText("Synchronisation aborted by user", ErrorLevel.Critical);
						finalResult = "Aborted by user";
						return false;
					}

					bool deleteLocal = false;
					try
					{
						appoint = (Outlook.AppointmentItem)currentFolder.Items.Item(j);
					} 
					catch (Exception e)
					{
						LogText("FATAL ERROR: " + e.Message + " (index:" + j + ")", ErrorLevel.Critical);
						finalResult = "Terminated with errors";
						// The failing index is kept and quickSync is set so the next run resumes
						// at this item.
						LastItemIndex = j;
						quickSync = true;
						appoint = null;
						return false;
					} 

					if (!deleteLocal)
					{
						ContactAction contactAction = ContactAction.NoChange;

						int thisCWOSID = FindCWOSID(appoint.UserProperties);
						DBItemClass dbi = null;
						LogText("Checking appointment #" + thisCWOSID + " (" + appoint.Subject + ")", 3);
						if (thisCWOSID == 0)
						{
							LogText("Appointment has no ID set - must be new.", 4);
							if (userRights.Create_diary == RightsValues.any)
							{
								contactAction = ContactAction.Add_To_DB;
							}
							else
							{
								LogText("User does not have rights to create appointments. NOT uploaded to database.", 4);
							}
						}
						else
						{
							//Find the corresponding record in the database
							bool foundRecord = false;
							int i = 0;
							while (i < arrDBItems.Count && !foundRecord)
							{
								dbi = (DBItemClass)arrDBItems[i];
								if (dbi.UID == thisCWOSID)
								{
									foundRecord = true;
								}
								else
								{
									i++;
								}
							}
							if (foundRecord)
							{
								//We've found the DB record - 

								LogText("Appointment is in database, last updated event " + dbi.LastMod + " by user " + dbi.LastModBy + ". Owned by " + dbi.Owner, 4);
								LogText("Last updated in Outlook on " + appoint.LastModificationTime.ToString("dd/MM/yy HH:mm:ss") + ", this user last synchronisation was " + lastCheckedTime.ToString("dd/MM/yy HH:mm:ss"), 4);
								// Deletions by this user are reinstated and deletions by others
								// are applied locally, as for tasks.
								if (dbi.Deleted > 0)
								{
									if (dbi.DeletedBy == UserID)
									{
										contactAction = ContactAction.Reinstate;
									}
									else
									{
										contactAction = ContactAction.Delete_Local;
									}
								}
								else
								{
									bool canWrite = false;
									bool canRead = false;

									// Was it updated from Outlook?
									DateTime appointUpdated = appoint.LastModificationTime;
									// A one-second margin stops the previous sync's own saves from
									// counting as local edits.
									if (appointUpdated > lastCheckedTime.AddSeconds(1))
									{
										canWrite = true;
									}

									// Was it updated from another user?
									if (dbi.LastMod > lastCheckedEvent)
									{
										canRead = true;
									}

									// If rights of this user to modify are down, then revert to original version of db
									if (canWrite)
									{
										if (userRights.Modify_diary == RightsValues.none)
										{
											canWrite = false;
										}
										if (userRights.Modify_diary == RightsValues.owner_only && dbi.Owner != UserID)
										{
											canWrite = false;
										}
										if (!canWrite)
										{
											LogText("User does not have rights to update this appointment. Reverting to database version.", 4);
											canRead = true;
										}
									}
 								
									// The database version wins when both sides changed or when
									// the user lacks modify rights.
									if (canRead)
									{
										contactAction = ContactAction.Modify_Local;
									}
									else if (canWrite)
									{
										contactAction = ContactAction.Modify_DB;
									}
								}
							}
							else
							{
								LogText("Appointment has an ID that is not on the database.", 4);
								// dbi is left on the last row searched, which belongs to another item.
								dbi = null;
								// The stale ID is cleared before uploading so the appointment gets
								// a new record.
								AddProps(appoint.UserProperties, "CWOSID", "0");
								if (userRights.Create_diary == RightsValues.any)
								{
									contactAction = ContactAction.Add_To_DB;
								}
								else
								{
									LogText("User does not have rights to create appointments. NOT uploaded to database.", 4);
								}
							}
						}
	
						switch (contactAction)
						{
							case ContactAction.Add_To_DB:				// Add to database
								thisCWOSID = CopyAppointmentToDatabase(appoint, fts.DBFolderNumber);
								LogText("Appointment #" + thisCWOSID + " (" + appoint.Subject + ") added to database.", 2);
								break;
							case ContactAction.Delete_DB:				// Delete directly from database
								LogText("Appointment #" + thisCWOSID + " (unknown) deleted from database.", 2);
								SetDeleted(thisCWOSID, thisEvent, UserID);
								arrDBItems.Remove(dbi);
								break;
							case ContactAction.Delete_Local:				// Delete directly from folder
								LogText("Appointment #" + thisCWOSID + " (" + appoint.Subject + ") deleted from local user.", 2);
								appoint.Delete();
								appoint = null;
								arrDBItems.Remove(dbi);
								// This compensates for the shifted indices after a local delete.
								j--;
								folderItemCount--;
								break;
							case ContactAction.Modify_DB:				// Changes this user made in folder to database
								LogText("Appointment #" + thisCWOSID + " (" + appoint.Subject + ") updated to database.", 2);
								ModifyDatabaseAppointment(appoint, thisCWOSID);
								arrDBItems.Remove(dbi);
								break;
							case ContactAction.Modify_Local:				// Changes someone else made in database to folder
								LogText("Appointment #" + thisCWOSID + " (" + appoint.Subject + ") updated from database.", 2);
								CopyAppointmentFromDatabase(dbi, currentFolder, appoint);
								arrDBItems.Remove(dbi);
								// The old item is deleted and a re-created copy is moved in, so
								// the index steps back and the copy is not revisited.
								j--;
								folderItemCount--;
								break;
							case ContactAction.NoChange:				// No changes
								LogText("Appointment #" + thisCWOSID + " (" + appoint.Subject + ") unmodified.", 2);
								arrDBItems.Remove(dbi);
								break;
							case ContactAction.Reinstate:				// Undo deletion
								LogText("Appointment #" + thisCWOSID + " reinstated.", 3);
								ModifyDatabaseAppointment(appoint, thisCWOSID);
								// A fresh Created event makes other users pull the reinstated
								// appointment instead of deleting it.
								OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = 0, DeletedBy = 0, Created = " + thisEvent + " WHERE UID = " + dbi.UID);
								arrDBItems.Remove(dbi);
								break;
							default:
								break;
						}
	
						// Appointments are forcibly closed, otherwise the same item can get synchronised twice in
						// the same operation
						try
						{
							if (appoint != null)
							{
								appoint.Close(Outlook.OlInspectorClose.olDiscard);
							}
						}
						catch (Exception)
						{
						}
						GC.Collect();
					}
				}
				
				// Any remaining items in the DB are either deleted on 1 system, or waiting to be added to this one
				for (int i = 0; i < arrDBItems.Count; i++)
				{
					DBItemClass dbi = (DBItemClass)arrDBItems[i];
					LogText("Appointment #" + dbi.UID + " in database, but not on user's computer.", 4);
					if (dbi.Deleted == 0)
					{
						bool deleteDB = true;
						// Rows created or reinstated since this user's last sync are pulled in
						// rather than deleted.
						if (dbi.Created > lastCheckedEvent)
						{
							deleteDB = false;			// Don't delete items in database that have been changed since this user last checked the database
						}
						if (deleteDB)
						{
							if (userRights.Delete_diary == RightsValues.none)
							{
								deleteDB = false;
							}
							if (userRights.Delete_diary == RightsValues.owner_only && dbi.Owner != UserID)
							{
								deleteDB = false;
							}
							if (!deleteDB)
							{
								LogText("User does not have rights to delete this appointment. Reinstating from database", 4);
							}
						}
						if (deleteDB)
						{
							LogText("Appointment #" + dbi.UID + " deleted from database.", 2);
							SetDeleted(dbi.UID, thisEvent, UserID);
						}
						else
						{
							LogText("Appointment #" + dbi.UID + " added from database.", 2);
							CopyAppointmentFromDatabase(dbi, currentFolder, null);
						}
					}
					else
					{
						LogText("Appointment has already been deleted on database",4);
					}
				}
				LastItemIndex = 1;
			return true;
		}

		// Copy appointment from user's computer to database
		private static int CopyAppointmentToDatabase(Outlook.AppointmentItem appoint, int FolderNum)
		{
			string dbFields = "";
			string dbValues = "";

			// Appointments share the Contacts table, told apart by FolderID.
			dbFields += "LastMod, LastModBy, FolderID, Owner, Created";
			dbValues += thisEvent + ", " + UserID + ", " + FolderNum + ", " + UserID + ", " + thisEvent;

			// Create the record content
			if (dbFields != "")
			{
				OLEDBAccess.ExecuteQuery("INSERT INTO Contacts (" + dbFields + ") VALUES ( " + dbValues + ")");
			}

			// Get the UID this insert was given on our connection, and store it on the item
			int ID = OLEDBAccess.GetSingleInt("SELECT @@IDENTITY");
			SetProperties(appoint.UserProperties, appoint.LastModificationTime, ID);

			// Write this resource to a file for other users to read
			appoint.Save();
			WriteAppointment(appoint, ID);
			return ID;
		}

		// Write actual file containing Outlook appointment item for other local users to read
		private static void WriteAppointment(Outlook.AppointmentItem appoint, int ID)
		{
			RWDetails = "";
			appoint.SaveAs(ShareName + "\\OutlookShare\\" + ID + ".dat", Outlook.OlSaveAsType.olMSG);
		}

		// Modify appointment in database to match user's version
		private static void ModifyDatabaseAppointment(Outlook.AppointmentItem appoint, int ID)
		{
			OLEDBAccess.ExecuteQuery("UPDATE Contacts SET " +
				"LastMod = " + thisEvent + ", " +
				"LastModBy = " + UserID + " " +
				"WHERE UID = " + ID);
			SetProperties(appoint.UserProperties, appoint.LastModificationTime, ID);

			WriteAppointment(appoint, ID);
		}

		// Complete synchronisation operation opposite way, while synchronising two folders - copy from database file back to 
		// user's version
		private static void CopyAppointmentFromDatabase(DBItemClass dbi, Outlook.MAPIFolder folder, Outlook.AppointmentItem appoint)
		{
			// ReadAppointment deletes the passed item, so appoint must not be used afterwards.
			Outlook.AppointmentItem createdAppoint = ReadAppointment(appoint, dbi.UID, folder);			// Open file as appointment item

			string body = createdAppoint.Body;
			createdAppoint.Body = body;	// An odd but vital step because body doesn't seem to be retrieved until accessed
			createdAppoint.Save();	// Needs both this and the 'Move' body to work for some reason

			// Move to appropriate folder
			try
			{
				createdAppoint.Move(folder);
			}
			catch (Exception e)
			{
				LogText("Unable to create appointment - " + e.Message, ErrorLevel.Critical);
			}
			try
			{
				createdAppoint.Close(Outlook.OlInspectorClose.olDiscard);
			}
			catch (Exception)
			{
			}
		}

		// Read item from file into given appointment item
		private static Outlook.AppointmentItem ReadAppointment(Outlook.AppointmentItem appoint, int ID, Outlook.MAPIFolder folder)
		{
			// The local copy is removed before the file copy is created, and errors are ignored.
			if (appoint != null)
			{
				try
				{
					appoint.Delete();
					appoint.Close(Outlook.OlInspectorClose.olDiscard);
				}
				catch (Exception)
				{
				}
			}

			// Instead of opening normal appointment item, open as 'msg' file
			return (Outlook.AppointmentItem)objOutlook.CreateItemFromTemplate(ShareName + "\\OutlookShare\\" + ID + ".dat", folder);
		}

		#endregion
		#endregion
		#endregion
		#endregion
	}

	// ************* END GENERIC CODE ***************** //
	#endregion
}
