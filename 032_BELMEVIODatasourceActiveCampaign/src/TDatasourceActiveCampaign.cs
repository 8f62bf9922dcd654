/*
 * Loads ActiveCampaign contacts that have a phone number as datasource rows, each tagged with the
 * title of that contact's most recently modified deal. InitializeDatasource parses the settings
 * JSON, normalizes the account and API base URLs, checks the key, and then reads every deal once
 * through GetAllDeals into a map keyed by contact id. AddDatasourceRows then calls
 * AddDatasourceRowsContacts repeatedly, and each call fetches one page of 100 contacts and turns
 * qualifying contacts into eight-value rows. The paging fields and the deal map persist between
 * calls, so rows depend on InitializeDatasource having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading;
using BravaLor.Datasource2;
using Newtonsoft.Json;

namespace BELMEVIODatasourceActiveCampaign
{
    /// <summary>
    /// Deserialized from the datasource settings JSON; AccountUrl and ApiKey are required, and an
    /// empty ApiUrl is replaced by AccountUrl during initialization.
    /// </summary>
    public class ActiveCampaignSettings
    {
        public string AccountUrl { get; set; }
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
    }

    /// Active Campaign Contact response from API
    /// 
    public class ActiveCampaignGetResponseContacts
    {
        /// <summary>
        /// Null when the response JSON has no contacts member; the reader treats null and empty the
        /// same way, as the end of the data.
        /// </summary>
        public List<ActiveCampaignGetResponseContactsContact> contacts { get; set; }
    }

    /// Active Campaign Contact response from API
    /// 
    public class ActiveCampaignGetResponseContactsContact
    {
        
        public string email { get; set; }
        public string phone { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        /// <summary>
        /// Used as the key into the deal map and as the last segment of the screen-pop URL.
        /// </summary>
        public string id { get; set; }

    }

    /// Active Campaign Deal response from API
    /// 
    public class ActiveCampaignGetResponseDeals
    {
        public List<ActiveCampaignGetResponseDealsDeal> deals { get; set; }
    }
    /// Active Campaign Deal Response from API
    /// 
    public class ActiveCampaignGetResponseDealsDeal
    {
        /// <summary>
        /// Contact id as a string; it becomes the key in mContactDeals, and deals without it are
        /// ignored.
        /// </summary>
        public string contact { get; set; }
        public string title { get; set; }
        public string mdate { get; set; }
    }

    /// <summary>
    /// Date keeps the API's mdate text unchanged; it is parsed only when two deals for one contact
    /// are compared.
    /// </summary>
    public class TDeal
    {
        public string Name { get; set; } = "";
        public string Date { get; set; } = "";
    }

    public class TDatasourceActiveCampaign : TDatasourceBase
    {
        private ActiveCampaignSettings mSettings;

        /// <summary>
        /// Both domains are stored without a trailing slash and with a scheme, so paths beginning
        /// with "/" can be appended directly.
        /// </summary>
        private string mApiDomain = "";
        private string mScreenpopDomain = "";
        /// <summary>
        /// Latest deal per contact id, plus an optional "AccessDenied" entry that is added when the
        /// deals endpoint returns 403.
        /// </summary>
        private Dictionary<string, TDeal> mContactDeals = new Dictionary<string, TDeal>();
        /// <summary>
        /// Paging state shared across AddDatasourceRows calls: mContactsFound counts rows emitted
        /// rather than contacts read, and mContactsOffset moves forward 100 per page.
        /// </summary>
        private bool mContactsDone = false;
        private int mContactsFound = 0;
        private int mContactsOffset = 0;

        /// <summary>
        /// Fetches whole pages until the list holds at least aRequestSize rows or paging ends, so
        /// one call can overshoot by up to 99 rows. It reports the running row count through aIndex
        /// and returns true while more pages may remain.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                while ((aList.Count < aRequestSize) && (!mContactsDone))
                {
                    AddDatasourceRowsContacts(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound, aTotal);
                }
            }
            catch (Exception exc)
            {
                string Msg = "Error querying Contact: " + exc.Message + ". " + ((exc.InnerException != null) ? exc.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, Msg);
                // The error is logged and then rethrown as a plain Exception that carries the
                // combined outer and inner message.
                throw new Exception(Msg);
            }
            aIndex = mContactsFound;
            return !mContactsDone;
        }

        protected void AddDatasourceRowsContacts(List<string[]> aList)
        {
            // Offset paging: limit stays at 100, and the offset comes from the shared field, so
            // each call continues where the previous one stopped.
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(mApiDomain + "/api/3/contacts?limit=100&offset=" + mContactsOffset.ToString());
            req.Headers.Add("Api-Token", mSettings.ApiKey);
            req.Accept = "application/json";
            req.Method = "GET";
            req.Timeout = 5000; //5 seconds    
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                using (Stream stream = resp.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Becomes true for any non-null contact, even one skipped for lacking a
                        // phone, so a page made up only of phone-less contacts still advances the
                        // offset rather than ending the import.
                        bool anyRecords = false;
                        string resStr = reader.ReadToEnd();
                        ActiveCampaignGetResponseContacts resObj = JsonConvert.DeserializeObject<ActiveCampaignGetResponseContacts>(resStr);
                        if ((resObj?.contacts?.Count ?? 0) > 0)
                        {
                            foreach (ActiveCampaignGetResponseContactsContact rec in resObj.contacts)
                            {
                                try
                                {
                                    if (rec != null)
                                    {
                                        anyRecords = true;
                                        if (!string.IsNullOrEmpty(rec.id) && !string.IsNullOrEmpty(rec.phone))
                                        {
                                            mContactsFound++;
                                            // For example, firstName "Ana" with a null lastName
                                            // gives "Ana " and then "Ana" after the trim.
                                            string ContactName = ((rec.firstName ?? "") + " " + (rec.lastName ?? "")).Trim();
                                            string ContactDeal = FindLatestDeal(rec.id);
                                            // The order must match the field indices 0 to 7 in
                                            // CreateDatasourceFields. The pop-up URI is the
                                            // normalized account domain plus "/app/contacts/" plus
                                            // the contact id.
                                            List<string> ItemArray = new List<string>() { rec.id, ContactName, rec.phone, "phone", "Contact", $"{mScreenpopDomain}/app/contacts/{rec.id}", rec.email ?? "", ContactDeal };
                                            // Every element is non-null at this point, because id
                                            // and phone were checked and the other values are
                                            // coalesced or built, so the Trim calls cannot throw.
                                            aList.Add(ItemArray.Select(d => d.Trim()).ToArray());
                                        }
                                    }
                                }
                                catch (Exception excInner)
                                {
                                    // A bad record is logged and skipped, and the rest of the page
                                    // is still processed.
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Contact. " + excInner.Message);
                                }
                            }
                        }
                        // A page with no non-null contacts, including an empty or missing array,
                        // is the only thing that stops contact paging.
                        if (anyRecords)
                        {
                            mContactsOffset += 100;
                            // Pauses 200 ms between pages to stay under the API rate limit.
                            Thread.Sleep(200); //throttle to avoid API limit
                        }
                        else
                        {
                            mContactsDone = true;
                        }
                    }
                }
            }
        }

        #region TDatasourceBase Implementation

        /// <summary>
        /// Field order defines the column positions used by the row arrays built in
        /// AddDatasourceRowsContacts.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField() { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false }); //0
            AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false }); //1
            AddDatasourceField(new TDatasourceField() { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false }); //2                                            
            AddDatasourceField(new TDatasourceField() { Identifier = "PhoneLabel", FieldLabel = "PhoneLabel", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false }); //3
            AddDatasourceField(new TDatasourceField() { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false }); //4
            AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false }); //5
            AddDatasourceField(new TDatasourceField() { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false }); //6
            AddDatasourceField(new TDatasourceField() { Identifier = "LastDeal", FieldLabel = "LastDeal", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false }); //7
        }

        /// <summary>
        /// Validation order matters: a missing AccountUrl throws before any URL work, ApiUrl falls
        /// back to it, and the key is checked before GetAllDeals makes its network calls.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            mSettings = JsonConvert.DeserializeObject<ActiveCampaignSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid Active Campaign Datasource settings");
            }
            if (string.IsNullOrEmpty(mSettings.AccountUrl))
            {
                throw new ArgumentException("Missing setting AccountUrl");
            }
            mScreenpopDomain = (mSettings.AccountUrl ?? "").TrimEnd('/');
            string Scheme = mScreenpopDomain.StartsWith("https://") || mScreenpopDomain.StartsWith("http://") ? "" : (mScreenpopDomain.StartsWith("//") ? "https:" : "https://");
            mScreenpopDomain = Scheme + mScreenpopDomain;

            if (string.IsNullOrEmpty(mSettings.ApiUrl))
            {
                // Writes the fallback back into mSettings, so the value stays set for the life of
                // the instance.
                mSettings.ApiUrl = mSettings.AccountUrl;
            }
            mApiDomain = (mSettings.ApiUrl ?? "").TrimEnd('/');
            string Scheme2 = mApiDomain.StartsWith("https://") || mApiDomain.StartsWith("http://") ? "" : (mApiDomain.StartsWith("//") ? "https:" : "https://");
            mApiDomain = Scheme2 + mApiDomain;

            if (string.IsNullOrEmpty(mSettings.ApiKey))
            {
                throw new ArgumentException("Missing setting ApiKey");
            }
            // Deals are loaded only once, here, and contact paging later only reads the resulting
            // map.
            GetAllDeals();
        }

        /// <summary>
        /// Pages through deals 100 at a time and keeps, for each contact id, the deal with the
        /// latest mdate. It stops when a page contains no deal that has a contact, or at the first
        /// request error, and it keeps whatever was collected up to that point without throwing.
        /// </summary>
        void GetAllDeals()
        {
            int offset = 0;
            bool getAllDeals = false;
            while (!getAllDeals)
            {
                // The loop is set to stop on every pass and only continues if this page yielded at
                // least one deal that has a contact.
                getAllDeals = true;
                bool anyDeal = false;
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create($"{mApiDomain}/api/3/deals?limit=100&offset=" + offset.ToString());
                req.Headers.Add("Api-Token", mSettings.ApiKey);
                req.Method = "GET";
                req.Accept = "application/json";
                req.Timeout = 5000; //5 seconds
                try
                {
                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    {
                        using (Stream stream = resp.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string resStr = reader.ReadToEnd();
                                ActiveCampaignGetResponseDeals resObj = JsonConvert.DeserializeObject<ActiveCampaignGetResponseDeals>(resStr);
                                if (resObj?.deals?.Count > 0)
                                {
                                    foreach (ActiveCampaignGetResponseDealsDeal dealRec in resObj.deals)
                                    {
                                        try
                                        {
                                            if (dealRec != null)
                                            {
                                                if (!string.IsNullOrEmpty(dealRec.contact))
                                                {
                                                    // Deals without a contact do not count, so a page
                                                    // made up only of such deals ends the paging.
                                                    anyDeal = true;
                                                    TDeal rec = new TDeal() { Date = dealRec.mdate, Name = dealRec.title ?? "" };
                                                    if (mContactDeals.ContainsKey(dealRec.contact))
                                                    {
                                                        TDeal previousContactDeal = mContactDeals[dealRec.contact];
                                                        // Replaces the stored deal only when the new one is
                                                        // strictly later, so for equal times the deal seen
                                                        // first stays. If either date fails to parse, the
                                                        // inner catch logs the error and leaves the stored
                                                        // deal unchanged.
                                                        if (DateTime.Parse(dealRec.mdate) > DateTime.Parse(previousContactDeal.Date))
                                                        {
                                                            mContactDeals[dealRec.contact] = rec;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        mContactDeals[dealRec.contact] = rec;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception excInner)
                                        {
                                            // The whole deal record is serialized into the log
                                            // message to help diagnose the failure.
                                            FireLogEvent(TDatasourceLogLevelEnum.Error, "ActiveCampaign Deal processing error: " + excInner.Message + ". DealRecord=" + JsonConvert.SerializeObject(dealRec));
                                        }
                                    }
                                }
                                if (anyDeal)
                                {
                                    offset += 100;
                                    System.Threading.Thread.Sleep(200);
                                    getAllDeals = false;
                                }
                            }
                        }
                    }
                }
                catch (WebException exc)
                {
                    // A 403 response adds a sentinel entry, and FindLatestDeal returns it for
                    // every contact that has no deal of its own; any other web error is only
                    // logged.
                    HttpWebResponse resp = (HttpWebResponse)exc.Response;
                    if ((resp != null) && (resp.StatusCode == HttpStatusCode.Forbidden))
                    {
                        TDeal rec = new TDeal() { Name = "Access denied", Date = DateTime.UtcNow.ToString("o") };
                        mContactDeals["AccessDenied"] = rec;
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "ActiveCampaign Deals access denied. Setting all deals to Access Denied.");
                    }
                    else
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Error, "ActiveCampaign Deals error: " + exc.Message);
                    }
                    // Stops paging after an error, while the deals already mapped stay in place
                    // for lookup.
                    return;
                }
                catch (Exception exc)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Error, "ActiveCampaign Deals error: " + exc.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the contact's own latest deal title first, then the access-denied sentinel's
        /// name, and otherwise an empty string, so the LastDeal column is never null.
        /// </summary>
        protected string FindLatestDeal(string ContactId)
        {
            if (mContactDeals.ContainsKey(ContactId))
            {
                return mContactDeals[ContactId].Name;
            }
            if (mContactDeals.ContainsKey("AccessDenied"))
            {
                return mContactDeals["AccessDenied"].Name;
            }
            return "";
        }

        #endregion
    }
}
