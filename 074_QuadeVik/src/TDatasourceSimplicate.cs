/*
 * Reads CRM organizations and persons from a Simplicate REST API and turns them into rows of ten
 * strings, one row per phone number, for the datasource base class. InitializeDatasource has to
 * run before any fetch, because both fetch methods build their request URL and authentication
 * headers from mSettings. AddDatasourceRows can be called repeatedly. It reads organizations page
 * by page until they are exhausted, then moves on to persons. Page numbers, record counters and
 * done flags live in instance fields, so each call resumes where the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuadeVik
{
    /// <summary>
    /// Filled by JSON deserialization in InitializeDatasource, which also rejects empty values and
    /// normalizes Url.
    /// </summary>
    public class TSimplicateDatasourceSettings
    {
        public string Url { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
    }

    public class TDatasourceSimplicate : TDatasourceBase
    {
        /// <summary>
        /// Counts every organization record received, including records skipped for lacking an id
        /// or phone. It is added to mPersonIndex for progress reports and aIndex.
        /// </summary>
        private int mOrganizationIndex = 0;
        /// <summary>
        /// Zero-based page number. The request offset is page times cRequestLimit, so page 3 asks
        /// for offset=300.
        /// </summary>
        private int mOrganizationPage = 0;
        /// <summary>
        /// Set when an organization page returns no data and no errors. After that,
        /// AddDatasourceRows skips straight to persons.
        /// </summary>
        private bool mOrganizationsDone = false;
        /// <summary>
        /// Counts person records, not rows, since one person can yield zero or several rows.
        /// </summary>
        private int mPersonIndex = 0;
        private int mPersonPage = 0;
        private bool mPersonsDone = false;
        /// <summary>
        /// Sent as the limit parameter and used as the stride between page offsets.
        /// </summary>
        private const int cRequestLimit = 100;
        private TSimplicateDatasourceSettings mSettings;

        #region Abstract methods override
        /// <summary>
        /// Fills aList until it holds at least aRequestSize rows or both sources are done. A single
        /// page can add many rows, so the list can overshoot. For example, with aRequestSize 50 and
        /// an organization page that yields 80 rows, the call returns 80 rows and makes no person
        /// request.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // Request some organizations for our query
            try
            {
                while (aList.Count < aRequestSize && !mOrganizationsDone)
                {
                    AddDatasourceRowsOrganizations(aList);

                    // Notify progress
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mOrganizationIndex + mPersonIndex, aTotal);
                }
            }
            catch (Exception e)
            {
                // The exception is thrown before the page counter is incremented, so
                // mOrganizationPage still points at the failed page.
                FailReason = "Error querying organizations: " + e.Message;
                Failed = true;
                FireLogEvent(TDatasourceLogLevelEnum.Error, FailReason);
                return false;
            }
            try
            {
                // Only reached once organizations are done, or when they are not done but the list
                // is already full, in which case this loop does not run.
                while (aList.Count < aRequestSize && !mPersonsDone)
                {
                    AddDatasourceRowsPersons(aList);

                    // Notify progress
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mOrganizationIndex + mPersonIndex, aTotal);
                }
            }
            catch (Exception e)
            {
                FailReason = "Error querying persons: " + e.Message;
                Failed = true;
                FireLogEvent(TDatasourceLogLevelEnum.Error, FailReason);
                return false;

            }
            // Reports records processed, not rows added, because skipped records are counted too.
            aIndex = mOrganizationIndex + mPersonIndex;
            // Returns false on the call that marks the last source done, even if that call also
            // appended rows to aList.
            return (!mOrganizationsDone || !mPersonsDone);
        }

        /// <summary>
        /// Fetches one page of organizations. A record becomes a row only when it has both an id
        /// and a phone.
        /// </summary>
        protected void AddDatasourceRowsOrganizations(List<string[]> aList)
        {
            int vHttpTimeoutRequest = 60000;
            int[] vHttpTimeoutSchedule = new int[] { 5000, 30000 };

            // The select parameter limits which fields the API returns; the row-building code
            // below reads only these fields.
            string vRequestUrl = mSettings.Url + "api/v2/crm/organization?" + "offset=" + ((int)(mOrganizationPage * cRequestLimit)).ToString() + "&limit=" + cRequestLimit.ToString() +
                "&select=id,name,phone,relation_type.,relation_manager.,linked_persons_contacts.,simplicate_url";
            HttpWebRequest vRequest = (HttpWebRequest)WebRequest.Create(vRequestUrl);
            // Credentials go in request headers, not in the URL.
            vRequest.Headers["Authentication-Key"] = mSettings.ApiKey;
            vRequest.Headers["Authentication-Secret"] = mSettings.ApiSecret;
            vRequest.Accept = "application/json";
            vRequest.Method = "GET";
            vRequest.Timeout = vHttpTimeoutRequest;

            WebExceptionStatus vRequestStatus = WebExceptionStatus.Pending;
            HttpStatusCode? vResponseCode = null;
            string vData = null;

            // When the helper reports failure, the status, response code and body it filled in are
            // put into the exception thrown at the end of this method.
            if (PerformHttpRequest(vRequest, new HttpStatusCode[] { System.Net.HttpStatusCode.Unauthorized }, true, true, vHttpTimeoutSchedule, ref vRequestStatus, ref vResponseCode, ref vData))
            {
                // Process returned data
                JObject tResultsObject = JObject.Parse(vData);
                // If "data" is missing, tResults is null and the code takes the empty-page branch
                // below.
                JArray tResults = (JArray)tResultsObject["data"];
                if (tResults != null && tResults.Count > 0)
                {
                    foreach (JObject f in tResults)
                    {
                        // Incremented before the id and phone check, so skipped records still
                        // advance progress.
                        mOrganizationIndex++;

                        string vId = (string)f["id"];
                        string vNumber = (string)f["phone"];
                        if (!string.IsNullOrEmpty(vId) && !string.IsNullOrEmpty(vNumber))
                        {
                            // Column order must match the field order in CreateDatasourceFields:
                            // Identifier, DisplayName, PhoneNumber, PhoneLabel, Type, PopUpUri,
                            // then RelationType, Organization, ContactPerson and RelationManager.
                            List<string> vData_ = new List<string>
                            {
                                vId,
                                (string)f["name"] ?? "",
                                vNumber,
                                "phone",
                                "Organization",
                                (string)f["simplicate_url"] ?? ""
                            };
                            JObject tRelationType = (JObject)f["relation_type"];
                            if (tRelationType != null)
                                vData_.Add((string)tRelationType["label"] ?? "");
                            else
                                vData_.Add("");
                            // The Organization column stays empty for organization rows, because
                            // the organization's name is already in DisplayName.
                            vData_.Add("");
                            JArray tLinkedPersons = (JArray)f["linked_persons_contacts"];
                            if (tLinkedPersons != null && tLinkedPersons.Count > 0)
                            {
                                // Only the first linked person fills ContactPerson. A first name
                                // of "Ann" with no family name gives "Ann " before Trim and "Ann"
                                // after it.
                                string tFirstName = (string)((JObject)tLinkedPersons[0])["first_name"] ?? "";
                                string tFamilyName = (string)((JObject)tLinkedPersons[0])["family_name"] ?? "";
                                vData_.Add((tFirstName + " " + tFamilyName).Trim());
                            }
                            else
                                vData_.Add("");
                            JObject tRelationManager = (JObject)f["relation_manager"];
                            if (tRelationManager != null)
                                vData_.Add((string)tRelationManager["name"] ?? "");
                            else
                                vData_.Add("");

                            // Every cell is trimmed. The ?? fallbacks and the earlier emptiness
                            // checks mean no cell is null here.
                            aList.Add(vData_.Select(d => d.Trim()).ToArray());
                        }
                    }

                    // The page advances only after a non-empty page, so an empty page is what ends
                    // the loop.
                    mOrganizationPage++;
                }
                else
                {
                    // The cast runs inside the try, so an "errors" value that is not an array is
                    // ignored rather than thrown.
                    JArray tErrors = null;
                    try
                    {
                        if (tResultsObject["errors"] != null)
                            tErrors = (JArray)tResultsObject["errors"];
                    }
                    catch { }
                    // A non-empty errors array is treated as a failure, which AddDatasourceRows
                    // catches and reports, instead of marking organizations as done.
                    if (tErrors != null && tErrors.Count > 0)
                        throw new Exception("Simplicate returned errors " + JsonConvert.SerializeObject(tErrors));

                    // Done
                    mOrganizationsDone = true;
                }
            }
            else
                throw new Exception("Status=" + vRequestStatus.ToString() + ", ResponseCode=" + vResponseCode.ToString() + ", ResponseBody=" + vData);
        }

        /// <summary>
        /// Fetches one page of persons. A person gets one row for each non-empty work_phone and one
        /// for each non-empty work_mobile on every linked organization. A person linked to two
        /// organizations that each have both numbers gives four rows, and a person with no links
        /// gives none.
        /// </summary>
        protected void AddDatasourceRowsPersons(List<string[]> aList)
        {
            int vHttpTimeoutRequest = 60000;
            int[] vHttpTimeoutSchedule = new int[] { 5000, 30000 };

            string vRequestUrl = mSettings.Url + "api/v2/crm/person?" + "offset=" + ((int)(mPersonPage * cRequestLimit)).ToString() + "&limit=" + cRequestLimit.ToString() +
                "&select=id,full_name,phone,relation_type.,relation_manager.,linked_as_contact_to_organization.,simplicate_url";
            HttpWebRequest vRequest = (HttpWebRequest)WebRequest.Create(vRequestUrl);
            vRequest.Headers["Authentication-Key"] = mSettings.ApiKey;
            vRequest.Headers["Authentication-Secret"] = mSettings.ApiSecret;
            vRequest.Accept = "application/json";
            vRequest.Method = "GET";
            vRequest.Timeout = vHttpTimeoutRequest;

            WebExceptionStatus vRequestStatus = WebExceptionStatus.Pending;
            HttpStatusCode? vResponseCode = null;
            string vData = null;

            if (PerformHttpRequest(vRequest, new HttpStatusCode[] { System.Net.HttpStatusCode.Unauthorized }, true, true, vHttpTimeoutSchedule, ref vRequestStatus, ref vResponseCode, ref vData))
            {
                // Process returned data
                JObject tResultsObject = JObject.Parse(vData);
                JArray tResults = (JArray)tResultsObject["data"];
                if (tResults != null && tResults.Count > 0)
                {
                    foreach (JObject f in tResults)
                    {
                        // Counted before the id check, the same way organizations are counted.
                        mPersonIndex++;

                        string vId = (string)f["id"];
                        // Name, URL, relation manager and relation type are read once per person
                        // and shared by all of that person's rows.
                        if (!string.IsNullOrEmpty(vId))
                        {
                            string vFullName = (string)f["full_name"] ?? "";
                            string vSimplicateUrl = (string)f["simplicate_url"] ?? "";
                            string vRelationManager = "";
                            JObject tRelationManager = (JObject)f["relation_manager"];
                            if (tRelationManager != null)
                                vRelationManager = (string)tRelationManager["name"] ?? "";
                            string vRelationType = "";
                            JObject tRelationType = (JObject)f["relation_type"];
                            if (tRelationType != null)
                                vRelationType = (string)tRelationType["label"] ?? "";
                            JArray tLinkedTo = (JArray)f["linked_as_contact_to_organization"];
                            if (tLinkedTo != null)
                            {
                                // Each linked organization entry carries its own numbers and name,
                                // so a person can appear under several organizations.
                                foreach (JObject l in tLinkedTo)
                                {
                                    string vWorkPhone = (string)l["work_phone"];
                                    if (!string.IsNullOrEmpty(vWorkPhone))
                                    {
                                        // Here the Organization column holds the linked
                                        // organization's name, and ContactPerson stays empty.
                                        List<string> vData_ = new List<string>
                                        {
                                            vId,
                                            vFullName,
                                            vWorkPhone,
                                            "work_phone",
                                            "Person",
                                            vSimplicateUrl,
                                            vRelationType,
                                            (string)l["name"] ?? "",
                                            "",
                                            vRelationManager
                                        };

                                        aList.Add(vData_.Select(d => d.Trim()).ToArray());
                                    }
                                    // Checked independently of work_phone, so an entry with both
                                    // numbers produces two rows that differ only in number and
                                    // PhoneLabel.
                                    string vWorkMobile = (string)l["work_mobile"];
                                    if (!string.IsNullOrEmpty(vWorkMobile))
                                    {
                                        List<string> vData_ = new List<string>
                                        {
                                            vId,
                                            vFullName,
                                            vWorkMobile,
                                            "work_mobile",
                                            "Person",
                                            vSimplicateUrl,
                                            vRelationType,
                                            (string)l["name"] ?? "",
                                            "",
                                            vRelationManager
                                        };

                                        aList.Add(vData_.Select(d => d.Trim()).ToArray());
                                    }
                                }
                            }
                        }
                    }

                    // Advances after any non-empty page, even one where no person produced a row.
                    mPersonPage++;
                }
                else
                {
                    // Same error check as for organizations: errors throw, and a clean empty page
                    // sets mPersonsDone.
                    JArray tErrors = null;
                    try
                    {
                        if (tResultsObject["errors"] != null)
                            tErrors = (JArray)tResultsObject["errors"];
                    }
                    catch { }
                    if (tErrors != null && tErrors.Count > 0)
                        throw new Exception("Simplicate returned errors " + JsonConvert.SerializeObject(tErrors));

                    // Done
                    mPersonsDone = true;
                }
            }
            else
                throw new Exception("Status=" + vRequestStatus.ToString() + ", ResponseCode=" + vResponseCode.ToString() + ", ResponseBody=" + vData);
        }

        /// <summary>
        /// The order of these fields defines the column positions, which the row arrays built in
        /// both fetch methods rely on.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "PhoneLabel", FieldLabel = "PhoneLabel", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "RelationType", FieldLabel = "RelationType", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "ContactPerson", FieldLabel = "ContactPerson", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField { Identifier = "RelationManager", FieldLabel = "RelationManager", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
        }

        /// <summary>
        /// Must complete before any fetch, since both fetch methods dereference mSettings.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            FireLogEvent(TDatasourceLogLevelEnum.Debug, "Simplicate initialize");

            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            // Deserializing the JSON literal null yields a null object, which the next check
            // rejects.
            mSettings = JsonConvert.DeserializeObject<TSimplicateDatasourceSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
                throw new ArgumentException("Invalid Simplicate settings.");
            // Each credential is checked separately, so the thrown parameter name shows which
            // setting is missing.
            if (string.IsNullOrEmpty(mSettings.Url))
                throw new ArgumentNullException("Url");
            if (string.IsNullOrEmpty(mSettings.ApiKey))
                throw new ArgumentNullException("ApiKey");
            if (string.IsNullOrEmpty(mSettings.ApiSecret))
                throw new ArgumentNullException("ApiSecret");
            if (!(mSettings.Url.StartsWith("http://") || mSettings.Url.StartsWith("https://")))
                mSettings.Url = "https://" + mSettings.Url;
            // The trailing slash is needed because the fetch methods append "api/v2/..." directly
            // after Url.
            if (!mSettings.Url.EndsWith("/"))
                mSettings.Url = mSettings.Url + "/";

        }

        #endregion
    }
}
