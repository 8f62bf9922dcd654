/*
 * Reads contact relations from a paged OData feed and turns them into rows for a datasource base
 * class. InitializeDatasource checks the JSON settings, builds the API base URL and a second host
 * for pop-up links, then posts the key and secret to get a bearer token. AddDatasourceRows then
 * calls AddDatasourceRowsRelations once per page until enough rows are collected or no next link
 * remains. The fields hold the paging state and token between calls. The columns follow the order
 * declared in CreateDatasourceFields.
 */
using BravaLor;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace BELMEVIODatasourceBloxs
{
    /// <summary>
    /// Deserialized from the settings JSON in InitializeDatasource, which rejects a null object or
    /// an empty value in any of the three properties.
    /// </summary>
    public class BloxsSettings
    {
        public string Domain { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
    }

    /// <summary>
    /// Body of the authorization reply; GetAuthorizationToken fails unless token is non-empty.
    /// </summary>
    public class BloxsGetTokenResponse
    {
        public string token { get; set; }
    }

    /// <summary>
    /// One page of the relations feed. Only value is mapped here; the next-page link is read
    /// separately from the raw JSON.
    /// </summary>
    public class BloxsGetResponseRelations
    {
        public List<BloxsGetResponseRelationsItem> value { get; set; }
    }

    /// <summary>
    /// One relation as sent by the feed. It has no organization or country, so those columns are
    /// filled with empty strings.
    /// </summary>
    public class BloxsGetResponseRelationsItem
    {
        public int RelationId { get; set; }
        public string Type { get; set; }
        public string DisplayName { get; set; }
        public string AddressStreet { get; set; }
        public string AddressCity { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string MobileNumber { get; set; }
    }

    public class TDatasourceBloxs : TDatasourceBase
    {
        /// <summary>
        /// Normalized API base URL with a scheme and no trailing slash, set in
        /// InitializeDatasource.
        /// </summary>
        private string mDomain = "";
        /// <summary>
        /// Same host as mDomain with the API suffix swapped, used only to build PopUpUri values.
        /// </summary>
        private string mPopupDomain = "";
        /// <summary>
        /// Bearer token stored by GetAuthorizationToken and sent with every feed request.
        /// </summary>
        private string mAccessToken = "";
        /// <summary>
        /// Set true after a page without a next link; stops the loop in AddDatasourceRows.
        /// </summary>
        private bool mRelationDone = false;
        /// <summary>
        /// Counts relations that have at least one phone number, not rows; a relation with two
        /// different numbers adds one here but two rows.
        /// </summary>
        private int mRelationFound = 0;
        /// <summary>
        /// Null until the first page is read, so the first request goes to the base feed URL.
        /// </summary>
        private string mRelationsNextUrl = null;
        private BloxsSettings mSettings;

        /// <summary>
        /// Fetches whole pages until aList reaches aRequestSize or the feed ends, so it can
        /// overshoot. With aRequestSize 100 and pages of 80 single-phone relations, two pages run
        /// and aList ends with 160 rows. Returns true while more pages remain.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                while (aList.Count < aRequestSize && !mRelationDone)
                {
                    AddDatasourceRowsRelations(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRelationFound, aTotal);
                }
            }
            catch (Exception e)
            {
                // Any failure during paging is logged and rethrown with the inner message
                // appended, which ends this batch.
                string error = $"Error querying Relation: {e.Message}. {(e.InnerException != null ? e.InnerException.Message : "")}";
                FireLogEvent(TDatasourceLogLevelEnum.Error, error);
                throw new Exception(error);
            }

            // The index reported back is the relation count, not the number of rows added.
            aIndex = mRelationFound;
            return !mRelationDone;
        }

        protected void AddDatasourceRowsRelations(List<string[]> aList)
        {
            // Takes the next link from the previous page if there is one, so repeated calls walk
            // the feed in order.
            var request = (HttpWebRequest)WebRequest.Create(mRelationsNextUrl ?? $"{mDomain}/odatafeed/Relations");
            request.Headers.Add("Authorization", "Bearer " + mAccessToken);
            request.Accept = "application/json";
            request.Method = "GET";
            request.Timeout = 5000;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(dataStream))
                    {
                        string result = sr.ReadToEnd();
                        BloxsGetResponseRelations jsonObj = JsonConvert.DeserializeObject<BloxsGetResponseRelations>(result);
                        if (jsonObj != null && jsonObj.value != null)
                        {
                            foreach (BloxsGetResponseRelationsItem relation in jsonObj.value)
                            {
                                try
                                {
                                    if (relation == null) continue;
                                    // Relations with neither number are skipped and not counted.
                                    if (string.IsNullOrEmpty(relation.PhoneNumber) && string.IsNullOrEmpty(relation.MobileNumber)) continue;
                                    if (string.IsNullOrEmpty(relation.RelationId.ToString())) continue;
                                    mRelationFound++;
                                    // A set, so a relation whose phone and mobile are the same
                                    // string yields one row instead of two.
                                    HashSet<string> phones = new HashSet<string>();
                                    if (!string.IsNullOrEmpty(relation.PhoneNumber))
                                    {
                                        phones.Add(relation.PhoneNumber);
                                    }
                                    if (!string.IsNullOrEmpty(relation.MobileNumber))
                                    {
                                        phones.Add(relation.MobileNumber);
                                    }
                                    string displayName = relation.DisplayName ?? "";
                                    string organization = "";
                                    string email = relation.Email ?? "";
                                    string address = relation.AddressStreet ?? "";
                                    string city = relation.AddressCity ?? "";
                                    string country = "";
                                    // Each distinct number gets its own row with the same contact
                                    // data. The column order must match the field order in
                                    // CreateDatasourceFields.
                                    foreach (string phone in phones)
                                    {
                                        List<string> row = new List<string>();
                                        row.Add(phone);
                                        row.Add(displayName);
                                        row.Add(organization);
                                        row.Add(email);
                                        row.Add(address);
                                        row.Add(city);
                                        row.Add(country);
                                        row.Add($"{mPopupDomain}/relations/{relation.Type.ToLower()}/{relation.RelationId.ToString()}");
                                        // Every value is non-null here because of the null checks
                                        // and defaults above, so Trim can run on each column.
                                        aList.Add(row.Select(d => d.Trim()).ToArray());
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure in one relation is logged and the loop moves on to
                                    // the next relation on the page.
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading relation. " + e.Message);
                                }
                            }
                        }
                        // Assumes the last page unless the raw JSON has an @odata.nextLink. The
                        // body is parsed a second time because the typed class does not map that
                        // key.
                        mRelationDone = true;
                        JToken jsonBody = JToken.Parse(result);
                        if (jsonBody != null)
                        {
                            JToken next = jsonBody["@odata.nextLink"];
                            if (next != null)
                            {
                                mRelationsNextUrl = (string)next;
                                mRelationDone = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declares the eight columns in the same order as the values in each row built by
        /// AddDatasourceRowsRelations. Adding, removing or reordering a field here requires the
        /// same change there.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Phone",
                FieldLabel = "Phone",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "DisplayName",
                FieldLabel = "DisplayName",
                FieldType = TDatasourceFieldTypeEnum.Name,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Organization",
                FieldLabel = "Organization",
                FieldType = TDatasourceFieldTypeEnum.Organization,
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
                Identifier = "Address",
                FieldLabel = "Address",
                FieldType = TDatasourceFieldTypeEnum.Address,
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
                Identifier = "Country",
                FieldLabel = "Country",
                FieldType = TDatasourceFieldTypeEnum.Country,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
        }

        /// <summary>
        /// Runs the base setup first, then validates the settings and builds both hosts. Getting
        /// the token comes last, so every setting is checked before any network call. Rows can only
        /// be fetched after this has stored a token.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            mSettings = JsonConvert.DeserializeObject<BloxsSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid Bloxs Datasource settings");
            }
            if (string.IsNullOrEmpty(mSettings.Domain))
            {
                throw new ArgumentException("Missing setting Domain");
            }
            // Trailing slashes are removed so the paths added later, such as /authorization, do
            // not produce a double slash.
            mDomain = mSettings.Domain.TrimEnd(new char[] { '/' });

            // In case the domain does not start with http(s), consider domain settings as standard
            string prefix = mDomain.StartsWith("https://") || mDomain.StartsWith("http://") ? "" :
                            mDomain.StartsWith("//") ? "https:" : "https://";
            // In case the domain does not contains .bloxs.io, consider domain settings as standard
            string suffix = mDomain.EndsWith(".bloxs.io") ? "" : ".bloxs.io";
            mDomain = prefix + mDomain + suffix;

            // Replace acts on every occurrence of the suffix, not just the ending, and keeps the
            // scheme from mDomain.
            mPopupDomain = mDomain.Replace(".bloxs.io", ".bloxs.com");

            if (string.IsNullOrEmpty(mSettings.ApiKey))
            {
                throw new ArgumentException("Missing setting ApiKey");
            }
            if (string.IsNullOrEmpty(mSettings.ApiSecret))
            {
                throw new ArgumentException("Missing setting ApiSecret");
            }

            GetAuthorizationToken();
        }

        /// <summary>
        /// POSTs the key and secret as JSON to the authorization endpoint and stores the returned
        /// token. The catch replaces every failure, including the invalid-response case inside the
        /// try, with one generic settings message. Because of this, the underlying cause is not
        /// passed on to the caller.
        /// </summary>
        private void GetAuthorizationToken()
        {
            var request = (HttpWebRequest)WebRequest.Create($"{mDomain}/authorization");
            request.ContentType = "application/json";
            request.Method = "POST";
            request.Timeout = 5000;

            // The key and secret are inserted into the JSON text as they are, by string
            // concatenation.
            string body = @"{
                ""apiKey"": """ + mSettings.ApiKey + @""",
                ""apiSecret"": """ + mSettings.ApiSecret + @"""
            }";
            try
            {
                // The body has to be written and the request stream closed before GetResponse
                // sends the request.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(body);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Where we get the stream data:
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(dataStream))
                        {
                            string result = sr.ReadToEnd();
                            BloxsGetTokenResponse jsonObj = JsonConvert.DeserializeObject<BloxsGetTokenResponse>(result);
                            if (jsonObj != null && !string.IsNullOrEmpty(jsonObj.token))
                            {
                                mAccessToken = jsonObj.token;
                            }
                            else
                            {
                                throw new Exception("Failed to authorize with Bloxs. Invalid Bloxs response");
                            }
                        }
                    }
                }
            }
            catch
            {
                throw new Exception("Failed to authorize with Bloxs. Please check your settings");
            }
        }
    }
}
