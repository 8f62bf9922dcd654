/*
 * Connects to an Odoo server over JSON-RPC, logs in, and pages through contacts (res.partner) and
 * leads (crm.lead), turning each record that has a phone or mobile number into a fourteen-column
 * string row. InitializeDatasource parses and checks the settings, normalises the base URL and
 * logs in to get the user id. Every later execute_kw call sends that user id along with the
 * database name and password. ValidateGetDataRequest checks each model for a mobile field and
 * resets the paging state that AddDatasourceRows advances. The payload and response classes are
 * plain shapes that Newtonsoft.Json serialises or binds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using BravaLor.Datasource2;
using System.Linq;

namespace IxmeRixNew
{
    /// <summary>
    /// Bound from the datasource settings JSON in InitializeDatasource. ValidateSettings rejects it
    /// when any of the four values is null or whitespace.
    /// </summary>
    public class OdooSettings
    {
        public string url { get; set; }
        public string database { get; set; }
        public string user { get; set; }
        public string password { get; set; }

    }

    /// <summary>
    /// JSON-RPC reply to a res.partner search_read call. On success result holds one page of
    /// records; on failure error carries the server message that AddDatasourceRowsPartners
    /// inspects.
    /// </summary>
    public class GetOdooPartnersResponse
    {
        public List<GetOdooPartnersResponseItem> result { get; set; }

        public OdooError error { get; set; }
    }

    /// <summary>
    /// Every field except id is typed object because the server can send a string, a number, an
    /// array or the boolean false for an empty value. The ValidateOdooResponse helpers turn these
    /// into strings.
    /// </summary>
    public class GetOdooPartnersResponseItem
    {
        public int? id { get; set; }
        public object display_name { get; set; }
        public object type { get; set; }
        public object street { get; set; }
        public object street2 { get; set; }
        public object zip { get; set; }
        public object city { get; set; }
        public object phone { get; set; }
        public object function { get; set; }
        public object email { get; set; }
        public object mobile { get; set; }

        // user_id is the salesperson relationship.
        public object user_id { get; set; }

        // country_id is an Odoo ManyToOne: [id, "Name"]
        public object country_id { get; set; }
    }

    /// <summary>
    /// JSON-RPC reply to a crm.lead search_read call, with the same result-or-error shape as the
    /// partner reply.
    /// </summary>
    public class GetOdooLeadsResponse
    {
        public List<GetOdooLeadsResponseItem> result { get; set; }

        public OdooError error { get; set; }
    }

    /// <summary>
    /// Lead record as returned by search_read. As with partners, values stay untyped until the
    /// ValidateOdooResponse helpers read them.
    /// </summary>
    public class GetOdooLeadsResponseItem
    {
        public int? id { get; set; }
        public object display_name { get; set; }
        public object phone { get; set; }
        public object email_normalized { get; set; }
        public object partner_name { get; set; }
        public object zipcode { get; set; }
        public object function { get; set; }

        public object street { get; set; }
        public object street2 { get; set; }

        public object zip { get; set; }
        public object city { get; set; }
        public object mobile { get; set; }

        // user_id represents the salesperson relationship.
        public object user_id { get; set; }
        /// <summary>
        /// Same [id, "Name"] pair shape as country_id. ValidateOdooResponsePartnerIdFields splits
        /// it into the linked contact's id and name.
        /// </summary>
        public object partner_id { get; set; }

        // country_id is an Odoo ManyToOne: [id, "Name"]
        public object country_id { get; set; }
    }

    /// <summary>
    /// result is object because a rejected login comes back as false and a successful one as an
    /// integer user id. Newtonsoft binds that integer as a long, which OdooLogin tests for.
    /// </summary>
    public class GetOdooLoginResponse
    {
        public object result { get; set; }

        public OdooError error { get; set; }
    }

    /// <summary>
    /// JSON-RPC 2.0 envelope shared by the partner and lead search_read requests.
    /// </summary>
    public class GetOdooEntitesPayload
    {
        public string jsonrpc { get; set; } = "2.0";
        public string method { get; set; } = "call";
        /// <summary>
        /// The JSON key must be "params", which is a C# keyword, so the property carries another
        /// name and is mapped here.
        /// </summary>
        [JsonProperty("params")]
        public GetOdooEntitesPayloadParams odooParams { get; set; }
    }

    public class GetOdooEntitesPayloadParams
    {
        public string service { get; set; } = "object";
        public string method { get; set; } = "execute_kw";
        /// <summary>
        /// Positional execute_kw arguments: database, user id, password, model, method name, the
        /// domain list, and a GetOdooEntitiesPayloadParamsFields object that serialises as the
        /// keyword arguments.
        /// </summary>
        public List<object> args { get; set; }
    }

    /// <summary>
    /// Serialised as {"fields":[...],"limit":n,"offset":n}. limit and offset give the page size and
    /// start position in the server's record order.
    /// </summary>
    public class GetOdooEntitiesPayloadParamsFields
    {
        public List<string> fields { get; set; }
        public int limit { get; set; }
        public int offset { get; set; }
    }

    /// <summary>
    /// Envelope for the "common" service login call. Its reply is read into GetOdooLoginResponse.
    /// </summary>
    public class OdooLoginPayload
    {
        public string jsonrpc { get; set; } = "2.0";
        public string method { get; set; } = "call";
        [JsonProperty("params")]
        public OdooLoginPayloadParams odooParams { get; set; }
    }

    public class OdooLoginPayloadParams
    {
        public string service { get; set; } = "common";
        public string method { get; set; } = "login";
        /// <summary>
        /// Order matters: database, user name, password, as built in CreateOdooLoginBody.
        /// </summary>
        public List<string> args { get; set; }
    }

    /// <summary>
    /// Envelope for the fields_get call that MobileFieldExistsForEntity uses on any model, not only
    /// partners.
    /// </summary>
    public class OdooPartnerFieldsPayload
    {
        public string jsonrpc { get; set; } = "2.0";
        public string method { get; set; } = "call";
        [JsonProperty("params")]
        public OdooPartnerFieldsPayloadParams odooParams { get; set; }
    }

    public class OdooPartnerFieldsPayloadParams
    {
        public string service { get; set; } = "object";
        public string method { get; set; } = "execute_kw";
        public List<object> args { get; set; }
    }

    /// <summary>
    /// fields_get returns an object keyed by field name. Only the error and the mobile key are
    /// bound here.
    /// </summary>
    public class GetOdooEntityFieldsResponse
    {
        public GetOdooEntityFieldsResponseResult result { get; set; }

        public OdooError error { get; set; }
    }

    /// <summary>
    /// Newtonsoft ignores the other field-name keys, so mobile stays null unless the model defines
    /// a field called mobile.
    /// </summary>
    public class GetOdooEntityFieldsResponseResult
    {
        public object mobile { get; set; }
    }

    /// <summary>
    /// Error part of a JSON-RPC reply. Callers only read data.message and treat any non-blank
    /// message as a failure.
    /// </summary>
    public class OdooError
    {
        public OdooErrorData data { get; set; }
    }

    public class OdooErrorData
    {
        public string message { get; set; }
    }

    /// <summary>
    /// Datasource over one Odoo database. State set at initialisation (base URL, user id) is reused
    /// by every request, and the paging fields below carry progress across repeated
    /// AddDatasourceRows calls.
    /// </summary>
    public class TDatasourceOdoo : TDatasourceBase
    {
        /// <summary>
        /// Parsed settings. They stay null until InitializeDatasource runs, and every payload
        /// builder reads them.
        /// </summary>
        private OdooSettings mSettings;
        /// <summary>
        /// Normalised server root with a scheme and no trailing slash, so "/jsonrpc" and "/web#..."
        /// can be appended directly.
        /// </summary>
        private string mBaseDomain = string.Empty;
        /// <summary>
        /// User id returned by the login call and sent as the second execute_kw argument.
        /// </summary>
        private int mUserId;
        /// <summary>
        /// Set per request by ValidateGetDataRequest. The retry path can clear it if the server
        /// rejects the mobile field, and it stays cleared for the rest of that request.
        /// </summary>
        private bool mEnableOdooPartnerMobileSearch = false;
        private bool mEnableOdooLeadMobileSearch = false;

        /// <summary>
        /// Found counts only rows actually added, so skipped records are excluded. Offset counts
        /// server records paged past, and Done marks that no more pages exist.
        /// </summary>
        private int mPartnersFound = 0;
        private int mPartnersOffset = 0;
        private bool mPartnersDone = false;
        private int mLeadsFound = 0;
        private int mLeadsOffset = 0;
        private bool mLeadsDone = false;

        /// <summary>
        /// Used both as the search_read limit and as the end test: a page shorter than this is
        /// taken as the last one.
        /// </summary>
        private const int cPageSize = 5000;

        /// <summary>
        /// Fills aList until it holds at least aRequestSize rows or both models are exhausted.
        /// Whole pages are appended, so the list can overshoot. For example, with aRequestSize 1000
        /// and a first partner page of 5000 records, 3000 of which have a number, aList ends with
        /// 3000 rows. Lead fetching is skipped in that call, and the method returns true. aIndex
        /// becomes the total number of rows produced so far in this request, not the count for this
        /// call.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                // Each iteration fetches exactly one partner page. Progress reports the combined
                // partner and lead row count.
                while (aList.Count < aRequestSize && !mPartnersDone)
                {
                    AddDatasourceRowsPartners(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mPartnersFound + mLeadsFound, aTotal);
                }
            }
            catch (DatasourceHttpException pe)
            {
                // HTTP failures are reported with the status code, body and error text so the
                // server's reply is visible in the log.
                LogErrorAndThrow($"Error querying partners: ResponseCode: {pe.ResponseCode} ResponseBody: {pe.ResponseBody} ResponseError: {pe.ResponseError}");
            }
            catch (Exception pe)
            {
                LogErrorAndThrow($"Error querying partners: {pe.Message}. {pe.InnerException?.Message}");
            }

            try
            {
                // This loop can only run once the partner loop has stopped with room left, which
                // means partners are done. Leads therefore always start after every partner page.
                while (aList.Count < aRequestSize && !mLeadsDone)
                {
                    AddDatasourceRowsLeads(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mPartnersFound + mLeadsFound, aTotal);
                }
            }
            catch (DatasourceHttpException le)
            {
                LogErrorAndThrow($"Error querying leads: ResponseCode: {le.ResponseCode} ResponseBody: {le.ResponseBody} ResponseError: {le.ResponseError}");
            }
            catch (Exception le)
            {
                LogErrorAndThrow($"Error querying leads: {le.Message}. {le.InnerException?.Message}");
            }

            // Both counters persist across calls, so this is a running total for the request.
            aIndex = mPartnersFound + mLeadsFound;

            // true tells the caller more rows may follow. It turns false only after both the
            // partner and lead paging have seen their last page.
            return !(mPartnersDone && mLeadsDone);
        }

        /// <summary>
        /// Fetches one page of partners at mPartnersOffset and appends a row for each partner with
        /// a phone or mobile number. It then either marks partners done or moves the offset forward
        /// by cPageSize. aHasRetried limits the mobile-field fallback to a single retry.
        /// </summary>
        protected void AddDatasourceRowsPartners(List<string[]> aList, bool aHasRetried = false)
        {
            string payload = CreateGetPartnersBody();
            string result;
            // HttpPost fills result with the reply body. Transport failures surface as exceptions,
            // which AddDatasourceRows catches.
            HttpPost($"{mBaseDomain}/jsonrpc", payload, "application/json", Encoding.UTF8, null, "application/json", null, 30, out result);

            GetOdooPartnersResponse resultJson = JsonConvert.DeserializeObject<GetOdooPartnersResponse>(result);

            // A JSON-RPC error arrives inside a normal reply, so it has to be checked for here
            // rather than caught as an HTTP failure.
            if (!string.IsNullOrWhiteSpace(resultJson?.error?.data?.message))
            {
                // If the error mentions "mobile" while mobile was requested, the flag is cleared
                // and the same page is fetched again without that field. The offset is unchanged,
                // so no records are skipped. Any other error, or a second failure, is thrown.
                if (resultJson.error.data.message.Contains("mobile") && mEnableOdooPartnerMobileSearch == true && !aHasRetried)
                {
                    mEnableOdooPartnerMobileSearch = false;
                    AddDatasourceRowsPartners(aList, true);
                    return;
                }
                throw new Exception(resultJson.error.data.message);
            }

            // An empty or missing result ends partner paging without touching the offset.
            if (resultJson?.result == null || resultJson.result.Count == 0)
                mPartnersDone = true;
            else
            {
                foreach (var item in resultJson.result)
                {
                    try
                    {
                        // Records without an id are dropped silently and do not count towards
                        // mPartnersFound.
                        if (item?.id != null)
                        {
                            string phoneNumber = ValidateOdooResponseStringField(item.phone);
                            // When mobile was not requested the column is still emitted, empty, so
                            // every row keeps the same fourteen positions.
                            string mobile = mEnableOdooPartnerMobileSearch == true ? ValidateOdooResponseStringField(item.mobile) : string.Empty;
                            // Partners with neither number produce no row. The offset still moves
                            // by the full page, because it counts server records rather than kept
                            // rows.
                            if (string.IsNullOrWhiteSpace(phoneNumber) && string.IsNullOrWhiteSpace(mobile))
                                continue;

                            string id = item.id.ToString();
                            string displayName = ValidateOdooResponseStringField(item.display_name);
                            // Link that opens this record in the web client, built from the
                            // normalised base domain.
                            string popUp = $"{mBaseDomain}/web#id={id}&model=res.partner";
                            string function = ValidateOdooResponseStringField(item.function);
                            string city = ValidateOdooResponseStringField(item.city);
                            // Street and street2 are joined with one space and trimmed, so a
                            // missing street2 gives just the street. If both are empty the result
                            // is an empty string.
                            string address = $"{ValidateOdooResponseStringField(item.street)} {ValidateOdooResponseStringField(item.street2)}".Trim();
                            string zip = ValidateOdooResponseStringField(item.zip);
                            string country = ValidateOdooResponseSecondArrayField(item.country_id);
                            string email = ValidateOdooResponseStringField(item.email);
                            string salesperson = ValidateOdooResponseSecondArrayField(item.user_id);

                            // Partners have no linked contact, so the two lead-contact columns are
                            // always empty for them.
                            string contactUri = string.Empty;
                            string contactName = string.Empty;

                            // Order must match the field order in CreateDatasourceFields: id,
                            // name, phone, mobile, pop-up link, job title, city, address, postal
                            // code, country, email, salesperson, contact link, contact name.
                            List<string> rowItems = new List<string>
                            {
                                id,
                                displayName,
                                phoneNumber,
                                mobile,
                                popUp,
                                function,
                                city,
                                address,
                                zip,
                                country,
                                email,
                                salesperson,
                                contactUri,
                                contactName
                            };

                            // Every value here is a non-null string, so Trim cannot fail. Trimming
                            // strips stray spaces from server data.
                            aList.Add(rowItems.Select(d => d.Trim()).ToArray());

                            mPartnersFound++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while building one record is logged and only that record is
                        // skipped; the rest of the page is still processed.
                        FireLogEvent(TDatasourceLogLevelEnum.Error, $"Skipping partner {item?.id}: {ex.Message}");
                    }
                }
                // A full page means more may follow, so the offset advances by cPageSize. For
                // example, a first page of 5000 records moves the offset to 5000, while a page of
                // 4999 ends paging.
                if (resultJson.result.Count < cPageSize)
                    mPartnersDone = true;
                else
                    mPartnersOffset += cPageSize;
            }
        }

        /// <summary>
        /// Lead counterpart of AddDatasourceRowsPartners, with the same paging, the same single
        /// mobile retry and the same skip rules, applied to crm.lead at mLeadsOffset.
        /// </summary>
        protected void AddDatasourceRowsLeads(List<string[]> aList, bool aHasRetried = false)
        {
            string payload = CreateGetLeadsBody();
            string result;
            HttpPost($"{mBaseDomain}/jsonrpc", payload, "application/json", Encoding.UTF8, null, "application/json", null, 30, out result);

            GetOdooLeadsResponse resultJson = JsonConvert.DeserializeObject<GetOdooLeadsResponse>(result);

            if (!string.IsNullOrWhiteSpace(resultJson?.error?.data?.message))
            {
                // Same one-time fallback as for partners, driven by the lead-specific mobile flag.
                if (resultJson.error.data.message.Contains("mobile") && mEnableOdooLeadMobileSearch == true && !aHasRetried)
                {
                    mEnableOdooLeadMobileSearch = false;
                    AddDatasourceRowsLeads(aList, true);
                    return;
                }
                throw new Exception(resultJson.error.data.message);
            }

            if (resultJson?.result == null || resultJson.result.Count == 0)
                mLeadsDone = true;
            else
            {
                foreach (var item in resultJson.result)
                {
                    try
                    {
                        if (item?.id != null)
                        {
                            string phoneNumber = ValidateOdooResponseStringField(item.phone);
                            string mobile = mEnableOdooLeadMobileSearch == true ? ValidateOdooResponseStringField(item.mobile) : string.Empty;
                            if (string.IsNullOrWhiteSpace(phoneNumber) && string.IsNullOrWhiteSpace(mobile))
                                continue;

                            string id = item.id.ToString();
                            string displayName = ValidateOdooResponseStringField(item.display_name);
                            string popUp = $"{mBaseDomain}/web#id={id}&model=crm.lead";
                            string function = ValidateOdooResponseStringField(item.function);
                            string city = ValidateOdooResponseStringField(item.city);
                            string address = $"{ValidateOdooResponseStringField(item.street)} {ValidateOdooResponseStringField(item.street2)}".Trim();
                            string zip = ValidateOdooResponseStringField(item.zip);
                            string country = ValidateOdooResponseSecondArrayField(item.country_id);
                            // Leads take their email from email_normalized rather than email.
                            string email = ValidateOdooResponseStringField(item.email_normalized);
                            string salesperson = ValidateOdooResponseSecondArrayField(item.user_id);

                            // A linked contact fills the last two columns. For example, a
                            // partner_id of [42, "Acme"] gives a res.partner link with id 42 and
                            // the name "Acme". When there is no link, both columns stay empty.
                            var partnerFields = ValidateOdooResponsePartnerIdFields(item.partner_id);
                            // The link is built only when the contact id is non-blank, so a
                            // malformed pair cannot produce a link with an empty id.
                            string contactUri = !partnerFields.HasValue || string.IsNullOrWhiteSpace(partnerFields.Value.contactId)
                                ? string.Empty
                                : $"{mBaseDomain}/web#id={partnerFields.Value.contactId}&model=res.partner";
                            string contactName = !partnerFields.HasValue || string.IsNullOrWhiteSpace(partnerFields.Value.contactName)
                                ? string.Empty
                                : partnerFields.Value.contactName;

                            List<string> rowItems = new List<string>
                            {
                                id,
                                displayName,
                                phoneNumber,
                                mobile,
                                popUp,
                                function,
                                city,
                                address,
                                zip,
                                country,
                                email,
                                salesperson,
                                contactUri,
                                contactName
                            };

                            // Same column order and trimming as the partner rows, so both kinds of
                            // record share one layout.
                            aList.Add(rowItems.Select(d => d.Trim()).ToArray());

                            mLeadsFound++;
                        }
                    }
                    catch (Exception ex)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Error, $"Skipping lead {item?.id}: {ex.Message}");
                    }
                }
                // Same end-of-paging rule as partners: a short page ends lead paging, and a full
                // page advances the offset by cPageSize.
                if (resultJson.result.Count < cPageSize)
                    mLeadsDone = true;
                else
                    mLeadsOffset += cPageSize;
            }
        }

        /// <summary>
        /// Declares the fourteen output columns. The declaration order is the column order that
        /// both row builders depend on, so adding, removing or reordering a field here requires the
        /// same change in both rowItems lists.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            // Record id, emitted as the decimal text of the integer id.
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Identifier",
                FieldLabel = "Identifier",
                FieldType = TDatasourceFieldTypeEnum.String,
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
                Identifier = "PhoneNumber",
                FieldLabel = "PhoneNumber",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });
            // Filled only when the model has a mobile field and the server accepted it. Otherwise
            // it is empty.
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Mobile",
                FieldLabel = "Mobile",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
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
                Identifier = "JobTitle",
                FieldLabel = "JobTitle",
                FieldType = TDatasourceFieldTypeEnum.String,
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
                Identifier = "Country",
                FieldLabel = "Country",
                FieldType = TDatasourceFieldTypeEnum.Country,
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
                Identifier = "SalesPerson",
                FieldLabel = "SalesPerson",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            // Set only for leads that are linked to a contact. Partner rows leave both
            // lead-contact columns empty.
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "LeadContactUri",
                FieldLabel = "LeadContactUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "LeadContactName",
                FieldLabel = "LeadContactName",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
        }

        /// <summary>
        /// Order is required: the settings must be parsed and checked before the URL is built from
        /// them. Login then posts to that URL and stores the user id that later calls send.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            mSettings = JsonConvert.DeserializeObject<OdooSettings>(aJsonDatasourceSettings);
            // Throws before any URL work if the settings JSON is missing or any of the four values
            // is blank.
            ValidateSettings();
            BuildInstanceUrl();
            OdooLogin();
        }


        private void BuildInstanceUrl()
        {
            // Trims spaces first, so a value with a trailing slash followed by a space still loses
            // the slash.
            mBaseDomain = mSettings.url.Trim().TrimEnd('/');

            if (!mBaseDomain.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !mBaseDomain.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                mBaseDomain = "https://" + mBaseDomain;
            }
        }

        /// <summary>
        /// Runs before BuildInstanceUrl, which would fail on a null url.
        /// </summary>
        private void ValidateSettings()
        {
            if (mSettings == null)
                throw new ArgumentException("Invalid Odoo Datasource settings");

            if (string.IsNullOrWhiteSpace(mSettings.url))
                throw new ArgumentException("Missing setting: URL");
            if (string.IsNullOrWhiteSpace(mSettings.database))
                throw new ArgumentException("Missing setting: Database");
            if (string.IsNullOrWhiteSpace(mSettings.user))
                throw new ArgumentException("Missing setting: User");
            if (string.IsNullOrWhiteSpace(mSettings.password))
                throw new ArgumentException("Missing setting: Password");
        }

        /// <summary>
        /// Calls the common service's login method and interprets the result. false means the
        /// server rejected the domain, database or credentials, and a positive integer is the user
        /// id. Any other reply, including zero or a non-number, is reported as having no valid
        /// login id.
        /// </summary>
        protected void OdooLogin()
        {
            try
            {
                string payload = CreateOdooLoginBody();
                string result;
                HttpPost($"{mBaseDomain}/jsonrpc", payload, "application/json", Encoding.UTF8, null, "application/json", null, 30, out result);

                GetOdooLoginResponse loginResponse = JsonConvert.DeserializeObject<GetOdooLoginResponse>(result);

                if (!string.IsNullOrWhiteSpace(loginResponse?.error?.data?.message))
                {
                    LogErrorAndThrow($"Received an error while logging in to Odoo for Database: {mSettings.database}, Error message: {loginResponse.error.data.message}");
                }

                // Newtonsoft binds JSON false as a bool inside the object-typed result.
                if (loginResponse?.result is bool isBoolean && !isBoolean)
                {
                    LogErrorAndThrow("Login failed. Odoo returned false (wrong domain, database, or credentials).");
                }

                // Integers bind as long, so this is where a successful login is recognised. The
                // value is narrowed to int for mUserId.
                if (loginResponse?.result is long longValue && longValue > 0)
                {
                    mUserId = (int)longValue;
                    return;
                }

                LogErrorAndThrow("Unable to get a valid login ID from Odoo.");
            }
            catch (DatasourceHttpException ce)
            {
                var oce = ce.ResponseError;
                // An error text containing "canceled" is replaced with a message about a timeout
                // or a blocked connection.
                if (!string.IsNullOrWhiteSpace(oce) && oce.Contains("canceled"))
                {
                    oce = "Request timed out while connecting to Odoo (possible firewall or network restriction).";
                }
                LogErrorAndThrow($"Error login to Odoo: ResponseCode: {ce.ResponseCode} ResponseBody: {ce.ResponseBody} ResponseError: {oce}");
            }
            catch (Exception ce)
            {
                LogErrorAndThrow($"Error login to Odoo: {ce.Message}{(ce.InnerException != null ? $". {ce.InnerException.Message}" : "")}");
            }
        }

        /// <summary>
        /// Reports the connection state for the key "ActiveSettings". Any other key returns null.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            FireLogEvent(TDatasourceLogLevelEnum.Debug, $"DatasourceGetInfo (Info={aInfo})");

            switch (aInfo)
            {
                case "ActiveSettings":
                    {
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        dict["HostUrl"] = mBaseDomain;
                        dict["DatabaseName"] = mSettings.database;
                        dict["Password"] = mSettings.password;
                        dict["UserId"] = mUserId;
                        return dict;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a search_read request for one partner page at mPartnersOffset, asking for mobile
        /// only when the flag is set.
        /// </summary>
        protected string CreateGetPartnersBody()
        {
            List<string> fields = new List<string>
            {
                "id",
                "display_name",
                "type",
                "street",
                "street2",
                "zip",
                "city",
                "phone",
                "country_id",
                "function",
                "email",
                "user_id"
            };

            // Mobile is requested only after ValidateGetDataRequest confirmed the field exists. It
            // is dropped again if the server still rejects it.
            if (mEnableOdooPartnerMobileSearch == true)
            {
                fields.Add("mobile");
            }

            // limit and offset serialise as keyword arguments next to fields, so each call returns
            // at most cPageSize records starting at the current offset.
            GetOdooEntitiesPayloadParamsFields getPartnerFields = new GetOdooEntitiesPayloadParamsFields
            {
                fields = fields,
                limit = cPageSize,
                offset = mPartnersOffset
            };

            // The domain ["active","in",[true,false]] matches both active and archived partners,
            // so archived contacts are exported too.
            GetOdooEntitesPayloadParams getPartnerPayloadParams = new GetOdooEntitesPayloadParams
            {
                service = "object",
                method = "execute_kw",
                args = new List<object> { mSettings.database, mUserId, mSettings.password, "res.partner", "search_read", new List<object> { new List<object> { new List<object> { "active", "in", new List<bool> {true, false} } } }, getPartnerFields }
            };

            GetOdooEntitesPayload getPartners = new GetOdooEntitesPayload
            {
                jsonrpc = "2.0",
                method = "call",
                odooParams = getPartnerPayloadParams
            };

            return JsonConvert.SerializeObject(getPartners);
        }


        /// <summary>
        /// Turns an untyped field into text. null and any bool become an empty string, which covers
        /// the false the server sends for empty values. Anything else uses ToString.
        /// </summary>
        protected string ValidateOdooResponseStringField(object aValue)
        {
            if (aValue == null || (aValue is bool))
                return string.Empty;

            return aValue.ToString();
        }

        /// <summary>
        /// Returns the display name from an [id, "Name"] pair. For example, [21, "Belgium"] gives
        /// "Belgium". Anything that is not an array with at least two elements gives an empty
        /// string.
        /// </summary>
        protected string ValidateOdooResponseSecondArrayField(object aOdooArrayResponse)
        {
            // Null and false return an empty string
            if (aOdooArrayResponse == null || (aOdooArrayResponse is bool))
                return string.Empty;

            // Arrays in an object-typed property bind as JArray, which is the shape the relation
            // pairs arrive in.
            if (aOdooArrayResponse is JArray jContactArray && jContactArray.Count > 1)
                return jContactArray[1]?.ToString() ?? string.Empty;

            return string.Empty;
        }

        // crm.lead.partner_id = [contactId, contactName]
        protected (string contactId, string contactName)? ValidateOdooResponsePartnerIdFields(object aPartnerId)
        {
            // Returns null or false when there is no partner linked - no contact URI
            if (aPartnerId == null || (aPartnerId is bool))
                return null;

            // Returns both elements as text, for example ("42", "Acme"). Shorter arrays or
            // non-array values return null, the same as having no link.
            if (aPartnerId is JArray jArr && jArr.Count > 1)
                return (jArr[0]?.ToString() ?? string.Empty, jArr[1]?.ToString() ?? string.Empty);

            return null;
        }

        /// <summary>
        /// Builds a search_read request for one lead page at mLeadsOffset. It uses the same paging
        /// keywords as partners, with email_normalized and partner_id in the field list.
        /// </summary>
        protected string CreateGetLeadsBody()
        {
            List<string> fields = new List<string>
            {
                "id",
                "display_name",
                "email_normalized",
                "function",
                "phone",
                "street",
                "street2",
                "zip",
                "city",
                "user_id",
                "partner_id",
                "country_id"
            };

            // Controlled by the lead flag, which is set separately from the partner flag because
            // each model is checked on its own.
            if (mEnableOdooLeadMobileSearch == true)
            {
                fields.Add("mobile");
            }

            GetOdooEntitiesPayloadParamsFields getLeadFields = new GetOdooEntitiesPayloadParamsFields
            {
                fields = fields,
                limit = cPageSize,
                offset = mLeadsOffset
            };

            // The domain is an empty list, so no filter is sent, unlike the partner request, which
            // names both active states.
            GetOdooEntitesPayloadParams getLeadPayloadParams = new GetOdooEntitesPayloadParams
            {
                service = "object",
                method = "execute_kw",
                args = new List<object> { mSettings.database, mUserId, mSettings.password, "crm.lead", "search_read", new List<object> { new List<object> {} }, getLeadFields }
            };

            GetOdooEntitesPayload getLeads = new GetOdooEntitesPayload
            {
                jsonrpc = "2.0",
                method = "call",
                odooParams = getLeadPayloadParams
            };

            return JsonConvert.SerializeObject(getLeads);
        }

        /// <summary>
        /// Builds the login request whose args are database, user name and password in that order.
        /// </summary>
        protected string CreateOdooLoginBody()
        {
            OdooLoginPayloadParams login = new OdooLoginPayloadParams
            {
                service = "common",
                method = "login",
                args = new List<string> { mSettings.database, mSettings.user, mSettings.password }
            };

            OdooLoginPayload json = new OdooLoginPayload
            {
                jsonrpc = "2.0",
                method = "call",
                odooParams = login
            };

            return JsonConvert.SerializeObject(json);
        }

        /// <summary>
        /// Runs a fields_get check on each model, then resets every paging counter so each request
        /// starts at offset 0 with zero rows found. It always accepts the request.
        /// </summary>
        protected override bool ValidateGetDataRequest(TDatasourceDataRequest aRequest)
        {
            // These calls need the base URL and user id from initialisation, and each one costs a
            // round trip to the server.
            mEnableOdooPartnerMobileSearch = MobileFieldExistsForEntity("res.partner");
            mEnableOdooLeadMobileSearch = MobileFieldExistsForEntity("crm.lead");
            mPartnersFound = 0;
            mPartnersOffset = 0;
            mPartnersDone = false;
            mLeadsFound = 0;
            mLeadsOffset = 0;
            mLeadsDone = false;
            return true;
        }

        /// <summary>
        /// Calls fields_get on the model and reports whether a mobile key is present. Any HTTP or
        /// server error goes through LogErrorAndThrow with the model name.
        /// </summary>
        protected bool MobileFieldExistsForEntity(string aEntity)
        {
            try
            {
                string payload = CreateGetOdooEntityFieldsBody(aEntity);
                string result;
                HttpPost($"{mBaseDomain}/jsonrpc", payload, "application/json", Encoding.UTF8, null, "application/json", null, 30, out result);

                GetOdooEntityFieldsResponse resultJson = JsonConvert.DeserializeObject<GetOdooEntityFieldsResponse>(result);

                // A server error is rethrown as a plain exception so the general catch below
                // reports it with the model name.
                if (!string.IsNullOrWhiteSpace(resultJson.error?.data?.message))
                {
                    throw new Exception(resultJson.error.data.message);
                }

                // Only the presence of the key matters here; the field's description is not
                // inspected.
                bool found = resultJson?.result?.mobile != null;
                FireLogEvent(TDatasourceLogLevelEnum.Debug, $"{aEntity} mobile field found: {found}");
                return found;
            }
            catch (DatasourceHttpException ce)
            {
                // The return after the error call satisfies the bool signature on this path.
                LogErrorAndThrow($"Error querying {aEntity} fields: {ce.Message}");
                return false;
            }
            catch (Exception ce)
            {
                LogErrorAndThrow($"Error querying {aEntity} fields: {ce.Message}. {ce.InnerException?.Message}");
                return false;
            }
        }

        /// <summary>
        /// Builds an execute_kw fields_get call for any model name. The empty list supplies no
        /// positional arguments after the method name.
        /// </summary>
        protected string CreateGetOdooEntityFieldsBody(string aModule)
        {
            OdooPartnerFieldsPayloadParams partnerFields = new OdooPartnerFieldsPayloadParams
            {
                service = "object",
                method = "execute_kw",
                args = new List<object> { mSettings.database, mUserId, mSettings.password, aModule, "fields_get", new List<object> { } }
            };

            OdooPartnerFieldsPayload getPartnersFields = new OdooPartnerFieldsPayload
            {
                jsonrpc = "2.0",
                method = "call",
                odooParams = partnerFields
            };

            return JsonConvert.SerializeObject(getPartnersFields);
        }
    }
}
