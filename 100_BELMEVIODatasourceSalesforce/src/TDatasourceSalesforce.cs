/*
 * Pulls phone-number rows from a Salesforce org's Account, Contact and Lead records for the
 * datasource base class, one REST query page at a time. InitializeDatasource must run first. It
 * authenticates either by refresh token or by SOAP login, which sets the base URL and bearer
 * session id that every later request uses, then loads the user Id to name map and finds which
 * fields of each object are phone fields. AddDatasourceRows is then called repeatedly and drains
 * accounts, then contacts, then leads. Each object's paging cursor and done flag are kept in
 * fields, so the next call resumes where the last one stopped. A record with several distinct
 * phone numbers yields one row per number, with columns in the order declared by
 * CreateDatasourceFields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELMEVIODatasourceSalesforce
{
	public class TDatasourceSalesforce : TDatasourceBase
	{
		#region Private variables
		/// <summary>
		/// Deserialized from the settings JSON in InitializeDatasource; its DatasourceVersion
		/// decides which objects are read and how many columns each row gets.
		/// </summary>
		private TSalesforceDatasourceSettings mSettings;
		private string mServerBaseUrl = "";
		/// <summary>
		/// Bearer token sent on every REST request; it holds either the SOAP login sessionId or the
		/// OAuth access token.
		/// </summary>
		private string mSessionId = "";
		/// <summary>
		/// User Id to user Name, filled once during initialization; an owner id missing from it
		/// gives an empty Owner column.
		/// </summary>
		private Dictionary<string, string> mOwners = new Dictionary<string, string>();
		/// <summary>
		/// Account Id to account name, filled while accounts are read and looked up by contacts
		/// through their AccountId.
		/// </summary>
		private Dictionary<string, string> mAccounts = new Dictionary<string, string>();
		/// <summary>
		/// Names of fields whose describe type is "phone", excluding Fax; they are appended to the
		/// SELECT list and each one becomes a candidate phone per record. The contact and lead sets
		/// below work the same way.
		/// </summary>
		private HashSet<string> mAccountPhoneFields = new HashSet<string>();
		private HashSet<string> mContactPhoneFields = new HashSet<string>();
		private HashSet<string> mLeadPhoneFields = new HashSet<string>();
		/// <summary>
		/// Each object keeps a records-seen counter, a done flag and the relative URL of its next
		/// result page; these persist between calls so paging resumes across AddDatasourceRows
		/// invocations.
		/// </summary>
		private int mAccountsIndex = 0;
		private bool mAccountsDone = false;
		private string mAccountsNextRecordsUrl = null;
		private int mContactsIndex = 0;
		private bool mContactsDone = false;
		private string mContactsNextRecordsUrl = null;
		private int mLeadsIndex = 0;
		private bool mLeadsDone = false;
		private string mLeadsNextRecordsUrl = null;
		#endregion Private variables

		#region Constants
		/// <summary>
		/// Default SOAP login endpoint, used when the settings give no SoapUrl and the sandbox flag
		/// is off.
		/// </summary>
		private const string cLoginUrl = "https://login.salesforce.com/services/Soap/u/48.0";
		/// <summary>
		/// Single query for all users; its result feeds mOwners.
		/// </summary>
		private const string cGetOwnersPage = "/services/data/v48.0/query/?q=SELECT Name, Id FROM user";
		#endregion Constants

		#region TDatasourceBase virtual methods
		/// <summary>
		/// Fills aList until it holds at least aRequestSize rows or every object is exhausted, and
		/// returns true while any object still has pages. Each helper call appends a whole result
		/// page, so aList can end up larger than aRequestSize. The contact loop only runs while the
		/// list still has room, which means accounts are already done, so mAccounts is complete
		/// before any contact looks up its account name.
		/// </summary>
		protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
		{
			// With an empty DatasourceVersion only contacts are read; accounts and leads are
			// marked done without any request.
			if (!string.IsNullOrEmpty(mSettings.DatasourceVersion))
			{
				try
				{
					// Each iteration requests one page; the loop stops once the list is full or
					// the account query reports done.
					while (aList.Count < aRequestSize && !mAccountsDone)
					{
						AddDatasourceRowsAccounts(aList);

						// Progress counts records seen across all three objects, not rows
						// produced.
						FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mAccountsIndex + mContactsIndex + mLeadsIndex, aTotal);
					}
				}
				catch (Exception ex)
				{
					// Any page failure, including a page that reports more data but gives no
					// nextRecordsUrl, ends the import: Failed is set and false tells the caller
					// that no more data follows.
					FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Accounts: " + ex.Message);
					this.Failed = true;
					return false;
				}
			}
			else
			{
				mAccountsDone = true;
			}

			try
			{
				while (aList.Count < aRequestSize && !mContactsDone)
				{
					AddDatasourceRowsContacts(aList);

					FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mAccountsIndex + mContactsIndex + mLeadsIndex, aTotal);
				}
			}
			catch (Exception ex)
			{
				FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Contacts: " + ex.Message);
				this.Failed = true;
				return false;
			}

			if (!string.IsNullOrEmpty(mSettings.DatasourceVersion))
			{
				try
				{
					while (aList.Count < aRequestSize && !mLeadsDone)
					{
						AddDatasourceRowsLeads(aList);

						FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mAccountsIndex + mContactsIndex + mLeadsIndex, aTotal);
					}
				}
				catch (Exception ex)
				{
					FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Leads: " + ex.Message);
					this.Failed = true;
					return false;
				}
			}
			else
			{
				mLeadsDone = true;
			}

			// Example: 120 accounts, 40 contacts and no leads read so far give aIndex 160,
			// whatever number of phone rows they produced.
			aIndex = mAccountsIndex + mContactsIndex + mLeadsIndex;
			return !mAccountsDone || !mContactsDone || !mLeadsDone;
		}

		/// <summary>
		/// Fetches one page of Account records and appends a row per distinct non-empty phone. The
		/// first call issues the SOQL query; later calls follow the stored nextRecordsUrl, which is
		/// a path relative to mServerBaseUrl.
		/// </summary>
		protected void AddDatasourceRowsAccounts(List<string[]> aList)
		{
			HttpWebRequest HttpWReq;
			if (string.IsNullOrEmpty(mAccountsNextRecordsUrl))
			{
				// Example: with the phone field set {Phone} the query becomes "SELECT Id, Name,
				// OwnerId, Phone FROM Account".
				string accountRequest = "/services/data/v48.0/query/?q=SELECT Id, Name, OwnerId";
				foreach (string phoneField in mAccountPhoneFields)
				{
					accountRequest += ", " + phoneField;
				}
				accountRequest += " FROM Account";
				HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + accountRequest);
			}
			else
			{
				// The nextRecordsUrl already carries the query locator, so no SELECT text is
				// rebuilt for later pages.
				HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + mAccountsNextRecordsUrl);
			}
			HttpWReq.Method = "GET";
			HttpWReq.Headers[HttpRequestHeader.Authorization] = "Bearer " + mSessionId;
			HttpWReq.Timeout = 60000;

			try
			{
				using (HttpWebResponse WResp = (HttpWebResponse)HttpWReq.GetResponse())
				{
					using (StreamReader SR = new StreamReader(WResp.GetResponseStream()))
					{
						string respBody = SR.ReadToEnd();

						JObject jRespBody = JObject.Parse(respBody);
						JArray jRecords = (JArray) jRespBody["records"];
						foreach (var element in jRecords)
						{
							JObject record = (JObject) element;
							// The counter rises before the record is processed, so skipped records
							// are still counted.
							mAccountsIndex++;
							try {
								// A set makes two phone fields with the same value produce a
								// single row; for example, Phone "555 0100" and another phone
								// field holding the same text give one row. Nulls from empty
								// fields enter the set too but are filtered out below.
								HashSet<string> phones = new HashSet<string>();
								foreach (string phoneField in mAccountPhoneFields)
								{
									phones.Add((string)record[phoneField]);
								}

								string id = (string) record["Id"];
								string accountName = (string) record["Name"];

								// Dictionary.Add throws on an Id already present, and the
								// per-record catch then reports the account as skipped with no
								// rows.
								if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(accountName))
								{
									mAccounts.Add(id, accountName);
								}

								string popUpUri = "";
								if (!string.IsNullOrEmpty(id))
								{
									popUpUri = mServerBaseUrl + "/" + id;
								}

								string owner = "";
								string ownerId = (string)record["OwnerId"];
								if (!string.IsNullOrEmpty(ownerId))
								{
									if (mOwners.ContainsKey(ownerId))
									{
										owner = mOwners[ownerId];
									}
								}

								foreach (string phone in phones)
								{
									if (!string.IsNullOrEmpty(phone))
									{
										// Nine columns in CreateDatasourceFields order: Phone,
										// Name, Organization, Email, Address, City, Country,
										// PopUpUri, Owner. Accounts leave Organization through
										// Country empty, since the account name already sits in
										// Name.
										List<string> row = new List<string>();
										row.Add(phone);
										row.Add(accountName ?? "");
										row.Add("");
										row.Add("");
										row.Add("");
										row.Add("");
										row.Add("");
										row.Add(popUpUri);
										row.Add(owner ?? "");
										// Only version "3" appends Id, Title and Department,
										// giving twelve columns; any other non-empty version keeps
										// nine. Accounts have no title or department.
										if (mSettings.DatasourceVersion == "3")
										{
											row.Add(id ?? "");
											row.Add("");
											row.Add("");
										}

										// Every cell is non-null here, because the phone is
										// non-empty and the other values are coalesced, so Trim
										// cannot throw; it strips surrounding whitespace from the
										// stored values.
										aList.Add(row.Select(d => d.Trim()).ToArray());
									}
								}
							}
							catch (Exception)
							{
								// A record that fails to convert is logged with its full JSON and
								// skipped, and the page continues with the next record.
								FireLogEvent(TDatasourceLogLevelEnum.Warning, "Skipped account " + mAccountsIndex + ". AccountRecord=" + JsonConvert.SerializeObject(record));
								continue;
							}
						}

						// The response's done flag decides whether another call is needed; when it
						// is false, the nextRecordsUrl is kept for that call.
						mAccountsDone = (bool)jRespBody["done"];
						if (!mAccountsDone)
						{
							mAccountsNextRecordsUrl = (string)jRespBody["nextRecordsUrl"];
							if (string.IsNullOrEmpty(mAccountsNextRecordsUrl))
							{
								throw new Exception("Accounts query returned done=false, but did not provide a nextRecordsUrl");
							}
						}
					}
				}
			}
			catch (WebException webex)
			{
				// HTTP error statuses are rethrown with the status code and response body, so the
				// caller's log shows the service's error text; other web failures, such as
				// timeouts, propagate unchanged.
				if (webex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webEResp = webex.Response as HttpWebResponse;
					if (webEResp != null)
					{
						string respBody = "";
						using (StreamReader SR = new StreamReader(webEResp.GetResponseStream()))
						{
							respBody = ": " + SR.ReadToEnd();
						}

						throw new Exception("ProtocolError [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody);
					}
					else
					{
						throw new Exception("ProtocolError [" + webEResp.StatusCode + ":" + webex.Message + "]");
					}
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Reads one page of Contact records with the same paging, skipping and error handling as
		/// accounts, but builds one of two row layouts chosen by DatasourceVersion.
		/// </summary>
		protected void AddDatasourceRowsContacts(List<string[]> aList)
		{
			HttpWebRequest HttpWReq;
			if (string.IsNullOrEmpty(mContactsNextRecordsUrl))
			{
				// Besides the phone fields, the query selects the mailing address, email, title
				// and department and the account link used for the Organization column.
				string contactRequest = "/services/data/v48.0/query/?q=SELECT Id, OwnerId, AccountId, Name, MailingAddress, Email, Title, Department";
				foreach (string phoneField in mContactPhoneFields)
				{
					contactRequest += ", " + phoneField;
				}
				contactRequest += " FROM Contact";
				HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + contactRequest);
			}
			else
			{
				HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + mContactsNextRecordsUrl);
			}
			HttpWReq.Method = "GET";
			HttpWReq.Headers[HttpRequestHeader.Authorization] = "Bearer " + mSessionId;
			HttpWReq.Timeout = 60000;

			try
			{
				using (HttpWebResponse WResp = (HttpWebResponse)HttpWReq.GetResponse())
				{
					using (StreamReader SR = new StreamReader(WResp.GetResponseStream()))
					{
						string respBody = SR.ReadToEnd();

						JObject jRespBody = JObject.Parse(respBody);
						JArray jRecords = (JArray)jRespBody["records"];
						foreach (var element in jRecords)
						{
							JObject record = (JObject)element;
							mContactsIndex++;
							try
							{
								string id, contactName, contactType;
								// Any non-empty version produces the full column layout, as the
								// accounts and leads do. An empty version uses the legacy
								// five-column layout below.
								if (!string.IsNullOrEmpty(mSettings.DatasourceVersion))
								{
									HashSet<string> phones = new HashSet<string>();
									foreach (string phoneField in mContactPhoneFields)
									{
										phones.Add((string)record[phoneField]);
									}
									// These four standard fields are also looked up by name. A
									// value only arrives when the describe pass put the field into
									// the SELECT list; otherwise the lookup gives null and the set
									// ignores it later.
									phones.Add((string)record["Phone"]);
									phones.Add((string)record["HomePhone"]);
									phones.Add((string)record["MobilePhone"]);
									phones.Add((string)record["OtherPhone"]);

									id = (string) record["Id"];

									contactName = (string) record["Name"];
									string email = (string)record["Email"];
									string address = "";
									string city = "";
									string country = "";
									// MailingAddress is a compound JSON object; when it is null or
									// empty, the three address columns stay empty.
									if (record["MailingAddress"] != null && record["MailingAddress"].HasValues)
									{
										address = (string)record["MailingAddress"]["street"];
										city = (string)record["MailingAddress"]["city"];
										country = (string)record["MailingAddress"]["country"];
									}

									string popUpUri = "";
									if (!string.IsNullOrEmpty(id))
									{
										popUpUri = mServerBaseUrl + "/" + id;
									}

									string owner = "";
									string ownerId = (string)record["OwnerId"];
									if (!string.IsNullOrEmpty(ownerId))
									{
										if (mOwners.ContainsKey(ownerId))
										{
											owner = mOwners[ownerId];
										}
									}

									string accountName = "";
									string accountId = (string)record["AccountId"];
									if (!string.IsNullOrEmpty(accountId))
									{
										// TryGetValue leaves accountName null when that account
										// was not read, and the ?? below turns this into an empty
										// Organization.
										mAccounts.TryGetValue(accountId, out accountName);
									}

									string contactTitle = (string)record["Title"];
									string contactDepartment = (string)record["Department"];

									foreach (string phone in phones)
									{
										if (!string.IsNullOrEmpty(phone))
										{
											List<string> row = new List<string>();
											row.Add(phone);
											row.Add(contactName ?? "");
											row.Add(accountName ?? "");
											row.Add(email ?? "");
											row.Add(address ?? "");
											row.Add(city ?? "");
											row.Add(country ?? "");
											row.Add(popUpUri);
											row.Add(owner ?? "");
											// Version "3" adds Id, Title and Department as the
											// last three columns.
											if (mSettings.DatasourceVersion == "3")
											{
												row.Add(id ?? "");
												row.Add(contactTitle ?? "");
												row.Add(contactDepartment ?? "");
											}

											aList.Add(row.Select(d => d.Trim()).ToArray());
										}
									}
								}
								else
								{
									id = (string)record["Id"];
									contactName = (string)record["Name"];
									// Each record returned by a REST query carries an attributes
									// object whose type is the object name, so this is normally
									// "Contact".
									contactType = (string)record["attributes"]["type"];

									// The legacy layout has five columns: Id, Name, phone number,
									// the source field name and the object type. Each later phone
									// is emitted only if it differs from every earlier one, so
									// Phone "1", HomePhone "1" and MobilePhone "2" give two rows,
									// tagged Phone and MobilePhone.
									string homephone = (string)record["Phone"];

									if (!string.IsNullOrEmpty(homephone))
									{
										List<string> row = new List<string>();
										row.Add(id);
										row.Add(contactName ?? "");
										row.Add(homephone);
										row.Add("Phone");
										row.Add(contactType ?? "");
										aList.Add(row.Select(d => d.Trim()).ToArray());
									}

									string phone = (string)record["HomePhone"];

									if (!string.IsNullOrEmpty(phone) && phone != homephone)
									{
										List<string> row = new List<string>();
										row.Add(id);
										row.Add(contactName ?? "");
										row.Add(phone);
										row.Add("HomePhone");
										row.Add(contactType ?? "");
										aList.Add(row.Select(d => d.Trim()).ToArray());
									}


									string phone2 = (string)record["MobilePhone"];

									if (!string.IsNullOrEmpty(phone2) && phone2 != homephone && phone2 != phone)
									{
										List<string> row = new List<string>();
										row.Add(id);
										row.Add(contactName ?? "");
										row.Add(phone2);
										row.Add("MobilePhone");
										row.Add(contactType ?? "");
										aList.Add(row.Select(d => d.Trim()).ToArray());
									}

									string phone3 = (string)record["OtherPhone"];

									if (!string.IsNullOrEmpty(phone3) && phone3 != homephone && phone3 != phone && phone3 != phone2)
									{
										List<string> row = new List<string>();
										row.Add(id);
										row.Add(contactName ?? "");
										row.Add(phone3);
										row.Add("OtherPhone");
										row.Add(contactType ?? "");
										aList.Add(row.Select(d => d.Trim()).ToArray());
									}
								}
							}
							catch (Exception)
							{
								FireLogEvent(TDatasourceLogLevelEnum.Warning, "Skipped contact " + mContactsIndex + ". ContactRecord=" + JsonConvert.SerializeObject(record));
								continue;
							}
						}

						// Setting the contacts done flag ends the contact loop in
						// AddDatasourceRows, which then moves on to leads.
						mContactsDone = (bool)jRespBody["done"];
						if (!mContactsDone)
						{
							mContactsNextRecordsUrl = (string)jRespBody["nextRecordsUrl"];
							if (string.IsNullOrEmpty(mContactsNextRecordsUrl))
							{
								throw new Exception("Contacts query returned done=false, but did not provide a nextRecordsUrl");
							}
						}
					}
				}
			}
			catch (WebException webex)
			{
				if (webex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webEResp = webex.Response as HttpWebResponse;
					if (webEResp != null)
					{
						string respBody = "";
						using (StreamReader SR = new StreamReader(webEResp.GetResponseStream()))
						{
							respBody = ": " + SR.ReadToEnd();
						}

						throw new Exception("ProtocolError [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody);
					}
					else
					{
						throw new Exception("ProtocolError [" + webEResp.StatusCode + ":" + webex.Message + "]");
					}
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Reads one page of Lead records with the same paging, skipping and error rules as
		/// accounts, putting Company in the Organization column.
		/// </summary>
		protected void AddDatasourceRowsLeads(List<string[]> aList)
		{
			HttpWebRequest HttpWReq;
			if (string.IsNullOrEmpty(mLeadsNextRecordsUrl))
			{
				// Example: with the phone field set {Phone, MobilePhone} the query becomes "SELECT
				// Id, OwnerId, Company, Name, Email, Title, Phone, MobilePhone FROM Lead".
				string leadRequest = "/services/data/v48.0/query/?q=SELECT Id, OwnerId, Company, Name, Email, Title";
				foreach (string phoneField in mLeadPhoneFields)
				{
					leadRequest = leadRequest + ", " + phoneField;
				}
				leadRequest = leadRequest + " FROM Lead";
				HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + leadRequest);
			}
			else
			{
				HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + mLeadsNextRecordsUrl);
			}
			HttpWReq.Method = "GET";
			HttpWReq.Headers[HttpRequestHeader.Authorization] = "Bearer " + mSessionId;
			HttpWReq.Timeout = 60000;

			try
			{
				using (HttpWebResponse WResp = (HttpWebResponse)HttpWReq.GetResponse())
				{
					using (StreamReader SR = new StreamReader(WResp.GetResponseStream()))
					{
						string respBody = SR.ReadToEnd();

						JObject jRespBody = JObject.Parse(respBody);
						JArray jRecords = (JArray)jRespBody["records"];
						foreach (var element in jRecords)
						{
							JObject record = (JObject)element;
							mLeadsIndex++;
							try {
								HashSet<string> phones = new HashSet<string>();
								foreach (string phoneField in mLeadPhoneFields)
								{
									phones.Add((string)record[phoneField]);
								}

								string id = (string) record["Id"];

								string leadName = (string) record["Name"];
								string email = (string) record["Email"];
								string leadCompany = (string) record["Company"];

								string popUpUri = "";
								if (!string.IsNullOrEmpty(id))
								{
									popUpUri = mServerBaseUrl + "/" + id;
								}

								string owner = "";
								string ownerId = (string)record["OwnerId"];
								if (!string.IsNullOrEmpty(ownerId))
								{
									if (mOwners.ContainsKey(ownerId))
									{
										owner = mOwners[ownerId];
									}
								}

								string leadtitle = (string)record["Title"];

								// Lead rows fill Name, Organization and Email; the address columns
								// stay empty because no address is queried.
								foreach (string phone in phones)
								{
									if (!string.IsNullOrEmpty(phone))
									{
										List<string> row = new List<string>();
										row.Add(phone);
										row.Add(leadName ?? "");
										row.Add(leadCompany ?? "");
										row.Add(email ?? "");
										row.Add("");
										row.Add("");
										row.Add("");
										row.Add(popUpUri);
										row.Add(owner ?? "");
										// Version "3" appends Id and Title, and Department stays
										// empty for leads.
										if (mSettings.DatasourceVersion == "3")
										{
											row.Add(id ?? "");
											row.Add(leadtitle ?? "");
											row.Add("");
										}

										aList.Add(row.Select(d => d.Trim()).ToArray());
									}
								}
							}
							catch (Exception)
							{
								FireLogEvent(TDatasourceLogLevelEnum.Warning, "Skipped lead " + mLeadsIndex + ". LeadRecord=" + JsonConvert.SerializeObject(record));
								continue;
							}
						}

						mLeadsDone = (bool)jRespBody["done"];
						if (!mLeadsDone)
						{
							mLeadsNextRecordsUrl = (string)jRespBody["nextRecordsUrl"];
							if (string.IsNullOrEmpty(mLeadsNextRecordsUrl))
							{
								throw new Exception("Leads query returned done=false, but did not provide a nextRecordsUrl");
							}
						}
					}
				}
			}
			catch (WebException webex)
			{
				if (webex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webEResp = webex.Response as HttpWebResponse;
					if (webEResp != null)
					{
						string respBody = "";
						using (StreamReader SR = new StreamReader(webEResp.GetResponseStream()))
						{
							respBody = ": " + SR.ReadToEnd();
						}

						throw new Exception("ProtocolError [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody);
					}
					else
					{
						throw new Exception("ProtocolError [" + webEResp.StatusCode + ":" + webex.Message + "]");
					}
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Registers the twelve output columns. The row builders above rely on this order and write
		/// either the first nine or, when DatasourceVersion is "3", all twelve.
		/// </summary>
		protected override void CreateDatasourceFields()
		{
			AddDatasourceField(new TDatasourceField() { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Name", FieldLabel = "Name", FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Owner", FieldLabel = "Owner", FieldType = TDatasourceFieldTypeEnum.Unknown, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Id", FieldLabel = "Id", FieldType = TDatasourceFieldTypeEnum.Unknown, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Title", FieldLabel = "Title", FieldType = TDatasourceFieldTypeEnum.Unknown, Disabled = false });
			AddDatasourceField(new TDatasourceField() { Identifier = "Department", FieldLabel = "Department", FieldType = TDatasourceFieldTypeEnum.Unknown, Disabled = false });
		}

		protected string ExtractBaseUrl(string aUrl)
		{
			aUrl = aUrl.Replace("https://", "");
			string newUrl = "";
			foreach (char c in aUrl)
			{
				if (c == '/') break;
				newUrl += c;
			}
			return "https://" + newUrl;
		}

		/// <summary>
		/// Loads users into mOwners page by page with LIMIT and OFFSET, and a full page of 1000
		/// triggers another request. Example: 2350 users are read at offsets 0, 1000 and 2000, and
		/// the last page of 350 ends the loop.
		/// </summary>
		protected void GetSalesforceOwnersOLD()
		{
			int offset = 0;
			bool keepOn = true;
			while (keepOn)
			{
				string url = mServerBaseUrl + "/services/data/v48.0/query/?q=SELECT Name, Id FROM user LIMIT 1000";
				if (offset > 0)
				{
					url = url + " OFFSET " + offset;
				}
				HttpWebRequest HttpWReq = (HttpWebRequest)HttpWebRequest.Create(url);
				HttpWReq.Method = "GET";
				HttpWReq.Headers[HttpRequestHeader.Authorization] = "Bearer " + mSessionId;
				HttpWReq.Timeout = 60000;
				try
				{
					using (HttpWebResponse WResp = (HttpWebResponse)HttpWReq.GetResponse())
					{
						using (StreamReader SR = new StreamReader(WResp.GetResponseStream()))
						{
							string respBody = SR.ReadToEnd();
							JObject jRespBody = JObject.Parse(respBody);
							JArray jRecords = (JArray) jRespBody["records"];
							foreach (var element in jRecords)
							{
								JObject record = (JObject) element;
								string id = (string) record["Id"];
								string name = (string) record["Name"];
								if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
								{
									if (mOwners.ContainsKey(id))
									{
										// A repeated id keeps its first name and is only logged.
										FireLogEvent(TDatasourceLogLevelEnum.Warning, "Salesforce owner duplicate found. Ignoring new record. OwnerId=" + id);
									}
									else
									{
										mOwners.Add(id, name);
									}
								}
							}
							// A page with fewer than 1000 records is taken as the last one.
							if (jRecords.Count >= 1000)
							{
								offset += 1000;
							}
							else
							{
								keepOn = false;
							}
						}
					}
				}
				catch (WebException webex)
				{
					if (webex.Status == WebExceptionStatus.ProtocolError)
					{
						HttpWebResponse webEResp = webex.Response as HttpWebResponse;
						if (webEResp != null)
						{
							string respBody = "";
							using (StreamReader SR = new StreamReader(webEResp.GetResponseStream()))
							{
								respBody = ": " + SR.ReadToEnd();
							}

							throw new Exception("GetSalesforceOwners webexception [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody);
						}
						else
						{
							throw new Exception("GetSalesforceOwners webexception [" + webEResp.StatusCode + ":" + webex.Message + "]");
						}
					}
					else
					{
						throw new Exception("GetSalesforceOwners webexception: " + webex.Message);
					}
				}
				catch (Exception ex)
				{
					// Non-web failures, such as an unparsable body, are wrapped with a generic
					// prefix. The exceptions built in the WebException handler above pass through
					// as they are, because a throw inside one catch is not caught by a sibling
					// catch.
					throw new Exception("GetSalesforceOwners exception: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Loads user Id to name pairs from a single query response into mOwners; entries with an
		/// empty Id or Name are ignored, and a repeated Id keeps its first name. Errors are wrapped
		/// with a GetSalesforceOwners prefix, and InitializeDatasource lets them propagate, so
		/// initialization fails if users cannot be read.
		/// </summary>
		protected void GetSalesforceOwners()
		{
			string url = mServerBaseUrl + cGetOwnersPage;
			HttpWebRequest HttpWReq = (HttpWebRequest)HttpWebRequest.Create(url);
			HttpWReq.Method = "GET";
			HttpWReq.Headers[HttpRequestHeader.Authorization] = "Bearer " + mSessionId;
			HttpWReq.Timeout = 60000;
			try
			{
				using (HttpWebResponse WResp = (HttpWebResponse)HttpWReq.GetResponse())
				{
					using (StreamReader SR = new StreamReader(WResp.GetResponseStream()))
					{
						string respBody = SR.ReadToEnd();
						JObject jRespBody = JObject.Parse(respBody);
						JArray jRecords = (JArray)jRespBody["records"];
						foreach (var element in jRecords)
						{
							JObject record = (JObject)element;
							string id = (string)record["Id"];
							string name = (string)record["Name"];
							if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
							{
								if (mOwners.ContainsKey(id))
								{
									FireLogEvent(TDatasourceLogLevelEnum.Warning, "Salesforce owner duplicate found. Ignoring new record. OwnerId=" + id);
								}
								else
								{
									mOwners.Add(id, name);
								}
							}
						}
					}
				}
			}
			catch (WebException webex)
			{
				if (webex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webEResp = webex.Response as HttpWebResponse;
					if (webEResp != null)
					{
						string respBody = "";
						using (StreamReader SR = new StreamReader(webEResp.GetResponseStream()))
						{
							respBody = ": " + SR.ReadToEnd();
						}

						throw new Exception("GetSalesforceOwners webexception [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody);
					}
					else
					{
						throw new Exception("GetSalesforceOwners webexception [" + webEResp.StatusCode + ":" + webex.Message + "]");
					}
				}
				else
				{
					throw new Exception("GetSalesforceOwners webexception: " + webex.Message);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("GetSalesforceOwners exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Answers "ActiveSettings" with the current base URL and session id so callers can reuse
		/// the authenticated session; any other key yields null.
		/// </summary>
		protected override object DatasourceGetInfo(string aInfo)
		{
			FireLogEvent(TDatasourceLogLevelEnum.Debug, "DatasourceGetInfo (Info=" + aInfo + ")");
			if (aInfo == "ActiveSettings")
			{
				var retval = new Dictionary<string, object>();
				retval["ServerBaseUrl"] = mServerBaseUrl;
				retval["SessionId"] = mSessionId;
				return retval;
			}
			else
			{
				return null; //Unknown aInfo string
			}
		}

		/// <summary>
		/// Order matters here: authentication sets mServerBaseUrl and mSessionId, which the owner
		/// query and the three describe calls all need. A 404 on a describe call marks that object
		/// done, so AddDatasourceRows never queries it.
		/// </summary>
		protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
		{
			base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

			mSettings = JsonConvert.DeserializeObject<TSalesforceDatasourceSettings>(aJsonDatasourceSettings);
			if (mSettings == null)
			{
				throw new ArgumentException("Invalid Salesforce settings.");
			}

			// An empty UserName selects the refresh-token flow; otherwise the password, the
			// security token and a SOAP login are required.
			if (string.IsNullOrEmpty(mSettings.UserName))
			{
				InitializeOAuthSession();
			}
			else
			{
				if (string.IsNullOrEmpty(mSettings.Password))
				{
					throw new ArgumentException("Missing parameter: password");
				}
				if (string.IsNullOrEmpty(mSettings.Token))
				{
					throw new ArgumentException("Missing parameter: token");
				}
				// Sandbox orgs log in through the test login host, and production orgs through
				// cLoginUrl.
				if (string.IsNullOrEmpty(mSettings.SoapUrl))
				{
					mSettings.SoapUrl = mSettings.SandboxEnvironment ?
						"https://test.salesforce.com/services/Soap/u/48.0" :
						cLoginUrl;
				}

				Login();
				if (string.IsNullOrEmpty(mServerBaseUrl) || string.IsNullOrEmpty(mSessionId))
				{
					throw new Exception("Unable to login to Salesforce.");
				}
			}

			GetSalesforceOwners();

			// Each call clears and refills its set, and sets the matching done flag when the
			// object is absent.
			FillPhoneFields(ref mAccountPhoneFields, "Account");
			FillPhoneFields(ref mContactPhoneFields, "Contact");
			FillPhoneFields(ref mLeadPhoneFields, "Lead");

			// The done flags are still false here unless FillPhoneFields found an object missing,
			// so all three being set means there is nothing to read.
			if (mAccountsDone && mContactsDone && mLeadsDone)
			{
				throw new Exception("Unable to retrieve fields. Accounts, contacts and leads all do not exist");
			}
		}

		/// <summary>
		/// Requires a refresh token in the settings and exchanges it for an access token and
		/// instance URL.
		/// </summary>
		protected void InitializeOAuthSession()
		{
			if (string.IsNullOrEmpty(mSettings.RefreshToken))
			{
				throw new ArgumentException("Missing parameter: refresh token");
			}

			GetAccessTokenByRefreshToken();
		}

		protected void GetAccessTokenByRefreshToken()
		{
			SalesforceAccessTokenResponse result;
			try
			{
				// CrmPost sends the sandbox flag and refresh token to "api/salesforce/tokens" and
				// deserializes the reply. HTTP failures arrive as DatasourceHttpException and are
				// rethrown with the response code and the body, or with the error text when the
				// body is empty.
				result = CrmPost<SalesforceAccessTokenResponse>("api/salesforce/tokens", new
				{
					SandboxEnvironment = mSettings.SandboxEnvironment,
					RefreshToken = mSettings.RefreshToken
				});
			}
			catch (DatasourceHttpException exc)
			{
				throw new Exception(string.Format("Salesforce access token request failed: {0} - {1}", exc.ResponseCode, !string.IsNullOrEmpty(exc.ResponseBody) ? exc.ResponseBody : exc.ResponseError));
			}

			if (result == null)
			{
				throw new Exception("Invalid token response from Salesforce.");
			}
			if (string.IsNullOrEmpty(result.AccessToken))
			{
				throw new Exception("Received empty access token response from Salesforce");
			}
			if (string.IsNullOrEmpty(result.InstanceUrl))
			{
				throw new Exception("Received empty instance URL response from Salesforce");
			}

			// InstanceUrl becomes the base URL as it is, whereas the SOAP path trims serverUrl
			// through ExtractBaseUrl.
			mSessionId = result.AccessToken;
			mServerBaseUrl = result.InstanceUrl;
		}

		/// <summary>
		/// Performs a SOAP login against the partner namespace, appending the security token
		/// directly after the password inside the password element. The ampersand is escaped first
		/// so that the "&amp;lt;" and "&amp;gt;" inserted afterwards are not escaped again; for
		/// example, "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c".
		/// </summary>
		protected void Login()
		{
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
						"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
							"<soap:Body><login xmlns=\"urn:partner.soap.sforce.com\"><username>" + mSettings.UserName.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") +
							"</username><password>" + mSettings.Password.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + mSettings.Token.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") +
							"</password></login></soap:Body></soap:Envelope>";

			XmlDocument result = SalesforcePost(mSettings.SoapUrl, body);

			// serverUrl points at a SOAP endpoint path on the org host, and only its scheme and
			// host are kept for REST calls.
			mServerBaseUrl = ExtractBaseUrl(result.GetElementsByTagName("serverUrl")[0].InnerText);
			mSessionId = result.GetElementsByTagName("sessionId")[0].InnerText;
		}


		/// <summary>
		/// Fills aContainer with the object's phone-type field names from its describe metadata,
		/// excluding Fax. A 404 means the object is not available, so its done flag is set and the
		/// method returns early. Any other failure, or a describe with no phone fields, throws.
		/// </summary>
		protected void FillPhoneFields(ref HashSet<string> aContainer, string aEntityType)
		{
			aContainer.Clear();

			HttpWebRequest HttpWReq = (HttpWebRequest)HttpWebRequest.Create(mServerBaseUrl + "/services/data/v48.0/sobjects/" + aEntityType + "/describe/");
			HttpWReq.Method = "GET";
			HttpWReq.Headers[HttpRequestHeader.Authorization] = "Bearer " + mSessionId;
			HttpWReq.Timeout = 5000;

			WebExceptionStatus WebError = WebExceptionStatus.Pending;
			HttpStatusCode? HttpStatus = null;
			string WError = null;
			// PerformHttpRequest comes from the base class. On success the response body is parsed
			// from WError; on failure, WebError and HttpStatus describe the outcome. The 5000 ms
			// timeout is shorter than the 60 s used for query pages.
			if (PerformHttpRequest(HttpWReq, new HttpStatusCode[] {}, false, true, new int[] { 5000 }, ref WebError, ref HttpStatus, ref WError, 0u))
			{
				JObject jRespBody = JObject.Parse(WError);
				JArray jRecords = (JArray) jRespBody["fields"];
				foreach (var element in jRecords)
				{
					JObject field = (JObject) element;
					string type = (string) field["type"];
					if (type == "phone")
					{
						string name = (string) field["name"];
						if (!string.IsNullOrEmpty(name) && name != "Fax")
						{
							aContainer.Add(name);
						}
					}
				}
			}
			else 
			{
				if (WebError == WebExceptionStatus.ProtocolError && HttpStatus == HttpStatusCode.NotFound)
				{
					if (aEntityType == "Contact")
					{
						mContactsDone = true;
						FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to retrieve the phone fields for contacts.");
					}
					if (aEntityType == "Account")
					{
						mAccountsDone = true;
						FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to retrieve the phone fields for account.");
					}
					if (aEntityType == "Lead")
					{
						mLeadsDone = true;
						FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to retrieve the phone fields for leads.");
					}
					// Returning here skips the empty-set check below, so a missing object does not
					// abort initialization.
					return; //Skip validation because the object does not exist on the server
				}
			}
			// Reached both after a successful describe with no phone fields and after any failure
			// other than 404, since the set then stays empty.
			if (aContainer.Count == 0)
			{
				throw new Exception("Unable to retrieve fields information for " + aEntityType);
			}
		}

		/// <summary>
		/// Posts a SOAP body as text/xml with an empty SOAPAction header and returns the parsed XML
		/// reply. The request body is written before the try, so a failure while opening the
		/// request stream propagates as the original WebException.
		/// </summary>
		protected XmlDocument SalesforcePost(string aUrl, string aBody)
		{
			HttpWebRequest HttpWReq = (HttpWebRequest) WebRequest.Create(aUrl);
            HttpWReq.ContentType = "text/xml";
            HttpWReq.Headers.Add("SOAPAction: \"\"");
            HttpWReq.Method = "POST";
            HttpWReq.Timeout = 60000;

            byte[] byteArray = Encoding.UTF8.GetBytes(aBody);
            HttpWReq.ContentLength = byteArray.Length;

            Stream postData = HttpWReq.GetRequestStream();

            postData.Write(byteArray, 0, byteArray.Length);
            postData.Close();

            try
            {
	            using (HttpWebResponse WResp = (HttpWebResponse) HttpWReq.GetResponse())
	            {
		            using (StreamReader SR = new StreamReader(WResp.GetResponseStream()))
		            {
			            string respBody = SR.ReadToEnd();
			            // An empty body and a body that is not XML both throw, the latter pointing
			            // at the SOAP URL setting.
			            if (respBody != "")
			            {
				            XmlDocument FResultXML = new XmlDocument();

				            try
				            {
					            FResultXML.LoadXml(respBody);
					            return FResultXML;
				            }
				            catch
				            {
					            throw new Exception("Error while processing response. Please check SOAP URL");
				            }
			            }
			            throw new Exception("Empty response");
		            }
	            }
            }
            catch (WebException webex)
            {
            	string errorText = "";
				// For HTTP error statuses, the SOAP fault's sf:exceptionMessage is preferred as
				// the error text. If it is missing or empty, or the body is not XML, the status
				// code and raw body are used instead.
				if (webex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse webEResp = webex.Response as HttpWebResponse;
					if (webEResp != null)
					{
						string respBody = "";
						using (StreamReader SR = new StreamReader(webEResp.GetResponseStream()))
						{
							respBody = SR.ReadToEnd();
						}
						try
						{
							XmlDocument FResultXML = new XmlDocument();
							FResultXML.LoadXml(respBody);
							errorText = FResultXML.GetElementsByTagName("sf:exceptionMessage")[0].InnerText;
							if (string.IsNullOrEmpty(errorText))
							{
								errorText = "SalesforcePost webexception [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody;
							}
						}
						catch
						{
							errorText = "SalesforcePost webexception [" + webEResp.StatusCode + ":" + webex.Message + "] " + respBody;
						}

					}
					else
					{
						errorText = "SalesforcePost webexception [" + webEResp.StatusCode + ":" + webex.Message + "]";
					}
				}
				else
				{
					errorText = "SalesforcePost webexception: " + webex.Message;
				}
				throw new Exception(errorText);
			}
		}

		#endregion
	}
}
