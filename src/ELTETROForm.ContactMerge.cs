/*
 * Reconciles one Outlook contact with its copy in the shared database, field by field, by
 * comparing three versions of each field: local, database and last synced. Two scratch contacts
 * are created through the shared objOutlook. ReadContact fills one with the record's current
 * stored values and the other with the stored baseline, both found through the item's User4.
 * TestField then picks a winner for each field, and the winning value is copied onto the losing
 * side so that the local item and the first scratch contact match. The local item is saved,
 * ModifyDatabaseContact writes the first scratch contact to the database side, and both scratch
 * items are deleted.
 */
using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValdeLor
{
    public partial class ELTETROForm : Form
    {
        /// <summary>
        /// Reconciles one local contact with its database record and returns the contact's merged
        /// full name, or "ERROR" if a scratch contact cannot be created. The item passed in is
        /// changed and saved in place, and its User4 must hold the database record ID.
        /// LocalPriority is only forwarded to TestField, which decides each field.
        /// </summary>
        private static string MergeContactWithDB(DBItemClass dbi, Outlook.ContactItem item, bool LocalPriority)
        {
            // tempcontact is the database side of the merge. It starts with the stored current
            // values, and each field line either keeps that value or overwrites it with the local
            // one.
            Outlook.ContactItem tempcontact = null;
            // Only the CreateItem call is guarded here. Exceptions from the later reads, field
            // assignments, save or database write are not caught in this method and go up to the
            // caller.
            try
            {
                // The as cast turns a result that is not a ContactItem into null instead of
                // throwing, so this catch sees only exceptions raised by CreateItem itself.
                tempcontact = objOutlook.CreateItem(Outlook.OlItemType.olContactItem) as Outlook.ContactItem;
            }
            catch (Exception exception)
            {
                // This if has no braces, so only the message box depends on the IgnoreErrors
                // setting; LogText runs on every failure. No field has been touched yet, so
                // returning here leaves the local contact and the database as they were.
                if (GetRegValue("IgnoreErrors") != "Y") MessageBox.Show(exception.Message, "Unable to create new contact."); LogText("Unable to create new contact - " + exception.Message, ErrorLevel.Critical);
                // Nothing has been created yet, so this exit needs no cleanup. The caller gets the
                // literal "ERROR" where a full name would otherwise be returned.
                return "ERROR";
            }
            // originalcontact is the baseline side. It is only ever read in the field lines below,
            // and no field line writes to it.
            Outlook.ContactItem originalcontact = null;
            try
            {
                // This is created the same way as the first scratch contact, so a result that is
                // not a contact comes back as null here too, not as an exception.
                originalcontact = objOutlook.CreateItem(Outlook.OlItemType.olContactItem) as Outlook.ContactItem;
            }
            catch (Exception exception)
            {
                if (GetRegValue("IgnoreErrors") != "Y") MessageBox.Show(exception.Message, "Unable to create new contact."); LogText("Unable to create new contact - " + exception.Message, ErrorLevel.Critical);
                // The first scratch contact already exists at this point, so it is deleted before
                // bailing out. Otherwise a stray item would be left behind on every failed merge.
                tempcontact.Delete();
                // This exits before User4 is parsed or any file is read, so the local item, the
                // stored files and the database row are all left as they were.
                return "ERROR";
            }
            // User4 carries the link to the database row. It is deliberately not among the merged
            // fields below, so the merge can never overwrite it. For example, a User4 of "42"
            // gives an ID of 42.
            int ID = StaticSystem.StrToInt(item.User4);
            // tempcontact receives the record's current database values and originalcontact
            // receives the last synced version; the flag passed to ReadContact selects which. Both
            // reads must finish before any comparison, because TestField reads all three versions
            // of every field.
            ReadContact(tempcontact, ID, false);
            // Each ReadContact call loads the whole decrypted file into the shared static
            // RWDetails buffer and drains it field by field. The second read therefore starts from
            // a fresh buffer, and the two reads must run one after the other, never overlapped.
            ReadContact(originalcontact, ID, true);
            // Every line below follows the same rule. The arguments go in the order last synced,
            // local, database. On true the local value is copied onto the database copy; on false
            // the database value is copied onto the local item. Either way both contacts hold the
            // same value once the line has run. Swapping the argument order or the two branches
            // reverses which side wins. A new field needs the same pattern, or it is written from
            // whatever ReadContact left in tempcontact.
            if (TestField(originalcontact.Account, item.Account, tempcontact.Account, LocalPriority)) tempcontact.Account = item.Account; else item.Account = tempcontact.Account;
            // Worked case: last synced "A", local "B", database "A". Local differs from the
            // database and from the baseline, and the database still equals the baseline, so
            // TestField returns true. tempcontact gets "B", and the database side picks up the
            // local edit.
            if (TestField(originalcontact.AssistantName, item.AssistantName, tempcontact.AssistantName, LocalPriority)) tempcontact.AssistantName = item.AssistantName; else item.AssistantName = tempcontact.AssistantName;
            // Worked case: last synced "A", local "A", database "C". The local value equals the
            // baseline, so TestField returns false. The else branch writes "C" onto the local
            // item, so only the database side changed and it wins.
            if (TestField(originalcontact.AssistantTelephoneNumber, item.AssistantTelephoneNumber, tempcontact.AssistantTelephoneNumber, LocalPriority)) tempcontact.AssistantTelephoneNumber = item.AssistantTelephoneNumber; else item.AssistantTelephoneNumber = tempcontact.AssistantTelephoneNumber;
            // Worked case where both sides changed: last synced "A", local "B", database "C". None
            // of the three values match, so TestField returns LocalPriority. With true, "B" goes
            // to tempcontact; with false, "C" goes onto the local item.
            if (TestField(originalcontact.BillingInformation, item.BillingInformation, tempcontact.BillingInformation, LocalPriority)) tempcontact.BillingInformation = item.BillingInformation; else item.BillingInformation = tempcontact.BillingInformation;
            // Body is compared as one whole string. Edits made on both sides anywhere in the notes
            // are not combined; the entire text from one side wins.
            if (TestField(originalcontact.Body, item.Body, tempcontact.Body, LocalPriority)) tempcontact.Body = item.Body; else item.Body = tempcontact.Body;
            // When local and database already agree, TestField returns false and the else branch
            // copies the same value back onto the item. Equal fields therefore take the else path,
            // which leaves the item unchanged.
            if (TestField(originalcontact.Business2TelephoneNumber, item.Business2TelephoneNumber, tempcontact.Business2TelephoneNumber, LocalPriority)) tempcontact.Business2TelephoneNumber = item.Business2TelephoneNumber; else item.Business2TelephoneNumber = tempcontact.Business2TelephoneNumber;
            // The composite address and its city, country, postal code, post office box, state and
            // street fields below are each decided on their own. One side can win the composite
            // while the other side wins one of its parts.
            if (TestField(originalcontact.BusinessAddress, item.BusinessAddress, tempcontact.BusinessAddress, LocalPriority)) tempcontact.BusinessAddress = item.BusinessAddress; else item.BusinessAddress = tempcontact.BusinessAddress;
            if (TestField(originalcontact.BusinessAddressCity, item.BusinessAddressCity, tempcontact.BusinessAddressCity, LocalPriority)) tempcontact.BusinessAddressCity = item.BusinessAddressCity; else item.BusinessAddressCity = tempcontact.BusinessAddressCity;
            if (TestField(originalcontact.BusinessAddressCountry, item.BusinessAddressCountry, tempcontact.BusinessAddressCountry, LocalPriority)) tempcontact.BusinessAddressCountry = item.BusinessAddressCountry; else item.BusinessAddressCountry = tempcontact.BusinessAddressCountry;
            if (TestField(originalcontact.BusinessAddressPostalCode, item.BusinessAddressPostalCode, tempcontact.BusinessAddressPostalCode, LocalPriority)) tempcontact.BusinessAddressPostalCode = item.BusinessAddressPostalCode; else item.BusinessAddressPostalCode = tempcontact.BusinessAddressPostalCode;
            if (TestField(originalcontact.BusinessAddressPostOfficeBox, item.BusinessAddressPostOfficeBox, tempcontact.BusinessAddressPostOfficeBox, LocalPriority)) tempcontact.BusinessAddressPostOfficeBox = item.BusinessAddressPostOfficeBox; else item.BusinessAddressPostOfficeBox = tempcontact.BusinessAddressPostOfficeBox;
            if (TestField(originalcontact.BusinessAddressState, item.BusinessAddressState, tempcontact.BusinessAddressState, LocalPriority)) tempcontact.BusinessAddressState = item.BusinessAddressState; else item.BusinessAddressState = tempcontact.BusinessAddressState;
            if (TestField(originalcontact.BusinessAddressStreet, item.BusinessAddressStreet, tempcontact.BusinessAddressStreet, LocalPriority)) tempcontact.BusinessAddressStreet = item.BusinessAddressStreet; else item.BusinessAddressStreet = tempcontact.BusinessAddressStreet;
            if (TestField(originalcontact.BusinessFaxNumber, item.BusinessFaxNumber, tempcontact.BusinessFaxNumber, LocalPriority)) tempcontact.BusinessFaxNumber = item.BusinessFaxNumber; else item.BusinessFaxNumber = tempcontact.BusinessFaxNumber;
            if (TestField(originalcontact.BusinessHomePage, item.BusinessHomePage, tempcontact.BusinessHomePage, LocalPriority)) tempcontact.BusinessHomePage = item.BusinessHomePage; else item.BusinessHomePage = tempcontact.BusinessHomePage;
            if (TestField(originalcontact.BusinessTelephoneNumber, item.BusinessTelephoneNumber, tempcontact.BusinessTelephoneNumber, LocalPriority)) tempcontact.BusinessTelephoneNumber = item.BusinessTelephoneNumber; else item.BusinessTelephoneNumber = tempcontact.BusinessTelephoneNumber;
            if (TestField(originalcontact.CallbackTelephoneNumber, item.CallbackTelephoneNumber, tempcontact.CallbackTelephoneNumber, LocalPriority)) tempcontact.CallbackTelephoneNumber = item.CallbackTelephoneNumber; else item.CallbackTelephoneNumber = tempcontact.CallbackTelephoneNumber;
            if (TestField(originalcontact.CarTelephoneNumber, item.CarTelephoneNumber, tempcontact.CarTelephoneNumber, LocalPriority)) tempcontact.CarTelephoneNumber = item.CarTelephoneNumber; else item.CarTelephoneNumber = tempcontact.CarTelephoneNumber;
            // Categories is compared as a single string. If categories are added on both sides,
            // the two lists are not united; one side's whole list wins.
            if (TestField(originalcontact.Categories, item.Categories, tempcontact.Categories, LocalPriority)) tempcontact.Categories = item.Categories; else item.Categories = tempcontact.Categories;
            if (TestField(originalcontact.Children, item.Children, tempcontact.Children, LocalPriority)) tempcontact.Children = item.Children; else item.Children = tempcontact.Children;
            if (TestField(originalcontact.Companies, item.Companies, tempcontact.Companies, LocalPriority)) tempcontact.Companies = item.Companies; else item.Companies = tempcontact.Companies;
            // TestField compares with C# string ==, which is ordinal. A change only in letter case
            // or spacing, such as "acme" to "Acme", therefore counts as a real change.
            if (TestField(originalcontact.CompanyName, item.CompanyName, tempcontact.CompanyName, LocalPriority)) tempcontact.CompanyName = item.CompanyName; else item.CompanyName = tempcontact.CompanyName;
            if (TestField(originalcontact.ComputerNetworkName, item.ComputerNetworkName, tempcontact.ComputerNetworkName, LocalPriority)) tempcontact.ComputerNetworkName = item.ComputerNetworkName; else item.ComputerNetworkName = tempcontact.ComputerNetworkName;
            if (TestField(originalcontact.CustomerID, item.CustomerID, tempcontact.CustomerID, LocalPriority)) tempcontact.CustomerID = item.CustomerID; else item.CustomerID = tempcontact.CustomerID;
            if (TestField(originalcontact.Department, item.Department, tempcontact.Department, LocalPriority)) tempcontact.Department = item.Department; else item.Department = tempcontact.Department;
            // Each address and its matching AddressType line are merged separately. If the two
            // sides changed different halves, the result can pair an address from one side with a
            // type from the other.
            if (TestField(originalcontact.Email1Address, item.Email1Address, tempcontact.Email1Address, LocalPriority)) tempcontact.Email1Address = item.Email1Address; else item.Email1Address = tempcontact.Email1Address;
            if (TestField(originalcontact.Email1AddressType, item.Email1AddressType, tempcontact.Email1AddressType, LocalPriority)) tempcontact.Email1AddressType = item.Email1AddressType; else item.Email1AddressType = tempcontact.Email1AddressType;
            if (TestField(originalcontact.Email2Address, item.Email2Address, tempcontact.Email2Address, LocalPriority)) tempcontact.Email2Address = item.Email2Address; else item.Email2Address = tempcontact.Email2Address;
            if (TestField(originalcontact.Email2AddressType, item.Email2AddressType, tempcontact.Email2AddressType, LocalPriority)) tempcontact.Email2AddressType = item.Email2AddressType; else item.Email2AddressType = tempcontact.Email2AddressType;
            if (TestField(originalcontact.Email3Address, item.Email3Address, tempcontact.Email3Address, LocalPriority)) tempcontact.Email3Address = item.Email3Address; else item.Email3Address = tempcontact.Email3Address;
            if (TestField(originalcontact.Email3AddressType, item.Email3AddressType, tempcontact.Email3AddressType, LocalPriority)) tempcontact.Email3AddressType = item.Email3AddressType; else item.Email3AddressType = tempcontact.Email3AddressType;
            // The first, middle, last, suffix and title lines feed the FullName that is read back
            // after the merge. Only the last-name line also moves FileAs.
            if (TestField(originalcontact.FirstName, item.FirstName, tempcontact.FirstName, LocalPriority)) tempcontact.FirstName = item.FirstName; else item.FirstName = tempcontact.FirstName;
            if (TestField(originalcontact.FTPSite, item.FTPSite, tempcontact.FTPSite, LocalPriority)) tempcontact.FTPSite = item.FTPSite; else item.FTPSite = tempcontact.FTPSite;
            if (TestField(originalcontact.GovernmentIDNumber, item.GovernmentIDNumber, tempcontact.GovernmentIDNumber, LocalPriority)) tempcontact.GovernmentIDNumber = item.GovernmentIDNumber; else item.GovernmentIDNumber = tempcontact.GovernmentIDNumber;
            if (TestField(originalcontact.Hobby, item.Hobby, tempcontact.Hobby, LocalPriority)) tempcontact.Hobby = item.Hobby; else item.Hobby = tempcontact.Hobby;
            if (TestField(originalcontact.Home2TelephoneNumber, item.Home2TelephoneNumber, tempcontact.Home2TelephoneNumber, LocalPriority)) tempcontact.Home2TelephoneNumber = item.Home2TelephoneNumber; else item.Home2TelephoneNumber = tempcontact.Home2TelephoneNumber;
            if (TestField(originalcontact.HomeAddress, item.HomeAddress, tempcontact.HomeAddress, LocalPriority)) tempcontact.HomeAddress = item.HomeAddress; else item.HomeAddress = tempcontact.HomeAddress;
            if (TestField(originalcontact.HomeAddressCity, item.HomeAddressCity, tempcontact.HomeAddressCity, LocalPriority)) tempcontact.HomeAddressCity = item.HomeAddressCity; else item.HomeAddressCity = tempcontact.HomeAddressCity;
            if (TestField(originalcontact.HomeAddressCountry, item.HomeAddressCountry, tempcontact.HomeAddressCountry, LocalPriority)) tempcontact.HomeAddressCountry = item.HomeAddressCountry; else item.HomeAddressCountry = tempcontact.HomeAddressCountry;
            if (TestField(originalcontact.HomeAddressPostalCode, item.HomeAddressPostalCode, tempcontact.HomeAddressPostalCode, LocalPriority)) tempcontact.HomeAddressPostalCode = item.HomeAddressPostalCode; else item.HomeAddressPostalCode = tempcontact.HomeAddressPostalCode;
            if (TestField(originalcontact.HomeAddressPostOfficeBox, item.HomeAddressPostOfficeBox, tempcontact.HomeAddressPostOfficeBox, LocalPriority)) tempcontact.HomeAddressPostOfficeBox = item.HomeAddressPostOfficeBox; else item.HomeAddressPostOfficeBox = tempcontact.HomeAddressPostOfficeBox;
            if (TestField(originalcontact.HomeAddressState, item.HomeAddressState, tempcontact.HomeAddressState, LocalPriority)) tempcontact.HomeAddressState = item.HomeAddressState; else item.HomeAddressState = tempcontact.HomeAddressState;
            if (TestField(originalcontact.HomeAddressStreet, item.HomeAddressStreet, tempcontact.HomeAddressStreet, LocalPriority)) tempcontact.HomeAddressStreet = item.HomeAddressStreet; else item.HomeAddressStreet = tempcontact.HomeAddressStreet;
            if (TestField(originalcontact.HomeFaxNumber, item.HomeFaxNumber, tempcontact.HomeFaxNumber, LocalPriority)) tempcontact.HomeFaxNumber = item.HomeFaxNumber; else item.HomeFaxNumber = tempcontact.HomeFaxNumber;
            if (TestField(originalcontact.HomeTelephoneNumber, item.HomeTelephoneNumber, tempcontact.HomeTelephoneNumber, LocalPriority)) tempcontact.HomeTelephoneNumber = item.HomeTelephoneNumber; else item.HomeTelephoneNumber = tempcontact.HomeTelephoneNumber;
            if (TestField(originalcontact.Initials, item.Initials, tempcontact.Initials, LocalPriority)) tempcontact.Initials = item.Initials; else item.Initials = tempcontact.Initials;
            if (TestField(originalcontact.InternetFreeBusyAddress, item.InternetFreeBusyAddress, tempcontact.InternetFreeBusyAddress, LocalPriority)) tempcontact.InternetFreeBusyAddress = item.InternetFreeBusyAddress; else item.InternetFreeBusyAddress = tempcontact.InternetFreeBusyAddress;
            if (TestField(originalcontact.ISDNNumber, item.ISDNNumber, tempcontact.ISDNNumber, LocalPriority)) tempcontact.ISDNNumber = item.ISDNNumber; else item.ISDNNumber = tempcontact.ISDNNumber;
            if (TestField(originalcontact.JobTitle, item.JobTitle, tempcontact.JobTitle, LocalPriority)) tempcontact.JobTitle = item.JobTitle; else item.JobTitle = tempcontact.JobTitle;
            if (TestField(originalcontact.Language, item.Language, tempcontact.Language, LocalPriority)) tempcontact.Language = item.Language; else item.Language = tempcontact.Language;
            // FileAs travels with whichever side wins LastName. If the local last name wins,
            // tempcontact gets the local FileAs and that value goes to the database. If the
            // database wins, the item receives the database FileAs, but the later assignment from
            // FullName replaces it on the local item.
            if (TestField(originalcontact.LastName, item.LastName, tempcontact.LastName, LocalPriority)) { tempcontact.LastName = item.LastName; tempcontact.FileAs = item.FileAs; } else { item.LastName = tempcontact.LastName; item.FileAs = tempcontact.FileAs; }
            if (TestField(originalcontact.ManagerName, item.ManagerName, tempcontact.ManagerName, LocalPriority)) tempcontact.ManagerName = item.ManagerName; else item.ManagerName = tempcontact.ManagerName;
            // MessageClass is merged like any other text. A differing form class on one side is
            // carried to the other side by the same rule as the data fields.
            if (TestField(originalcontact.MessageClass, item.MessageClass, tempcontact.MessageClass, LocalPriority)) tempcontact.MessageClass = item.MessageClass; else item.MessageClass = tempcontact.MessageClass;
            if (TestField(originalcontact.MiddleName, item.MiddleName, tempcontact.MiddleName, LocalPriority)) tempcontact.MiddleName = item.MiddleName; else item.MiddleName = tempcontact.MiddleName;
            if (TestField(originalcontact.MobileTelephoneNumber, item.MobileTelephoneNumber, tempcontact.MobileTelephoneNumber, LocalPriority)) tempcontact.MobileTelephoneNumber = item.MobileTelephoneNumber; else item.MobileTelephoneNumber = tempcontact.MobileTelephoneNumber;
            if (TestField(originalcontact.NetMeetingAlias, item.NetMeetingAlias, tempcontact.NetMeetingAlias, LocalPriority)) tempcontact.NetMeetingAlias = item.NetMeetingAlias; else item.NetMeetingAlias = tempcontact.NetMeetingAlias;
            if (TestField(originalcontact.NetMeetingServer, item.NetMeetingServer, tempcontact.NetMeetingServer, LocalPriority)) tempcontact.NetMeetingServer = item.NetMeetingServer; else item.NetMeetingServer = tempcontact.NetMeetingServer;
            if (TestField(originalcontact.NickName, item.NickName, tempcontact.NickName, LocalPriority)) tempcontact.NickName = item.NickName; else item.NickName = tempcontact.NickName;
            if (TestField(originalcontact.OfficeLocation, item.OfficeLocation, tempcontact.OfficeLocation, LocalPriority)) tempcontact.OfficeLocation = item.OfficeLocation; else item.OfficeLocation = tempcontact.OfficeLocation;
            if (TestField(originalcontact.OrganizationalIDNumber, item.OrganizationalIDNumber, tempcontact.OrganizationalIDNumber, LocalPriority)) tempcontact.OrganizationalIDNumber = item.OrganizationalIDNumber; else item.OrganizationalIDNumber = tempcontact.OrganizationalIDNumber;
            if (TestField(originalcontact.OtherAddress, item.OtherAddress, tempcontact.OtherAddress, LocalPriority)) tempcontact.OtherAddress = item.OtherAddress; else item.OtherAddress = tempcontact.OtherAddress;
            if (TestField(originalcontact.OtherAddressCity, item.OtherAddressCity, tempcontact.OtherAddressCity, LocalPriority)) tempcontact.OtherAddressCity = item.OtherAddressCity; else item.OtherAddressCity = tempcontact.OtherAddressCity;
            if (TestField(originalcontact.OtherAddressCountry, item.OtherAddressCountry, tempcontact.OtherAddressCountry, LocalPriority)) tempcontact.OtherAddressCountry = item.OtherAddressCountry; else item.OtherAddressCountry = tempcontact.OtherAddressCountry;
            if (TestField(originalcontact.OtherAddressPostalCode, item.OtherAddressPostalCode, tempcontact.OtherAddressPostalCode, LocalPriority)) tempcontact.OtherAddressPostalCode = item.OtherAddressPostalCode; else item.OtherAddressPostalCode = tempcontact.OtherAddressPostalCode;
            if (TestField(originalcontact.OtherAddressPostOfficeBox, item.OtherAddressPostOfficeBox, tempcontact.OtherAddressPostOfficeBox, LocalPriority)) tempcontact.OtherAddressPostOfficeBox = item.OtherAddressPostOfficeBox; else item.OtherAddressPostOfficeBox = tempcontact.OtherAddressPostOfficeBox;
            if (TestField(originalcontact.OtherAddressState, item.OtherAddressState, tempcontact.OtherAddressState, LocalPriority)) tempcontact.OtherAddressState = item.OtherAddressState; else item.OtherAddressState = tempcontact.OtherAddressState;
            if (TestField(originalcontact.OtherAddressStreet, item.OtherAddressStreet, tempcontact.OtherAddressStreet, LocalPriority)) tempcontact.OtherAddressStreet = item.OtherAddressStreet; else item.OtherAddressStreet = tempcontact.OtherAddressStreet;
            if (TestField(originalcontact.OtherFaxNumber, item.OtherFaxNumber, tempcontact.OtherFaxNumber, LocalPriority)) tempcontact.OtherFaxNumber = item.OtherFaxNumber; else item.OtherFaxNumber = tempcontact.OtherFaxNumber;
            if (TestField(originalcontact.OtherTelephoneNumber, item.OtherTelephoneNumber, tempcontact.OtherTelephoneNumber, LocalPriority)) tempcontact.OtherTelephoneNumber = item.OtherTelephoneNumber; else item.OtherTelephoneNumber = tempcontact.OtherTelephoneNumber;
            if (TestField(originalcontact.PagerNumber, item.PagerNumber, tempcontact.PagerNumber, LocalPriority)) tempcontact.PagerNumber = item.PagerNumber; else item.PagerNumber = tempcontact.PagerNumber;
            if (TestField(originalcontact.PersonalHomePage, item.PersonalHomePage, tempcontact.PersonalHomePage, LocalPriority)) tempcontact.PersonalHomePage = item.PersonalHomePage; else item.PersonalHomePage = tempcontact.PersonalHomePage;
            if (TestField(originalcontact.PrimaryTelephoneNumber, item.PrimaryTelephoneNumber, tempcontact.PrimaryTelephoneNumber, LocalPriority)) tempcontact.PrimaryTelephoneNumber = item.PrimaryTelephoneNumber; else item.PrimaryTelephoneNumber = tempcontact.PrimaryTelephoneNumber;
            if (TestField(originalcontact.Profession, item.Profession, tempcontact.Profession, LocalPriority)) tempcontact.Profession = item.Profession; else item.Profession = tempcontact.Profession;
            if (TestField(originalcontact.RadioTelephoneNumber, item.RadioTelephoneNumber, tempcontact.RadioTelephoneNumber, LocalPriority)) tempcontact.RadioTelephoneNumber = item.RadioTelephoneNumber; else item.RadioTelephoneNumber = tempcontact.RadioTelephoneNumber;
            if (TestField(originalcontact.ReferredBy, item.ReferredBy, tempcontact.ReferredBy, LocalPriority)) tempcontact.ReferredBy = item.ReferredBy; else item.ReferredBy = tempcontact.ReferredBy;
            if (TestField(originalcontact.Spouse, item.Spouse, tempcontact.Spouse, LocalPriority)) tempcontact.Spouse = item.Spouse; else item.Spouse = tempcontact.Spouse;
            if (TestField(originalcontact.Subject, item.Subject, tempcontact.Subject, LocalPriority)) tempcontact.Subject = item.Subject; else item.Subject = tempcontact.Subject;
            if (TestField(originalcontact.Suffix, item.Suffix, tempcontact.Suffix, LocalPriority)) tempcontact.Suffix = item.Suffix; else item.Suffix = tempcontact.Suffix;
            if (TestField(originalcontact.TelexNumber, item.TelexNumber, tempcontact.TelexNumber, LocalPriority)) tempcontact.TelexNumber = item.TelexNumber; else item.TelexNumber = tempcontact.TelexNumber;
            if (TestField(originalcontact.Title, item.Title, tempcontact.Title, LocalPriority)) tempcontact.Title = item.Title; else item.Title = tempcontact.Title;
            if (TestField(originalcontact.TTYTDDTelephoneNumber, item.TTYTDDTelephoneNumber, tempcontact.TTYTDDTelephoneNumber, LocalPriority)) tempcontact.TTYTDDTelephoneNumber = item.TTYTDDTelephoneNumber; else item.TTYTDDTelephoneNumber = tempcontact.TTYTDDTelephoneNumber;
            if (TestField(originalcontact.User1, item.User1, tempcontact.User1, LocalPriority)) tempcontact.User1 = item.User1; else item.User1 = tempcontact.User1;
            if (TestField(originalcontact.User2, item.User2, tempcontact.User2, LocalPriority)) tempcontact.User2 = item.User2; else item.User2 = tempcontact.User2;
            if (TestField(originalcontact.User3, item.User3, tempcontact.User3, LocalPriority)) tempcontact.User3 = item.User3; else item.User3 = tempcontact.User3;
            // TestField takes strings, so only text properties can use this pattern. Anniversary,
            // Birthday and Gender are not merged anywhere in this method.
            if (TestField(originalcontact.UserCertificate, item.UserCertificate, tempcontact.UserCertificate, LocalPriority)) tempcontact.UserCertificate = item.UserCertificate; else item.UserCertificate = tempcontact.UserCertificate;
            if (TestField(originalcontact.WebPage, item.WebPage, tempcontact.WebPage, LocalPriority)) tempcontact.WebPage = item.WebPage; else item.WebPage = tempcontact.WebPage;
            // Each field line reads and writes only its own property, so the order of these lines
            // does not change the result. The one exception is the last-name line, which also
            // writes FileAs and must stay ahead of the later FileAs assignment.
            if (TestField(originalcontact.YomiFirstName, item.YomiFirstName, tempcontact.YomiFirstName, LocalPriority)) tempcontact.YomiFirstName = item.YomiFirstName; else item.YomiFirstName = tempcontact.YomiFirstName;
            if (TestField(originalcontact.YomiCompanyName, item.YomiCompanyName, tempcontact.YomiCompanyName, LocalPriority)) tempcontact.YomiCompanyName = item.YomiCompanyName; else item.YomiCompanyName = tempcontact.YomiCompanyName;
            if (TestField(originalcontact.YomiLastName, item.YomiLastName, tempcontact.YomiLastName, LocalPriority)) tempcontact.YomiLastName = item.YomiLastName; else item.YomiLastName = tempcontact.YomiLastName;
            // This has to come after all the name fields are merged. FullName is built from them,
            // and the local FileAs is reset to that merged name.
            item.FileAs = item.FullName;
            // The local item is saved before the database write. If ModifyDatabaseContact then
            // throws, the local contact already holds the merged values, while the scratch
            // contacts below are not deleted.
            item.Save();
            // Set only on the success path; both "ERROR" returns leave the flag untouched.
            IsUpdated = true;
            // The ID is put back on the scratch copy just before the write, because
            // ModifyDatabaseContact takes only the contact and needs this value to find the row.
            // Using the parsed ID means the value written is always the integer's text form, e.g.
            // 42 becomes "42".
            tempcontact.User4 = ID.ToString();
            // tempcontact now holds every merged field, so the database receives the same values
            // that were just saved locally, except FileAs (see above).
            ModifyDatabaseContact(tempcontact);
            // Both scratch contacts were made with CreateItem only to hold values during the
            // merge. They are deleted after the database write so no temporary contacts are left
            // in Outlook. Setting the references to null keeps them from being used again after
            // deletion.
            tempcontact.Delete();
            tempcontact = null;
            // By this point ModifyDatabaseContact has tried to copy the pre-merge <ID>.dat over
            // prev<ID>.dat before rewriting <ID>.dat. If that copy succeeded, the next merge of
            // this record uses the database state from before this merge as its baseline.
            originalcontact.Delete();
            originalcontact = null;
            // Read after the save, so the name returned is the merged one.
            return item.FullName;
        }
    }
}
