/*
 * Imports phone numbers from a remote JSON API as rows of a datasource, taking them from three
 * record types: accounts, contacts and leads. InitializeDatasource parses the settings, and every
 * other method reads them. GetTotal asks for one record per included type to learn its total and
 * stores it, and AddDatasourceRows then pages through each type using its own offset. Each page
 * posts one JSON request, takes the data of its single service result, and turns every usable
 * phone number into a six-column row in the order CreateDatasourceFields declares. Errors are
 * logged and set the base Failed flag instead of propagating.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BravaLor.Datasource2;
using BravaLor.GeneralLib;
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;

namespace ElreFen {
    public enum TImportState {
        Skip,
        Queued,
        Busy,
        Completed,
        Failed
    }

    // Definitions lower like the specification defines it, so deserialisation doesn't give weird variable names

    // request object definitions
    public class Fuse5ApiAuthenticate {
        public string apikey { get; set; }
    }

    /// <summary>
    /// Paging window for one call; both values are strings because they are written with
    /// int.ToString(), for example offset "200" and limit "100".
    /// </summary>
    public class Fuse5ApiAllIdentifier {
        public string offset { get; set; }
        public string limit { get; set; }
    }

    /// <summary>
    /// One API call: call holds a name such as "account/all" and identifier holds its paging
    /// window.
    /// </summary>
    public class Fuse5ApiService {
        public string call { get; set; }
        public Fuse5ApiAllIdentifier identifier { get; set; }
    }

    /// <summary>
    /// Top-level request body; the request method always sends exactly one service, which the
    /// response check later relies on.
    /// </summary>
    public class Fuse5ApiRequest {
        public Fuse5ApiAuthenticate authenticate { get; set; }
        public Fuse5ApiService[] services { get; set; }
    }

    // response object definitions
    public class Fuse5ApiResponse {
        /// <summary>
        /// Authentication echo; status must equal "success" exactly, otherwise error, when present,
        /// supplies the code and message put into the thrown exception.
        /// </summary>
        public class Authenticate {
            public string apikey { get; set; }
            public string status { get; set; }
            public Error error { get; set; }
        }

        public class Service {
            public Fuse5ApiRequest request { get; set; }
            public Response response { get; set; }
        }

        /// <summary>
        /// msg and data are typed Object so any JSON shape deserializes; data is turned back into a
        /// JToken and indexed by "rows" or "total".
        /// </summary>
        public class Response {
            public bool status { get; set; }
            public Object msg { get; set; }
            public Object data { get; set; }
        }

        public class Error {
            public string code { get; set; }
            public string message { get; set; }
        }

        public Authenticate authenticate { get; set; }
        public Service[] services { get; set; }
    }

    /// <summary>
    /// Parsed from the JSON passed to InitializeDatasource; Url is the host for API calls and the
    /// base of every popup link.
    /// </summary>
    public class TFuse5DatasourceSettings {
        public string ApiKey { get; set; } // API key for API access
        public string Url { get; set; }  // url in browsers to access vtiger
        /// <summary>
        /// The three include flags decide which types are counted in GetTotal and paged in
        /// AddDatasourceRows; a type that is off keeps total 0.
        /// </summary>
        public bool IncludeAccounts { get; set; }
        public bool IncludeContacts { get; set; }
        public bool IncludeLeads { get; set; }
    }

    public class TDatasourceFuse5 : TDatasourceBase {
        private TFuse5DatasourceSettings mSettings;

        /// <summary>
        /// Each index is the offset of the next request for its type and grows by the clamped
        /// request size after a page with rows, not by the number of rows produced.
        /// </summary>
        private int mAccountsIndex = 0;   // temp for filling, points at first unfilled record.
        /// <summary>
        /// Set by GetTotal; while index is below total the type still has pages to fetch.
        /// </summary>
        private int mAccountsTotal = 0;
        private int mContactsIndex = 0;   // temp for filling, points at first unfilled record.
        private int mContactsTotal = 0;
        private int mLeadsIndex = 0;   // temp for filling, points at first unfilled record.
        private int mLeadsTotal = 0;

        /// <summary>
        /// Adds rows to the list for the datasource.
        /// 
        /// There are 
        /// - aRequestSize rows requested
        /// - the total number of rows known
        /// - a list of string[..] rows to store retrieved data to be added to the results.
        /// </summary>
        /// <param name="aIndex"> index of first element requested </param>
        /// <param name="aRequestSize">NrRows expected to be added to list</param>
        /// <param name="aTotal">total rows available, can be null if unknown</param>
        /// <param name="aList">list to store additional rows of string[..]</param>
        /// <returns>true if more rows are available than currently requested. false if all data has been added to rows.</returns>
        protected override bool AddDatasourceRows( ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList ) {
            // Each included type with records left gets a full aRequestSize in the same call, so
            // one call can add up to three batches, and since rows are per phone number a batch
            // can add more or fewer rows than aRequestSize.
            if ( mSettings.IncludeAccounts && mAccountsTotal > mAccountsIndex ) { AddDatasourceRowsAccounts( aRequestSize, aTotal, aList ); }

            if ( mSettings.IncludeContacts && mContactsTotal > mContactsIndex ) { AddDatasourceRowsContacts( aRequestSize, aTotal, aList ); }

            if ( mSettings.IncludeLeads && mLeadsTotal > mLeadsIndex ) { AddDatasourceRowsLeads( aRequestSize, aTotal, aList ); }

            // Reports source records consumed over all types, e.g. 100 accounts, 40 contacts and 0
            // leads give 140; a record can yield zero or several rows, so this is not the list
            // length.
            aIndex = mAccountsIndex + mContactsIndex + mLeadsIndex;

            // A type that is off has total 0 and index 0, so it never keeps this true; a page that
            // failed leaves its index where it was.
            bool lMore = mAccountsTotal > mAccountsIndex || mContactsTotal > mContactsIndex || mLeadsTotal > mLeadsIndex;
            FireLogEvent( TDatasourceLogLevelEnum.Error, $"AddDatasourceRows call finished. AccountsIndex={mAccountsIndex}, ContactsIndex={mContactsIndex}, LeadsIndex={mLeadsIndex}, KeepGoing={lMore}" );
            return lMore;
        }

        /// <summary>
        /// Add another aRequestSize rows from the Fuse5 accounts.
        /// </summary>
        protected void AddDatasourceRowsAccounts( int aRequestSize, int? aTotal, List<string[]> aList ) {
            try {
                // One formatter serves the whole batch; its output is what duplicate numbers are
                // compared by within an account.
                NumberWizard lWizard = new NumberWizard( NumberWizardSupport.GetUserCountryCode(), "" );
                // Clamps the last page: index 180, size 50 and total 200 request 20 records and
                // then move the index to exactly 200.
                if ( mAccountsIndex + aRequestSize > mAccountsTotal ) { aRequestSize = mAccountsTotal - mAccountsIndex; }
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting accounts: index={mAccountsIndex}, requestsize={aRequestSize}" );
                var lResponse = Fuse5ApiRequestData( "account/all", mAccountsIndex, aRequestSize );
                var lData = GetFuse5ApiResponseData( lResponse );
                if ( lData == null ) { Failed = true; return; }
                if ( lData["rows"] != null ) {
                    int lnrRow = -1;
                    List<string> lItems = new List<string>();
                    List<string> lInserted = new List<string>();
                    foreach ( JToken lRow in lData["rows"] ) {
                        ++lnrRow;
                        JToken lNumbers = lRow["phone_numbers"];
                        // Only accounts whose phone_numbers is a JSON array give rows; all others
                        // are passed over without a log entry.
                        if ( lNumbers != null && lNumbers.Type == JTokenType.Array ) {
                            lItems.Clear();
                            try {
                                // Columns follow CreateDatasourceFields: id, name, number, label,
                                // type, popup URL. A missing account_id throws here, before any
                                // row of this account is added, and the record is logged as bad.
                                lItems.Add( lRow["account_id"].ToString() );
                                if ( lRow["account_name"] != null ) {
                                    lItems.Add( lRow["account_name"].ToString() );
                                } else {
                                    lItems.Add( "" );
                                }
                                lItems.Add( "" ); // value, will be filled later
                                lItems.Add( "phone_numbers" ); // label
                                lItems.Add( "Account" );
                                lItems.Add( MakePopupUrlAccount( mSettings.Url, lRow["account_id"].ToString() ) );
                                // The set of numbers seen is per account, so the same number on
                                // two accounts still yields two rows.
                                lInserted.Clear();
                                foreach ( JToken lItem in lNumbers ) {
                                    string lValue = lItem.ToString();
                                    string lWizarded = lWizard.InternationalFormat( lValue );
                                    // Compares formatted forms, so two spellings that format to
                                    // the same number add one row, and the stored value is the raw
                                    // spelling that came first; an empty formatted result means
                                    // the number is not usable.
                                    if ( lWizarded != "" && !lInserted.Contains( lWizarded ) ) {
                                        lItems[2] = lValue;
                                        // A new trimmed array is taken each time, so overwriting
                                        // lItems[2] for the next number leaves rows already added
                                        // unchanged.
                                        aList.Add( lItems.Select( d => d.Trim() ).ToArray() );
                                        lInserted.Add( lWizarded );

                                    }
                                }
                            } catch ( Exception lEx ) {
                                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Bad account record: {lEx.Message}" );
                            }
                        }
                    }
                    // Advances by the requested count whatever number of rows the page held or
                    // produced.
                    mAccountsIndex += aRequestSize;
                } else {
                    // A page without "rows" fails the import and leaves the index unchanged.
                    FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting accounts yielded no rows. Response={lData.ToString( Formatting.None )}" );
                    Failed = true;
                }
            } catch ( Exception lEx ) {
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting accounts raised exception: ex={lEx.Message}" );
                Failed = true;
            }
        }

        /// <summary>
        /// Pages contacts the same way as accounts, but each contact gives at most two rows: one
        /// for phone_number and one for mobile_number.
        /// </summary>
        protected void AddDatasourceRowsContacts( int aRequestSize, int? aTotal, List<string[]> aList ) {
            try {
                if ( mContactsIndex + aRequestSize > mContactsTotal ) { aRequestSize = mContactsTotal - mContactsIndex; }
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting contacts: index={mContactsIndex}, requestsize={aRequestSize}" );
                var lResponse = Fuse5ApiRequestData( "contact/all", mContactsIndex, aRequestSize );
                var lData = GetFuse5ApiResponseData( lResponse );
                if ( lData == null ) { Failed = true; return; }
                if ( lData["rows"] != null ) {
                    List<string> lItems = new List<string>();
                    List<string> lInserted = new List<string>();
                    foreach ( JToken lRow in lData["rows"] ) {
                        lItems.Clear();
                        try {
                            lItems.Add( lRow["contact_id"].ToString() );
                            // Joins first and last name with a space when both exist, otherwise
                            // uses whichever is present, or an empty name.
                            if ( lRow["firstname"] != null && lRow["lastname"] != null ) {
                                lItems.Add( lRow["firstname"] + " " + lRow["lastname"] );
                            } else if ( lRow["firstname"] != null ) {
                                lItems.Add( lRow["firstname"].ToString() );
                            } else if ( lRow["lastname"] != null ) {
                                lItems.Add( lRow["lastname"].ToString() );
                            } else {
                                lItems.Add( "" );
                            }
                            lItems.Add( "" );//value
                            lItems.Add( "" );//label
                            lItems.Add( "Contact" );//type
                            lItems.Add( "" );//url

                            // lWizardedP stays empty when there is no usable phone, so the mobile
                            // check below then only needs a usable mobile.
                            string lPhone = "";
                            string lWizardedP = "";
                            if ( lRow["phone_number"] != null ) {
                                lPhone = lRow["phone_number"].ToString();
                                lWizardedP = NumberwizardInternationalFormat( lPhone );
                                if ( lWizardedP != "" ) {
                                    lItems[2] = lPhone;
                                    lItems[3] = "phone_number";
                                    // The link opens the contact's DetailView in the module
                                    // "Contacts".
                                    lItems[5] = MakePopupUrl( mSettings.Url, "Contacts", lRow["contact_id"].ToString() );
                                    aList.Add( lItems.Select( d => d.Trim() ).ToArray() );
                                }
                            }
                            // The mobile row reuses lItems; id, name and type carry over from the
                            // phone row, while value, label and URL are set again.
                            if ( lRow["mobile_number"] != null ) {
                                var lValue = lRow["mobile_number"].ToString();
                                var lWizardedM = NumberwizardInternationalFormat( lValue );
                                // Skips a mobile that formats to the same number as the phone, so
                                // a contact with one number written in both fields gives only the
                                // phone_number row.
                                if ( lWizardedM != "" && lWizardedM != lWizardedP) {
                                    lItems[2] = lValue;
                                    lItems[3] = "mobile_number";
                                    lItems[5] = MakePopupUrl( mSettings.Url, "Contacts", lRow["contact_id"].ToString() );
                                    aList.Add( lItems.Select( d => d.Trim() ).ToArray() );
                                }
                            }
                        } catch ( Exception lEx ) {
                            FireLogEvent( TDatasourceLogLevelEnum.Error, $"Bad contact record: {lEx.Message}" );
                        }
                    }
                    // Same advance rule as accounts: by the clamped request size, not by rows
                    // produced.
                    mContactsIndex += aRequestSize;
                } else {
                    FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting contacts yielded no rows. Response={lData.ToString( Formatting.None )}" );
                    Failed = true;
                }
            } catch ( Exception lEx ) {
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting contacts raised exception: ex={lEx.Message}" );
                Failed = true;
            }
        }

        /// <summary>
        /// Same as contacts, with lead_id, type "Lead" and the module "Leads" in the popup link.
        /// </summary>
        protected void AddDatasourceRowsLeads( int aRequestSize, int? aTotal, List<string[]> aList ) {
            try {
                if ( mLeadsIndex + aRequestSize > mLeadsTotal ) { aRequestSize = mLeadsTotal - mLeadsIndex; }
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting leads: index={mLeadsIndex}, requestsize={aRequestSize}" );
                var lResponse = Fuse5ApiRequestData( "lead/all", mLeadsIndex, aRequestSize );
                var lData = GetFuse5ApiResponseData( lResponse );
                if ( lData == null ) { Failed = true; return; }
                if ( lData["rows"] != null ) {
                    List<string> lItems = new List<string>();
                    List<string> lInserted = new List<string>();
                    foreach ( JToken lRow in lData["rows"] ) {
                        lItems.Clear();
                        try {
                            lItems.Add( lRow["lead_id"].ToString() );
                            if ( lRow["firstname"] != null && lRow["lastname"] != null ) {
                                lItems.Add( lRow["firstname"] + " " + lRow["lastname"] );
                            } else if ( lRow["firstname"] != null ) {
                                lItems.Add( lRow["firstname"].ToString() );
                            } else if ( lRow["lastname"] != null ) {
                                lItems.Add( lRow["lastname"].ToString() );
                            } else {
                                lItems.Add( "" );
                            }
                            lItems.Add( "" );//value
                            lItems.Add( "" );//label
                            lItems.Add( "Lead" );//type
                            lItems.Add( "" );//url

                            string lPhone = "";
                            string lWizardedP = "";
                            if ( lRow["phone_number"] != null ) {
                                lPhone = lRow["phone_number"].ToString();
                                lWizardedP = NumberwizardInternationalFormat( lPhone );
                                if ( lWizardedP != "" ) {
                                    lItems[2] = lPhone;
                                    lItems[3] = "phone_number";
                                    lItems[5] = MakePopupUrl( mSettings.Url, "Leads", lRow["lead_id"].ToString() );
                                    aList.Add( lItems.Select( d => d.Trim() ).ToArray() );
                                }
                            }
                            if ( lRow["mobile_number"] != null ) {
                                var lValue = lRow["mobile_number"].ToString();
                                var lWizardedM = NumberwizardInternationalFormat( lValue );
                                if ( lWizardedM != "" && lWizardedM != lWizardedP) {
                                    lItems[2] = lValue;
                                    lItems[3] = "mobile_number";
                                    lItems[5] = MakePopupUrl( mSettings.Url, "Leads", lRow["lead_id"].ToString() );
                                    aList.Add( lItems.Select( d => d.Trim() ).ToArray() );
                                }
                            }
                        } catch ( Exception lEx ) {
                            FireLogEvent( TDatasourceLogLevelEnum.Error, $"Bad lead record: {lEx.Message}" );
                        }
                    }
                    mLeadsIndex += aRequestSize;
                } else {
                    FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting leads yielded no rows. Response={lData.ToString( Formatting.None )}" );
                    Failed = true;
                }
            } catch ( Exception lEx ) {
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting leads raised exception: ex={lEx.Message}" );
                Failed = true;
            }
        }

        /// <summary>
        /// Requests one record at offset 0 only to read "total" from the response data.
        /// </summary>
        protected int DatasourceRowsAccountsTotal() {
            try {
                var lResponse = Fuse5ApiRequestData( "account/all", 0, 1 );
                var lData = GetFuse5ApiResponseData( lResponse );
                // This throws if "total" is missing or is not an integer. The catch then sets
                // Failed, so the import fails instead of treating that type as empty.
                int lTotal = lData["total"].ToObject<int>();
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting total accounts: result={lTotal}" );
                return lTotal;
            } catch ( Exception lEx ) {
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting total accounts raised exception: ex={lEx.Message}" );
                Failed = true;
                // Returning 0 makes the type add nothing to GetTotal and keeps it from being
                // paged.
                return 0;
            }
        }

        /// <summary>
        /// Same one-record probe as for accounts; a missing or non-integer total throws and fails
        /// the import.
        /// </summary>
        protected int DatasourceRowsContactsTotal() {
            try {
                var lResponse = Fuse5ApiRequestData( "contact/all", 0, 1 );
                var lData = GetFuse5ApiResponseData( lResponse );
                int lTotal = lData["total"].ToObject<int>();
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting total contacts: result={lTotal}" );
                return lTotal;
            } catch ( Exception lEx ) {
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting total contacts raised exception: ex={lEx.Message}" );
                Failed = true;
                return 0;
            }
        }

        /// <summary>
        /// Same one-record probe as for accounts, for leads.
        /// </summary>
        protected int DatasourceRowsLeadsTotal() {
            try {
                var lResponse = Fuse5ApiRequestData( "lead/all", 0, 1 );
                var lData = GetFuse5ApiResponseData( lResponse );
                int lTotal = lData["total"].ToObject<int>();
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting total leads: result={lTotal}" );
                return lTotal;
            } catch ( Exception lEx ) {
                FireLogEvent( TDatasourceLogLevelEnum.Error, $"Requesting total leads raised exception: ex={lEx.Message}" );
                Failed = true;
                return 0;
            }
        }

        /// <summary>
        /// creates all datasource fields used. likely only "Identifier","DisplayName","PhoneNumber","PhoneLabel" and "Type" are used for Contacts Fuse5.
        /// </summary>
        protected override void CreateDatasourceFields() {
            // Declaration order fixes the column positions; every row built in this class puts id,
            // name, number, label, type and popup URL at indices 0 to 5, as the trailing numbers
            // mark.
            AddDatasourceField( new TDatasourceField { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.Int, Disabled = false } );//0
            AddDatasourceField( new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false } );//1
            AddDatasourceField( new TDatasourceField { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false } );//2
            AddDatasourceField( new TDatasourceField { Identifier = "PhoneLabel", FieldLabel = "PhoneLabel", FieldType = TDatasourceFieldTypeEnum.Int, Disabled = false } );//3
            AddDatasourceField( new TDatasourceField { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.Int, Disabled = false } ); //4
            AddDatasourceField( new TDatasourceField { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false } );//5
        }

        /// <summary>
        /// performs actual Fuse5 API call and returns parsed result
        /// </summary>
        /// <param name="aApiCall">name of Fuse5 API call, for example "account/all"</param>
        /// <param name="aIndex">offset, starting from zero</param>
        /// <param name="aRequestSize">limit</param>
        /// <param name="aRetries">number of times a retry has been done already</param>
        /// <returns>parsed Fuse5ApiResponse, or null on failure</returns>
        protected Fuse5ApiResponse Fuse5ApiRequestData( string aApiCall, int aIndex, int aRequestSize, int aRetries = 0 ) {
            try {
                // Scheme, port and path are forced, so any path in the settings Url is replaced by
                // f5api/, unlike the popup links, which append to it.
                UriBuilder lUrlBuilder = new UriBuilder( mSettings.Url ) { Scheme = "https", Port = 443, Path = "f5api/" };
                var lWebRequest = (HttpWebRequest)WebRequest.Create( lUrlBuilder.Uri );
                lWebRequest.Accept = "application/json";
                lWebRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                lWebRequest.Method = "POST";
                // Timeout in milliseconds: 600000 is ten minutes per attempt.
                lWebRequest.Timeout=600000;
                Fuse5ApiRequest lRequestData = new Fuse5ApiRequest {
                    authenticate = new Fuse5ApiAuthenticate {
                        apikey = mSettings.ApiKey
                    },
                    services = new Fuse5ApiService[] { new Fuse5ApiService {
                        call = aApiCall,
                        identifier = new Fuse5ApiAllIdentifier {
                            offset = aIndex.ToString(),
                            limit = aRequestSize.ToString()
                        }
                    }}
                };
                // fuse5 oddity: apparently http extension requires the post data to be posted in fieldname "data"
                byte[] lPostData = System.Text.Encoding.UTF8.GetBytes( $"data={HttpUtility.UrlEncode( Newtonsoft.Json.JsonConvert.SerializeObject( lRequestData ) )}" );
                // The body must be written and the stream closed before GetResponse, which sends
                // the request and waits for the reply.
                System.IO.Stream lPostISO = lWebRequest.GetRequestStream();
                lPostISO.Write( lPostData, 0, lPostData.Length );
                lPostISO.Close();
                using ( var lResponse = (HttpWebResponse)lWebRequest.GetResponse() ) {
                    using ( var lReader = new System.IO.StreamReader( lResponse.GetResponseStream() ) ) {
                        var lResult = lReader.ReadToEnd();
                        // An empty body falls through to return null without a retry, while text
                        // that is not valid JSON throws and is retried by the general catch.
                        if ( lResult != "" ) {
                            var lParsed = JToken.Parse( lResult );
                            if ( lParsed != null ) {
                                return lParsed.ToObject<Fuse5ApiResponse>();
                            }
                        }
                    }
                }
            } catch ( WebException lEx ) {
                // Logs the transport status and, when the server replied, its HTTP status code and
                // body.
                string lMessage = $"Fuse5 Api Request {aApiCall} index={aIndex} requestsize={aRequestSize} throws WebException with status={lEx.Status}, message=\"{lEx.Message}\"";
                using ( var lResponse = lEx.Response as HttpWebResponse ) {
                    if ( lResponse != null ) {
                        int lCode = (int)lResponse.StatusCode;
                        lMessage += $", response status code={lCode}";
                        using ( var lReader = new System.IO.StreamReader( lResponse.GetResponseStream() ) ) {
                            string lContent = lReader.ReadToEnd();
                            lMessage += $", content=\"{lContent}\"";
                        }
                    }

                    FireLogEvent( TDatasourceLogLevelEnum.Error, lMessage );
                    // Up to three retries, waiting 1, 10 and 60 seconds; each is a recursive call
                    // that builds the request again, and when the fourth attempt fails, Failed is
                    // set and null is returned.
                    if ( aRetries < 3 ) {
                        if ( aRetries == 0 ) {
                            System.Threading.Thread.Sleep( 1000 );
                        } else if ( aRetries == 1 ) {
                            System.Threading.Thread.Sleep( 10000 );
                        } else if ( aRetries == 2 ) {
                            System.Threading.Thread.Sleep( 60000 );
                        }
                        return Fuse5ApiRequestData( aApiCall, aIndex, aRequestSize, aRetries + 1 );
                    }
                    Failed = true;
                }
            } catch ( Exception lEx ) {
                string lMessage = $"Fuse5 Api Request {aApiCall} index={aIndex} requestsize={aRequestSize} throws Exception with message=\"{lEx.Message}\"";
                FireLogEvent( TDatasourceLogLevelEnum.Error, lMessage );
                // Other exceptions, parse errors among them, follow the same retry schedule.
                if ( aRetries < 3 ) {
                    if ( aRetries == 0 ) {
                        System.Threading.Thread.Sleep( 1000 );
                    } else if ( aRetries == 1 ) {
                        System.Threading.Thread.Sleep( 10000 );
                    } else if ( aRetries == 2 ) {
                        System.Threading.Thread.Sleep( 60000 );
                    }
                    return Fuse5ApiRequestData( aApiCall, aIndex, aRequestSize, aRetries + 1 );
                }
                Failed = true;
            }
            return null;
        }

        /// <summary>
        /// Returns the single service's data as a JToken for the paging and total methods; it never
        /// returns null, because every other path throws.
        /// </summary>
        private JToken GetFuse5ApiResponseData( Fuse5ApiResponse aApiResponse ) {
            // The checks run in order: authentication must say "success", and exactly one service
            // result must exist, because exactly one service is sent. Any other shape throws, and
            // the caller's catch turns that into Failed.
            if ( aApiResponse.authenticate != null ) {
                // The comparison is exact and case-sensitive.
                if ( aApiResponse.authenticate.status == "success" ) {
                    if ( aApiResponse.services != null && aApiResponse.services.Count() == 1 ) {
                        Fuse5ApiResponse.Service lService = aApiResponse.services.First();
                        if ( lService.response != null ) {
                            if ( lService.response.data != null ) {
                                // Newtonsoft stores a JSON object held in an Object property as a
                                // JToken, so this gives back a token that can be indexed by "rows"
                                // and "total".
                                return JToken.FromObject( lService.response.data );
                            }
                            throw new InvalidOperationException( "Fuse 5 API service response doesn't contain data." );
                        }
                        throw new InvalidOperationException( "Fuse 5 API response doesn't contain a service response." );
                    }
                    throw new InvalidOperationException( "Fuse 5 API response contains invalid service data." );
                } else {
                    if ( aApiResponse.authenticate.error != null ) {
                        throw new InvalidOperationException( $"Fuse 5 API responds with authentication unsuccessfull. Error code={aApiResponse.authenticate.error.code}, message=\"{aApiResponse.authenticate.error.message}\"" );
                    }
                    throw new InvalidOperationException( $"Fuse 5 API responds with authentication unsuccessfull, without error description" );
                }
            }
            throw new InvalidOperationException( "Fuse 5 API responds without authenticate response." );
        }

        /// <summary>
        /// determines the totals of accounts, contacts and leads that are included
        /// </summary>
        /// <returns>total number of rows available for datasource</returns>
        protected override int? GetTotal() {
            // Only included types have their stored totals refreshed; a type that is off keeps its
            // earlier total, which is 0 unless set before.
            int lTotal = 0;
            if( mSettings.IncludeAccounts ) {
                mAccountsTotal = DatasourceRowsAccountsTotal();
                lTotal += mAccountsTotal;
            }

            if( mSettings.IncludeContacts ) { 
                mContactsTotal = DatasourceRowsContactsTotal();
                lTotal += mContactsTotal;
            }

            if( mSettings.IncludeLeads ) {
                mLeadsTotal = DatasourceRowsLeadsTotal();
                lTotal += mLeadsTotal;
            }
            // Counts records: 120 accounts, 80 contacts and leads off give 200, while the rows
            // produced can be more or fewer.
            return lTotal;
        }

        /// <summary>
        /// The number in international form by the user's country code, "" when it is not usable; the same
        /// NumberWizard as the accounts use.
        /// </summary>
        protected string NumberwizardInternationalFormat( string aNumber ) {
            return new NumberWizard( NumberWizardSupport.GetUserCountryCode(), "" ).InternationalFormat( aNumber );
        }

        /// <summary>
        /// Appends index.php to the Url's path, so a path of /crm/ becomes /crm/index.php; any
        /// query already in the Url is kept, and module, action and record are set or replaced.
        /// </summary>
        protected string MakePopupUrl( string aBaseUrl, string aModule, string aRecord ) {
            UriBuilder lUrlBuilder = new UriBuilder( aBaseUrl ) { Scheme = "https", Port = 443 };
            lUrlBuilder.Path += "index.php";
            NameValueCollection lQuery = HttpUtility.ParseQueryString( lUrlBuilder.Query );
            lQuery["module"] = aModule;
            lQuery["action"] = "DetailView";
            lQuery["record"] = aRecord;
            lUrlBuilder.Query = lQuery.ToString();
            return lUrlBuilder.Uri.ToString();
        }

        /// <summary>
        /// Same path handling as MakePopupUrl, with the accounts module, the AccountsAjax action,
        /// quickAccountVoip as file and the id in accid.
        /// </summary>
        protected string MakePopupUrlAccount( string aBaseUrl, string aAccountId ) {
            UriBuilder lUrlBuilder = new UriBuilder( aBaseUrl ) { Scheme = "https", Port = 443 };
            lUrlBuilder.Path += "index.php";
            NameValueCollection lQuery = HttpUtility.ParseQueryString( lUrlBuilder.Query );
            lQuery["module"] = "Accounts";
            lQuery["action"] = "AccountsAjax";
            lQuery["file"] = "quickAccountVoip";
            lQuery["accid"] = aAccountId;
            lUrlBuilder.Query = lQuery.ToString();
            return lUrlBuilder.Uri.ToString();
        }

        /// <summary>
        /// Called right before datasource information should be created and made available for querying
        /// </summary>
        /// <param name="aJsonDatasourceSettings">json formatted for an object of which elements are the settings for this datasource</param>
        protected override void InitializeDatasource( string aJsonDatasourceSettings, bool aFullImport ) {
            // Base setup runs first, then the settings are parsed; every other method reads
            // mSettings, so this call must come before GetTotal or paging.
            base.InitializeDatasource( aJsonDatasourceSettings, aFullImport );
            mSettings = JsonConvert.DeserializeObject<TFuse5DatasourceSettings>( aJsonDatasourceSettings );
        }
    }
}
