using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BravaLor.Datasource2;

namespace LanteNo
{
	public class SageEntity
	{
		public string Id = "";
		public string Name = "";
		
		public SageEntity() {}
	}
	
	public class SageContactRecord
	{
		public string PhoneId = "";
		public string PhoneNumber = null;
		public string EntityId = "";
		public string EntityName = null;

		public SageContactRecord() { }
	}

	public class TSageCRMDatasourceSettings
	{
		public string UserName { get; set; }
		public string PassWord { get; set; }
		public string Url { get; set; }
		
		public TSageCRMDatasourceSettings() {}
	}

	/// <summary>
	/// Reads companies and persons with their linked phones from the CRM web service. It works in
	/// two modes: a one-shot snapshot when IntegrationGuid is empty, and paging otherwise.
	/// </summary>
	public class TDatasourceSageCRM : TDatasourceBase
	{
		private TSageCRMDatasourceSettings mSettings;
		private WebReferenceSageCRM.WebService mSageWebService = new WebReferenceSageCRM.WebService();
		private Dictionary<string, string> mSageCompanies = null;
		private Dictionary<string, string> mSagePersons = null;
		private Dictionary<string, string> mSagePhones = null;
		private WebReferenceSageCRM.queryrecordresult mSagePhoneLinkCompanyResults = null;
		private WebReferenceSageCRM.queryrecordresult mSagePhoneLinkPersonResults = null;
		private bool mCompaniesDone = false;
		private bool mPersonsDone = false;
		private int mRecordsRetrieved = 0;
		private const string cCompanyAct = "200";
		private const string cPersonAct = "220";

		protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
		{
			// For "Add All" or "Add New" operations, we cannot do pagination effectively
			// We need to get a snapshot in time of all available records at the moment we run the bdk.
			// We do this by querying all records on the first pass, and then returning them as
			// The following passes
			
			if (string.IsNullOrEmpty(IntegrationGuid)) {
				// Depending on the CRM, it would be a lot of work to query in order so that we can
				// return the contacts in one go according to an order.
				// Therefore we return both companies first and then persons afterwards
				try {
					AddDatasourceRowsCompanies_GetFirstBatch(aList);
					// Persons are fetched only if the company batch left room. Both are read in
					// full in one call, because this path returns false and is not called again.
					if (aList.Count < aRequestSize) {
						AddDatasourceRowsPersons_GetFirstBatch(aList);
					}
				} catch (Exception e) {
					// Failed to query customers. Database connection lost?
					FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Companies/Persons: " + e.Message);
					Failed = true;
					return false;
				}
				
				// Notify BDK to not ask for anything more
				aIndex = aList.Count;
				return false;
			}
			
			// Ok, this is a normal request, we can do paging
			if (mSagePhones == null) {
				QueryPhones();
			}
			if (mSageCompanies == null) {
				QueryCompanies();
			}
			if (mSagePersons == null) {
				QueryPersons();
			}
			try {
				// Companies are drained first, one service page per pass, until the request is
				// filled. Persons start only once companies are done, so rows always come
				// companies first, then persons.
				while (aList.Count < aRequestSize && !mCompaniesDone) {
					if (mSagePhoneLinkCompanyResults == null) {
						mSagePhoneLinkCompanyResults = mSageWebService.queryrecord("PLink_RecordID,PLink_PhoneId", "(PLink_EntityID = 5) and (PLink_Deleted IS NULL) and (PLink_Type != 'Fax')", "PhoneLink", "");
					}
					AddDatasourceRowsCompanies(aList);
					if (!string.IsNullOrEmpty(IntegrationGuid)) {
						FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRecordsRetrieved, aTotal);
					}
				}
			} catch (Exception e) {
				// Failed to query customers. Database connection lost?
				FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Companies: " + e.Message);
				Failed = true;
				return false;
			}

			try {
				// Persons take at most one service page per call, so a single call can return more
				// rows than aRequestSize.
				if (aList.Count < aRequestSize && !mPersonsDone) {
					if (mSagePhoneLinkPersonResults == null) {
						mSagePhoneLinkPersonResults = mSageWebService.queryrecord("PLink_RecordID,PLink_PhoneId", "(PLink_EntityID = 13) and (PLink_Deleted IS NULL) and (PLink_Type != 'Fax')", "PhoneLink", "");
					}
					AddDatasourceRowsPersons(aList);
					if (!string.IsNullOrEmpty(IntegrationGuid)) {
						FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRecordsRetrieved, aTotal);
					}
				}
			} catch (Exception e) {
				// Failed to query customers. Database connection lost?
				FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Persons: " + e.Message);
				Failed = true;
				return false;
			}

			// Update the index
			aIndex = mRecordsRetrieved;
			
			// Notify BDK about how many rows we owe to it
			return (!mCompaniesDone || !mPersonsDone);
		}

		protected void AddDatasourceRowsCompanies(List<string[]> aList)
		{
			// Each link row counts toward mRecordsRetrieved, whether or not it makes a row. A row
			// is added only when both its company and its phone were loaded into the dictionaries.
			foreach (WebReferenceSageCRM.crmrecord lResultRecord in mSagePhoneLinkCompanyResults.records) {
				// Read phone and company Ids from row
				mRecordsRetrieved++;
				string lCompanyId = lResultRecord.records[0].value ?? "";
				string lPhoneId = lResultRecord.records[1].value ?? "";
				// Check that company Id and phone Id are not empty:
				if (!string.IsNullOrEmpty(lCompanyId) && !string.IsNullOrEmpty(lPhoneId)) {
					// Get phone number and name from dictionaries
					string lPhoneNumber, lCompanyName;
					if (mSageCompanies.TryGetValue(lCompanyId, out lCompanyName) && mSagePhones.TryGetValue(lPhoneId, out lPhoneNumber)) {
						// Add row to BDK
						aList.Add(ContactRecord(lPhoneId, lPhoneNumber, lCompanyId, lCompanyName, cCompanyAct));
					}
				}
			}
			// Done processing
			if (mSagePhoneLinkCompanyResults.more) {
				mSagePhoneLinkCompanyResults = mSageWebService.nextqueryrecord();
			} else {
				mSagePhoneLinkCompanyResults = null;
				mCompaniesDone = true;
			}
		}

		/// <summary>
		/// Snapshot path: it reads all company phone links, then the names and numbers for just
		/// those ids, and adds the finished rows.
		/// </summary>
		protected void AddDatasourceRowsCompanies_GetFirstBatch(List<string[]> aList)
		{
			// Retrieve and memorize all contact records
			List<SageContactRecord> lSageContacts = new List<SageContactRecord>();
			
			// This is used for building the filters we need later on
			string lCompanyFilter = "";
			string lPhoneFilter = "";

			// Query phone links
			WebReferenceSageCRM.queryrecordresult lLinkQueryResults = mSageWebService.queryrecord("PLink_RecordID,PLink_PhoneId,PLink_LinkId", "(PLink_EntityID = 5) and (PLink_Deleted IS NULL) and (PLink_Type != 'Fax')", "PhoneLink", "");
			foreach (var lLinkQueryResultRow in AllRecords(lLinkQueryResults)) {
				// Get Company ID and Phone ID from row
				string lCompanyId = lLinkQueryResultRow.records[0].value ?? "";
				string lPhoneId = lLinkQueryResultRow.records[1].value ?? "";
				if (!string.IsNullOrEmpty(lCompanyId) && !string.IsNullOrEmpty(lPhoneId)) {
					// Add the contact to the list, we also want to add the contact ID (company id or person id)
					lSageContacts.Add(new SageContactRecord() {
						EntityId = lCompanyId,
						PhoneId = lPhoneId
					});
					// Add to filters
					lCompanyFilter = (string.IsNullOrEmpty(lCompanyFilter) ? "" : lCompanyFilter + " OR ");
					// Single quotes are doubled so an id cannot end the quoted literal early. The
					// ids are ORed into a single filter, so one query returns every linked
					// company.
					lCompanyFilter = lCompanyFilter + "(comp_companyid='" + lCompanyId.Replace("'", "''") + "')";
					lPhoneFilter = (string.IsNullOrEmpty(lPhoneFilter) ? "" : lPhoneFilter + " OR ");
					lPhoneFilter = lPhoneFilter + "(phon_phoneid='" + lPhoneId.Replace("'", "''") + "')";
				}
			}

			// Query ALL our collected company Id's to get their names
			WebReferenceSageCRM.queryrecordresult lCompanyResults = mSageWebService.queryrecord("comp_companyid, comp_name", lCompanyFilter, "company", "");
			foreach (var lCompanyRow in AllRecords(lCompanyResults)) {
				string companyId = lCompanyRow.records[0].value ?? "";
				string cname = lCompanyRow.records[1].value ?? "";
				// Add entity name to our list of contacts
				foreach (SageContactRecord sContact in lSageContacts) {
					if (sContact.EntityId == companyId) {
						sContact.EntityName = cname;
					}
				}
			}

			// Query ALL our collected phone Id's to get their numbers
			WebReferenceSageCRM.queryrecordresult lPhoneResults = mSageWebService.queryrecord("Phon_PhoneId, Phon_Number, Phon_AreaCode, Phon_CountryCode", lPhoneFilter, "Phone", "");
			foreach (var lPhoneRow in AllRecords(lPhoneResults)) {
				// Read the number and add it to all the contacts
				string phonId = lPhoneRow.records[0].value ?? "";
				// The parts are joined as country code, area code, then number, with no
				// separators. A null part adds nothing, so "44", "20" and "5550100" give
				// "44205550100", and a missing area code gives "445550100".
				string phonNumber = lPhoneRow.records[3].value + lPhoneRow.records[2].value + lPhoneRow.records[1].value;
				// Add phone number to our list of contacts
				foreach (SageContactRecord sContact in lSageContacts) {
					if (sContact.PhoneId == phonId) {
						sContact.PhoneNumber = phonNumber;
					}
				}
			}

			// Now that we have all the info for ALL contacts, add them to BDK
			foreach (SageContactRecord sContact in lSageContacts) {
				// Check that there is a proper number for this row
				if (!string.IsNullOrEmpty(sContact.PhoneNumber)) {
					// Add the record
					aList.Add(ContactRecord(sContact.PhoneId, sContact.PhoneNumber, sContact.EntityId, sContact.EntityName, cCompanyAct));
				}
			}
		}

		protected void AddDatasourceRowsPersons(List<string[]> aList)
		{
			foreach (WebReferenceSageCRM.crmrecord lResultRecord in mSagePhoneLinkPersonResults.records) {
				mRecordsRetrieved++;
				// Read phone and person Ids from row
				string lPersonId = lResultRecord.records[0].value ?? "";
				string lPhoneId = lResultRecord.records[1].value ?? "";
				// Check that person Id and phone Id are not empty:
				if (!string.IsNullOrEmpty(lPersonId) && !string.IsNullOrEmpty(lPhoneId)) {
					// Get phone number and name from dictionaries
					string lPhoneNumber, lPersonName;
					if (mSagePersons.TryGetValue(lPersonId, out lPersonName) && mSagePhones.TryGetValue(lPhoneId, out lPhoneNumber)) {
						// Add row to BDK
						aList.Add(ContactRecord(lPhoneId, lPhoneNumber, lPersonId, lPersonName, cPersonAct));
					}
				}
			}
			// Done processing
			if (mSagePhoneLinkPersonResults.more) {
				mSagePhoneLinkPersonResults = mSageWebService.nextqueryrecord();
			} else {
				mSagePhoneLinkPersonResults = null;
				mPersonsDone = true;
			}
		}

		/// <summary>
		/// Snapshot path for persons, which mirrors the company version.
		/// </summary>
		protected void AddDatasourceRowsPersons_GetFirstBatch(List<string[]> aList)
		{
			// Retrieve and memorize all contact records
			List<SageContactRecord> lSageContacts = new List<SageContactRecord>();
			
			// This is used for building the filters we need later on
			string lPersonFilter = "";
			string lPhoneFilter = "";

			// Query phone links
			WebReferenceSageCRM.queryrecordresult lLinkQueryResults = mSageWebService.queryrecord("PLink_RecordID,PLink_PhoneId,PLink_LinkId", "(PLink_EntityID = 13) and (PLink_Deleted IS NULL) and (PLink_Type != 'Fax')", "PhoneLink", "");
			foreach (var lLinkQueryResultRow in AllRecords(lLinkQueryResults)) {
				// Get Person ID and Phone ID from row
				string lPersonId = lLinkQueryResultRow.records[0].value ?? "";
				string lPhoneId = lLinkQueryResultRow.records[1].value ?? "";
				if (!string.IsNullOrEmpty(lPersonId) && !string.IsNullOrEmpty(lPhoneId)) {
					// Add the contact to the list, we also want to add the contact ID (company id or person id)
					lSageContacts.Add(new SageContactRecord() {
						EntityId = lPersonId,
						PhoneId = lPhoneId
					});
					// Add to filters
					lPersonFilter = (string.IsNullOrEmpty(lPersonFilter) ? "" : lPersonFilter + " OR ");
					lPersonFilter = lPersonFilter + "(pers_personid='" + lPersonId.Replace("'", "''") + "')";
					lPhoneFilter = (string.IsNullOrEmpty(lPhoneFilter) ? "" : lPhoneFilter + " OR ");
					lPhoneFilter = lPhoneFilter + "(phon_phoneid='" + lPhoneId.Replace("'", "''") + "')";
				}
			}

			// Query ALL our collected person Id's to get their names
			WebReferenceSageCRM.queryrecordresult lPersonResults = mSageWebService.queryrecord("pers_personid, pers_firstname, pers_lastname", lPersonFilter, "person", "");
			foreach (var lPersonRow in AllRecords(lPersonResults)) {
				string personId = lPersonRow.records[0].value ?? "";
				string fName = lPersonRow.records[1].value ?? "";
				string lName = lPersonRow.records[2].value ?? "";
				// Add entity name to our list of contacts
				foreach (SageContactRecord sContact in lSageContacts) {
					if (sContact.EntityId == personId) {
						// If either part is empty, the name is the other part alone, and it is ""
						// when both are empty. "Ann" with no last name gives "Ann", and "Ann" plus
						// "Lee" gives "Ann Lee".
						sContact.EntityName = string.IsNullOrEmpty(fName) ?
							                      (string.IsNullOrEmpty(lPersonRow.records[2].value) ? "" : lName) :
							                      (string.IsNullOrEmpty(lPersonRow.records[2].value) ? fName : fName + " " + lName);
					}
				}
			}

			// Query ALL our collected phone Id's to get their numbers
			WebReferenceSageCRM.queryrecordresult lPhoneResults = mSageWebService.queryrecord("Phon_PhoneId, Phon_Number, Phon_AreaCode, Phon_CountryCode", lPhoneFilter, "Phone", "");
			foreach (var lPhoneRow in AllRecords(lPhoneResults)) {
				// Read the number and add it to all the contacts
				string phonId = lPhoneRow.records[0].value ?? "";
				string phonNumber = lPhoneRow.records[3].value + lPhoneRow.records[2].value + lPhoneRow.records[1].value;
				// Add phone number to our list of contacts
				foreach (SageContactRecord sContact in lSageContacts) {
					if (sContact.PhoneId == phonId) {
						sContact.PhoneNumber = phonNumber;
					}
				}
			}

			// Now that we have all the info for ALL contacts, add them to BDK
			foreach (SageContactRecord sContact in lSageContacts) {
				// Check that there is a proper number and contact for this row
				if (!string.IsNullOrEmpty(sContact.PhoneNumber) && sContact.EntityName != null) {
					// Add the record
					aList.Add(ContactRecord(sContact.PhoneId, sContact.PhoneNumber, sContact.EntityId, sContact.EntityName, cPersonAct));
				}
			}
		}


		/// <summary>
		/// The records of a query and of its following pages (nextqueryrecord while more), read as
		/// they are enumerated. Each must be read to its end before the session's next query.
		/// </summary>
		protected IEnumerable<WebReferenceSageCRM.crmrecord> AllRecords(WebReferenceSageCRM.queryrecordresult aResults)
		{
			while (aResults != null) {
				foreach (var lRecord in aResults.records) {
					yield return lRecord;
				}
				aResults = aResults.more ? mSageWebService.nextqueryrecord() : null;
			}
		}

		protected void QueryCompanies()
		{
			// Query company Ids and names
			mSageCompanies = new Dictionary<string, string>();
			WebReferenceSageCRM.queryrecordresult lCompanyResults = mSageWebService.queryrecord("comp_companyid, comp_name", "", "company", "");
			while (lCompanyResults != null) {
				foreach (var lResultRecord in lCompanyResults.records) {
					mRecordsRetrieved++;
					// Read in the Id and Name from the records
					if (!string.IsNullOrEmpty(lResultRecord.records[0].value)) {
						// Dictionary.Add throws on a duplicate id. Companies with an empty id are
						// skipped, and a null name is stored as "".
						mSageCompanies.Add(lResultRecord.records[0].value, lResultRecord.records[1].value ?? "");
					}
				}
				// We might have many records:
				FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRecordsRetrieved);
				if (lCompanyResults.more) {
					lCompanyResults = mSageWebService.nextqueryrecord();
				} else {
					lCompanyResults = null;
				}
			}
		}
		
		protected void QueryPersons()
		{
			// Query person Ids and names
			mSagePersons = new Dictionary<string, string>();
			WebReferenceSageCRM.queryrecordresult lPersonResults = mSageWebService.queryrecord("pers_personid, pers_firstname, pers_lastname", "", "person", "");
			while (lPersonResults != null) {
				foreach (var lResultRecord in lPersonResults.records) {
					mRecordsRetrieved++;
					// Read in the Id and Name from the records
					if (!string.IsNullOrEmpty(lResultRecord.records[0].value)) {
						// This builds the same name as the snapshot path: first and last name
						// joined by one space, a missing part dropped, and "" when both are
						// missing.
						string lPersonName = (string.IsNullOrEmpty(lResultRecord.records[1].value) ?
							                      (string.IsNullOrEmpty(lResultRecord.records[2].value) ? "" :
							                       	lResultRecord.records[2].value) : // If firstname is null:
							                      (string.IsNullOrEmpty(lResultRecord.records[2].value) ? lResultRecord.records[1].value :
							                       	lResultRecord.records[1].value + " " + lResultRecord.records[2].value)); // If lastname is null
						mSagePersons.Add(lResultRecord.records[0].value, lPersonName);
					}
				}
				// We might have many records:
				FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRecordsRetrieved);
				if (lPersonResults.more) {
					lPersonResults = mSageWebService.nextqueryrecord();
				} else {
					lPersonResults = null;
				}
			}
		}

		/// <summary>
		/// Loads every phone into an id-to-number map, following the service paging until more is
		/// false.
		/// </summary>
		protected void QueryPhones()
		{
			// Query phone Ids and numbers
			mSagePhones = new Dictionary<string, string>();
			WebReferenceSageCRM.queryrecordresult lPhoneResults = mSageWebService.queryrecord("phon_phoneid, phon_number, phon_areacode, phon_countrycode", "", "phone", "");
			while (lPhoneResults != null) {
				foreach (var lResultRecord in lPhoneResults.records) {
					mRecordsRetrieved++;
					// Read in the Id and Number from the records
					if (!string.IsNullOrEmpty(lResultRecord.records[0].value)) {
						// This builds the number the same way as the snapshot path, country code +
						// area code + number. Keep the two in step so that paged and snapshot rows
						// carry the same number text.
						string lPhoneNumber = lResultRecord.records[3].value + lResultRecord.records[2].value + lResultRecord.records[1].value;
						mSagePhones.Add(lResultRecord.records[0].value, lPhoneNumber);
					}
				}
				// We might have many records:
				FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRecordsRetrieved);
				if (lPhoneResults.more) {
					lPhoneResults = mSageWebService.nextqueryrecord();
				} else {
					lPhoneResults = null;
				}
			}
		}

		protected string[] ContactRecord(string aPhoneId, string aPhoneNumber, string aEntityId, string aEntityName, string aAct)
		{
			// The column order must match CreateDatasourceFields: phone id, number, contact id,
			// display name, type code. Nulls become "".
			string[] lResult = new string[5];
			lResult[0] = aPhoneId ?? "";
			lResult[1] = aPhoneNumber ?? "";
			lResult[2] = aEntityId ?? "";
			lResult[3] = aEntityName ?? "";
			lResult[4] = aAct ?? "";
			return lResult;
		}

		protected override void CreateDatasourceFields()
		{
			AddDatasourceField(new TDatasourceField() { Identifier = "Identifier Phone", FieldLabel = "Identifier Phone", FieldType = TDatasourceFieldTypeEnum.Int });
			AddDatasourceField(new TDatasourceField() { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
			AddDatasourceField(new TDatasourceField() { Identifier = "Identifier Company or Person", FieldLabel = "Identifier Company or Person", FieldType = TDatasourceFieldTypeEnum.Int });
			AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String });
			// Act holds the contact type code: cCompanyAct for companies and cPersonAct for
			// persons.
			AddDatasourceField(new TDatasourceField() { Identifier = "Act", FieldLabel = "Act", FieldType = TDatasourceFieldTypeEnum.Int });
		}

		protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
		{
			base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

			mSettings = JsonConvert.DeserializeObject<TSageCRMDatasourceSettings>(aJsonDatasourceSettings);
			if (mSettings == null) {
				throw new Exception("Missing settings object");
			}
			if (string.IsNullOrEmpty(mSettings.UserName)) {
				throw new ArgumentException("UserName");
			}
			if (string.IsNullOrEmpty(mSettings.PassWord)) {
				throw new ArgumentException("PassWord");
			}
			if (string.IsNullOrEmpty(mSettings.Url)) {
				throw new ArgumentException("Url");
			}
			// An address without a scheme gets https. Any address that begins with "http" already
			// has a scheme, and this includes "https".
			if (!mSettings.Url.StartsWith("http") && !mSettings.Url.StartsWith("https")) {
				mSettings.Url = "https://" + mSettings.Url;
			}
			
			// Connect to CRM
			try {
				mSageWebService = new WebReferenceSageCRM.WebService();
				mSageWebService.Url = mSettings.Url;
				WebReferenceSageCRM.logonresult lLogonResult = mSageWebService.logon(mSettings.UserName, mSettings.PassWord);
				// Every later call sends this session id in the SOAP header. Without it the
				// queries below would run without the logon session.
				mSageWebService.SessionHeaderValue = new WebReferenceSageCRM.SessionHeader() { sessionId = lLogonResult.sessionid };
			} catch (Exception e) {
				// Failed to connect because username or password was wrong probably,or failed to connect
				FireLogEvent(TDatasourceLogLevelEnum.Error, "Error while trying to log in: " + e.Message);
				// MUST throw an exception instead of just setting Failed = true, so that the BDK knows to stop trying to get more rows.
				throw new Exception("Error while trying to log in: " + e.Message);
			}
		}

		protected override void FinalizeDatasource()
		{
			base.FinalizeDatasource();
			if (mSageWebService != null) {
				mSageWebService.Dispose();
			}
		}
	}
}
