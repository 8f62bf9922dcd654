/*
 * Reads contacts and companies from the InfusionSoft REST API and turns each phone number into a
 * row of eight text columns for the datasource base class. InitializeDatasource parses the JSON
 * settings, takes a bearer token either straight from the settings or by exchanging a refresh
 * token through a CRM endpoint, and normalizes the domain used to build popup links.
 * AddDatasourceRows is then called repeatedly: it drains the contact pages first and the company
 * pages second. Each page fetch advances a stored next-page URL until the API stops returning a
 * new one. The refresh token returned by each exchange, and the settings token it came from, are
 * kept DPAPI-encrypted in the machine registry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BravaLor.Datasource2;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace PelteRen
{
    //Json settings
    public class TInfusionSoftDatasourceSettings
	{
		/// <summary>
		/// Base address used to build popup links; it may be given with or without the https scheme
		/// and trailing slash, and InitializeDatasource fills them in.
		/// </summary>
		public string Domain { get; set; }
		/// <summary>
		/// When set, it is used as the bearer token directly, and no refresh exchange or registry
		/// access happens.
		/// </summary>
		public string AccessToken { get; set; }
        /// <summary>
        /// Required even when AccessToken is set; it seeds the refresh exchange and is compared
        /// with the registry copy to detect a changed setting.
        /// </summary>
        public string RefreshToken { get; set; }
	}

    /// <summary>
    /// Paging state lives in the fields below, so one instance handles one import run: the done
    /// flags are never reset once set.
    /// </summary>
    public class TDatasourceInfusionSoft : TDatasourceBase
    {
        //---------------------------------------------------------------------

        const string cRestUri = @"https://api.infusionsoft.com/crm/rest/v1/";

        /// <summary>
        /// Opened under LocalMachine; each integration stores its two values there under names
        /// built from IntegrationGuid.
        /// </summary>
        const string cRegistryBase = @"SOFTWARE\BravaLor\Datasources\InfusionSoft";

        //---------------------------------------------------------------------

        private string mAccessToken = "";
        /// <summary>
        /// Normalized popup base, always ending in a slash after initialization, so the relative
        /// edit-page paths can be appended directly.
        /// </summary>
        private string mDomain = "";
        /// <summary>
        /// Added to mContactsIndex for progress reports and for the aIndex result; this class never
        /// changes either value.
        /// </summary>
        private int mCompaniesIndex = 0;
        /// <summary>
        /// Set once the company pages are exhausted or come back empty; AddDatasourceRows then
        /// skips companies.
        /// </summary>
        private bool mCompaniesDone = false;
        /// <summary>
        /// Empty until the first company page has been read; an empty value means the first page is
        /// requested.
        /// </summary>
        private string mCompaniesNextUrl = "";
        private int mContactsIndex = 0;
        /// <summary>
        /// Must become true before any company page is fetched, because contacts are drained first.
        /// </summary>
        private bool mContactsDone = false;
        /// <summary>
        /// Holds the "next" link of the last contact page; it is also compared with the new link to
        /// detect a repeat.
        /// </summary>
        private string mContactsNextUrl = "";
        /// <summary>
        /// Parsed settings, kept so the token exchange can compare the settings refresh token with
        /// the registry copy.
        /// </summary>
        private TInfusionSoftDatasourceSettings mSettings;

        //Overrides
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            //See if we have to query more Contacts
            try
            {
                // A page can add more rows than requested, because one contact gives a row per
                // phone number, so aList may end up longer than aRequestSize.
                while (aList.Count < aRequestSize && !mContactsDone)
                {
                    // Each call fetches exactly one page and either stores the next link or sets
                    // mContactsDone, so this loop always moves forward or ends.
                    AddDatasourceRowsContacts(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsIndex + mCompaniesIndex, aTotal);

                    if (mContactsDone)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Info, "Contacts query finished with " + mContactsIndex.ToString() + " items");
                    }
                }
            }
            catch (Exception E)
            {
                // Any exception here, from HTTP failure to a bad JSON shape, ends the import:
                // companies are not queried and Failed is set.
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Contacts: " + E.Message);
                Failed = true;
                return false;
            }


            //See if we have to query more Companies
            try
            {
                // Only reached with room left once contacts are done; otherwise this loop is
                // skipped and companies wait for a later call.
                while (aList.Count < aRequestSize && !mCompaniesDone)
                {
                    AddDatasourceRowsCompanies(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsIndex + mCompaniesIndex, aTotal);

                    if (mCompaniesDone)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Info, "Companies query finished with " + mCompaniesIndex.ToString() + " items");
                    }
                }
            }
            catch (Exception E)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Companies: " + E.Message);
                Failed = true;
                return false;
            }


            //Done
            aIndex = mContactsIndex + mCompaniesIndex;
            // True while either source still has pages, telling the caller to call again; false
            // once both are drained.
            return !mContactsDone || !mCompaniesDone;
        }


        /// <summary>
        /// Fetches one page of contacts and appends one row per non-empty phone number, in the
        /// column order set up by CreateDatasourceFields.
        /// </summary>
        protected void AddDatasourceRowsContacts(List<string[]> aList)
        {
            // An empty next link means no page has been read yet, so the request starts at the
            // contacts collection.
            string tmpurl = mContactsNextUrl;
            if (string.IsNullOrEmpty(tmpurl))
            {
                tmpurl = cRestUri + "contacts";
            }

            HttpWebRequest tmpHttpWebRequest = (HttpWebRequest)WebRequest.Create(tmpurl);
            // The bearer token comes from InitializeDatasource; there is no retry with a refreshed
            // token here, so an expired token fails the page.
            tmpHttpWebRequest.Headers["Authorization"] = "Bearer " + mAccessToken;
            tmpHttpWebRequest.ContentType = "application/json";
            tmpHttpWebRequest.Accept = "application/json";
            tmpHttpWebRequest.Method = "GET";
            tmpHttpWebRequest.Timeout = 60000;

            WebExceptionStatus status = WebExceptionStatus.Pending;
            HttpStatusCode? responsecode = null;
            string responsebody = null;

            // PerformHttpRequest fills status, responsecode and responsebody by reference, and the
            // failure branch below reports them.
            if (PerformHttpRequest(tmpHttpWebRequest, new HttpStatusCode[0], false, true, new int[] { 30000 }, ref status, ref responsecode, ref responsebody, 0u))
            {
                JObject obj = JObject.Parse(responsebody);
                // If the "contacts" key is missing, json is null and the page counts as the last
                // one.
                JArray json = (JArray)obj["contacts"];
                if (json != null && json.Count > 0)
                {
                    foreach (JObject item in json)
                    {
                        // A null part concatenates as an empty string, and the trims drop the
                        // extra spaces: given "Ann", no middle name and family "Lee" gives "Ann"
                        // then "Ann Lee"; with middle "B" it gives "Ann B Lee".
                        string displayname = ((string)item["given_name"] + " " + (string)item["middle_name"]).Trim() + " " + (string)item["family_name"];
                        displayname = displayname.Trim();

                        string organization = (string)item["company_name"];
                        if (string.IsNullOrEmpty(organization))
                        {
                            try
                            {
                                // Falls back to the nested company object; if that object is
                                // absent, indexing null throws and the catch leaves organization
                                // null, later written as "".
                                organization = (string)item["company"]["company_name"];
                            }
                            catch { }
                        }

                        string email = "";
                        try
                        {
                            // Only the first address is used; a missing array makes Count throw,
                            // and the catch leaves email as "".
                            JArray emailaddresses = (JArray)item["email_addresses"];
                            if (emailaddresses.Count > 0)
                            {
                                email = (string)emailaddresses[0]["email"];
                            }
                        }
                        catch { }

                        string address = "";
                        string city = "";
                        string country = "";
                        try
                        {
                            // Only the first postal address is used. line1 and line2 are joined
                            // with a space and trimmed, so one missing line leaves no stray space.
                            JArray addresses = (JArray)item["addresses"];
                            if (addresses.Count > 0)
                            {
                                address = ((string)addresses[0]["line1"] + " " + (string)addresses[0]["line2"]).Trim();
                                city = (string)addresses[0]["locality"];
                                country = (string)addresses[0]["country_code"];
                            }
                        }
                        catch { }

                        string id = (string)item["id"] ?? "";
                        // Edit-page link for this contact, built from the normalized domain plus
                        // the contact id; a missing id leaves the link ending in "ID=".
                        string popup = mDomain + "Contact/manageContact.jsp?view=edit&ID=" + id;

                        try
                        {
                            // A contact with no phone_numbers array makes the foreach throw on
                            // null, and the catch skips it, so contacts without phones produce no
                            // rows.
                            JArray phones = (JArray)item["phone_numbers"];
                            foreach (JObject phonenumber in phones)
                            {
                                string phone = (string)phonenumber["number"];
                                if (!string.IsNullOrEmpty(phone))
                                {
                                    // Each value here is non-null, either from the ?? defaults or
                                    // by construction, which the Trim in the Select below relies
                                    // on.
                                    List<string> row = new List<string>();
                                    row.Add(phone);
                                    row.Add(displayname);
                                    row.Add(organization ?? "");
                                    row.Add(email ?? "");
                                    row.Add(address);
                                    row.Add(city ?? "");
                                    row.Add(country ?? "");
                                    row.Add(popup);

                                    aList.Add(row.Select(d => d.Trim()).ToArray());
                                }
                            }
                        }
                        catch { }
                    }

                    //Handle paging of Contacts
                    tmpurl = (string)obj["next"];
                    // Stops when there is no next link, or when the API returns the same link
                    // again, which would otherwise request the same page forever.
                    if (string.IsNullOrEmpty(tmpurl) || tmpurl == mContactsNextUrl)
                    {
                        mContactsDone = true;
                    }
                    else
                    {
                        mContactsNextUrl = tmpurl;
                    }
                }
                else
                {
                    // An empty or missing page ends paging even if the response also carried a
                    // next link.
                    mContactsDone = true;
                }
            }
            else
            {
                // A null responsecode prints as an empty string; the exception is caught and
                // logged by AddDatasourceRows.
                throw new Exception("Status=" + status.ToString() + ", ResponseCode=" + responsecode.ToString() + ", ResponseBody=" + responsebody);
            }
        }

        /// <summary>
        /// Same paging scheme as contacts, but each company has a single address and a single phone
        /// object, so it adds at most one row.
        /// </summary>
        protected void AddDatasourceRowsCompanies(List<string[]> aList)
        {
            string tmpurl = mCompaniesNextUrl;
            if (string.IsNullOrEmpty(tmpurl))
            {
                tmpurl = cRestUri + "companies";
            }

            HttpWebRequest tmpHttpWebRequest = (HttpWebRequest)WebRequest.Create(tmpurl);
            tmpHttpWebRequest.Headers["Authorization"] = "Bearer " + mAccessToken;
            tmpHttpWebRequest.ContentType = "application/json";
            tmpHttpWebRequest.Accept = "application/json";
            tmpHttpWebRequest.Method = "GET";
            tmpHttpWebRequest.Timeout = 60000;

            WebExceptionStatus status = WebExceptionStatus.Pending;
            HttpStatusCode? responsecode = null;
            string responsebody = null;

            if (PerformHttpRequest(tmpHttpWebRequest, new HttpStatusCode[0], false, true, new int[] { 30000 }, ref status, ref responsecode, ref responsebody, 0u))
            {
                JObject obj = JObject.Parse(responsebody);
                // If the "companies" key is missing, json is null and the page counts as the last
                // one.
                JArray json = (JArray)obj["companies"];
                if (json != null && json.Count > 0)
                {
                    foreach (JObject item in json)
                    {
                        string organization = (string)item["company_name"];
                        string email = (string)item["email_address"];

                        string address = "";
                        string city = "";
                        string country = "";
                        try
                        {
                            // A missing address object makes the first indexer throw, and the
                            // catch leaves all three values as "".
                            JObject addresses = (JObject)item["address"];
                            address = ((string)addresses["line1"] + " " + (string)addresses["line2"]).Trim();
                            city = (string)addresses["locality"];
                            country = (string)addresses["country_code"];
                        }
                        catch { }

                        string id = (string)item["id"] ?? "";
                        string popup = mDomain + "Company/manageCompany.jsp?view=edit&ID=" + id;

                        try
                        {
                            // If phone_number is absent, the cast gives null and indexing it
                            // throws; the catch then skips the company with no row.
                            JObject phone = (JObject)item["phone_number"];
                            string phonenumber = (string)phone["number"];
                            if (!string.IsNullOrEmpty(phonenumber))
                            {
                                List<string> row = new List<string>();
                                row.Add(phonenumber);
                                // The company name fills the display-name column and the
                                // organization column is left empty, keeping the same eight-column
                                // order as contact rows.
                                row.Add(organization ?? "");
                                row.Add("");
                                row.Add(email ?? "");
                                row.Add(address);
                                row.Add(city ?? "");
                                row.Add(country ?? "");
                                row.Add(popup);

                                aList.Add(row.Select(d => d.Trim()).ToArray());
                            }
                        }
                        catch { }
                    }

                    //Handle paging of companies
                    tmpurl = (string)obj["next"];
                    // Same termination rule as contacts: no next link, or a repeat of the stored
                    // one, ends company paging.
                    if (string.IsNullOrEmpty(tmpurl) || tmpurl == mCompaniesNextUrl)
                    {
                        mCompaniesDone = true;
                    }
                    else
                    {
                        mCompaniesNextUrl = tmpurl;
                    }
                }
                else
                {
                    // An empty or missing page ends company paging.
                    mCompaniesDone = true;
                }
            }
            else
            {
                // Thrown to AddDatasourceRows, which logs it, sets Failed and stops the import.
                throw new Exception("Status=" + status.ToString() + ", ResponseCode=" + responsecode.ToString() + ", ResponseBody=" + responsebody);
            }
        }


        /// <summary>
        /// Declares the eight columns in the exact order both row builders fill their arrays;
        /// reordering here without reordering them would shift the values into the wrong fields.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_PHONE, FieldLabel = TDatasourceConstants.F_PHONE, FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_DISPLAYNAME, FieldLabel = TDatasourceConstants.F_DISPLAYNAME, FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_ORGANIZATION, FieldLabel = TDatasourceConstants.F_ORGANIZATION, FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_EMAILADDRESS, FieldLabel = TDatasourceConstants.F_EMAILADDRESS, FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_ADDRESS, FieldLabel = TDatasourceConstants.F_ADDRESS, FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_CITY, FieldLabel = TDatasourceConstants.F_CITY, FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_COUNTRY, FieldLabel = TDatasourceConstants.F_COUNTRY, FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = TDatasourceConstants.F_POPUPURI, FieldLabel = TDatasourceConstants.F_POPUPURI, FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
        }

        /// <summary>
        /// Picks a refresh token, exchanges it through the CRM endpoint for a new access and
        /// refresh token pair, and persists the new refresh token. For example: settings token A,
        /// empty registry, so A is used, B comes back, B is stored and A is recorded as initial.
        /// Next run: initial A still equals settings A, so B is used. If settings change to D, then
        /// D is used and D becomes the new initial.
        /// </summary>
        protected void GetAccessTokenFromRefreshToken(int aRetries = 0)
        {
            string refreshtoken = RegistryReadRefreshToken();
            // Both reads return null on a missing value or any decrypt error, and null then takes
            // the same path as a first run.
            string initialrefreshtoken = RegistryReadInitialRefreshToken();


            string currentrefreshtoken;
            if (string.IsNullOrEmpty(refreshtoken))
            {
                //read from settings
                currentrefreshtoken = mSettings.RefreshToken;
            }
            else
            {
                // A differing initial token means the settings token was replaced since the
                // registry copy was made, so the stored rotated token is ignored.
                if (initialrefreshtoken != mSettings.RefreshToken)
                {
                    //use settings refreshtoken
                    currentrefreshtoken = mSettings.RefreshToken;
                    // Cleared so that the replaced settings token is recorded as the new initial
                    // once the exchange succeeds.
                    initialrefreshtoken = "";
                }
                else
                {
                    //use registry refreshtoken
                    currentrefreshtoken = refreshtoken;
                }
            }

            TCrmFrontendTokenResponse result;
            try
            {
                // CrmPost is a base-class call; only its HTTP error type is translated here, and
                // any other exception passes through unchanged.
                result = CrmPost<TCrmFrontendTokenResponse>("api/infusionsoft/tokens", new { RefreshToken = currentrefreshtoken });
            }
            catch (TDatasourceBase.DatasourceHttpException E)
            {
                throw new Exception("Error when performing GetAccessTokenFromRefreshToken. Status=" + E.ResponseError + ", ResponseCode=" + E.ResponseCode + ", ResponseBody=" + E.ResponseBody);
            }

            // A null response yields a null token, which the check below turns into an exception.
            mAccessToken = result?.AccessToken;
            if (string.IsNullOrEmpty(mAccessToken))
            {
                FireLogEvent(TDatasourceLogLevelEnum.Info, "InfusionSoft GetAccessTokenFromRefreshToken() returned no accesstoken");
                throw new Exception("Token query returned no access token");
            }

            refreshtoken = result.RefreshToken;
            if (string.IsNullOrEmpty(refreshtoken))
            {
                FireLogEvent(TDatasourceLogLevelEnum.Info, "InfusionSoft GetAccessTokenFromRefreshToken() returned no refreshtoken");
                throw new Exception("Token query returned no refresh token");
            }
            // Written before the initial token, and write failures are only logged, so a run can
            // succeed without persisting the token it received.
            RegistryWriteRefreshToken(refreshtoken);

            if (string.IsNullOrEmpty(initialrefreshtoken))
            {
                // Only on first use or after a settings change; otherwise the recorded initial
                // token stays as it is.
                RegistryWriteInitialRefreshToken(mSettings.RefreshToken);
            }
        }

        /// <summary>
        /// Must run before any AddDatasourceRows call, since it sets the bearer token and the popup
        /// domain that every page request and row use.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            FireLogEvent(TDatasourceLogLevelEnum.Trace, "Infolinq initialize");
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            // Bad JSON makes DeserializeObject throw, and an input of the literal null gives a
            // null object, which the check below rejects.
            mSettings = JsonConvert.DeserializeObject<TInfusionSoftDatasourceSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid InfusionSoft settings.");
            }
            // Checked before the access-token branch, so a configuration with only an access token
            // is still rejected.
            if (string.IsNullOrEmpty(mSettings.RefreshToken))
            {
                throw new ArgumentNullException("RefreshToken");
            }

            //obtain accesstoken
            if(!string.IsNullOrEmpty(mSettings.AccessToken))
            {
                //use accesstoken from settings
                mAccessToken = mSettings.AccessToken;
            }
            else
            {
                //obtain accesstoken from refreshtoken
                GetAccessTokenFromRefreshToken();
            }

            // Covers a settings access token that somehow ends up empty; the refresh path already
            // throws on an empty token.
            if (string.IsNullOrEmpty(mAccessToken))
            {
                throw new Exception("Unable to retrieve access token");
            }
            FireLogEvent(TDatasourceLogLevelEnum.Info, "Using AccessToken");


            //Domain for popups: with https and ending /
            mDomain = mSettings.Domain;
            if (string.IsNullOrEmpty(mDomain))
            {
                // Used when no domain is configured; the scheme checks below apply only to
                // configured values.
                mDomain = "http://keap.app/";
            }
            else
            {
                // The prefix checks are case-sensitive and run in order: an explicit http scheme
                // is rejected, a bare host gets https prefixed, and a missing slash is appended.
                if (mDomain.StartsWith("http://"))
                {
                    throw new Exception("Domain http protocol is not allowed. Please use https");
                }
                if (!mDomain.StartsWith("https://"))
                {
                    mDomain = "https://" + mDomain;
                }
                if (!mDomain.EndsWith("/"))
                {
                    mDomain += "/";
                }
            }
        }

#region Registry

        /// <summary>
        /// Extra entropy passed to both Protect and Unprotect; the read and write paths must use
        /// the same bytes or decryption fails and the reads return null.
        /// </summary>
        private static readonly byte[] cRegistryExtraPass = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Returns the settings refresh token from which the stored rotated token descends, or null
        /// when it cannot be read.
        /// </summary>
        protected string RegistryReadInitialRefreshToken()
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Reading infusionsoft initialrefreshtoken");
                // CreateSubKey opens the key for writing and creates it if absent, so even a read
                // needs write access to that machine-wide key.
                RegistryKey CompanyKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                
                // A missing value makes GetValue return null and ToString throw, which the catch
                // turns into a null result.
                string tmpValue = CompanyKey.GetValue(IntegrationGuid + " InitialRefreshToken").ToString();
                byte[] tmp = Convert.FromBase64String(tmpValue);
                // LocalMachine scope means any account on this machine can decrypt the value,
                // while copying it to another machine makes Unprotect fail.
                byte[] decVal = ProtectedData.Unprotect(tmp, cRegistryExtraPass, DataProtectionScope.LocalMachine);
                // UTF-16 decoding matches the Encoding.Unicode used by the write methods.
                return Encoding.Unicode.GetString(decVal);
            }
            catch (Exception E)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Unable to read infusionsoft initialrefreshtoken. Error: " + E.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the latest refresh token received from the exchange, stored under the bare
        /// integration GUID, or null on any failure.
        /// </summary>
        protected string RegistryReadRefreshToken()
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Reading infusionsoft refreshtoken");
                RegistryKey CompanyKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                
                // A missing value, bad base64 or a failed decrypt all land in the catch below and
                // give null.
                string tmpValue = CompanyKey.GetValue(IntegrationGuid).ToString();
                byte[] tmp = Convert.FromBase64String(tmpValue);
                byte[] decVal = ProtectedData.Unprotect(tmp, cRegistryExtraPass, DataProtectionScope.LocalMachine);
                return Encoding.Unicode.GetString(decVal);
            }
            catch (Exception E)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Unable to read infusionsoft refreshtoken. Error: " + E.Message);
                return null;
            }
        }
        /// <summary>
        /// Encrypts and stores the settings token the current rotated token came from; errors are
        /// logged, not thrown.
        /// </summary>
        protected void RegistryWriteInitialRefreshToken(string aRefreshToken)
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Writing infusionsoft initialrefreshtoken");

                // Encoded as UTF-16 so the read methods can restore the exact string.
                byte[] toencrypt = Encoding.Unicode.GetBytes(aRefreshToken);
                byte[] encVal = ProtectedData.Protect(toencrypt, cRegistryExtraPass, DataProtectionScope.LocalMachine);
                string encryptedstring = Convert.ToBase64String(encVal);

                RegistryKey CompanyKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                
                // The suffix keeps this value apart from the rotated token stored under the bare
                // GUID.
                CompanyKey.SetValue(IntegrationGuid + " InitialRefreshToken", encryptedstring);
            }
            catch (Exception E)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Unable to write infusionsoft refreshtoken. Error: " + E.Message);
            }
        }

        /// <summary>
        /// Encrypts and stores the newest refresh token, which the next token exchange reuses while
        /// the settings token is unchanged.
        /// </summary>
        protected void RegistryWriteRefreshToken(string aRefreshToken)
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Writing infusionsoft refreshtoken");

                byte[] toencrypt = Encoding.Unicode.GetBytes(aRefreshToken);
                byte[] encVal = ProtectedData.Protect(toencrypt, cRegistryExtraPass, DataProtectionScope.LocalMachine);
                string encryptedstring = Convert.ToBase64String(encVal);

                RegistryKey CompanyKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                
                // Overwrites the previous token, so only the most recent one is kept.
                CompanyKey.SetValue(IntegrationGuid, encryptedstring);
            }
            catch (Exception E)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Unable to write infusionsoft refreshtoken. Error: " + E.Message);
            }
        }
        #endregion
    }
}
