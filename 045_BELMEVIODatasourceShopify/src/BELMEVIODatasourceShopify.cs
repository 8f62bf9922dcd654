/*
 * Reads Shopify customers through the Admin GraphQL endpoint and turns them into rows for the
 * BravaLor datasource base class. InitializeDatasource must run first: it loads and checks the
 * JSON settings, turns the instance domain into a full myshopify.com URL and derives the store
 * name used in order links. AddDatasourceRows then calls AddDatasourceRowsCustomers repeatedly,
 * and each call fetches one page of up to 250 customers. The page cursor, the emitted-row count
 * and the done flag are kept in fields, so each request picks up where the last one stopped.
 * CreateDatasourceFields declares the eleven columns in the same order in which each row is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using BravaLor.Datasource2;
using System.Net.Http;
using System.Net;

namespace BELMEVIODatasourceShopify
{
	/// <summary>
	/// Settings read from the datasource JSON; both values are required by InitializeDatasource.
	/// </summary>
	public class ShopifySettings
	{
		public string InstanceDomain { get; set; }
		public string ApiKey { get; set; }
	}

	/// <summary>
	/// Maps the nested GraphQL response data.customers.edges[].node; queried fields with no
	/// property here, such as province, are not kept.
	/// </summary>
	public class ShopifyGetResponseCustomers
	{
		public ShopifyGetResponseCustomersData data { get; set; }
	}

	public class ShopifyGetResponseCustomersData
	{
		public ShopifyGetResponseCustomersDataCustomers customers { get; set; }
	}

	public class ShopifyGetResponseCustomersDataCustomers
	{
		public List<ShopifyGetResponseCustomersDataCustomersEdge> edges { get; set; }
	}

	public class ShopifyGetResponseCustomersDataCustomersEdge
	{
		/// <summary>
		/// Opaque position of this edge; the last non-empty one becomes the "after" argument for
		/// the next page.
		/// </summary>
		public string cursor { get; set; }
		public ShopifyGetResponseCustomersDataCustomersEdgeNode node { get; set; }
	}

	public class ShopifyGetResponseCustomersDataCustomersEdgeNode
	{
		public ShopifyGetResponseCustomersDataCustomersEdgeNodeLastOrder lastOrder { get; set; }
		public string id { get; set; }
		public string legacyResourceId { get; set; }
		public string displayName { get; set; }
		public string email { get; set; }
		public string phone { get; set; }
		public ShopifyGetResponseCustomersDataCustomersEdgeNodeDefaultAddress defaultAddress { get; set; }
	}

	public class ShopifyGetResponseCustomersDataCustomersEdgeNodeLastOrder
	{
		public string legacyResourceId { get; set; }
		public string name { get; set; }
	}

	public class ShopifyGetResponseCustomersDataCustomersEdgeNodeDefaultAddress
	{
		public string address1 { get; set; }
		public string address2 { get; set; }
		public string city { get; set; }
		public string country { get; set; }
		public string zip { get; set; }
	}

	public class TDatasourceShopify : BravaLor.Datasource2.TDatasourceBase
	{

		// Settings
		private ShopifySettings mSettings;

		private string mDomain = "";
		private string mCompanyName = string.Empty;

		// Status variables
		int mCustomersFound = 0;
		/// <summary>
		/// Set once a page comes back empty or has no edge with a cursor; it ends the loop in
		/// AddDatasourceRows.
		/// </summary>
		bool mCustomersDone = false;

		// Data source specific
		private string mCustomerCursor = string.Empty;

		protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
		{
			try
			{
				// A whole page is appended at a time, so the list can end up longer than
				// aRequestSize. With a request size of 100 and 80 phone-bearing customers on the
				// first page, a second page is fetched and may take the list well past 100.
				while (aList.Count < aRequestSize && !mCustomersDone)
				{
					AddDatasourceRowsCustomers(aList);
					FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mCustomersFound, aTotal);
				}
			}
			catch (DatasourceHttpException ex)
			{
				// Maps 404 and 401 to hints about the domain or the API key; any other HTTP
				// failure is reported with its message.
				if (ex.ResponseCode == System.Net.HttpStatusCode.NotFound)
					LogErrorAndThrow("Error querying customers: Shopify returned 404-NotFound. Please check your instance domain - Server response: " + ex.ResponseBody);
				if (ex.ResponseCode == System.Net.HttpStatusCode.Unauthorized)
					LogErrorAndThrow("Error querying customers: Shopify returned 401-Unauthorized. Please check your API key - Server response: " + ex.ResponseBody);
				else
					LogErrorAndThrow("Error querying customers: " + ex.Message);
			}
			catch (Exception ex)
			{
				LogErrorAndThrow("Error querying customers: " + ex.Message + ". " + ((ex.InnerException != null) ? ex.InnerException.Message : ""));
			}

			// Reports the number of rows emitted so far, not the number of customers scanned; the
			// return value is true while more pages may follow.
			aIndex = mCustomersFound;
			return !mCustomersDone;
		}

		protected void AddDatasourceRowsCustomers(List<string[]> aList, int aRateLimitExceededCount = 0, bool aHasRetried = false)
		{
			// Create the GraphQL request Header
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["X-Shopify-Access-Token"] = mSettings.ApiKey;

			// Set up the body - GraphQL query string
			string graphQLQuery;
			// Once a cursor exists, it is wrapped in backslash-escaped quotes because the query
			// text is itself embedded inside a JSON string in the body.
			if (string.IsNullOrEmpty(mCustomerCursor))
				graphQLQuery = "{ customers(first: 250) { edges { cursor node {lastOrder {legacyResourceId name } id legacyResourceId displayName email phone defaultAddress { address1 address2 city province country zip phone } } } pageInfo { hasNextPage } } }";
			else
				graphQLQuery = "{ customers(first: 250, after: \\\"" + mCustomerCursor + "\\\") { edges { cursor node { lastOrder {legacyResourceId name} id legacyResourceId displayName email phone defaultAddress { address1 address2 city province country zip phone } } } pageInfo { hasNextPage } } }";

			// GraphQL POST request body needs to be wrapped in a JSON object with query
			var body = "{ \"query\": \"" + graphQLQuery + "\" }";

			// Execute the HTTP POST request
			string jsonResult;
			HttpPost(mDomain + "/admin/api/2025-07/graphql.json", body, "application/json", System.Text.Encoding.UTF8, null, "application/json", headers, 30000, out jsonResult);

			var customers = JsonConvert.DeserializeObject<ShopifyGetResponseCustomers>(jsonResult);

			// The response's hasNextPage is not deserialized, so the end is only detected when a
			// page comes back with no edges.
			if (customers?.data?.customers?.edges == null || customers.data.customers.edges.Count == 0)
			{
				mCustomersDone = true;
				return;
			}

			bool hasCustomers = false;
			foreach (ShopifyGetResponseCustomersDataCustomersEdge customer in customers.data.customers.edges)
			{
				// Check for null reference
				if (customer == null || customer.node == null)
					continue;

				// Set if it has a cursor
				if (!string.IsNullOrEmpty(customer.cursor))
				{
					mCustomerCursor = customer.cursor;
					// Without this flag a page whose edges all lack cursors would repeat the same
					// request forever; instead it ends paging.
					hasCustomers = true;
				}

				// Return the data in order if it has a phone number
				if (!string.IsNullOrEmpty(customer.node.phone))
				{
					// Customers without a phone are skipped, but the cursor still moves past them,
					// so they are never fetched again.
					mCustomersFound++;

					string phone = customer.node.phone;
					string id = customer.node.legacyResourceId ?? "";
					string name = customer.node.displayName ?? "";
					string email = customer.node.email ?? "";
					// Handle nullable address fields
					string address = string.Empty;
					string city = string.Empty;
					string country = string.Empty;
					string postalCode = string.Empty;
					if (customer.node.defaultAddress != null)
					{
						// Joins the two address lines and trims the result, so address1 "Main St
						// 1" with a null address2 gives "Main St 1".
						address = ((customer.node.defaultAddress.address1 ?? string.Empty) + " " + (customer.node.defaultAddress.address2 ?? string.Empty)).Trim();
						city = customer.node.defaultAddress.city ?? string.Empty;
						country = customer.node.defaultAddress.country ?? string.Empty;
						postalCode = customer.node.defaultAddress.zip ?? string.Empty;
					}
					string lastOrderId = customer.node.lastOrder?.legacyResourceId ?? string.Empty;
					// Uses the store name derived in InitializeDatasource; a customer with no last
					// order gets a link ending in "/orders/".
					string PopUpUri = "https://admin.shopify.com/store/" + mCompanyName + "/orders/" + lastOrderId;
					string lastOrderName = customer.node.lastOrder?.name ?? string.Empty;

					// Column order must match CreateDatasourceFields. Every value is non-null at
					// this point, so the Trim call cannot fail.
					string[] row = new List<string>{phone, id, name, email, address, city, country, postalCode, PopUpUri, lastOrderId, lastOrderName}.Select(d => d.Trim()).ToArray();

					aList.Add(row);
				}
			}

			if (!hasCustomers)
				mCustomersDone = true;
		}

		protected override void CreateDatasourceFields()
		{
			// The order of these calls defines the column positions that the rows in
			// AddDatasourceRowsCustomers rely on.
			AddDatasourceField(new TDatasourceField { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "ID", FieldLabel = "ID", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "PostalCode", FieldLabel = "PostalCode", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "LastOrderId", FieldLabel = "LastOrderId", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
			AddDatasourceField(new TDatasourceField { Identifier = "LastOrderName", FieldLabel = "LastOrderName", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
		}

		protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
		{
			// Call ancestor
			base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

			// Load settings
			mSettings = JsonConvert.DeserializeObject<ShopifySettings>(aJsonDatasourceSettings);
			// Null only when the settings JSON is null-like; a JSON object with missing keys is
			// caught by the checks below instead.
			if (mSettings == null)
				throw new ArgumentException("Invalid Shopify Datasource settings");

			// Check mandatory settings
			if (string.IsNullOrEmpty(mSettings.ApiKey))
				throw new ArgumentException("Missing setting API key");
			if (string.IsNullOrEmpty(mSettings.InstanceDomain))
				throw new ArgumentException("Missing setting instance domain");

			// Cleanup settings
			mDomain = mSettings.InstanceDomain.TrimEnd('/');

			string potHttpsPrefix = mDomain.StartsWith("https://") || mDomain.StartsWith("http://") ? "" : mDomain.StartsWith("//") ? "https:" : "https://";
			string potDomainPostfix = mDomain.EndsWith(".myshopify.com") ? "" : ".myshopify.com";
			mDomain = potHttpsPrefix + mDomain + potDomainPostfix;

			string companyName = mDomain.Replace("https://", "").Replace("http://", "");
			mCompanyName = companyName.Split('.')[0];
		}

		protected override object DatasourceGetInfo(string aInfo)
		{
			FireLogEvent(TDatasourceLogLevelEnum.Debug, "DatasourceGetInfo (Info=" + aInfo + ")");

			// Only "ActiveSettings" is recognized and any other key returns null; the domain
			// returned is the normalized one, not the raw setting.
			if (aInfo == "ActiveSettings")
			{
				Dictionary<string, object> retValue = new Dictionary<string, object>();

				retValue["InstanceDomain"] = mDomain;
				retValue["ApiKey"] = mSettings.ApiKey;

				return retValue;    // Don't need to serialize to JSON, as the function return object is already serialized to JSON
			}

			return null;
		}

	}
}
