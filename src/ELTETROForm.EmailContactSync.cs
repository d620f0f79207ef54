using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValdeLor
{
	public partial class ELTETROForm : System.Windows.Forms.Form
	{
		private static bool SynchroniseEmail(Outlook.MAPIFolder currentFolder,
			ArrayList arrDBItems, DateTime lastCheckedTime, int lastCheckedEvent,
			FolderToShare fts)
		{
			// Returns false on any fatal error or user abort, and sets finalResult for the caller.
			// It returns true only after both passes have finished.
			LogText("Checking items in folder " + fts.FolderName, 1);
			int NumberOfItems = 0;
			try
			{
				// If the item count cannot be read, the folder is not processed at all.
				NumberOfItems = currentFolder.Items.Count;
			}
			catch (Exception Excep)
			{
				LogText("FATAL ERROR: " + Excep.Message, ErrorLevel.Critical);
				finalResult = "Terminated with errors";
				return false;
			}

			Outlook.MailItem itemEmail = null;

			// Step 1
			// ------------------
			// Started
			// ------------------
			for (int i = LastItemIndex; i <= NumberOfItems; i++)
			{
				// Lets the form process clicks during a long pass so IsClosing can be set by the
				// user.
				Application.DoEvents();
				if (IsClosing)
				{
					LogText("Synchronisation aborted by user", ErrorLevel.Critical);
					finalResult = "Aborted by user";
					return false;
				}

				bool DeletedItem = false;

				// added deleted item catch 27/5/04
				try
				{
					itemEmail = (Outlook.MailItem)currentFolder.Items.Item(i);
				}
				catch (System.Exception Excep)
				{
					LogText("FATAL ERROR: " + Excep.Message + " (index:" + i + ")", ErrorLevel.Critical);
					finalResult = "Terminated with errors";
					// Remembers the failing index and requests a quick sync so the next run
					// restarts from this item, not from the first.
					LastItemIndex = i;
					quickSync = true;
					itemEmail = null;
					return false;
				}
				// only create item if was not delected.
				if (!DeletedItem)
				{
					// perform what action?
					// assume none
					ContactAction ca = ContactAction.NoChange;

					// An ID of 0 means the item carries no database ID and has never been
					// uploaded.
					int ThisID = FindCWOSID(itemEmail.UserProperties);
					DBItemClass dbi = null;
					LogText("Checking email #" + ThisID + " (" + itemEmail.Subject + ")", 3);

					if (ThisID == 0)			// contact is new on client, not on database
					{
						// In Read mode a new local email is left alone, so ca stays NoChange.
						if (fts.syncMode != SyncMode.Read)
						{
							// I've Missed a few
							LogText("Email has no ID set - must be new.", 4);
							if (userRights.Create_email == RightsValues.any)
							{
								ca = ContactAction.Add_To_DB;
							}
							else
							{
								LogText("User does not have rights to create emails. NOT uploaded to database.", 4);
							}
						}

					}
					else						// it's in the database, what's changed?
					{

						// step 1
						// then find ID in database...
						// if got to here, contact already has an OutlookShared ID
						int j = 0;
						// A linear search of arrDBItems. If nothing matches, the search leaves dbi
						// on the last element, so the not-found branch below clears it.
						bool found = false;

						// look through current emails
						while ((j < arrDBItems.Count) && (!found))
						{
							dbi = (DBItemClass)arrDBItems[j];
							if (dbi.UID == ThisID)
							{
								found = true;
							}
							else
							{
								j++;
							}
                        }
						if (found)		// it's in the database too
						{
							// planning on deleting this off the Personal Item List
							// just happens in the next step, is why it's one step in my list!
							LogText("Email is in database, last updated event " + dbi.LastMod + " by user " + dbi.LastModBy + ". Owned by " + dbi.Owner, 4);
							LogText("Last updated in Outlook on " + itemEmail.LastModificationTime.ToString("dd/MM/yy HH:mm:ss") +
								", this user last synchronisation was " + lastCheckedTime.ToString("dd/MM/yy HH:mm:ss"), 4);
							// Deleted holds the event number of the deletion, so any value above 0
							// marks the row as deleted.
							if (dbi.Deleted > 0)
							{
								// Deleted on Exchange
								if (dbi.DeletedBy == UserID && fts.syncMode != SyncMode.Read)
								{
									//reenable on exchange again
									ca = ContactAction.Reinstate;
								}
								else
								{
									ca = ContactAction.Delete_Local;
								}
							}
							else
							{
								// if email is new on Personal Items (Note this MUST follow
								// the previous case block as newly added emails have ID and are
								// already on Exchange - might change this later)
								bool MergeLocal = false;

								// LastMod and lastCheckedEvent are event counters. For example,
								// LastMod 42 with a last checked event of 40 means the row changed
								// after this user's last sync. For emails, local edits are never
								// pushed, so only the database side is checked.
								if (dbi.LastMod > lastCheckedEvent)
								{
									// At least one bit on Exchange is newer than What was in
									// Personal Items when last checked
									MergeLocal = true;
								}
								if (MergeLocal)
								{
									ca = ContactAction.Modify_Local;
								}
							}

						}
						else					// not in the database
						{
							// something has happened. eg database has been restored...
							LogText("Email has an ID that is not on the database.", 4);
							// dbi is left on the last row searched, which belongs to another item.
							dbi = null;
							// Clears the stale ID before re-adding, so that later passes do not
							// look up a UID the database no longer has.
							AddProps(itemEmail.UserProperties, "CWOSID", "0");
							if (userRights.Create_email == RightsValues.any)
							{
								ca = ContactAction.Add_To_DB;
							}
							else
							{
								LogText("User does not have rights to create emails. NOT uploaded to database.", 4);
							}
						}

					}



					// Step 3
					// ------------------
					// Synchronise from database, Optional
					// ------------------
					// User Override Command or Tick System?
					// Synchronise:
					// [-IF-] email on DATABASE has been modified
					//
					// Change: ID > Contacts with THIS DATABASE ID
					// with data from database.
					//
					// [-ELSE IF-] email on database has been deleted
					// and email contains valid ID.
					// DELETE: ID > Delete Contacts with ID & modified short ID
					//
					// [-ELSE-] email contact is new.
					// ADD: Add email data to database
					//
					// MARK: Mark email personal Directory with
					// new ID & ShortID
					// Use exchange addHitCount is not logged as checked
					switch (ca)
					{
						// Add_To_DB does not remove anything from arrDBItems because no database
						// row was matched.
						case ContactAction.Add_To_DB:
							if (fts.syncMode != SyncMode.Read)
							{
								ThisID = CopyEmailToDatabase(itemEmail, fts.DBFolderNumber);
								LogText("Email #" + ThisID + " (" + itemEmail.Subject + ") added to database.", 2);
							}
							break;
						case ContactAction.Delete_DB:
							if (fts.syncMode != SyncMode.Read)
							{
								LogText("Email #" + ThisID + " (" + itemEmail.Subject + ") deleted from database.", 2);
								SetDeleted(ThisID, thisEvent, UserID);
							}
							// Every matched row is removed from arrDBItems. Whatever remains after
							// the loop is a database item with no local counterpart, which Step
							// 3.5 then handles.
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Delete_Local:
							if (fts.syncMode != SyncMode.Write)
							{
								LogText("Email #" + ThisID + " (" + itemEmail.Subject + ") deleted from local user.", 2);
								// Removing an item shifts the later items down by one index.
								// Stepping i and NumberOfItems back keeps the next item from being
								// skipped and stops the loop running past the new end.
								itemEmail.Delete();
								// Setting this to null keeps the Close call below away from the
								// deleted item.
								itemEmail = null;
								// deleting a contact in the folder tends to
								// mean that the contacts that are left move 
								// down an index - to compensate we decrement the 
								// counter.
								i--;
								NumberOfItems--;
							}
							// The row is removed from the list even in Write mode, where the local
							// item is kept, so Step 3.5 never revisits it.
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Modify_DB:
							if (fts.syncMode != SyncMode.Read)
							{
								LogText("Email #" + ThisID + " (" + itemEmail.Subject + ") updated to database.", 2);
								ModifyDatabaseEmail(itemEmail, ThisID);
							}
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Modify_Local:
							if (fts.syncMode != SyncMode.Write)
							{
								LogText("Email #" + ThisID + " (" + itemEmail.Subject + ") updated from database.", 2);
								CopyEmailFromDatabase(dbi, currentFolder, itemEmail);
								i--;
								NumberOfItems--;
							}
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.NoChange:
							LogText("Email #" + ThisID + " (" + itemEmail.Subject + ") unmodified.", 3);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Reinstate:
							LogText("Email #" + ThisID + " reinstated.", 3);
							ModifyDatabaseEmail(itemEmail, ThisID);
							// Reinstating clears the deletion marker and stamps Created with the
							// current event. Step 3.5 on other machines then treats the row as
							// newly created and adds it instead of deleting it.
							OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = 0, DeletedBy = 0, Created = " + thisEvent + " WHERE UID = " + dbi.UID);
							arrDBItems.Remove(dbi);
							break;
					}
					try
					{
						if (itemEmail != null)
						{
							// Discarding on close drops any unsaved inspector changes. Any failure
							// here is ignored because the item may already be gone.
							itemEmail.Close(Outlook.OlInspectorClose.olDiscard);
						}
					}
					catch (System.Exception)
					{
						// email probably deleted.
					}
					// Forces a collection on every item, so the runtime wrappers around the
					// Outlook items released in this pass are collected as the loop goes rather
					// than piling up.
					GC.Collect();
				}
			}

			// Step 3.5
			// We now have a list of items that are on the database but not on
			// the user's computer. Either delete them off the database or add the relevent
			// ones to the user's computer.
			for (int i=0; i< arrDBItems.Count; i++)
			{
				DBItemClass dbi = (DBItemClass)arrDBItems[i];
				LogText("Email #" + dbi.UID + " in database, but not on user's computer.", 4);
                // Rows already marked deleted need no action here.
                if (dbi.Deleted == 0)
                {
                    bool DeleteFromDB = true;
                    // first check to see if it's deleted from our computer or someone elses
                    if (dbi.Created > lastCheckedEvent)
                    {
                        // created since our last sync - add it rather than delete it.
                        DeleteFromDB = false;
                    }
                    // Read mode never writes deletions to the database.
                    if (fts.syncMode == SyncMode.Read)
                    {
                        DeleteFromDB = false;
                    }
                    // In Write mode only the owner's rows may be deleted. A row owned by someone
                    // else is neither deleted nor copied down, because the copy branch below is
                    // skipped in Write mode.
                    if (fts.syncMode == SyncMode.Write && dbi.Owner != UserID)
                    {
                        DeleteFromDB = false;
                    }

                    if (DeleteFromDB)
                    {
                        // check to see if we have rights to delete it from DB.
                        // create rights aren't important for deleting
                        if (userRights.Delete_email == RightsValues.none)
                        {
                            DeleteFromDB = false;
                        }
                        if (userRights.Delete_email == RightsValues.owner_only)
                        {
                            if (dbi.Owner != UserID)
                            {
                                DeleteFromDB = false;
                            }
                        }
                        if (!DeleteFromDB)
                        {
                            LogText("User does not have rights to delete this email. Reinstating from database", 4);
                        }
                    }

                    if (DeleteFromDB)
                    {
                        LogText("Email #" + dbi.UID + " deleted from database.", 2);
                        SetDeleted(dbi.UID, thisEvent, UserID);
                    }
                    else if (fts.syncMode != SyncMode.Write)
                    {
                        LogText("Email #" + dbi.UID + " added from database.", 2);
                        CopyEmailFromDatabase(dbi, currentFolder, null);
                    }
                }
                else
				{
					LogText("Email has already been deleted on database.", 4);
				}
			}
			// Reset after a complete pass so the next folder or run starts from the first item.
			LastItemIndex = 1;

			// finally close the last email item

			try
			{
				if (itemEmail != null)
				{
					itemEmail.Close(Outlook.OlInspectorClose.olDiscard);
				}
			}
			catch (System.Exception)
			{
				// email probably deleted.
			}

			return true;
		}

		private static void SetDeleted(int UID, int EventID, int UserID)
		{
			// The event number doubles as the deletion marker, so Deleted must be above 0 for a
			// row to count as deleted.
			OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = " + EventID +
				", DeletedBy = " + UserID +
				" WHERE UID = " + UID);
		}

		private static int CopyEmailToDatabase(Outlook.MailItem email, int FolderNum)
		{
			// Creates a new Email row in the Database for the Personal Directory Contact item
			string fieldString = "";
			string valueString = "";

			// Only bookkeeping columns go into the row. The message itself is written to the share
			// by WriteEmail.
			fieldString = fieldString + "LastMod, LastModBy, FolderID, Owner, Created";

			valueString = valueString + thisEvent + ", " + UserID + ", " + FolderNum + ", " + UserID + ", " + thisEvent;

			if (fieldString != "")
			{
				OLEDBAccess.ExecuteQuery("INSERT INTO Contacts (" + fieldString + ") VALUES ( " + valueString + ")");
			}
			// The new UID is the one this insert was given on this connection, whatever other
			// users insert meanwhile.
			int ID = OLEDBAccess.GetSingleInt("SELECT @@IDENTITY");

			// set ID to Personal Directory Contact item
			SetProperties(email.UserProperties, email.LastModificationTime, ID);

			email.Save();
			WriteEmail(email, ID);

			return ID;
		}

		private static void WriteEmail(Outlook.MailItem email, int ID)
		{
			RWDetails = "";
			// The file is named UID.dat but is saved in .msg format. ReadEmail reopens it as a
			// template from the same path.
			email.SaveAs(ShareName + @"\OutlookShare\" + ID.ToString() + ".dat", Outlook.OlSaveAsType.olMSG);
		}

		private static void ModifyDatabaseEmail(Outlook.MailItem email, int ID)
		{
			// Marks the row as changed at the current event so other users pick the change up
			// through their LastMod check.
			OLEDBAccess.ExecuteQuery("UPDATE Contacts SET LastMod = " + thisEvent
				+ ", LastModBy = " + UserID + " WHERE UID = " + ID);

			SetProperties(email.UserProperties, email.LastModificationTime, ID);

			WriteEmail(email, ID);
		}

		private static void CopyEmailFromDatabase(DBItemClass dbi, Outlook.MAPIFolder folder, Outlook.MailItem email)
		{
			// delete old contact (overwriting contact just added MIGHT be faster?)
			// I personally think not as overwriting will just check for differences
			// in the datafilter which all will have to be set because we're datadumping
			// from the database file...

			Outlook.MailItem copiedemail = ReadEmail(email, dbi.UID, folder);

			// A null result means the share file could not be opened; the failure is already
			// logged and the local item is left absent.
			if (copiedemail == null)
			{
				return;
			}
			// The body is read and written back in both forms before saving, so the saved item
			// holds both the plain and the HTML body taken from the file.
			var body = copiedemail.Body;
			var htmlBody = copiedemail.HTMLBody;
			copiedemail.Body = body;
			copiedemail.HTMLBody = htmlBody;
			copiedemail.Save();

			try
			{
				// Moves the copy into the target folder. A failure is only logged, so the sync
				// goes on with the next item.
				copiedemail.Move(folder);
			}
			catch (System.Exception Excep)
			{
				LogText("Unable to create email - " + Excep.Message, ErrorLevel.Critical);
			}

			try
			{
				copiedemail.Close(Outlook.OlInspectorClose.olDiscard);
			}
			catch (System.Exception)
			{
				// email probably deleted.
			}
		}

		private static Outlook.MailItem ReadEmail(Outlook.MailItem email, int ID, Outlook.MAPIFolder folder)
		{
			if (email != null)
			{
				try
				{
					// The old item is deleted before the replacement is created. If the template
					// cannot be read afterwards, the local copy is lost until the next sync.
					email.Delete();
					email.Close(Outlook.OlInspectorClose.olDiscard);
				}
				catch (System.Exception)
				{
					// email probably deleted.
				}
			}

			try
			{
				return (Outlook.MailItem)objOutlook.CreateItemFromTemplate(ShareName + @"\OutlookShare\" + ID.ToString() + ".dat", folder);
			}
			catch (System.Exception)
			{
				LogText("Unable to create new mail ID #" + ID.ToString(), ErrorLevel.Critical);
				return null;
			}
		}

		private static void DeleteEmailFromDatabase(int ID)
		{
			// Called when a contact has been deleted off the client computer
			// Marks the contact as deleted in the database, and clears away all associated
			// files

			LogText("Email #" + ID.ToString() + " deleted from database.", 2);
			SetDeleted(ID, thisEvent, UserID);
			// Removes both the current and the prev file for this ID from the share.
			File.Delete(ShareName + @"\OutlookShare\" + ID.ToString() + ".dat");
			File.Delete(ShareName + @"\OutlookShare\prev" + ID.ToString() + ".dat");
		}

        // CONTACT

        private static bool SynchroniseContacts(Outlook.MAPIFolder currentFolder,
			ArrayList arrDBItems, DateTime lastCheckedTime, int lastCheckedEvent,
			FolderToShare fts)
		{
			LogText("Checking items in folder " + fts.FolderName, 2);
			int NumberOfItems = 0;
			try
			{
				NumberOfItems = currentFolder.Items.Count;
			}
			catch (Exception Excep)
			{
				LogText("FATAL ERROR: " + Excep.Message, ErrorLevel.Critical);
				finalResult = "Terminated with errors";
				return false;
			}

			Outlook.ContactItem itemContact = null;

			// Step 1
			// ------------------
			// Started
			// ------------------
			for (int i = LastItemIndex; i <= NumberOfItems; i++)
			{
				Application.DoEvents();
				if (IsClosing)
				{
					LogText("Synchronisation aborted by user", ErrorLevel.Critical);
					finalResult = "Aborted by user";
					return false;
				}

				bool DeletedItem = false;

				// added deleted item catch 27/5/04
				try
				{
					itemContact = (Outlook.ContactItem)currentFolder.Items.Item(i);
				}
				catch (System.Exception excep)
				{
					LogText($"FATAL ERROR: {excep.Message} (index:{i})", ErrorLevel.Critical);
					finalResult = "Terminated with errors";
					LastItemIndex = i;
					quickSync = true;
					itemContact = null;
					return false;
				}

				// only create item if was not delected.
				if (!DeletedItem)
				{
					// perform what action?
					// assume none
					ContactAction ca = ContactAction.NoChange;

					// Contacts keep their database ID in User4, while emails keep it in a user
					// property.
					int ThisID = StaticSystem.StrToInt(itemContact.User4);
					DBItemClass dbi = null;
					LogText("Checking contact #" + ThisID + " (" + itemContact.FullName + ")", 3);

					if (ThisID == 0)			// contact is new on client, not on database
					{
						// I've Missed a few
						LogText("Contact has no ID set - must be new.", 4);
						if (userRights.Create_contact == RightsValues.any)
						{
							ca = ContactAction.Add_To_DB;
						}
						else
						{
							LogText("User does not have rights to create contacts. NOT uploaded to database.", 4);
						}
					}
					else						// it's in the database, what's changed?
					{
						// step 1
						// then find ID in database...
						// if got to here, contact already has an OutlookShared ID
						int j = 0;
						bool found = false;

						// look through current contacts
						while ((j < arrDBItems.Count) && (!found))
						{
							dbi = (DBItemClass)arrDBItems[j];
							if (dbi.UID == ThisID)
							{
								found = true;
							}
							else
							{
								j++;
							}
						}

						if (found)		// it's in the database too
						{
							// planning on deleting this off the Personal Item List
							// just happens in the next step, is why it's one step in my list!
							LogText("Contact is in database, last updated event " + dbi.LastMod + " by user " + dbi.LastModBy + ". Owned by " + dbi.Owner, 4);
							LogText("Last updated in Outlook on " + itemContact.LastModificationTime.ToString("dd/MM/yy HH:mm:ss") +
								", this user last synchronisation was " + lastCheckedTime.ToString("dd/MM/yy HH:mm:ss"), 4);
							if (dbi.Deleted > 0)
							{
								// Deleted on Exchange
								if (dbi.DeletedBy == UserID)
								{
									//reenable on exchange again
									ca = ContactAction.Reinstate;
								}
								else
								{
									ca = ContactAction.Delete_Local;
								}
							}
							else
							{
								// if contact is new on Personal Items (Note this MUST follow
								// the previous case block as newly added contacts have ID and are
								// already on Exchange - might change this later)
								bool MergeLocal = false, MergeDB = false;

								// The one second of slack keeps a contact saved within the same
								// second as the last sync from counting as a local change. For
								// example, a sync at 10:00:00 with an item stamped 10:00:01 gives
								// no push, while 10:00:02 does.
								if (itemContact.LastModificationTime > lastCheckedTime.AddSeconds(1))
								{
									// contact has changed locally since the last sync
									MergeDB = true;
								}
								if (dbi.LastMod > lastCheckedEvent)
								{
									// At least one bit on Exchange is newer than What was in
									// Personal Items when last checked
									MergeLocal = true;
								}
								if (MergeDB)
								{
									// Modify rights follow the same any, owner_only, none rule as
									// delete rights.
									if (userRights.Modify_contact == RightsValues.none)
									{
										MergeDB = false;
									}
									if (userRights.Modify_contact == RightsValues.owner_only && dbi.Owner != UserID)
									{
										MergeDB = false;
									}
									// Without modify rights the local edit is overwritten by the
									// database version instead of being pushed.
									if (!MergeDB)
									{
										LogText("User does not have rights to update this contact. Reverting to database version.", 4);
										MergeLocal = true;
									}
								}
								if (MergeDB)
								{
									// When both sides changed, the contacts are merged with local
									// values taking priority.
									if (MergeLocal)
									{
										ca = ContactAction.Merge_Local_Priority;
									}
									else
									{
										ca = ContactAction.Modify_DB;
									}
								}
								else if (MergeLocal)
								{
									ca = ContactAction.Modify_Local;
								}
							}
						}
						else					// not in the database
						{
							// something has happened. eg database has been restored...
							LogText("Contact has an ID that is not on the database.", 4);
							// dbi is left on the last row searched, which belongs to another item.
							dbi = null;
							itemContact.User4 = "0";
							if (userRights.Create_contact == RightsValues.any)
							{
								ca = ContactAction.Add_To_DB;
							}
							else
							{
								LogText("User does not have rights to create contacts. NOT uploaded to database.", 4);
							}
						}

					}


					// Step 2
					// ------------------
					// Synchronise from Personal Directory, Main Process
					// ------------------
					// User Override Command or Tick System?
					// Synchronise:
					// [-IF-] contact from PERSONAL DIRECTORY has been modified
					//
					// Change: ID > Contacts with THIS DATABASE ID
					// with data from PERSONAL DIRECTORY.
					//
					// [-ELSE IF-] Contact from PERSONAL DIRECTORY has been deleted
					// and Contact PERSONAL DIRECTORY ID field contains valid ID.
					// DELETE: ID > Delete Contacts with ID & modified short ID
					//
					// [-ELSE-] Personal Directory contact is new.
					// ADD: Add PERSONAL contact data to database
					//
					// MARK: Mark Exchange contact with
					// new ID & ShortID
					// Use exchange addHitCount is not logged as checked
					switch (ca)
					{
						case ContactAction.Add_To_DB:
							ThisID = CopyContactToDatabase(itemContact, fts.DBFolderNumber);
							// An ID of 0 or less is treated as a failed insert and is not logged
							// as added.
							if (ThisID > 0)
							{
								LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") added to database.", 2);
							}
							break;
						case ContactAction.Delete_DB:
							LogText("Contact #" + ThisID + " (unknown) deleted from database.", 2);
							SetDeleted(ThisID, thisEvent, UserID);
							arrDBItems.Remove(dbi);
							break;

						case ContactAction.Delete_Local:
							LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") deleted from local user.", 2);
							itemContact.Delete();
							itemContact = null;
							arrDBItems.Remove(dbi);
							// deleting a contact in the folder tends to
							// mean that the contacts that are left move 
							// down an index - to compensate we decrement the 
							// counter.
							i--;
							NumberOfItems--;
							break;
						case ContactAction.Merge_DB_Priority:
							LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") merged with database (DB priority).", 2);
							MergeContactWithDB(dbi, itemContact, false);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Merge_Local_Priority:
							LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") merged with database (local priority).", 2);
							MergeContactWithDB(dbi, itemContact, true);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Modify_DB:
							LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") updated to database.", 2);
							ModifyDatabaseContact(itemContact);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Modify_Local:
							LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") updated from database.", 2);
							CopyContactFromDatabase(dbi, currentFolder, itemContact);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.NoChange:
							LogText("Contact #" + ThisID + " (" + itemContact.FullName + ") unmodified.", 3);
							arrDBItems.Remove(dbi);
							break;
						case ContactAction.Reinstate:
							LogText("Contact #" + ThisID + " reinstated.", 3);
							ModifyDatabaseContact(itemContact);
							OLEDBAccess.ExecuteQuery("UPDATE Contacts SET Deleted = 0, DeletedBy = 0, Created = " + thisEvent + " WHERE UID = " + dbi.UID);
							arrDBItems.Remove(dbi);
							break;
					}
					try
					{
						if (itemContact != null)
						{
							itemContact.Close(Outlook.OlInspectorClose.olDiscard);
						}
					}
					catch (System.Exception)
					{
						// contact probably deleted.
					}
					GC.Collect();
				}
			}

			// Step 3.5
			// We now have a list of items that are on the database but not on
			// the user's computer. Either delete them off the database or add the relevent
			// ones to the user's computer.
			for (int i = 0; i < arrDBItems.Count; i++)
			{
				DBItemClass dbi = (DBItemClass)arrDBItems[i];
				LogText("Contact #" + dbi.UID + " exists on the database, but not on the user's machine", 4);
                if (dbi.Deleted == 0)
                {
                    bool DeleteFromDB = true;
                    // first check to see if it's deleted from our computer or someone elses
                    if (dbi.Created > lastCheckedEvent)
                    {
                        // created since our last sync - add it rather than delete it.
                        DeleteFromDB = false;
                    }

                    if (DeleteFromDB)
                    {
                        // check to see if we have rights to delete it from DB.
                        // create rights aren't important for deleting
                        if (userRights.Delete_contact == RightsValues.none)
                        {
                            DeleteFromDB = false;
                        }
                        if (userRights.Delete_contact == RightsValues.owner_only && dbi.Owner != UserID)
                        {
                            DeleteFromDB = false;
                        }
                        if (!DeleteFromDB)
                        {
                            LogText("User does not have rights to delete this contact. Reinstating from database", 4);
                        }
                    }

                    if (DeleteFromDB)
                    {
                        LogText("Contact #" + dbi.UID + " deleted from database.", 2);
                        SetDeleted(dbi.UID, thisEvent, UserID);
                    }
                    else
                    {
                        LogText("Contact #" + dbi.UID + " added from database.", 2);
                        CopyContactFromDatabase(dbi, currentFolder, null);
                    }
                }
                else
				{
					LogText("Contact has already been deleted on database", 4);
				}
			}
			LastItemIndex = 1;

			return true;
		}

		private static bool IsSystemVar(string DataName)
		{
			// Single quotes are doubled so the name stays inside the SQL string literal. A null
			// name is looked up as an empty name.
			return StaticSystem.StrToBool(OLEDBAccess.GetSingleString("SELECT DataValue FROM Data WHERE DataName = '" + (DataName ?? "").Replace("'", "''") + "'"));
		}
	}
}
