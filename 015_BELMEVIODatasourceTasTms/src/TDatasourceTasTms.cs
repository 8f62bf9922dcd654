/*
 * Reads customers and suppliers from a paged HTTP JSON API and turns them into rows of string
 * columns, one row per distinct phone number. AddDatasourceRows drives the process: it pulls whole
 * pages of customers until the caller's request size is met or customers run out, then does the
 * same for suppliers, so across successive calls all customers come before any supplier. The page
 * counters, done flags and found counters are instance state that persists between calls.
 * InitializeDatasource must run first, because every request reads the username and password it
 * stores. CreateDatasourceFields declares the nine columns that each row fills, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace BELMEVIODatasourceTasTms
{
    /// <summary>
    /// Credentials deserialized from the datasource settings JSON; InitializeDatasource requires
    /// both, and they are sent as HTTP Basic auth on every request.
    /// </summary>
    public class TasTmsSettings
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
    public class TasTmsGetResponseCustomers
    {
        public List<TasTmsGetResponseCustomersCustomer> Customers { get; set; }
    }
    /// <summary>
    /// One element of the top-level JSON array returned for a customers page; Newtonsoft.Json fills
    /// these properties by matching JSON keys, and any key that is absent leaves its property null.
    /// </summary>
    public class TasTmsGetResponseCustomersCustomer
    {
        /// <summary>
        /// Nullable, so a missing id deserializes to null instead of failing; it then becomes an
        /// empty ID column.
        /// </summary>
        public int? id { get; set; }
        public string name { get; set; }
        public string name2 { get; set; }
        public string street { get; set; }
        public string houseNbr { get; set; }
        public string countryCode { get; set; }
        public string zipCode { get; set; }
        public string town { get; set; }
        public string phone { get; set; }
        public string gsm { get; set; }
        public string email { get; set; }
        /// <summary>
        /// Only entries whose type is exactly TEL contribute extra phone numbers; entries of any
        /// other type are ignored.
        /// </summary>
        public List<TasTmsGetResponseCustomersCustomerAdditionalCommunications> additionalCommunications { get; set; }
    }
    public class TasTmsGetResponseCustomersCustomerAdditionalCommunications
    {
        public string type { get; set; }
        public string value { get; set; }
    }
    public class TasTmsGetResponseSuppliers
    {
        public List<TasTmsGetResponseSuppliersSupplier> Suppliers { get; set; }
    }
    /// <summary>
    /// One element of a suppliers page; it maps onto the same columns as a customer, with
    /// supplierName and supplierName2 forming the name and city standing in for town.
    /// </summary>
    public class TasTmsGetResponseSuppliersSupplier
    {
        public int? supplierId { get; set; }
        public string supplierName { get; set; }
        public string supplierName2 { get; set; }
        public string phone { get; set; }
        public string gsm { get; set; }
        public string email { get; set; }
        public string street { get; set; }
        public string houseNbr { get; set; }
        public string street2 { get; set; }
        public string countryCode { get; set; }
        public string zipCode { get; set; }
        public string city { get; set; }
        public List<TasTmsGetResponseSuppliersSupplierAdditionalCommunications> additionalCommunications { get; set; }
    }
    public class TasTmsGetResponseSuppliersSupplierAdditionalCommunications
    {
        public string type { get; set; }
        public string value { get; set; }
    }
    public class TDatasourceTasTms : BravaLor.Datasource2.TDatasourceBase
    {
        /// <summary>
        /// Set by InitializeDatasource and read on every request and by DatasourceGetInfo.
        /// </summary>
        private TasTmsSettings mSettings;
        /// <summary>
        /// Counts customers that yielded at least one row, not rows; a customer with three numbers
        /// adds one here but adds three rows.
        /// </summary>
        private int mCustomersFound = 0;
        /// <summary>
        /// Set once a customers page comes back empty, null or holding only null entries; after
        /// that no further customers requests are made.
        /// </summary>
        private bool mCustomersDone = false;
        /// <summary>
        /// Zero-based index of the next customers page to request; it advances only after a page
        /// that held a non-null item.
        /// </summary>
        private int mCustomersPage = 0;
        /// <summary>
        /// The three supplier fields mirror the customer fields and follow the same rules.
        /// </summary>
        private int mSuppliersFound = 0;
        private bool mSuppliersDone = false;
        private int mSuppliersPage = 0;

        /// <summary>
        /// Fills aList until it holds at least aRequestSize rows or both sources are exhausted.
        /// Each fetch adds a whole page, so the list can overshoot: with aRequestSize 50 and a page
        /// of 100 customers that each have one phone, one call adds 100 rows. The return value
        /// tells the caller whether more data remains.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                while (aList.Count < aRequestSize && !mCustomersDone)
                {
                    AddDatasourceRowsCustomers(aList);
                    // Reports the number of entities found so far, not the number of rows, against
                    // the caller's aTotal.
                    FireProgressInfoEvent(BravaLor.Datasource2.TDatasourceStatusEnum.RetrievingData, mCustomersFound + mSuppliersFound, aTotal);
                }
            }
            catch (DatasourceHttpException http)
            {
                // The HTTP-specific catch must come before the general one, as C# requires for a
                // derived exception type; a 401 response gets a credentials hint plus the server's
                // response body.
                if (http.ResponseCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    LogErrorAndThrow("Error querying customers: TAS-TMS returned 401-Unauthorized. Please check your username and password - Server response: " + http.ResponseBody);
                }
                else
                {
                    LogErrorAndThrow("Error querying customers: " + http.Message);
                }
            }
            catch (Exception exc)
            {
                // Appends the inner exception's message when there is one; otherwise an empty
                // string follows the period.
                LogErrorAndThrow("Error querying customers: " + exc.Message + ". " + (exc.InnerException != null ? exc.InnerException.Message : ""));
            }
            try
            {
                // Runs only when the customers loop ended with room left in aList, which means
                // customers are done; otherwise suppliers wait for a later call.
                while (aList.Count < aRequestSize && !mSuppliersDone)
                {
                    AddDatasourceRowsSuppliers(aList);
                    FireProgressInfoEvent(BravaLor.Datasource2.TDatasourceStatusEnum.RetrievingData, mCustomersFound + mSuppliersFound, aTotal);
                }
            }
            catch (DatasourceHttpException http)
            {
                if (http.ResponseCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    LogErrorAndThrow("Error querying suppliers: TAS-TMS returned 401-Unauthorized. Please check your username and password - Server response: " + http.ResponseBody);
                }
                else
                {
                    LogErrorAndThrow("Error querying suppliers: " + http.Message);
                }
            }
            catch (Exception exc)
            {
                LogErrorAndThrow("Error querying suppliers: " + exc.Message + ". " + (exc.InnerException != null ? exc.InnerException.Message : ""));
            }

            // Set to the total of customers and suppliers found, which is smaller than the number
            // of rows added whenever an entity has several phones.
            aIndex = mCustomersFound + mSuppliersFound;
            // True while either source still has pages to read.
            return (!mCustomersDone || !mSuppliersDone);
        }

        /// <summary>
        /// Fetches one page of up to 100 customers and appends a row for each distinct phone number
        /// of each customer, updating mCustomersPage, mCustomersFound and mCustomersDone.
        /// Exceptions from the request or from parsing are not caught here and propagate to
        /// AddDatasourceRows.
        /// </summary>
        protected void AddDatasourceRowsCustomers(List<string[]> aList, int aRateLimitExceededCount = 0, bool aHasRetried = false)
        {
            // The Basic credentials are rebuilt on each call from username:password, encoded as
            // ASCII and then Base64.
            string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.Username + ":" + mSettings.Password));

            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Basic " + authInfo },
            };
            string result;
            // The page index comes from mCustomersPage, and the body returned in result is parsed
            // as a bare JSON array, not as a wrapper object.
            HttpGet("https://api.tas-tms.com:8443/api/Customers?PageIndex=" + mCustomersPage.ToString() + "&PageAmount=100", null, "application/json", headers, 30 * 1000, out result);
            List<TasTmsGetResponseCustomersCustomer> lstCustomers = JsonConvert.DeserializeObject<List<TasTmsGetResponseCustomersCustomer>>(result);
            // An empty array, or a body that deserializes to null (for example the literal null),
            // ends customer paging.
            if (lstCustomers == null || lstCustomers.Count < 1)
            {
                mCustomersDone = true;
            }
            else
            {
                // Becomes true for any non-null customer, even one without phones, so a page of
                // customers with no numbers still advances paging.
                bool itemsFound = false;
                foreach (TasTmsGetResponseCustomersCustomer customer in lstCustomers)
                {
                    if (customer != null)
                    {
                        itemsFound = true;
                        // The set drops exact duplicates, so phone 123, gsm 123 and a TEL entry
                        // 456 give two numbers and therefore two rows.
                        var phoneNumbers = new HashSet<string>();
                        if (!string.IsNullOrEmpty(customer.phone)) { phoneNumbers.Add(customer.phone); }
                        if (!string.IsNullOrEmpty(customer.gsm)) { phoneNumbers.Add(customer.gsm); }
                        if (customer.additionalCommunications != null)
                        {
                            foreach (TasTmsGetResponseCustomersCustomerAdditionalCommunications item in customer.additionalCommunications)
                            {
                                // The null-conditional skips null list entries; the type
                                // comparison is case-sensitive.
                                if (item?.type == "TEL" && !string.IsNullOrEmpty(item.value))
                                {
                                    phoneNumbers.Add(item.value);
                                }
                            }
                        }
                        // A customer with no number produces no row and is not counted.
                        if (phoneNumbers.Count > 0)
                        {
                            mCustomersFound++;
                            foreach (string contact in phoneNumbers)
                            {
                                // These values are the same for every number of this customer;
                                // only the contact column differs between its rows.
                                string customerId = customer.id?.ToString() ?? "";
                                // Concatenating a null name part yields an empty string, so name
                                // Acme with name2 null gives "Acme " and then Acme after trimming.
                                string fullName = (customer.name + " " + customer.name2).Trim();
                                string address = (customer.street + " " + customer.houseNbr).Trim();
                                string countryCode = customer.countryCode ?? "";
                                string zipCode = customer.zipCode ?? "";
                                string town = customer.town ?? "";
                                string email = customer.email ?? "";
                                string popupUri = "";

                                // The nine values line up one-for-one with the nine fields
                                // declared in CreateDatasourceFields, in the same order. None of
                                // them can be null here, so the Trim call cannot fail.
                                var row = new List<string>()
                                {
                                    contact,
                                    customerId,
                                    fullName,
                                    address,
                                    countryCode,
                                    zipCode,
                                    town,
                                    email,
                                    popupUri
                                }.Select(d => d.Trim()).ToArray();

                                aList.Add(row);
                            }
                        }
                    }
                }
                // A page whose entries were all null ends paging instead of advancing; otherwise
                // the same page index would be requested again on every loop pass.
                if (itemsFound)
                {
                    mCustomersPage++;
                }
                else
                {
                    mCustomersDone = true;
                }
            }
        }

        /// <summary>
        /// Mirrors AddDatasourceRowsCustomers for the suppliers endpoint, using the supplier page
        /// counter, found counter and done flag.
        /// </summary>
        protected void AddDatasourceRowsSuppliers(List<string[]> aList, int aRateLimitExceededCount = 0, bool aHasRetried = false)
        {
            string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.Username + ":" + mSettings.Password));

            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Basic " + authInfo },
            };
            string result;
            HttpGet("https://api.tas-tms.com:8443/api/Suppliers?PageIndex=" + mSuppliersPage.ToString() + "&PageAmount=100", null, "application/json", headers, 30 * 1000, out result);
            List<TasTmsGetResponseSuppliersSupplier> lstSuppliers = JsonConvert.DeserializeObject<List<TasTmsGetResponseSuppliersSupplier>>(result);
            if (lstSuppliers == null || lstSuppliers.Count < 1)
            {
                mSuppliersDone = true;
            }
            else
            {
                bool itemsFound = false;
                foreach (TasTmsGetResponseSuppliersSupplier supplier in lstSuppliers)
                {
                    if (supplier != null)
                    {
                        itemsFound = true;
                        var phoneNumbers = new HashSet<string>();
                        if (!string.IsNullOrEmpty(supplier.phone)) { phoneNumbers.Add(supplier.phone); }
                        if (!string.IsNullOrEmpty(supplier.gsm)) { phoneNumbers.Add(supplier.gsm); }
                        if (supplier.additionalCommunications != null)
                        {
                            foreach (TasTmsGetResponseSuppliersSupplierAdditionalCommunications item in supplier.additionalCommunications)
                            {
                                if (item?.type == "TEL" && !string.IsNullOrEmpty(item.value))
                                {
                                    phoneNumbers.Add(item.value);
                                }
                            }
                        }
                        if (phoneNumbers.Count > 0)
                        {
                            mSuppliersFound++;
                            foreach (string contact in phoneNumbers)
                            {
                                string supplierId = supplier.supplierId?.ToString() ?? "";
                                string fullName = (supplier.supplierName + " " + supplier.supplierName2).Trim();
                                string address = (supplier.street + " " + supplier.houseNbr).Trim();
                                string countryCode = supplier.countryCode ?? "";
                                string zipCode = supplier.zipCode ?? "";
                                // Suppliers give a city where customers give a town; both fill the
                                // same column.
                                string town = supplier.city ?? "";
                                string email = supplier.email ?? "";
                                string popupUri = "";

                                var row = new List<string>()
                                {
                                    contact,
                                    supplierId,
                                    fullName,
                                    address,
                                    countryCode,
                                    zipCode,
                                    town,
                                    email,
                                    popupUri
                                }.Select(d => d.Trim()).ToArray();

                                aList.Add(row);
                            }
                        }
                    }
                }
                if (itemsFound)
                {
                    mSuppliersPage++;
                }
                else
                {
                    mSuppliersDone = true;
                }
            }
        }

        /// <summary>
        /// Declares the column schema. The order here is the order of values in each row array
        /// built by both row builders, so adding or moving a field means changing both builders as
        /// well.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.Phone), FieldLabel = "Phone", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.ID), FieldLabel = "ID", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.DisplayName), FieldLabel = "DisplayName", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.Name, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.Address), FieldLabel = "Address", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.Address, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.Country), FieldLabel = "Country", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.Country, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.PostalCode), FieldLabel = "PostalCode", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.City), FieldLabel = "City", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.City, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.Email), FieldLabel = "Email", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.Email, Disabled = false });
            AddDatasourceField(new BravaLor.Datasource2.TDatasourceField() { Identifier = nameof(BravaLor.Datasource2.TDatasourceBase.TRowStruct.PopUpUri), FieldLabel = "PopUpUri", FieldType = BravaLor.Datasource2.TDatasourceFieldTypeEnum.Uri, Disabled = false });
        }

        /// <summary>
        /// Calls the base first, then parses and validates the credentials; any missing value
        /// aborts with ArgumentException before a request can be made.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            mSettings = JsonConvert.DeserializeObject<TasTmsSettings>(aJsonDatasourceSettings);
            // Deserialization returns null, for example, when the settings JSON is the literal
            // null.
            if (mSettings == null) { throw new ArgumentException("Invalid TAS-TMS Datasource settings"); }
            if (string.IsNullOrEmpty(mSettings.Username)) { throw new ArgumentException("Missing setting username"); }
            if (string.IsNullOrEmpty(mSettings.Password)) { throw new ArgumentException("Missing setting password"); }
        }

        /// <summary>
        /// Answers named info queries: only ActiveSettings is recognized, returning the username
        /// and password in a dictionary, and any other key yields null. It reads mSettings, so it
        /// relies on InitializeDatasource having run.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            // Every query is logged at Info level with its key.
            FireLogEvent(BravaLor.Datasource2.TDatasourceLogLevelEnum.Info, "DatasourceGetInfo (Info=" + aInfo + ")");
            switch (aInfo)
            {
                case "ActiveSettings":
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict["Username"] = mSettings.Username;
                    dict["Password"] = mSettings.Password;
                    return dict;
            }
            return null;
        }
    }
}
