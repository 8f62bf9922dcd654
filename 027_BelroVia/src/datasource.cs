/*
 * Loads contacts and clients from a remote REST API into a flat table of string rows for the
 * datasource framework. InitializeDatasource checks the credentials, then GetCompanies pages
 * through the company list and builds one CompanyRecord per company, seeded with first-page
 * contact and client URLs. The framework then calls AddDatasourceRows repeatedly. For each company
 * it fetches contact pages, then client pages, until the batch is full. Each page's next-page URL
 * is written back into the record, so the next call resumes where the last one stopped. Rows have
 * ten columns in the order CreateDatasourceFields declares, and the two found-counters persist
 * across calls to drive the index and progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using BravaLor;
using BravaLor.Datasource2;
using System.IO;

namespace BelroVia
{
    /// <summary>
    /// Credentials read from the datasource settings JSON; InitializeDatasource rejects null or
    /// empty values, and every request sends them as an HTTP Basic authorization header.
    /// </summary>
    public class OnViewSettings
    {
        public String Username { set; get; }
        public String Password { set; get; }
    }

    /// <summary>
    /// One page of the company listing; GetCompanies keeps requesting NextPage until it is null or
    /// empty, or until a page has no content.
    /// </summary>
    public class OnViewGetResponseCompanies
    {
        public String NextPage { set; get; }
        public List<OnViewGetResponseCompaniesContent> Content { set; get; }
    }

    /// <summary>
    /// Entries with an empty Guid are dropped, because the Guid is embedded in the contact and
    /// client URLs; Bedrijfsnaam becomes the company name column.
    /// </summary>
    public class OnViewGetResponseCompaniesContent
    {
        public String Guid { set; get; }
        public String Bedrijfsnaam { set; get; }
    }

    /// <summary>
    /// One page of contacts; a null or empty Content ends paging for the company even when NextPage
    /// is set.
    /// </summary>
    public class OnViewGetResponseContacts
    {
        public String NextPage { set; get; }
        public List<OnViewGetResponseContactsContent> Content { set; get; }
    }

    /// <summary>
    /// A contact becomes exactly one row, and only when Phone is non-empty.
    /// </summary>
    public class OnViewGetResponseContactsContent
    {
        public Int32? RecId { set; get; }
        public String Name { set; get; }
        public String Phone { set; get; }
        public String Email { set; get; }
    }

    /// <summary>
    /// One page of clients, paged the same way as contacts.
    /// </summary>
    public class OnViewGetResponseClients
    {
        public String NextPage { set; get; }
        public List<OnViewGetResponseClientsContent> Content { set; get; }
    }

    /// <summary>
    /// A client becomes one row per distinct non-empty number among Telephone and MobileTelephone,
    /// or no row when both are empty.
    /// </summary>
    public class OnViewGetResponseClientsContent
    {
        public Int32? RecId { set; get; }
        public String LastName { set; get; }
        public String Preposition { set; get; }
        public String GivenNames { set; get; }
        public String Telephone { set; get; }
        public String MobileTelephone { set; get; }
        public String EmailAddress { set; get; }
        public OnViewGetResponseClientsContentAddress Address { set; get; }
    }

    /// <summary>
    /// Streetname and Housenumber are joined into the Address column; PostalCode and City fill
    /// their own columns.
    /// </summary>
    public class OnViewGetResponseClientsContentAddress
    {
        public String Streetname { set; get; }
        public String Housenumber { set; get; }
        public String PostalCode { set; get; }
        public String City { set; get; }
    }

    /// <summary>
    /// Per-company paging cursor: the URL fields hold the next page to fetch, and the Done flags
    /// turn true once a fetch returns a null or empty next page. AddDatasourceRows finishes a
    /// company's contacts before starting its clients.
    /// </summary>
    public class CompanyRecord
    {
        public String Guid { set; get; } = "";
        public String Name { set; get; } = "";
        public String ContactURL { set; get; } = "";
        public bool ContactsDone { set; get; } = false;
        public String ClientURL { set; get; } = "";
        public bool ClientsDone { set; get; } = false;
    }

    public class TDatasourceOnView : TDatasourceBase
    {
        /// <summary>
        /// Set in InitializeDatasource and read by every request to build the authorization header.
        /// </summary>
        private OnViewSettings mSettings;
        /// <summary>
        /// Filled only by GetCompanies; its order fixes the order in which companies are read.
        /// </summary>
        private List<CompanyRecord> mCompanies = new List<CompanyRecord>();
        /// <summary>
        /// Running totals across all AddDatasourceRows calls. A client counts once even when it
        /// yields two rows, so the sum counts records, not rows.
        /// </summary>
        private int mContactsFound = 0;
        private int mClientsFound = 0;

        /// <summary>
        /// Fills aList with up to one batch and returns whether any company still has pages left.
        /// Finished companies are passed over because their while conditions are already false.
        /// Pages are added whole, so aList can end above aRequestSize. Example: with a batch of 50,
        /// a first contact page of 80 rows stops the loop at 80, and the next call resumes from the
        /// stored ContactURL.
        /// </summary>
        protected override Boolean AddDatasourceRows(ref int aIndex, int aRequestSize, Int32?aTotal, List<string[]>aList)
        {
            //Contacts
            foreach (CompanyRecord lCompany in mCompanies)
            {
                try
                {
                    // The size check comes before each fetch, so a request is only made while the
                    // batch still has room.
                    while (aList.Count < aRequestSize && !lCompany.ContactsDone)
                    {
                        lCompany.ContactURL = AddDatasourceRowsContacts(aList, lCompany);
                        // A null return (empty page) and a missing NextPage both mark the contacts
                        // as done.
                        lCompany.ContactsDone = String.IsNullOrEmpty(lCompany.ContactURL);
                        // Progress uses the cumulative record count and passes aTotal through
                        // unchanged.
                        FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound + mClientsFound, aTotal);
                    }
                    // Leaving the loop here defers this company's clients, and all later
                    // companies, to the next call.
                    if (aList.Count >= aRequestSize)
                        break;
                }
                catch (WebException lWebEx)
                {
                    // Each recognised status (401, 404, 500) gets its own message with the server
                    // body. Other web failures, including a 429 rethrown after its retries, get
                    // the generic message.
                    String lResponse = "";
                    if (HttpResponseUnauthorized(lWebEx, ref lResponse))
                        LogErrorAndThrow("Error querying contacts: OnView returned 401-Unauthorized. The company GUID provided by the GetCompany function is invalid - Server response: " + lResponse);
                    if (HttpResponseNotFound(lWebEx, ref lResponse))
                        LogErrorAndThrow("Error querying contacts: OnView returned 404-NotFound. The company GUID value is null - Server response: " + lResponse);
                    if (HttpResponseInternalServerError(lWebEx, ref lResponse))
                        LogErrorAndThrow("Error querying contacts: OnView returned 500-InernalServerError. The company GUID provided by the GetCompany function has an invalid structure - Server response: " + lResponse);
                    LogErrorAndThrow("Error querying contacts: " + lWebEx.Message);
                }
                catch (Exception lEx)
                {
                    // Other failures, such as JSON parsing errors, are reported with the inner
                    // exception's message appended when one exists.
                    LogErrorAndThrow("Error querying contacts: " + lEx.Message + ". " +
                        (lEx.InnerException != null ? lEx.InnerException.Message : ""));
                }
                try
                {
                    // Runs only once contacts are done, because a full batch breaks out of the
                    // loop above first.
                    while (aList.Count < aRequestSize && !lCompany.ClientsDone)
                    {
                        lCompany.ClientURL = AddDatasourceRowsClients(aList, lCompany);
                        lCompany.ClientsDone = String.IsNullOrEmpty(lCompany.ClientURL);
                        FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound + mClientsFound, aTotal);
                    }
                    if (aList.Count >= aRequestSize)
                        break;
                }
                catch (WebException lWebEx)
                {
                    String lResponse = "";
                    if (HttpResponseUnauthorized(lWebEx, ref lResponse))
                        LogErrorAndThrow("Error querying clients: OnView returned 401-Unauthorized. The company GUID provided by the GetCompany function is invalid - Server response: " + lResponse);
                    if (HttpResponseNotFound(lWebEx, ref lResponse))
                        LogErrorAndThrow("Error querying clients: OnView returned 404-NotFound. The company GUID value is null - Server response: " + lResponse);
                    if (HttpResponseInternalServerError(lWebEx, ref lResponse))
                        LogErrorAndThrow("Error querying clients: OnView returned 500-InernalServerError. The company GUID provided by the GetCompany function has an invalid structure - Server response: " + lResponse);
                    LogErrorAndThrow("Error querying clients: " + lWebEx.Message);
                }
                catch (Exception lEx)
                {
                    LogErrorAndThrow("Error querying clients: " + lEx.Message + ". " +
                        (lEx.InnerException != null ? lEx.InnerException.Message : ""));
                }
            }
            // aIndex is set to the total records found so far, not to aList.Count.
            aIndex = mContactsFound + mClientsFound;
            bool lHasMoreData = false;
            // More data remains while any company has either flag still false, including companies
            // this call never reached.
            foreach (CompanyRecord lCompany in mCompanies)
            {
                if (!lCompany.ClientsDone || !lCompany.ContactsDone)
                {
                    lHasMoreData = true;
                    break;
                }
            }
            return lHasMoreData;
        }

        /// <summary>
        /// Fetches the page at aCompany.ContactURL, appends its rows and returns that page's
        /// NextPage, or null when the page is empty. The caller stores the result as the new
        /// ContactURL. aRateLimitExceededCount counts 429 retries already made for this page.
        /// </summary>
        protected String AddDatasourceRowsContacts(List<String[]> aList, CompanyRecord aCompany, int aRateLimitExceededCount = 0)
        {
            String lNextPage;
            try
            {
                HttpWebRequest lHttpWebRequest = (HttpWebRequest)WebRequest.Create(aCompany.ContactURL);
                lHttpWebRequest.Accept = "application/json";
                lHttpWebRequest.Method = "GET";
                // Timeout is in milliseconds, so each request may take five seconds.
                lHttpWebRequest.Timeout = 5000;
                String lAuthorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.Username + ":" + mSettings.Password));
                lHttpWebRequest.Headers["Authorization"] = "Basic " + lAuthorization;

                using (HttpWebResponse lHttpWebResponse = (HttpWebResponse)lHttpWebRequest.GetResponse())
                {
                    using (Stream lReceiveStream = lHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader lReader = new StreamReader(lReceiveStream))
                        {
                            String lResponse = lReader.ReadToEnd();
                            OnViewGetResponseContacts lOnViewGetResponseContacts = JsonConvert.DeserializeObject<OnViewGetResponseContacts>(lResponse);
                            // Returning null here makes the caller mark contacts done.
                            if (lOnViewGetResponseContacts == null || lOnViewGetResponseContacts.Content == null || lOnViewGetResponseContacts.Content.Count < 1)
                            {
                                return null;
                            }
                            foreach (OnViewGetResponseContactsContent lRow in lOnViewGetResponseContacts.Content)
                            {
                                // The null-conditional also skips null entries in Content.
                                if (!String.IsNullOrEmpty(lRow?.Phone))
                                {
                                    mContactsFound++;
                                    // A missing RecId gives an empty ID column.
                                    String lID = lRow.RecId?.ToString() ?? "";
                                    String lDisplayName = lRow.Name ?? "";
                                    String lPhone = lRow.Phone;
                                    String lEmail = lRow.Email ?? "";

                                    // Column order must match CreateDatasourceFields. The four
                                    // empty slots are City, Address, PostalCode and PopUpUri,
                                    // which contacts do not supply.
                                    List<String> lRecord = new List<String>();
                                    lRecord.Add(lID);
                                    lRecord.Add(lDisplayName);
                                    lRecord.Add(lPhone);
                                    lRecord.Add(lEmail);
                                    lRecord.Add("");
                                    lRecord.Add("");
                                    lRecord.Add("");
                                    lRecord.Add("");
                                    lRecord.Add(aCompany.Guid);
                                    lRecord.Add(aCompany.Name);
                                    // Every value is trimmed before the row is stored.
                                    aList.Add(lRecord.Select(d => d.Trim()).ToArray());
                                }
                            }
                            lNextPage = lOnViewGetResponseContacts.NextPage;
                        }
                    }
                }
            }
            catch (WebException lWebEx)
            {
                // Retry policy for HTTP 429. On the first hit with a positive Retry-After, it
                // sleeps that many seconds and retries at count 1. Otherwise, while the count is
                // below 2, it sleeps 60 seconds and retries at count 2. At count 2 it rethrows.
                // Example: Retry-After 5 gives a 5 s wait, a second 429 a 60 s wait, and a third
                // 429 reaches the caller. Retries refetch the same URL, and the sleeps block the
                // calling thread.
                int? lRetryAfter = null;
                if (HttpResponseTooManyRequests(lWebEx, ref lRetryAfter))
                {
                    Uri lUri = new Uri(aCompany.ContactURL);
                    String lQuery = lUri.Query;
                    System.Collections.Specialized.NameValueCollection lQueryString = System.Web.HttpUtility.ParseQueryString(lQuery);
                    String lOffsetStr = lQueryString["offset"];
                    int lOffset = Int32.Parse(lOffsetStr);
                    // The logged page number assumes 100 rows per page: offset 200 is logged as
                    // page 3.
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Rate limit error 429 at retreiving contacts at page=" + (lOffset / 100 + 1).ToString() + ". Retry-After=" + ((lRetryAfter == null) ? "" : lRetryAfter.ToString()));
                    if (aRateLimitExceededCount == 0 && lRetryAfter != null && lRetryAfter > 0)
                    {
                        System.Threading.Thread.Sleep(((int)lRetryAfter) * 1000);
                        // The retry's NextPage becomes this call's result, so paging continues as
                        // if the first attempt had succeeded.
                        lNextPage = AddDatasourceRowsContacts(aList, aCompany, 1);
                    }
                    else if (aRateLimitExceededCount < 2)
                    {
                        System.Threading.Thread.Sleep(60 * 1000);
                        lNextPage = AddDatasourceRowsContacts(aList, aCompany, 2);
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    // Non-429 web errors propagate to AddDatasourceRows, which turns them into
                    // status-specific messages.
                    throw;
                }
            }
            return lNextPage;
        }

        /// <summary>
        /// Same flow as AddDatasourceRowsContacts but for ClientURL, with up to one row per
        /// distinct phone number.
        /// </summary>
        protected String AddDatasourceRowsClients(List<String[]> aList, CompanyRecord aCompany, int aRateLimitExceededCount = 0, Boolean aHasRetried = false)
        {
            String lNextPage;
            try
            {
                HttpWebRequest lHttpWebRequest = (HttpWebRequest)WebRequest.Create(aCompany.ClientURL);
                lHttpWebRequest.Accept = "application/json";
                lHttpWebRequest.Method = "GET";
                lHttpWebRequest.Timeout = 5000;
                String lAuthorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.Username + ":" + mSettings.Password));
                lHttpWebRequest.Headers["Authorization"] = "Basic " + lAuthorization;

                using (HttpWebResponse lHttpWebResponse = (HttpWebResponse)lHttpWebRequest.GetResponse())
                {
                    using (Stream lReceiveStream = lHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader lReader = new StreamReader(lReceiveStream))
                        {
                            String lResponse = lReader.ReadToEnd();
                            OnViewGetResponseClients lOnViewGetResponseClients = JsonConvert.DeserializeObject<OnViewGetResponseClients>(lResponse);
                            if (lOnViewGetResponseClients == null || lOnViewGetResponseClients.Content == null || lOnViewGetResponseClients.Content.Count < 1)
                            {
                                return null;
                            }
                            foreach (OnViewGetResponseClientsContent lRow in lOnViewGetResponseClients.Content)
                            {
                                if (lRow != null)
                                {
                                    // The HashSet removes duplicates: if Telephone and
                                    // MobileTelephone hold the same string, only one row is
                                    // produced. The landline is added first, and the rows follow
                                    // the set's enumeration.
                                    HashSet<String> lTelefoons = null;
                                    if (!String.IsNullOrEmpty(lRow.MobileTelephone) || !String.IsNullOrEmpty(lRow.Telephone))
                                    {
                                        lTelefoons = new HashSet<String>();
                                        if (!String.IsNullOrEmpty(lRow.Telephone))
                                        {
                                            lTelefoons.Add(lRow.Telephone);
                                        }
                                        if (!String.IsNullOrEmpty(lRow.MobileTelephone))
                                        {
                                            lTelefoons.Add(lRow.MobileTelephone);
                                        }
                                    }
                                    // add new line for every contactnumber
                                    if (lTelefoons != null && lTelefoons.Count > 0)
                                    {
                                        // Counted once per client, before the per-number rows are
                                        // written.
                                        mClientsFound++;
                                        String lID = lRow.RecId?.ToString() ?? "";
                                        // The three name parts are joined with single spaces, then
                                        // one pass of double-space replacement and a Trim.
                                        // Example: "X", null, "Y" gives "X  Y" and then "X Y".
                                        String lDisplayName = (lRow.GivenNames + " " +
                                            lRow.Preposition + " " +
                                            lRow.LastName).Replace("  ", " ").Trim();
                                        String lEmail = lRow.EmailAddress ?? "";
                                        String lAddress = "";
                                        String lPostalCode = "";
                                        String lCity = "";
                                        if (lRow.Address != null)
                                        {
                                            // If both parts are empty, the Trim leaves an empty
                                            // Address column.
                                            lAddress = (lRow.Address.Streetname + " " + lRow.Address.Housenumber).Trim();
                                            lPostalCode = lRow.Address.PostalCode ?? "";
                                            lCity = lRow.Address.City ?? "";
                                        }
                                        // Each row repeats the same ID, name, email and address;
                                        // only the Phone column differs. PopUpUri stays empty.
                                        foreach (String lPhone in lTelefoons)
                                        {
                                            List<String> lRecord = new List<String>();
                                            lRecord.Add(lID);
                                            lRecord.Add(lDisplayName);
                                            lRecord.Add(lPhone);
                                            lRecord.Add(lEmail);
                                            lRecord.Add(lCity);
                                            lRecord.Add(lAddress);
                                            lRecord.Add(lPostalCode);
                                            lRecord.Add("");
                                            lRecord.Add(aCompany.Guid);
                                            lRecord.Add(aCompany.Name);
                                            aList.Add(lRecord.Select(d => d.Trim()).ToArray());
                                        }
                                    }
                                }
                            }
                            lNextPage = lOnViewGetResponseClients.NextPage;
                        }
                    }
                }
            }
            catch (WebException lWebEx)
            {
                // Same 429 policy and page-number logging as the contacts fetch, applied to
                // ClientURL.
                int? lRetryAfter = null;
                if (HttpResponseTooManyRequests(lWebEx, ref lRetryAfter))
                {
                    Uri lUri = new Uri(aCompany.ClientURL);
                    String lQuery = lUri.Query;
                    System.Collections.Specialized.NameValueCollection lQueryString = System.Web.HttpUtility.ParseQueryString(lQuery);
                    String lOffsetStr = lQueryString["offset"];
                    int lOffset = Int32.Parse(lOffsetStr);
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Rate limit error 429 at retreiving clients at page=" + (lOffset / 100 + 1).ToString() + ". Retry-After=" + ((lRetryAfter == null) ? "" : lRetryAfter.ToString()));
                    if (aRateLimitExceededCount == 0 && lRetryAfter != null && lRetryAfter > 0)
                    {
                        System.Threading.Thread.Sleep(((int)lRetryAfter) * 1000);
                        // A retry refetches the same ClientURL and returns that page's NextPage as
                        // this call's result.
                        lNextPage = AddDatasourceRowsClients(aList, aCompany, 1, false);
                    }
                    else if (aRateLimitExceededCount < 2)
                    {
                        System.Threading.Thread.Sleep(60 * 1000);
                        lNextPage = AddDatasourceRowsClients(aList, aCompany, 2, false);
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
            return lNextPage;
        }

        /// <summary>
        /// Declares the ten columns in the exact order both row builders fill them. Reordering or
        /// adding a field means changing both lists of Add calls, or values land in the wrong
        /// columns. Every field is enabled.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "ID",
                FieldLabel = "ID",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "DisplayName",
                FieldLabel = "DisplayName",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Phone",
                FieldLabel = "Phone",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Email",
                FieldLabel = "Email",
                FieldType = TDatasourceFieldTypeEnum.Email,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "City",
                FieldLabel = "City",
                FieldType = TDatasourceFieldTypeEnum.City,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Address",
                FieldLabel = "Address",
                FieldType = TDatasourceFieldTypeEnum.Address,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PostalCode",
                FieldLabel = "PostalCode",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "CompanyGuid",
                FieldLabel = "CompanyGuid",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "CompanyName",
                FieldLabel = "CompanyName",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
        }

        /// <summary>
        /// The base class runs first, then the settings are parsed and checked, and only then is
        /// the network used. Bad or missing credentials throw ArgumentException before any request
        /// is sent.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, Boolean aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            mSettings = JsonConvert.DeserializeObject<OnViewSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid OnView datasource settings");
            }
            if (String.IsNullOrEmpty(mSettings.Username))
            {
                throw new ArgumentException("Missing setting username");
            }
            if (String.IsNullOrEmpty(mSettings.Password))
            {
                throw new ArgumentException("Missing setting password");
            }
            // This is the only place mCompanies is filled, so it must finish before
            // AddDatasourceRows runs.
            GetCompanies();
        }

        /// <summary>
        /// Follows the company listing page by page, adding a CompanyRecord for each entry that has
        /// a Guid. Each record starts with contact and client URLs at offset 0 with a limit of 100.
        /// Entries are appended to mCompanies, which is never cleared here.
        /// </summary>
        protected void GetCompanies()
        {
            String lUriGetCompanies = "https://api.onview.nl/api/companies";
            while (!String.IsNullOrEmpty(lUriGetCompanies))
            {
                try
                {
                    HttpWebRequest lHttpWebRequest = (HttpWebRequest)WebRequest.Create(lUriGetCompanies);
                    lHttpWebRequest.Accept = "application/json";
                    lHttpWebRequest.Method = "GET";
                    lHttpWebRequest.Timeout = 5000;
                    // The URL is cleared before the request, so the loop ends unless a successful
                    // response stores a new NextPage.
                    lUriGetCompanies = "";

                    String lAuthorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.Username + ":" + mSettings.Password));
                    lHttpWebRequest.Headers["Authorization"] = "Basic " + lAuthorization;


                    using (HttpWebResponse lHttpWebResponse = (HttpWebResponse)lHttpWebRequest.GetResponse())
                    {
                        using (Stream lReceiveStream = lHttpWebResponse.GetResponseStream())
                        {
                            using (StreamReader lReader = new StreamReader(lReceiveStream))
                            {
                                String lResponse = lReader.ReadToEnd();
                                OnViewGetResponseCompanies lOnViewGetResponseCompanies = JsonConvert.DeserializeObject<OnViewGetResponseCompanies>(lResponse);
                                // An empty page throws only when no earlier page added companies;
                                // otherwise it ends paging.
                                if (lOnViewGetResponseCompanies == null || lOnViewGetResponseCompanies.Content == null || lOnViewGetResponseCompanies.Content.Count < 1)
                                {
                                    if (mCompanies.Count < 1)
                                        LogErrorAndThrow("No company found with the provided username and password.");
                                    break;
                                }
                                foreach (OnViewGetResponseCompaniesContent lCompany in lOnViewGetResponseCompanies.Content)
                                {
                                    // Null entries and entries without a Guid are skipped, because
                                    // the Guid forms part of both paging URLs.
                                    if (lCompany != null && !String.IsNullOrEmpty(lCompany.Guid))
                                    {
                                        mCompanies.Add(new CompanyRecord()
                                        {
                                            Guid = lCompany.Guid,
                                            Name = String.IsNullOrEmpty(lCompany.Bedrijfsnaam) ? ("Company " + (mCompanies.Count + 1).ToString() + " in the list") : lCompany.Bedrijfsnaam,
                                            ContactURL = "https://api.onview.nl/api/" + lCompany.Guid + "/contact?offset=0&limit=100",
                                            ContactsDone = false,
                                            ClientURL = "https://api.onview.nl/api/" + lCompany.Guid + "/client?offset=0&limit=100",
                                            ClientsDone = false,
                                        });
                                    }
                                }
                                // A null or empty NextPage ends the while loop after this page.
                                lUriGetCompanies = lOnViewGetResponseCompanies.NextPage;
                            }
                        }
                    }
                }
                catch (WebException lWebEx)
                {
                    // Only 401 gets a credentials message. Other web errors are rethrown
                    // unchanged, and the sibling catch below does not intercept them.
                    String lResponse = "";
                    if (HttpResponseUnauthorized(lWebEx, ref lResponse))
                    {
                        LogErrorAndThrow("Error querying companies: OnView returned 401-Unauthorized. Please check your username and password. - Server response: " + lResponse);
                    }
                    throw;
                }
                catch (Exception lEx)
                {
                    // Non-web failures, such as a bad URL or malformed JSON, are reported with the
                    // inner exception's message when one exists.
                    LogErrorAndThrow("Unable to request companies: " + lEx.Message + ". " +
                        (lEx.InnerException != null ? lEx.InnerException.Message : ""));
                }
            }
            // Also covers listings that returned entries none of which had a Guid, a case the
            // empty-page check does not catch.
            if (mCompanies.Count < 1)
            {
                LogErrorAndThrow("No companies found.");
            }
        }
    }
}
