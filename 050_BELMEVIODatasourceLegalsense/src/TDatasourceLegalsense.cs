/*
 * Reads contacts from a remote contacts API and turns each contact that has a phone number into a
 * row of eight string columns for the datasource base class. InitializeDatasource must run first:
 * it parses the JSON settings, turns the domain into a full https base URL, and logs in to get a
 * token. AddDatasourceRows then calls AddDatasourceRowsContacts repeatedly, and each call fetches
 * one page and stores the next page link in mContactNextUrl. Paging stops once no next link comes
 * back, which sets mContactDone. Each row's values follow the same column order that
 * CreateDatasourceFields declares.
 */
using BravaLor.Datasource2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace BELMEVIODatasourceLegalsense
{
    /// <summary>
    /// Deserialized from the datasource settings string; InitializeDatasource throws
    /// ArgumentException if the object or any of its three values is null or empty.
    /// </summary>
    public class LegalsenseSetting
    {
        /// <summary>
        /// May be given with or without a scheme, a trailing slash or the domain suffix;
        /// InitializeDatasource fills in whatever is missing.
        /// </summary>
        public string Domain { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Only auth_token is read, and it becomes the Authorization header value for every contact
    /// page request.
    /// </summary>
    public class LegalsenseSettingGetResponse
    {
        public string auth_token { get; set; }
    }

    public class LegalsenseGetResponse
    {
        public int count { get; set; }

        /// <summary>
        /// URL of the following page; a null or empty value ends paging.
        /// </summary>
        public string next { get; set; }

        /// <summary>
        /// Contacts
        /// </summary>
        public List<LegalsenseGetResponseResult> results { get; set; }
    }

    /// <summary>
    /// Contact (Person)
    /// </summary>
    public class LegalsenseGetResponseResult
    {
        /// <summary>
        /// Builds the PopUpUri column as base URL + "/client/contact/" + id.
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// true: Contact is an organization/ company, false: Contact is an individual
        /// </summary>
        public bool is_organization { get; set; }

        /// <summary>
        /// For organizations this becomes DisplayName; for individuals it fills the Organization
        /// column instead.
        /// </summary>
        public string organization_name { get; set; }

        /// <summary>
        /// Relevant when this contact is not an organization
        /// </summary>
        public string first_name { get; set; }

        /// <summary>
        /// Relevant when this contact is not an organization
        /// </summary>
        public string last_name { get; set; }

        /// <summary>
        /// Contains the phonenumber
        /// </summary>
        public LegalsenseGetResponseResultDetail details { get; set; }

        public string address { get; set; }

        public string address_line_2 { get; set; }

        public string city { get; set; }

        public string country { get; set; }
    }

    public class LegalsenseGetResponseResultDetail
    {
        /// <summary>
        /// A contact whose phone is null or empty produces no row at all.
        /// </summary>
        public string phone { get; set; }

        public string email { get; set; }
    }

    /// <summary>
    /// Holds the paging state across calls, so one instance reads the contact list once from the
    /// first page to the last.
    /// </summary>
    public class TDatasourceLegalsense : TDatasourceBase
    {
        string mDomain = "";
        string mClient = "BravaLor";
        string mAuthenticationToken = "";
        /// <summary>
        /// Set after the last page or a page that deserializes to null; ends the loop in
        /// AddDatasourceRows.
        /// </summary>
        bool mContactDone = false;
        /// <summary>
        /// Running count of rows added across all pages; reported as progress and returned through
        /// aIndex.
        /// </summary>
        int mContactFound = 0;
        /// <summary>
        /// Empty until the first request, then holds the server's next link.
        /// </summary>
        string mContactNextUrl = "";
        LegalsenseSetting mSetting;

        /// <summary>
        /// Adds whole pages until aList holds at least aRequestSize rows or the pages run out, so
        /// aList can overshoot: with a request size of 150 and pages of up to 100 rows, two pages
        /// can leave 200. Returns true while more pages remain.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                while (aList.Count < aRequestSize && !mContactDone)
                {
                    AddDatasourceRowsContacts(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactFound, aTotal);
                }
            }

            catch (Exception e)
            {
                // Any failure, including a timeout or HTTP error on a page request, is logged and
                // then rethrown as a plain Exception that carries the combined messages.
                string msg = "Error querying contact: " + e.Message + ". " + (e.InnerException != null ? e.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, msg);

                throw new Exception(msg);
            }

            // aIndex receives the total number of rows found so far, not a page number.
            aIndex = mContactFound;

            return !mContactDone;
        }

        protected void AddDatasourceRowsContacts(List<string[]> aList)
        {
            // The first call starts at page one with 100 contacts per page; later calls use the
            // stored next link unchanged.
            if (string.IsNullOrEmpty(mContactNextUrl))
            {
                mContactNextUrl = mDomain + "/api/v2/contacts/?page_size=100";
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(mContactNextUrl);
            // The token comes from GetAuthorizationToken; InitializeDatasource has already thrown
            // if it was empty.
            req.Headers.Add("Authorization", "Token " + mAuthenticationToken);
            req.Accept = "application/json";
            req.Method = "GET";
            // The 5000 ms timeout applies to each page, and GetResponse throws a WebException when
            // it is exceeded.
            req.Timeout = 5000;

            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            {
                using (Stream stream = res.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string json = sr.ReadToEnd();
                        var x = JsonConvert.DeserializeObject<LegalsenseGetResponse>(json);
                        if (x != null)
                        {
                            // The paging state moves forward before any contact is processed, so a
                            // failing contact does not cause the same page to be fetched again.
                            if (!String.IsNullOrEmpty(x.next))
                            {
                                mContactNextUrl = x.next;
                            }
                            else
                            {
                                mContactDone = true;
                            }

                            foreach (var result in x.results)
                            {
                                // Each contact has its own try block, so one bad contact is logged
                                // and skipped while the rest of the page is still read.
                                try
                                {
                                    if (result != null)
                                    {
                                        if (result.details != null && !string.IsNullOrEmpty(result.details.phone))
                                        {
                                            #region Handle Person

                                            var phone = "";
                                            phone = result.details.phone;

                                            // Only contacts that produce a row are counted.
                                            mContactFound++;

                                            var displayName = "";
                                            var organization = "";

                                            // Example: an organization named "Acme" gives
                                            // DisplayName "Acme" and an empty Organization. A
                                            // person with a null first_name and last_name "Smith"
                                            // gives " Smith", which Trim turns into "Smith", and
                                            // the organization name goes to Organization.
                                            if (result.is_organization == true)
                                            {
                                                if (!String.IsNullOrEmpty(result.organization_name))
                                                {
                                                    displayName = result.organization_name ?? "";
                                                }
                                            }
                                            else
                                            {
                                                displayName = (result.first_name + " " + result.last_name).Trim();
                                                organization = result.organization_name ?? "";
                                            }

                                            var email = "";
                                            if (result.details != null && !String.IsNullOrEmpty(result.details.email))
                                            {
                                                email = result.details.email;
                                            }

                                            // Address, City and Country are set to empty strings
                                            // so that every row still has all eight values.
                                            var address = "";
                                            var city = "";
                                            var country = "";

                                            // The order must match CreateDatasourceFields: Phone,
                                            // DisplayName, Organization, Email, Address, City,
                                            // Country, PopUpUri.
                                            List<string> aaa = new List<string>();
                                            aaa.Add(phone);
                                            aaa.Add(displayName);
                                            aaa.Add(organization);
                                            aaa.Add(email);
                                            aaa.Add(address);
                                            aaa.Add(city);
                                            aaa.Add(country);
                                            aaa.Add(mDomain + "/client/contact/" + result.id.ToString());

                                            // Trim is safe here because every value is non-null:
                                            // each one comes from a checked source, a ?? ""
                                            // fallback or an empty default.
                                            aList.Add(aaa.Select(d => d.Trim()).ToArray());

                                            #endregion Handle Person
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Contact. " + ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // JsonConvert returns null for an empty or "null" body; that ends
                            // paging without adding any rows.
                            mContactDone = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declares the eight columns in the same order that AddDatasourceRowsContacts builds each
        /// row, so changing one requires changing the other.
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
                FieldType = TDatasourceFieldTypeEnum.String,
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
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false
            });
        }

        /// <summary>
        /// Steps run in order: base setup, settings checks, domain normalization, then login. Each
        /// missing value stops initialization with an ArgumentException.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            mSetting = JsonConvert.DeserializeObject<LegalsenseSetting>(aJsonDatasourceSettings);
            if (mSetting == null)
            {
                throw new ArgumentException("Invalid Legalsense Datasource settings");
            }

            // Domain
            if (string.IsNullOrEmpty(mSetting.Domain))
            {
                throw new ArgumentException("Missing setting Domain");
            }
            mDomain = mSetting.Domain.TrimEnd(new char[] { '/' });
            var prefix = (mDomain.StartsWith("https://") || mDomain.StartsWith("http://")) ? "" : (mDomain.StartsWith("//") ? "https:" : "https://");
            var suffix = (mDomain.EndsWith(".legalsense.nl")) ? "" : ".legalsense.nl";
            mDomain = prefix + mDomain + suffix;

            // Username
            if (string.IsNullOrEmpty(mSetting.Username))
            {
                throw new ArgumentException("Missing setting Username");
            }

            // Password
            if (string.IsNullOrEmpty(mSetting.Password))
            {
                throw new ArgumentException("Missing setting Password");
            }

            // Logging in during initialization makes bad credentials or an unreachable host fail
            // here rather than while rows are being fetched.
            GetAuthorizationToken();

            // Also catches a successful login response that has no auth_token.
            if (string.IsNullOrEmpty(mAuthenticationToken))
            {
                throw new ArgumentException("Missing Authentication Token");
            }
        }

        /// <summary>
        /// Get the Authorization Token, to use with Legalsense API
        /// </summary>
        private void GetAuthorizationToken()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(mDomain + "/api/v2/auth/login/");
            req.ContentType = "application/json";
            req.Method = "POST";
            req.Timeout = 5000;

            // JsonConvert.ToString quotes and escapes the username and password, so quotes or
            // backslashes in them still give valid JSON; mClient is inserted as written.
            var postData = @"{
                ""username"": " + JsonConvert.ToString(mSetting.Username) + @",
                ""password"": " + JsonConvert.ToString(mSetting.Password) + @",
                ""client"": """ + mClient + @"""
            }";

            // The body must be written and the stream closed before GetResponse sends the request.
            using (var streamWriter = new StreamWriter(req.GetRequestStream()))
            {
                streamWriter.Write(postData);
                streamWriter.Flush();
                streamWriter.Close();
            }

            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            {
                using (Stream stream = res.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string json = sr.ReadToEnd();
                        var x = JsonConvert.DeserializeObject<LegalsenseSettingGetResponse>(json);
                        // A missing token leaves mAuthenticationToken empty, and
                        // InitializeDatasource then throws.
                        if (x != null && !string.IsNullOrEmpty(x.auth_token))
                        {
                            mAuthenticationToken = x.auth_token;
                        }
                    }
                }
            }
        }
    }
}
