// Stand-in for Microsoft Outlook's interop library (Microsoft.Office.Interop.Outlook) for running
// ValdeLor off Windows, keeping the profile as plain text files. This file holds the contact item.
using System;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class ContactItem : ItemBase
    {
        internal override OlItemType Kind => OlItemType.olContactItem;

        // Outlook's "no date" value is 4501-01-01.
        DateTime GetDate(string key) =>
            DateTime.TryParse(Get(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : new DateTime(4501, 1, 1);
        void SetDate(string key, DateTime value) => Set(key, value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

        public DateTime Anniversary { get => GetDate("Anniversary"); set => SetDate("Anniversary", value); }
        public DateTime Birthday { get => GetDate("Birthday"); set => SetDate("Birthday", value); }
        public OlGender Gender { get => Enum.TryParse(Get("Gender"), out OlGender g) ? g : OlGender.olUnspecified; set => Set("Gender", value.ToString()); }
        /// <summary>
        /// FullName is read-only in this stub. It trims Title, FirstName, MiddleName, LastName and
        /// Suffix and joins the non-blank ones with single spaces, whereas in Outlook FullName can
        /// also be set.
        /// </summary>
        public string FullName => string.Join(" ", new[] { Title, FirstName, MiddleName, LastName, Suffix }.Where(s => s.Trim() != "").Select(s => s.Trim()));

        public string Account { get => Get("Account"); set => Set("Account", value); }
        public string AssistantName { get => Get("AssistantName"); set => Set("AssistantName", value); }
        public string AssistantTelephoneNumber { get => Get("AssistantTelephoneNumber"); set => Set("AssistantTelephoneNumber", value); }
        public string BillingInformation { get => Get("BillingInformation"); set => Set("BillingInformation", value); }
        public string Business2TelephoneNumber { get => Get("Business2TelephoneNumber"); set => Set("Business2TelephoneNumber", value); }
        public string BusinessAddress { get => Get("BusinessAddress"); set => Set("BusinessAddress", value); }
        public string BusinessAddressCity { get => Get("BusinessAddressCity"); set => Set("BusinessAddressCity", value); }
        public string BusinessAddressCountry { get => Get("BusinessAddressCountry"); set => Set("BusinessAddressCountry", value); }
        public string BusinessAddressPostalCode { get => Get("BusinessAddressPostalCode"); set => Set("BusinessAddressPostalCode", value); }
        public string BusinessAddressPostOfficeBox { get => Get("BusinessAddressPostOfficeBox"); set => Set("BusinessAddressPostOfficeBox", value); }
        public string BusinessAddressState { get => Get("BusinessAddressState"); set => Set("BusinessAddressState", value); }
        public string BusinessAddressStreet { get => Get("BusinessAddressStreet"); set => Set("BusinessAddressStreet", value); }
        public string BusinessFaxNumber { get => Get("BusinessFaxNumber"); set => Set("BusinessFaxNumber", value); }
        public string BusinessHomePage { get => Get("BusinessHomePage"); set => Set("BusinessHomePage", value); }
        public string BusinessTelephoneNumber { get => Get("BusinessTelephoneNumber"); set => Set("BusinessTelephoneNumber", value); }
        public string CallbackTelephoneNumber { get => Get("CallbackTelephoneNumber"); set => Set("CallbackTelephoneNumber", value); }
        public string CarTelephoneNumber { get => Get("CarTelephoneNumber"); set => Set("CarTelephoneNumber", value); }
        public string Categories { get => Get("Categories"); set => Set("Categories", value); }
        public string Children { get => Get("Children"); set => Set("Children", value); }
        public string Companies { get => Get("Companies"); set => Set("Companies", value); }
        public string CompanyName { get => Get("CompanyName"); set => Set("CompanyName", value); }
        public string ComputerNetworkName { get => Get("ComputerNetworkName"); set => Set("ComputerNetworkName", value); }
        public string CustomerID { get => Get("CustomerID"); set => Set("CustomerID", value); }
        public string Department { get => Get("Department"); set => Set("Department", value); }
        public string Email1Address { get => Get("Email1Address"); set => Set("Email1Address", value); }
        public string Email1AddressType { get => Get("Email1AddressType"); set => Set("Email1AddressType", value); }
        public string Email2Address { get => Get("Email2Address"); set => Set("Email2Address", value); }
        public string Email2AddressType { get => Get("Email2AddressType"); set => Set("Email2AddressType", value); }
        public string Email3Address { get => Get("Email3Address"); set => Set("Email3Address", value); }
        public string Email3AddressType { get => Get("Email3AddressType"); set => Set("Email3AddressType", value); }
        public string FileAs { get => Get("FileAs"); set => Set("FileAs", value); }
        public string FirstName { get => Get("FirstName"); set => Set("FirstName", value); }
        public string FTPSite { get => Get("FTPSite"); set => Set("FTPSite", value); }
        public string GovernmentIDNumber { get => Get("GovernmentIDNumber"); set => Set("GovernmentIDNumber", value); }
        public string Hobby { get => Get("Hobby"); set => Set("Hobby", value); }
        public string Home2TelephoneNumber { get => Get("Home2TelephoneNumber"); set => Set("Home2TelephoneNumber", value); }
        public string HomeAddress { get => Get("HomeAddress"); set => Set("HomeAddress", value); }
        public string HomeAddressCity { get => Get("HomeAddressCity"); set => Set("HomeAddressCity", value); }
        public string HomeAddressCountry { get => Get("HomeAddressCountry"); set => Set("HomeAddressCountry", value); }
        public string HomeAddressPostalCode { get => Get("HomeAddressPostalCode"); set => Set("HomeAddressPostalCode", value); }
        public string HomeAddressPostOfficeBox { get => Get("HomeAddressPostOfficeBox"); set => Set("HomeAddressPostOfficeBox", value); }
        public string HomeAddressState { get => Get("HomeAddressState"); set => Set("HomeAddressState", value); }
        public string HomeAddressStreet { get => Get("HomeAddressStreet"); set => Set("HomeAddressStreet", value); }
        public string HomeFaxNumber { get => Get("HomeFaxNumber"); set => Set("HomeFaxNumber", value); }
        public string HomeTelephoneNumber { get => Get("HomeTelephoneNumber"); set => Set("HomeTelephoneNumber", value); }
        public string Initials { get => Get("Initials"); set => Set("Initials", value); }
        public string InternetFreeBusyAddress { get => Get("InternetFreeBusyAddress"); set => Set("InternetFreeBusyAddress", value); }
        public string ISDNNumber { get => Get("ISDNNumber"); set => Set("ISDNNumber", value); }
        public string JobTitle { get => Get("JobTitle"); set => Set("JobTitle", value); }
        public string Language { get => Get("Language"); set => Set("Language", value); }
        public string LastName { get => Get("LastName"); set => Set("LastName", value); }
        public string ManagerName { get => Get("ManagerName"); set => Set("ManagerName", value); }
        public string MiddleName { get => Get("MiddleName"); set => Set("MiddleName", value); }
        public string MobileTelephoneNumber { get => Get("MobileTelephoneNumber"); set => Set("MobileTelephoneNumber", value); }
        public string NetMeetingAlias { get => Get("NetMeetingAlias"); set => Set("NetMeetingAlias", value); }
        public string NetMeetingServer { get => Get("NetMeetingServer"); set => Set("NetMeetingServer", value); }
        public string NickName { get => Get("NickName"); set => Set("NickName", value); }
        public string OfficeLocation { get => Get("OfficeLocation"); set => Set("OfficeLocation", value); }
        public string OrganizationalIDNumber { get => Get("OrganizationalIDNumber"); set => Set("OrganizationalIDNumber", value); }
        public string OtherAddress { get => Get("OtherAddress"); set => Set("OtherAddress", value); }
        public string OtherAddressCity { get => Get("OtherAddressCity"); set => Set("OtherAddressCity", value); }
        public string OtherAddressCountry { get => Get("OtherAddressCountry"); set => Set("OtherAddressCountry", value); }
        public string OtherAddressPostalCode { get => Get("OtherAddressPostalCode"); set => Set("OtherAddressPostalCode", value); }
        public string OtherAddressPostOfficeBox { get => Get("OtherAddressPostOfficeBox"); set => Set("OtherAddressPostOfficeBox", value); }
        public string OtherAddressState { get => Get("OtherAddressState"); set => Set("OtherAddressState", value); }
        public string OtherAddressStreet { get => Get("OtherAddressStreet"); set => Set("OtherAddressStreet", value); }
        public string OtherFaxNumber { get => Get("OtherFaxNumber"); set => Set("OtherFaxNumber", value); }
        public string OtherTelephoneNumber { get => Get("OtherTelephoneNumber"); set => Set("OtherTelephoneNumber", value); }
        public string PagerNumber { get => Get("PagerNumber"); set => Set("PagerNumber", value); }
        public string PersonalHomePage { get => Get("PersonalHomePage"); set => Set("PersonalHomePage", value); }
        public string PrimaryTelephoneNumber { get => Get("PrimaryTelephoneNumber"); set => Set("PrimaryTelephoneNumber", value); }
        public string Profession { get => Get("Profession"); set => Set("Profession", value); }
        public string RadioTelephoneNumber { get => Get("RadioTelephoneNumber"); set => Set("RadioTelephoneNumber", value); }
        public string ReferredBy { get => Get("ReferredBy"); set => Set("ReferredBy", value); }
        public string Spouse { get => Get("Spouse"); set => Set("Spouse", value); }
        public string Suffix { get => Get("Suffix"); set => Set("Suffix", value); }
        public string TelexNumber { get => Get("TelexNumber"); set => Set("TelexNumber", value); }
        public string Title { get => Get("Title"); set => Set("Title", value); }
        public string TTYTDDTelephoneNumber { get => Get("TTYTDDTelephoneNumber"); set => Set("TTYTDDTelephoneNumber", value); }
        public string User1 { get => Get("User1"); set => Set("User1", value); }
        public string User2 { get => Get("User2"); set => Set("User2", value); }
        public string User3 { get => Get("User3"); set => Set("User3", value); }
        public string UserCertificate { get => Get("UserCertificate"); set => Set("UserCertificate", value); }
        public string WebPage { get => Get("WebPage"); set => Set("WebPage", value); }
        public string YomiFirstName { get => Get("YomiFirstName"); set => Set("YomiFirstName", value); }
        public string YomiCompanyName { get => Get("YomiCompanyName"); set => Set("YomiCompanyName", value); }
        public string YomiLastName { get => Get("YomiLastName"); set => Set("YomiLastName", value); }
        public string User4 { get => Get("User4"); set => Set("User4", value); }
    }
}
