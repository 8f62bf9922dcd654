/*
 * Imports phone numbers from Exact Online CRM contacts and accounts as rows for the datasource
 * base class, and manages the OAuth tokens the REST calls need. InitializeDatasource loads the
 * settings, picks the client id of the matching server and obtains tokens. ValidateGetDataRequest
 * makes sure an access token exists before AddDatasourceRows runs. AddDatasourceRows takes the
 * divisions from the settings or from GetAdministrations, and for each division runs a contacts
 * reader and an accounts reader in the layout chosen by DatasourceVersion. Every REST call goes
 * through GetWebResponse, which on a 401 gets new tokens through GetTokensFromCrmFrontend and
 * retries, and each new refresh token is written encrypted to the registry.
 */
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BELMEVIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace TaltaRo
{
    /// <summary>
    /// State is shared across calls. InitializeDatasource sets _settings and the OAuth client, the
    /// token fields are replaced whenever new tokens arrive, and GetAdministrations rebuilds the
    /// division list.
    /// </summary>
    public class TDatasourceExactOnline : TDatasourceBase
    {
        /// <summary>
        /// Fixed table of regional servers, filled by the constructor. InitializeDatasource matches
        /// _settings.ServerUrl against it to choose a client id, and DatasourceGetInfo returns it
        /// for "Servers".
        /// </summary>
        private List<ExactOnlineServer> _servers;
        /// <summary>
        /// Divisions found by the last GetAdministrations call, sorted by name. It stays null until
        /// that method has run.
        /// </summary>
        private List<Administrations> _administrations;
        /// <summary>
        /// Deserialized in InitializeDatasource. Every URL builder and the layout choice read it,
        /// so the readers need InitializeDatasource to have run first.
        /// </summary>
        private TExactOnlineDatasourceSettings _settings;
        /// <summary>
        /// Bearer token sent by GetWebResponse; only GetTokensFromCrmFrontend sets it.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Refresh token from the last token response. It is written to the registry after each
        /// exchange and returned by the "Administrations" info request.
        /// </summary>
        private string _refreshToken;
        /// <summary>
        /// Holds the client id and the authorization and token URIs set in InitializeDatasource. It
        /// builds the authorization URL and supplies the client id for token requests.
        /// </summary>
        private TOAuthClient _oauthClient = new TOAuthClient();
        /// <summary>
        /// Division code from the /current/Me call, which GetAdministrations puts into the URL of
        /// the division listing.
        /// </summary>
        private JToken _currentDivision = "";
        
        // Defaults.
        const string _defaultBaseUri = "https://start.exactonline.nl";
        const string _scope = "";
        const string _tokenEndPoint = "/api/oauth2/token";  // exactonline.nl/en/api/oauth2/token
        const string _authEndPoint = "/api/oauth2/auth";  // exactonline.nl/en/api/oauth2/auth
        /// <summary>
        /// Redirect URI given to every server entry and to the OAuth service config.
        /// </summary>
        const string _redirectUri = "https://www.bravalor.nl/webapi/oauth2";
        
        // Registry.
        const string _registrySubKey = @"SOFTWARE\BravaLor\Datasources\ExactOnline";
        /// <summary>
        /// Name of the registry value under _registrySubKey that holds the encrypted refresh token.
        /// </summary>
        const string _registryKeyRefreshToken = "TK";
        
        /// <summary>
        /// Only fills the server table; settings and tokens stay unset until InitializeDatasource
        /// runs.
        /// </summary>
        public TDatasourceExactOnline() : base()
        {
            // Entries are matched by exact string comparison of ServerUrl, so a settings URL with
            // a trailing slash or different casing matches none of them.
            _servers = new List<ExactOnlineServer>();
            _servers.Add(new ExactOnlineServer()
            {
                Country = "The Netherlands",
                ServerUrl = _defaultBaseUri,
                ClientId = "<CLIENT_ID_DEFAULT>",
                RedirectUri = _redirectUri
            });
            _servers.Add(new ExactOnlineServer()
            {
                Country = "Belgium",
                ServerUrl = "https://start.exactonline.be",
                ClientId = "<CLIENT_ID_BE>",
                RedirectUri = _redirectUri
            });
            _servers.Add(new ExactOnlineServer()
            {
                Country = "Germany",
                ServerUrl = "https://start.exactonline.de",
                ClientId = "<CLIENT_ID_DE>",
                RedirectUri = _redirectUri
            });
            _servers.Add(new ExactOnlineServer()
            {
                Country = "United Kingdom",
                ServerUrl = "https://start.exactonline.co.uk",
                ClientId = "<CLIENT_ID_DEFAULT>",
                RedirectUri = _redirectUri
            });
            _servers.Add(new ExactOnlineServer()
            {
                Country = "United States of America",
                ServerUrl = "https://start.exactonline.com",
                ClientId = "<CLIENT_ID_DEFAULT>",
                RedirectUri = _redirectUri
            });
            _servers.Add(new ExactOnlineServer()
            {
                Country = "Spain",
                ServerUrl = "https://start.exactonline.es",
                ClientId = "<CLIENT_ID_DEFAULT>",
                RedirectUri = _redirectUri
            });
            _servers.Add(new ExactOnlineServer()
            {
                Country = "France",
                ServerUrl = "https://start.exactonline.fr",
                ClientId = "<CLIENT_ID_FR>",
                RedirectUri = _redirectUri
            });
        }
        /// <summary>
        /// The whole import happens in the first call, so it returns false: there are no more
        /// rows. Any later call (aIndex &gt; 0) returns false as well.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // Retrieve only once.
            if (aIndex > 0)
            {
                return false;
            }

            // Get divisions from settings.
            string[] d;
            // A non-empty Divisions setting limits the import to the listed codes; otherwise every
            // division the token can reach is read.
            if (!string.IsNullOrEmpty(_settings.Divisions))
            {
                // Splits on commas only, and the pieces go into the URLs as they are. So "1,2"
                // gives divisions "1" and "2", and any spaces around a code are kept.
                d = _settings.Divisions.Split(',');
            }
            else  // Retrieve all accessible divisions.
            {
                // Needs a valid access token. Any exception it throws is not caught here and
                // leaves this method.
                GetAdministrations();

                // Uses the Code of every division returned, in name order. With no divisions the
                // loop below does nothing.
                d = _administrations.Select(a => a.Division).ToArray();
            }
                
            // Assemble data.
            foreach (var division in d)
            {
                // New data format.
                if (_settings.DatasourceVersion == "2")
                {
                    // Contacts are read before accounts within each division. A false return from
                    // either reader ends the division loop, whether the reader failed or the row
                    // limit was reached. For example, with two divisions and the limit hit during
                    // the first division's contacts, that division's accounts and the whole second
                    // division are never read.
                    if (!AddDatasourceRowsContactsV2(ref aIndex, aRequestSize, aList, division))
                    {
                        break;
                    }

                    if (!AddDatasourceRowsAccountsV2(ref aIndex, aRequestSize, aList, division))
                    {
                        break;
                    }
                }

                // default
                else
                {
                    if (!AddDatasourceRowsContacts(ref aIndex, aRequestSize, aList, division))
                    {
                        break;
                    }

                    if (!AddDatasourceRowsAccounts(ref aIndex, aRequestSize, aList, division))
                    {
                        break;
                    }
                }
            }
            
            // Returns false in every case, including after a full run, so the base class is told
            // there are no more rows.
            return false;
        }

        /// <summary>
        /// Default-layout contacts reader: pages through the division's contacts and adds one
        /// six-column row per distinct phone number of each contact. It returns true only when
        /// every page was read without reaching aRequestSize. It returns false on a limit hit, a
        /// null response or an exception, and the last two also set Failed.
        /// </summary>
        protected bool AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, List<string[]> aList, string division)
        {
            try
            {
                // First url.
                string nextLink = _settings.ServerUrl + $"/api/v1/{division}/crm/Contacts?$select=AccountName,BusinessMobile,BusinessPhone,ID,FullName,Mobile,Phone";
                do
                {
                    // Null when the request failed with something other than a 401, or after the
                    // retries ran out; the else branch below handles that case.
                    WebResponse response = GetWebResponse(nextLink, 3);

                    if (response != null)
                    {
                        // Parse JSON from ExactOnline.
                        using (Stream responseStream = response.GetResponseStream())
                        using (StreamReader streamReader = new StreamReader(responseStream))
                        {
                            string s = streamReader.ReadToEnd();
                            JObject jsonData = JObject.Parse(s);
                            // Throws if the body lacks "d" or its "results". The catch below turns
                            // that into a logged error and sets Failed.
                            JToken results = jsonData["d"]["results"];

                            // Check if there is a next url available and settt it.
                            if (jsonData["d"]["__next"] != null)
                            {
                                // The next link is a full URL, so it replaces nextLink directly,
                                // and the loop ends after a page that has none.
                                nextLink = (string) jsonData["d"]["__next"];
                            }
                            else
                            {
                                nextLink = null;
                            }
                        
                            foreach (JToken jsonItem in results)
                            {
                                string accountName = (string)jsonItem["AccountName"];
                                string businessMobile = (string)jsonItem["BusinessMobile"];
                                string businessPhone = (string)jsonItem["BusinessPhone"];
                                string fullName = (string)jsonItem["FullName"];
                                string id = (string)jsonItem["ID"];
                                string mobile = (string)jsonItem["Mobile"];
                                string phone = (string)jsonItem["Phone"];

                                // Contacts without an ID are skipped, since the ID is needed for
                                // the row identifier and the card link.
                                if (!string.IsNullOrEmpty(id))
                                {
                                    if (!string.IsNullOrEmpty(phone))
                                    {
                                        aList.Add(ContactRecords(id, fullName, phone, "Phone", division, "Contact"));

                                        // aIndex is advanced once per added row so the caller sees
                                        // how many rows were produced.
                                        aIndex++;
                                        // The count is of the whole list, so rows added by earlier
                                        // readers and divisions count toward the limit.
                                        if (aList.Count >= aRequestSize)
                                        {
                                            // Reaching aRequestSize ends the import; no further
                                            // numbers, pages or divisions are read.
                                            return false;
                                        }
                                    }

                                    // A number is added only if it differs from the numbers
                                    // checked before it, in the order Phone, Mobile,
                                    // BusinessPhone, BusinessMobile. For example, Phone "1",
                                    // Mobile "2", BusinessPhone "1" and BusinessMobile "3" give
                                    // three rows, labelled Phone, Mobile and BusinessMobile.
                                    if (!string.IsNullOrEmpty(mobile) && mobile != phone)
                                    {
                                        aList.Add(ContactRecords(id, fullName, mobile, "Mobile", division, "Contact"));

                                        aIndex++;
                                        if (aList.Count >= aRequestSize)
                                        {
                                            return false;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(businessPhone) && businessPhone != phone && businessPhone != mobile)
                                    {
                                        aList.Add(ContactRecords(id, fullName, businessPhone, "BusinessPhone", division, "Contact"));

                                        aIndex++;
                                        if (aList.Count >= aRequestSize)
                                        {
                                            return false;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(businessMobile) && businessMobile != phone && businessMobile != mobile && businessMobile != businessPhone)
                                    {
                                        aList.Add(ContactRecords(id, fullName, businessMobile, "BusinessMobile", division, "Contact"));

                                        aIndex++;
                                        if (aList.Count >= aRequestSize)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No response data found.
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, string.Format("No response data found."));
                        // Failed marks the import as failed; returning false also stops the
                        // remaining divisions.
                        Failed = true;
                        return false;
                    }
                }
                while (!string.IsNullOrEmpty(nextLink));
            }
            catch (Exception exp)
            {
                // Catches parse errors, token-request failures thrown from inside GetWebResponse
                // and any other exception, so the caller only sees false.
                FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception in AddDatasourceRowsContacts: {exp.Message}");
                Failed = true;
                return false;
            }

            // Reached only after the last page, with fewer than aRequestSize rows in aList.
            return true;
        }

        /// <summary>
        /// Version 2 contacts reader: also fetches address, e-mail, city and country, and adds an
        /// eight-column row per distinct phone number, matching the version 2 fields of
        /// CreateDatasourceFields. It returns and sets Failed under the same rules as
        /// AddDatasourceRowsContacts.
        /// </summary>
        protected bool AddDatasourceRowsContactsV2(ref int aIndex, int aRequestSize,
            List<string[]> aList, string aDivision)
        {
            try
            {
                // The $select list asks only for the fields this reader uses, so the response
                // carries no other contact fields.
                string nextLink = _settings.ServerUrl +
                                  $@"/api/v1/{aDivision}/crm/Contacts?$select=AccountName,AddressLine2,AddressStreet,AddressStreetNumber,AddressStreetNumberSuffix,BusinessMobile,BusinessPhone,City,Country,Email,FullName,ID,Mobile,Phone";
                
                do
                {
                    // Each page's response is disposed here. A null response skips disposal and
                    // goes to the else branch.
                    using (WebResponse response = GetWebResponse(nextLink, 3))
                    {
                        if (response != null)
                        {
                            // Parse JSON from ExactOnline.
                            using (Stream responseStream = response.GetResponseStream())
                            using (StreamReader streamReader = new StreamReader(responseStream))
                            {
                                string s = streamReader.ReadToEnd();
                                JObject jsonData = JObject.Parse(s);
                                JToken results = jsonData["d"]["results"];

                                // Check if there is a next url available and settt it.
                                if (jsonData["d"]["__next"] != null)
                                {
                                    nextLink = (string)jsonData["d"]["__next"];
                                }
                                else
                                {
                                    nextLink = null;
                                }
                                
                                foreach (JToken jsonItem in results)
                                {
                                    string id = (string)jsonItem["ID"];
                                    // A contact without an ID produces no rows at all.
                                    if (string.IsNullOrEmpty(id))
                                    {
                                        continue;
                                    }
                                    
                                    // The set drops duplicate numbers, so a contact whose Mobile
                                    // and Phone are both "123" gives one row, and missing numbers
                                    // collapse into a single null entry that the loop skips.
                                    // Unlike the default reader, these rows carry no label saying
                                    // which field the number came from.
                                    HashSet<string> phoneNumbers = new HashSet<string>
                                    {
                                        (string)jsonItem["BusinessMobile"],
                                        (string)jsonItem["BusinessPhone"],
                                        (string)jsonItem["Mobile"],
                                        (string)jsonItem["Phone"]
                                    };

                                    foreach (string phoneNumber in phoneNumbers)
                                    {
                                        if (string.IsNullOrEmpty(phoneNumber))
                                        {
                                            continue;
                                        }
                                        // Column order is phone, name, account name, e-mail,
                                        // address, city, country and card link. It must stay in
                                        // step with the version 2 field list.
                                        List<string> stringList = new List<string>();
                                        stringList.Add(phoneNumber);
                                        stringList.Add((string)jsonItem["FullName"] ?? "");
                                        stringList.Add((string)jsonItem["AccountName"] ?? "");
                                        stringList.Add((string)jsonItem["Email"] ?? "");
                                        stringList.Add(CreateContactAddressV2((string)jsonItem["AddressStreet"],
                                            (string)jsonItem["AddressStreetNumber"],
                                            (string)jsonItem["AddressStreetNumberSuffix"],
                                            (string)jsonItem["AddressLine2"]));
                                        stringList.Add((string)jsonItem["City"] ?? "");
                                        stringList.Add((string)jsonItem["Country"] ?? "");
                                        stringList.Add(
                                            $"{_settings.ServerUrl}/docs/CrmContactCard.aspx?Id={id}&_Division_={aDivision}");

                                        // Every entry is non-null here: the number is non-empty,
                                        // the other fields default to "" or come from the address
                                        // helpers, and the link is built. So Trim runs on each
                                        // entry and strips surrounding whitespace, including from
                                        // the phone number.
                                        aList.Add(stringList.Select(d => d.Trim()).ToArray());

                                        aIndex++;
                                        if (aList.Count >= aRequestSize)
                                        {
                                            // Reaching aRequestSize ends the import; no further
                                            // numbers, contacts, pages or divisions are read.
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No response data found.
                            FireLogEvent(TDatasourceLogLevelEnum.Warning, string.Format("No response data found."));
                            Failed = true;
                            return false;
                        }
                    }
                }
                while (!string.IsNullOrEmpty(nextLink));
            }
            catch (Exception exp)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception in AddDatasourceRowsContacts: {exp.Message}");
                Failed = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Default-layout accounts reader: adds one row per account that has both an ID and a
        /// Phone, typed "Account" and labelled "Phone". It returns and sets Failed under the same
        /// rules as AddDatasourceRowsContacts.
        /// </summary>
        protected bool AddDatasourceRowsAccounts(ref int aIndex, int aRequestSize, List<string[]> aList, string division)
        {
            try 
            { 
                // First url.
                string nextLink = _settings.ServerUrl + $"/api/v1/{division}/crm/Accounts?$select=ID,Name,Phone";
                do
                {
                    WebResponse response = GetWebResponse(nextLink, 3);
                    if (response != null)
                    {
                        Stream responseStream = response.GetResponseStream();
                        using (StreamReader streamReader = new StreamReader(responseStream))
                        {
                            string s = streamReader.ReadToEnd();
                            JObject jsonData = JObject.Parse(s);
                            JToken results = jsonData["d"]["results"];

                            // Check if there is a next url available and settt it.
                            if (jsonData["d"]["__next"] != null)
                            {
                                nextLink = (string) jsonData["d"]["__next"];
                            }
                            else
                            {
                                nextLink = null;
                            }

                            foreach (JToken jsonItem in results)
                            {
                                string name = (string)jsonItem["Name"];
                                string id = (string)jsonItem["ID"];
                                string phone = (string)jsonItem["Phone"];

                                if (!string.IsNullOrEmpty(id))
                                {
                                    if (!string.IsNullOrEmpty(phone))
                                    {
                                        // The type argument "Account" also selects the
                                        // CrmAccountCard page in the row's link.
                                        aList.Add(ContactRecords(id, name, phone, "Phone", division, "Account"));

                                        aIndex++;
                                        if (aList.Count >= aRequestSize)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No response data found.
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, string.Format("No response data found."));
                        Failed = true;
                        return false;
                    }
                }
                while (!string.IsNullOrEmpty(nextLink));
            }
            catch (Exception exp)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception in AddDatasourceRowsAccounts: {exp.Message}");
                Failed = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Version 2 accounts reader: adds one eight-column row per account that has an ID and a
        /// Phone. The account name goes in the third (organization) column, and the name and e-mail
        /// columns stay empty.
        /// </summary>
        protected bool AddDatasourceRowsAccountsV2(ref int aIndex, int aRequestSize, List<string[]> aList,
            string aDivision)
        {
            try
            {
                string nextLink = _settings.ServerUrl +
                                  $"/api/v1/{aDivision}/crm/Accounts?$select=AddressLine1,AddressLine2,AddressLine3,City,Country,ID,Name,Phone";
                do
                {
                    using (WebResponse response = GetWebResponse(nextLink, 3))
                    {
                        if (response != null)
                        {
                            using (Stream responseStream = response.GetResponseStream())
                            using (StreamReader streamReader = new StreamReader(responseStream))
                            {
                                string s = streamReader.ReadToEnd();
                                JObject jsonData = JObject.Parse(s);
                                JToken results = jsonData["d"]["results"];

                                // Check if there is a next url available and settt it.
                                if (jsonData["d"]["__next"] != null)
                                {
                                    nextLink = (string)jsonData["d"]["__next"];
                                }
                                else
                                {
                                    nextLink = null;
                                }

                                foreach (JToken jsonItem in results)
                                {
                                    string id = (string)jsonItem["ID"];
                                    string phoneNumber = (string)jsonItem["Phone"];

                                    // Accounts missing either value are skipped. Only the single
                                    // Phone field is read, so each account gives at most one row.
                                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(phoneNumber))
                                    {
                                        continue;
                                    }
                                    List<string> stringList = new List<string>();
                                    stringList.Add(phoneNumber);
                                    stringList.Add("");
                                    stringList.Add((string)jsonItem["Name"] ?? "");
                                    stringList.Add("");
                                    // Example: lines "", "Unit 4" and "Dock" give "Unit 4 Dock".
                                    stringList.Add(CreateAccountAddressV2((string)jsonItem["AddressLine1"],
                                        (string)jsonItem["AddressLine2"],
                                        (string)jsonItem["AddressLine3"]));
                                    stringList.Add((string)jsonItem["City"] ?? "");
                                    stringList.Add((string)jsonItem["Country"] ?? "");
                                    stringList.Add(
                                        $"{_settings.ServerUrl}/docs/CrmAccountCard.aspx?Id={id}&_Division_={aDivision}");
                                    
                                    // As in the contacts reader, every entry is non-null here, so
                                    // each one is trimmed.
                                    aList.Add(stringList.Select(d => d.Trim()).ToArray());
                                    
                                    aIndex++;
                                    if (aList.Count >= aRequestSize)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No response data found.
                            FireLogEvent(TDatasourceLogLevelEnum.Warning, string.Format("No response data found."));
                            Failed = true;
                            return false;
                        }
                    }
                }
                while (!string.IsNullOrEmpty(nextLink));
            }
            catch (Exception exp)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception in AddDatasourceRowsAccounts: {exp.Message}");
                Failed = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a default-layout row of identifier, display name ("" when missing), type, number,
        /// label and card link. This is the order of the fields CreateDatasourceFields adds for any
        /// version other than "2".
        /// </summary>
        protected string[] ContactRecords(string aId, string aName, string aPhone, string aPhoneLabel, string aDivision, string aType)
        {
            string[] newRow = new string[6];
            newRow[0] = aId;
            if (string.IsNullOrEmpty(aName))
                newRow[1] = "";
            else
                newRow[1] = aName;
            newRow[2] = aType; // Contact or Account
            newRow[3] = aPhone;
            newRow[4] = aPhoneLabel; // Phone, Mobile, BusinessPhone or BusinessMobile
            // aType picks the card page: "Contact" links to CrmContactCard.aspx and "Account" to
            // CrmAccountCard.aspx, with the id and division in the query.
            newRow[5] = $"{_settings.ServerUrl}/docs/Crm{aType}Card.aspx?Id={aId}&_Division_={aDivision}";

            return newRow;
        }

        protected string CreateAccountAddressV2(string aAddressLine1, string aAddressLine2, string aAddressLine3)
        {
            string address = "";
            if (!string.IsNullOrEmpty(aAddressLine1))
            {
                address = aAddressLine1;
            }

            if (!string.IsNullOrEmpty(aAddressLine2))
            {
                if (!string.IsNullOrEmpty(address))
                {
                    address += " " + aAddressLine2;
                }
                else
                {
                    address = aAddressLine2;
                }
            }

            if (!string.IsNullOrEmpty(aAddressLine3))
            {
                if (!string.IsNullOrEmpty(address))
                {
                    address += " " + aAddressLine3;
                }
                else
                {
                    address = aAddressLine3;
                }
            }

            return address;
        }

        protected string CreateContactAddressV2(string aStreet, string aStreetNumber,
            string aStreetNumberSuffix, string aAddressLine2)
        {
            string address;
            if (!string.IsNullOrEmpty(aStreet))
            {
                address = aStreet;
                if (!string.IsNullOrEmpty(aStreetNumber))
                {
                    address += " " + aStreetNumber;
                    if (!string.IsNullOrEmpty(aStreetNumberSuffix))
                    {
                        address += aStreetNumberSuffix;
                    }
                }

                if (!string.IsNullOrEmpty(aAddressLine2))
                {
                    address += " " + aAddressLine2;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(aAddressLine2))
                {
                    address = aAddressLine2;
                }
                else
                {
                    address = "";
                }
            }

            return address;
        }
        

        /// <summary>
        /// Declares the columns of each row. The list and its order must match the arrays built by
        /// the readers of the same version, and _settings must already be loaded.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            // The default layout is the six columns of ContactRecords.
            if (_settings.DatasourceVersion != "2")
            {
                AddDatasourceField(new TDatasourceField() { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
                AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
                AddDatasourceField(new TDatasourceField() { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
                AddDatasourceField(new TDatasourceField() { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
                AddDatasourceField(new TDatasourceField() { Identifier = "PhoneLabel", FieldLabel = "PhoneLabel", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
                AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
                return;
            }
            // Version 2 layout: eight typed columns, in the order the version 2 readers fill their
            // lists.
            AddDatasourceField(new TDatasourceField() { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled=false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Name", FieldLabel = "Name", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
        }

        /// <summary>
        /// Runs the full setup only when Resource is "AuthorizationUrl", "Administrations" or
        /// absent; any other value leaves settings and tokens as they were. Setup loads the
        /// settings and defaults the server URL. It takes the client id of the server entry whose
        /// URL matches exactly; with no match the client record is left unchanged. It then sets the
        /// OAuth endpoints from the server URL and obtains tokens if an authorization code or
        /// refresh token was supplied.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            var jsonDatasourceSettings = JsonConvert.DeserializeObject< JToken >(aJsonDatasourceSettings);
            // Value<string> gives null when the property is missing, which selects the configure
            // path.
            var resource = (string)jsonDatasourceSettings.Value<string>("Resource");

            if (resource == "AuthorizationUrl" ||  // Only parse settings for AuthorizationUrl.
                resource == "Administrations" ||  // Only parse settings for Administrations.
                resource == null)  // Configure the datasource.
            {
                base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

                // Load settings Settings.
                _settings = JsonConvert.DeserializeObject<TExactOnlineDatasourceSettings>(aJsonDatasourceSettings);
                if (_settings == null)
                    throw new ArgumentException("Invalid settings.");

                // ServerUrl.
                if (string.IsNullOrEmpty(_settings.ServerUrl))
                {
                    // Falls back to the same URL as the first server entry, so the matching below
                    // still finds a client id.
                    _settings.ServerUrl = _defaultBaseUri;
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, $"No ServerUrl specified, using default: {_settings.ServerUrl}");
                }

                // Setup client credentials.
                foreach (var server in _servers)
                    if (server.ServerUrl == _settings.ServerUrl)
                        _oauthClient.ClientConfigRecord = new TOAuthClientConfigRecord()
                        {
                            ClientId = server.ClientId,
                            Scope = _scope
                        };

                // Setup server.
                _oauthClient.ServiceConfigRecord = new TOAuthServiceConfigRecord()
                {
                    RedirectUri = _redirectUri,
                    AuthorizationUri = _settings.ServerUrl + _authEndPoint,
                    TokenUri = _settings.ServerUrl + _tokenEndPoint,
                };

                // AuthorizationCode or Refreshtoken provided?
                try
                {
                    // An authorization code takes precedence over a refresh token, and either way
                    // the resulting refresh token is stored in the registry. Errors are only
                    // logged, so setup completes without tokens and ValidateGetDataRequest tries
                    // again later.
                    if (!string.IsNullOrEmpty(_settings.AuthorizationCode))  // Authorization code.
                    {
                        GetTokensFromCrmFrontend(_settings.AuthorizationCode, null);
                        WriteRefreshToken(_refreshToken);
                    }
                    else if (!string.IsNullOrEmpty(_settings.RefreshToken))  // Refresh token.
                    {
                        // The token exchanged here is the one stored in the registry, not the
                        // RefreshToken value from the settings; that value only decides that this
                        // branch runs.
                        _refreshToken = ReadRefreshToken();
                        GetTokensFromCrmFrontend(null, _refreshToken);

                        WriteRefreshToken(_refreshToken);
                    }
                }
                catch (Exception exp)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Unable to get refreshtoken or accesstoken: {exp.Message}");
                }
            }
        }

        /// <summary>
        /// Answers the info requests for the server table, the authorization URL and the
        /// administrations. Any other key returns a message string instead of throwing.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            switch (aInfo)
            {
                case "Servers":
                    // Projects each server to an anonymous object with its four properties.
                    return _servers.Select(s => new { Country = s.Country, ServerUrl = s.ServerUrl, ClientId = s.ClientId, RedirectUri = s.RedirectUri });

                case "AuthorizationUrl":
                    // Uses the endpoints and client id set by InitializeDatasource.
                    return _oauthClient.GetAuthorizationUrl();

                // Calls the API with the current access token, so tokens must already have been
                // obtained. It returns a JSON string holding the current refresh token and each
                // division's name and code, sorted by name.
                case "Administrations":
                    // First retrieve administrations.
                    GetAdministrations();

                    // Return refreshtoken and administrations.
                    JObject root = new JObject(
                        new JProperty("RefreshToken", _refreshToken),
                        new JProperty("administrations",
                            new JArray(
                                from data in _administrations
                                select new JObject(
                                    new JProperty("Name", data.Name),
                                    new JProperty("Division", data.Division)))));
                    string jsonResults = JsonConvert.SerializeObject(root);
                    return jsonResults;

                default:
                    return "Unknown GetInfo request.";
            }
        }
        
        /// <summary>
        /// Makes sure an access token exists before data is requested. An in-memory token is kept
        /// and its refresh token stored again; otherwise the registry token is exchanged. It
        /// returns false only when no refresh token is stored; a failing exchange throws instead.
        /// </summary>
        protected override bool ValidateGetDataRequest(TDatasourceDataRequest aRequest)
        {
            if (!string.IsNullOrEmpty(_accessToken))  // We already have an access token.
            {
                WriteRefreshToken(_refreshToken);
            }
            else  // We request a fresh one.
            {
                // Returns "" when the value is missing or unreadable, which leads to the error
                // branch.
                string refreshToken = ReadRefreshToken();
                if (!String.IsNullOrEmpty(refreshToken))
                {
                    GetTokensFromCrmFrontend(null, refreshToken);
                    WriteRefreshToken(_refreshToken);
                }
                else
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Missing AccessToken or RefreshToken.");
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Exchanges an authorization code or a refresh token for new tokens through CrmPost to the
        /// "api/exactonline/tokens" route. It sends the client id, the server URL and both values,
        /// of which callers set one and leave the other null. On success both token fields are
        /// replaced; otherwise it throws and leaves them unchanged.
        /// </summary>
        protected void GetTokensFromCrmFrontend(string aAuthorizationCode, string aRefreshToken)
        {
            TCrmFrontendTokenResponse response;
            try
            {
                response = CrmPost<TCrmFrontendTokenResponse>("api/exactonline/tokens", new
                {
                    ClientId = _oauthClient.ClientConfigRecord?.ClientId,
                    ServerUrl = _settings.ServerUrl,
                    AuthorizationCode = aAuthorizationCode,
                    RefreshToken = aRefreshToken
                });
            }
            catch (DatasourceHttpException exp)
            {
                // HTTP failures are rethrown as a plain Exception with the status code and the
                // response body, or the error text when the body is empty.
                throw new Exception($"Exact Online token request failed: {exp.ResponseCode} - {(!string.IsNullOrEmpty(exp.ResponseBody) ? exp.ResponseBody : exp.ResponseError)}");
            }

            // A response with no access token counts as a failure even when the call itself
            // succeeded.
            if (string.IsNullOrEmpty(response?.AccessToken))
            {
                throw new Exception("Exact Online token request returned no access token");
            }

            _accessToken = response.AccessToken;
            // Taken as returned, so a response without a refresh token leaves _refreshToken null.
            _refreshToken = response.RefreshToken;
        }
        
        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE, creating it if absent, and decrypts the stored
        /// value. A missing value makes GetValue return null; the resulting exception, like any
        /// access failure, is logged as a warning and turned into "".
        /// </summary>
        protected string ReadRefreshToken()
        {
            try
            {
                // Read refresh token from registry.
                FireLogEvent(TDatasourceLogLevelEnum.Debug, "Reading refreshtoken");
                var registryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(_registrySubKey);
                string registryContent = registryKey.GetValue(_registryKeyRefreshToken).ToString();
                return BELMEVIOProtection.UnencryptRegistry(registryContent, "");
            }
            catch(Exception exp)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to read refreshtoken: e=" + exp.Message);
                return "";
            }
        }
        
        /// <summary>
        /// Encrypts the token and stores it under the same key and value name that ReadRefreshToken
        /// reads. Failures are logged only as warnings, so the token then exists only in
        /// _refreshToken.
        /// </summary>
        protected void WriteRefreshToken(string aRefreshToken)
        {
            try
            {
                // Write refresh token to registry.
                FireLogEvent(TDatasourceLogLevelEnum.Debug, "Storing refreshtoken");
                var registryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(_registrySubKey);
                aRefreshToken = BELMEVIOProtection.EncryptRegistry(aRefreshToken, "");
                registryKey.SetValue(_registryKeyRefreshToken, aRefreshToken);
            }
            catch (Exception exp)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to write refreshtoken: e=" + exp.Message);
            }
        }
        
        /// <summary>
        /// Rebuilds _administrations from scratch: looks up the user's current division, lists all
        /// divisions page by page through it, and sorts them by name. Unlike the row readers, it
        /// throws InvalidOperationException on a null response or a body without "d", and lets any
        /// other exception through.
        /// </summary>
        protected List<Administrations> GetAdministrations()
        {
            // First retrieve the current division.
            GetCurrentDivision();

            // Now retrieve administrations using the current division.
            string nextLink = _settings.ServerUrl + $"/api/v1/{_currentDivision.ToString()}/system/Divisions";
            _administrations = new List<Administrations>();

            do
            {
                WebResponse response = GetWebResponse(nextLink, 3);
                if (response != null)
                {
                    // Parse JSON from ExactOnline.
                    Stream responseStream = response.GetResponseStream();
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        string s = streamReader.ReadToEnd();
                        JObject jsonData = JObject.Parse(s);
                        var data = jsonData["d"];

                        if (data != null)
                        {
                            var results = data["results"];

                            // A missing __next yields null, which ends the loop after this page.
                            nextLink = (string)data["__next"];
                            foreach (JToken jsonItem in results)
                            {
                                // Each division keeps its Description as Name and its Code as
                                // Division. Division is the value AddDatasourceRows puts into the
                                // per-division URLs.
                                _administrations.Add(new Administrations()
                                {
                                    Name = jsonItem["Description"].ToString(),
                                    Division = jsonItem["Code"].ToString()
                                });
                            }

                        }
                        else
                            throw new InvalidOperationException($"Unexpected results from API.");
                    }
                }
                else
                    throw new InvalidOperationException($"No data from API");
            }
            while (!string.IsNullOrEmpty(nextLink));

            // Sort to be user friendly when there are a lot of administrations.
            _administrations = _administrations.OrderBy(d => d.Name).ToList();

            return _administrations;
        }
        
        /// <summary>
        /// Reads the signed-in user's record from /current/Me and stores its CurrentDivision in
        /// _currentDivision, which GetAdministrations needs for its URL. Only the first result is
        /// used, and an empty results array makes the indexer throw.
        /// </summary>
        protected JToken GetCurrentDivision()
        {
            // Currently we retrieve only the current division of the first result.
            string nextLink = _settings.ServerUrl + $"/api/v1/current/Me";
     
            WebResponse response = GetWebResponse(nextLink, 3);
            if (response != null)
            {
                // Parse JSON from ExactOnline.
                Stream responseStream = response.GetResponseStream();
                using (StreamReader streamReader = new StreamReader(responseStream))
                {
                    string s = streamReader.ReadToEnd();
                    JObject jsonData = JObject.Parse(s);
                    var data = jsonData["d"];

                    if (data != null)
                    {
                        var results = data["results"][0];
                        _currentDivision = results["CurrentDivision"];

                        return _currentDivision;
                    }
                    else
                        throw new InvalidOperationException($"Unexpected results from API.");
                }
            }
            else
                throw new InvalidOperationException($"No data from API");
        }
        
        /// <summary>
        /// Sends an authenticated GET and returns the response, or null on failure. Only a 401
        /// leads to a retry, after fetching new tokens and storing the refresh token, and aRetries
        /// bounds the attempts. With the default 3, two 401s each trigger a token refresh and a
        /// retry, and a third 401 ends the loop with null. Other HTTP errors and network failures
        /// return null at once.
        /// </summary>
        protected WebResponse GetWebResponse(string aUrl, int aRetries = 3)
        {
            // Get response.
            int count = 0;
            bool retry;
            WebResponse response = null;
            do
            {
                // Do the actual web request.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(aUrl);
                // The request and its header are rebuilt on each pass, so a retry carries the
                // access token just obtained.
                httpWebRequest.Headers.Add("Authorization", "Bearer " + _accessToken);
                httpWebRequest.Accept = "application/json";

                try
                {
                    response = httpWebRequest.GetResponse();
                    retry = false;
                }
                catch (WebException exp)
                {
                    // Reasons for exception: Not found, not authorized, etc.
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"WebException: {exp.Message}");

                    // Check for Http status code.
                    HttpWebResponse httpResponse = exp.Response as HttpWebResponse;
                    // httpResponse is null for failures without an HTTP answer, such as connection
                    // or name-resolution errors, and those are not retried.
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, $"Http Status Code: {httpResponse?.StatusCode}");

                    // Only retry when unauthorized (accesstoken is not valid anymore).
                    if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Get new refreshtoken to retrieve new accesstoken.
                        count++;
                        if (count < aRetries)
                        {
                            retry = true;
                            // Uses the current _refreshToken. If that exchange throws, the
                            // exception leaves GetWebResponse, and a reader's catch then marks the
                            // import failed.
                            GetTokensFromCrmFrontend(null, _refreshToken);
                            WriteRefreshToken(_refreshToken);
                        }
                        else
                        {
                            retry = false;
                            FireLogEvent(TDatasourceLogLevelEnum.Error, $"Maximum amount of authorization attempts reached.");
                        }
                    }
                    else
                    {
                        retry = false;
                    }
                }
            } while (retry);

            // Still null when every attempt failed, since response is assigned only on success.
            return response;
        }
    }
}
