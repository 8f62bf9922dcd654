/*
 * Pulls phone-bearing parties from a WeClapp account over its REST API and turns them into flat
 * rows of eight strings for the datasource base class. InitializeDatasource parses the JSON
 * settings and expands the configured domain into a full base URL. Each call to AddDatasourceRows
 * first pages through the contact endpoint until a page comes back empty, and only then pages
 * through the customer endpoint, including the contact persons nested in each customer. Page
 * numbers, counters and done flags are fields shared across calls, so every call resumes where the
 * previous one stopped. Row columns follow the field order set in CreateDatasourceFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using System.Net;
using System.IO;

namespace BELMEVIODatasourceWeClapp
{
    /// <summary>
    /// Settings read from the JSON passed to InitializeDatasource; both properties must be
    /// non-empty or initialization throws.
    /// </summary>
    public class WeClappDatasourceSettings
    {
        public string AuthenticationToken { get; set; }
        /// <summary>
        /// May be a bare account name; InitializeDatasource adds the scheme and the .weclapp.com
        /// suffix when they are missing.
        /// </summary>
        public string Domain { get; set; }
    }

    /// <summary>
    /// One page of the contact endpoint as filled by Newtonsoft.Json; result stays null when the
    /// key is absent, which the reader treats as an empty page.
    /// </summary>
    public class WeClappGetResponseContact
    {
        public List<WeClappGetResponseContactResult> result { get; set; }
    }
    /// <summary>
    /// A single contact entry; rows are produced only when it has an id and at least one of phone
    /// or mobilePhone1.
    /// </summary>
    public class WeClappGetResponseContactResult
    {
        public string id { get; set; }
        public string email { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string phone { get; set; }
        public string mobilePhone1 { get; set; }
        public string personCompany { get; set; }
        public string company2 { get; set; }

        /// <summary>
        /// Only the first element is read, for the street, city and country columns.
        /// </summary>
        public List<WeClappGetResponseResultAddressess> addresses { get; set; }
        public List<WeClappGetResponseResultContact> contacts { get; set; }
    }

    /// <summary>
    /// Address entry; street1 feeds the Address column and countryCode the Country column
    /// unchanged.
    /// </summary>
    public class WeClappGetResponseResultAddressess
    {
        public string countryCode { get; set; }
        public string street1 { get; set; }
        public string city { get; set; }
    }

    public class WeClappGetResponseCustomers
    {
        public List<WeClappGetResponseCustomerResults> result { get; set; }
    }

    /// <summary>
    /// A single customer entry; partyType decides whether the display name comes from the company
    /// fields or the person name fields.
    /// </summary>
    public class WeClappGetResponseCustomerResults
    {
        public string id { get; set; }

        public List<WeClappGetResponseCustomerResultsAddresses> addresses { get; set; }
        public string company { get; set; }
        public string company2 { get; set; }
        public string personCompany { get; set; }
        public List<WeClappGetResponseResultContact> contacts { get; set; }

        /// <summary>
        /// Compared exactly against "ORGANIZATION"; any other value, including null, is handled as
        /// a person.
        /// </summary>
        public string partyType { get; set; }

        public string email { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string phone { get; set; }
        public string mobilePhone1 { get; set; }
    }

    public class WeClappGetResponseCustomerResultsAddresses
    {
        public string countryCode { get; set; }
        public string street1 { get; set; }
        public string city { get; set; }
    }

    /// <summary>
    /// A contact person nested under a customer; its own personCompany takes precedence over the
    /// parent customer's company for the Organization column.
    /// </summary>
    public class WeClappGetResponseResultContact
    {
        public string id { get; set; }

        public string lastName { get; set; }
        public string email { get; set; }
        public string firstName { get; set; }
        public string mobilePhone1 { get; set; }
        public string phone { get; set; }
        public string company2 { get; set; }
        public string personCompany { get; set; }
        public List<WeClappGetResponseResultAddressess> addresses { get; set; }
    }



    /// <summary>
    /// Implements a datasource, importing contacts and customers page by page from the WeClapp REST API
    /// </summary>
    public class TDatasourceWeClapp : TDatasourceBase
    {
        /// <summary>
        /// Null until InitializeDatasource has run; the fetch methods read the token from it.
        /// </summary>
        private WeClappDatasourceSettings mSetting;
        /// <summary>
        /// Normalized base URL, used both for API requests and for the PopUpUri column of every
        /// row.
        /// </summary>
        private string mDomain = "";

        /// <summary>
        /// Adds contact and customer rows to the record list, one row for each phone number
        /// </summary>
        /// <param name="aIndex">Contact index</param>
        /// <param name="aRequestSize">Ammount of record to import on this step</param>
        /// <param name="aTotal">Total record of the import operation</param>
        /// <param name="aList">Name = value list</param>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // The list can end up longer than aRequestSize, because a whole page is appended
            // before the count is checked again: with a request size of 50, one page of 100
            // contacts with two numbers each adds up to 200 rows in a single call.
            try
            {
                while ((aList.Count < aRequestSize) && !mContactDone)
                {
                    AddDatasourceRowsContacts(aList);
                    // Progress counts API entries seen, not rows produced, so an entry without
                    // phones still advances it.
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound + mCustomerFound, aTotal);
                }
            }
            catch (System.Exception e)
            {
                // Any failure while fetching or parsing a contact page (timeout, HTTP error, bad
                // JSON) ends the call here with a combined message, after logging it.
                string error = "Error querying Contacts: " + e.Message + ". " + (e.InnerException != null ? e.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, error);
                throw new Exception(error);
            }


            // Customers are fetched only once contacts are done and the list still has room; a
            // list filled by contacts leaves this loop for a later call.
            try
            {
                while ((aList.Count < aRequestSize) && !mCustomerDone)
                {
                    AddDatasourceRowsCustomers(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound + mCustomerFound, aTotal);
                }
            }
            catch (System.Exception e)
            {
                string error = "Error querying Customers: " + e.Message + ". " + (e.InnerException != null ? e.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, error);
                throw new Exception(error);
            }

            // aIndex reports entries examined across both endpoints, which differs from the number
            // of rows added.
            aIndex = mContactsFound + mCustomerFound;
           
            // True while either endpoint may still have pages; false only after both have returned
            // an empty page.
            return !(mContactDone && mCustomerDone);
        }
       
        /// <summary>
        /// Paging state for the contact endpoint, kept between calls; pages start at 1.
        /// </summary>
        private int mContactsFound = 0;
        private int mContactsPage = 1;
        private int mCustomersPage = 1;
        bool mContactDone = false;
        protected void AddDatasourceRowsContacts(List<string[]> aList)
        {
            // Requests one page of up to 100 contacts for the current page number.
            var request = (HttpWebRequest)WebRequest.Create(mDomain + "/webapp/api/v1/contact?page=" + mContactsPage.ToString() + "&pageSize=100");
            request.Headers.Add("AuthenticationToken", mSetting.AuthenticationToken);

            request.Accept = "application/json";
            request.Method = "GET";
            // Five second timeout; a timeout surfaces as an exception caught in AddDatasourceRows.
            request.Timeout = 5000;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // When the Content-Encoding header contains gzip, the body is wrapped in a
                // decompressing stream; otherwise it is read as is.
                using (var compressed = ((HttpWebResponse)response).ContentEncoding.ToLower().Contains("gzip") ? new System.IO.Compression.GZipStream(response.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress) : response.GetResponseStream())
                {
                    using (var reader = new StreamReader(compressed))
                    {
                        // Tracks whether the page held any entry at all; it alone decides between
                        // moving to the next page and finishing.
                        bool wAnyContact = false;
                        string wResult = reader.ReadToEnd();
                        WeClappGetResponseContact weClappContact = JsonConvert.DeserializeObject<WeClappGetResponseContact>(wResult);
                        
                        if (weClappContact.result != null)
                        {
                            foreach (WeClappGetResponseContactResult welClappContactResult in weClappContact.result)
                            {
                                try
                                {
                                    // Set for every entry, even one without id or phones, so a
                                    // page of such entries still counts as non-empty.
                                    wAnyContact = true;
                                    mContactsFound++;

                                    if (!string.IsNullOrEmpty(welClappContactResult.id))
                                    {
                                        // A set, so a phone equal to the mobile number yields one
                                        // row, not two.
                                        HashSet<string> wPhones = new HashSet<string>();
                                        if (!String.IsNullOrEmpty(welClappContactResult.phone))
                                        {
                                            wPhones.Add(welClappContactResult.phone);
                                        }
                                        if (!String.IsNullOrEmpty(welClappContactResult.mobilePhone1))
                                        {
                                            wPhones.Add(welClappContactResult.mobilePhone1);
                                        }

                                        // Entries without any number produce no rows but are still
                                        // counted above.
                                        if (wPhones.Count > 0)
                                        {
                                            string wStreet = "";
                                            string wCity = "";
                                            string wCountryCode = "";
                                            if ((welClappContactResult.addresses != null) && (welClappContactResult.addresses.Count > 0))
                                            {
                                                wStreet = welClappContactResult.addresses[0].street1;
                                                wCity = welClappContactResult.addresses[0].city;
                                                wCountryCode = welClappContactResult.addresses[0].countryCode;
                                            }
                                            // Send one row for each number
                                            foreach (string wPhone in wPhones)
                                            {
                                                List<string> wResultRow = new List<string>();
                                                wResultRow.Add(wPhone);
                                                // Concatenating with null yields an empty part, so
                                                // firstName null and lastName "Meyer" gives "
                                                // Meyer", trimmed to "Meyer".
                                                wResultRow.Add((welClappContactResult.firstName + " " + welClappContactResult.lastName).Trim());
                                                wResultRow.Add((welClappContactResult.personCompany + " " + welClappContactResult.company2).Trim() ?? "");
                                                wResultRow.Add(welClappContactResult.email ?? "");
                                                wResultRow.Add(wStreet ?? "");
                                                wResultRow.Add(wCity ?? "");
                                                wResultRow.Add(wCountryCode ?? "");
                                                wResultRow.Add(mDomain + "/webapp/view/party/PartyDetail.page?entityId=" + welClappContactResult.id);

                                                // Every cell is trimmed; the null-coalescing above
                                                // keeps Trim from being called on null.
                                                aList.Add(wResultRow.Select(d => d.Trim()).ToArray());
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing entry is logged and skipped, and the rest of the
                                    // page is still processed.
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Contact on page . " + ex.Message);
                                }
                            }
                        }

                        // An empty page ends contact paging; the page number advances only after a
                        // non-empty page.
                        if (wAnyContact)
                        {
                            mContactsPage++;
                        }
                        else
                        {
                            mContactDone = true;
                        }
                    }
                }
            }
        }



        // Create all datasource field, as required
        protected override void CreateDatasourceFields()
        {
            // The order of these fields must match the column order in which the fetch methods
            // build every row.
            AddDatasourceField(new TDatasourceField() { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
        }

        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            // The base class is initialized before the settings are parsed and checked.
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            // A JSON null literal deserializes to null, which the next check rejects.
            mSetting = JsonConvert.DeserializeObject<WeClappDatasourceSettings>(aJsonDatasourceSettings);

            if (mSetting == null)
            {
                throw new ArgumentException("Invalid WeClapp Datasource settings");
            }

            if (string.IsNullOrEmpty(mSetting.AuthenticationToken))
            {
                throw new ArgumentException("Missing setting AuthenticationToken");
            }

            if (string.IsNullOrEmpty(mSetting.Domain))
            {
                throw new ArgumentException("Missing setting Domain");
            }

            // Add HTTPS:// and .weclapp.com
            mDomain = mSetting.Domain.TrimEnd('/');
            string wPrefix = mDomain.StartsWith("https://") || mDomain.StartsWith("http://") ? "" : (mDomain.StartsWith("//") ? "https:" : "https://");
            // The suffix check is case-sensitive, so a domain ending in upper-case letters gets
            // the suffix appended again.
            string wSuffix = mDomain.EndsWith(".weclapp.com") ? "" : ".weclapp.com";
            mDomain = wPrefix + mDomain + wSuffix;
        }

        /// <summary>
        /// Paging state for the customer endpoint; paging starts at 1 through mCustomersPage.
        /// </summary>
        int mCustomerFound = 0;
        bool mCustomerDone = false;
        protected void AddDatasourceRowsCustomers(List<string[]> aList)
        {
            // Same request shape as for contacts, against the customer endpoint, 100 entries per
            // page.
            var request = (HttpWebRequest)WebRequest.Create(mDomain + "/webapp/api/v1/customer?page=" + mCustomersPage.ToString() + "&pageSize=100");
            request.Headers.Add("AuthenticationToken", mSetting.AuthenticationToken);

            request.Accept = "application/json";
            request.Method = "GET";
            request.Timeout = 5000;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var compressed = ((HttpWebResponse)response).ContentEncoding.ToLower().Contains("gzip") ? new System.IO.Compression.GZipStream(response.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress) : response.GetResponseStream())
                {
                    using (var reader = new StreamReader(compressed))
                    {
                        bool wAnyCustomer = false;
                        string wResult = reader.ReadToEnd();
                        WeClappGetResponseCustomers weClappCustomer = JsonConvert.DeserializeObject<WeClappGetResponseCustomers>(wResult);

                        if (weClappCustomer.result != null)
                        {
                            foreach (WeClappGetResponseCustomerResults welClappCustomerResult in weClappCustomer.result)
                            {
                                try
                                {
                                    // As with contacts, any entry marks the page as non-empty and
                                    // increments the counter, whether or not it yields rows.
                                    wAnyCustomer = true;
                                    mCustomerFound++;

                                    // The id check guards only the customer's own rows; nested
                                    // contacts below are processed even when the customer has no
                                    // id.
                                    if (!string.IsNullOrEmpty(welClappCustomerResult.id))
                                    {
                                        HashSet<string> wPhones = new HashSet<string>();
                                        if (!String.IsNullOrEmpty(welClappCustomerResult.phone))
                                        {
                                            wPhones.Add(welClappCustomerResult.phone);
                                        }
                                        if (!String.IsNullOrEmpty(welClappCustomerResult.mobilePhone1))
                                        {
                                            wPhones.Add(welClappCustomerResult.mobilePhone1);
                                        }

                                        // The address is read even when the customer has no phone;
                                        // in that case the loop below adds nothing.
                                        string wStreet = "";
                                        string wCity = "";
                                        string wCountryCode = "";
                                        if ((welClappCustomerResult.addresses != null) && (welClappCustomerResult.addresses.Count > 0))
                                        {
                                            wStreet = welClappCustomerResult.addresses[0].street1;
                                            wCity = welClappCustomerResult.addresses[0].city;
                                            wCountryCode = welClappCustomerResult.addresses[0].countryCode;
                                        }

                                        // For an organization, company "Acme" and company2 null
                                        // gives "Acme " trimmed to "Acme"; for a person, the first
                                        // and last names are joined the same way.
                                        string wDisplayName = welClappCustomerResult.partyType == "ORGANIZATION" ? (welClappCustomerResult.company + " " + welClappCustomerResult.company2).Trim() : (welClappCustomerResult.firstName + " " + welClappCustomerResult.lastName).Trim();
                                        // Organizations get an empty Organization column, since
                                        // their name already holds the company; persons get their
                                        // personCompany and company2.
                                        string wOrganizationName = welClappCustomerResult.partyType == "ORGANIZATION" ? "" : (welClappCustomerResult.personCompany + " " + welClappCustomerResult.company2).Trim();

                                        // Send one row for each number
                                        foreach (string wPhone in wPhones)
                                        {
                                            List<string> wResultRow = new List<string>();
                                            wResultRow.Add(wPhone);
                                            wResultRow.Add(wDisplayName ?? "");
                                            wResultRow.Add(wOrganizationName ?? "");
                                            wResultRow.Add(welClappCustomerResult.email ?? "");
                                            wResultRow.Add(wStreet ?? "");
                                            wResultRow.Add(wCity ?? "");
                                            wResultRow.Add(wCountryCode ?? "");
                                            // The link opens the customer's own party page by its
                                            // id.
                                            wResultRow.Add(mDomain + "/webapp/view/party/PartyDetail.page?entityId=" + welClappCustomerResult.id);

                                            aList.Add(wResultRow.Select(d => d.Trim()).ToArray());
                                        }
                                    }

                                    // Check contact informations
                                    if ((welClappCustomerResult.contacts != null) && (welClappCustomerResult.contacts.Count > 0))
                                    {
                                        foreach (WeClappGetResponseResultContact welClappCustomerContact in welClappCustomerResult.contacts)
                                        {
                                            if (!string.IsNullOrEmpty(welClappCustomerContact.id))
                                            {
                                                HashSet<string> wPhones = new HashSet<string>();
                                                if (!String.IsNullOrEmpty(welClappCustomerContact.phone))
                                                {
                                                    wPhones.Add(welClappCustomerContact.phone);
                                                }
                                                if (!String.IsNullOrEmpty(welClappCustomerContact.mobilePhone1))
                                                {
                                                    wPhones.Add(welClappCustomerContact.mobilePhone1);
                                                }

                                                // Contacts without a number are skipped silently and
                                                // are not counted.
                                                if (wPhones.Count > 0)
                                                {
                                                    string wStreet = "";
                                                    string wCity = "";
                                                    string wCountryCode = "";
                                                    if (welClappCustomerContact.addresses != null && welClappCustomerContact.addresses.Count > 0)
                                                    {
                                                        wStreet = welClappCustomerContact.addresses[0].street1;
                                                        wCity = welClappCustomerContact.addresses[0].city;
                                                        wCountryCode = welClappCustomerContact.addresses[0].countryCode;
                                                    }

                                                    // Example: contact personCompany empty, customer
                                                    // company "Acme" and contact company2 "Sales" give
                                                    // "Acme Sales".
                                                    string wOrganizationName = !string.IsNullOrEmpty(welClappCustomerContact.personCompany) ? welClappCustomerContact.personCompany : (welClappCustomerResult.company ?? "");
                                                            wOrganizationName = (wOrganizationName + " " + welClappCustomerContact.company2).Trim();

                                                    // Send one row for each phone
                                                    foreach (string wPhone in wPhones)
                                                    {
                                                        List<string> wResultRow = new List<string>();
                                                        wResultRow.Add(wPhone);
                                                        wResultRow.Add((welClappCustomerContact.firstName + " " + welClappCustomerContact.lastName).Trim());
                                                        wResultRow.Add(wOrganizationName ?? "");
                                                        wResultRow.Add(welClappCustomerContact.email ?? "");
                                                        wResultRow.Add(wStreet ?? "");
                                                        wResultRow.Add(wCity ?? "");
                                                        wResultRow.Add(wCountryCode ?? "");
                                                        wResultRow.Add(mDomain + "/webapp/view/party/PartyDetail.page?entityId=" + welClappCustomerContact.id);

                                                        aList.Add(wResultRow.Select(d => d.Trim()).ToArray());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in one customer, including its nested contacts, is
                                    // logged and the rest of the page continues.
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Customer on page . " + ex.Message);
                                }
                            }
                        }

                        // Customer paging ends on the first page that holds no entries at all.
                        if (wAnyCustomer)
                        {
                            mCustomersPage++;
                        }
                        else
                        {
                            mCustomerDone = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For "ActiveSettings" returns the normalized domain and the authentication token (under
        /// the key "ApiKey"); any other request returns null.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            FireLogEvent(TDatasourceLogLevelEnum.Trace, "DatasourceGetInfo (Info=" + aInfo + ")");

            if (aInfo == "ActiveSettings")
            {
                Dictionary<string, object> wSettings = new Dictionary<string, object>();
                wSettings["Domain"] = mDomain;
                wSettings["ApiKey"] = mSetting.AuthenticationToken;

                return wSettings;
            }
            return null;
        }
    }
}
