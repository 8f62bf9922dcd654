/*
 * Loads Zendesk users into datasource rows, following the "links.next" page URLs that the API
 * returns. InitializeDatasource parses and validates the settings, and MakeBaseUrls derives the
 * API and popup bases and points both page cursors at the first pages. On each AddDatasourceRows
 * call, when IntegrationGuid is set, any organization pages still pending are read into an
 * id-to-name map first. User pages are then fetched until the requested row count is reached or no
 * next page remains. Every request goes through ZendeskHttpGet, which adds Basic authentication
 * and retries on HTTP 500, on timeouts and on HTTP 429. The cursors, the organization map and the
 * user count are instance state kept across calls, so InitializeDatasource must run before any
 * fetch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELMEVIODatasourceZendesk
{
	public class TZendeskDatasourceSettings
	{
		public string UserName { get; set; }

		public string Password { get; set; }

		public string Url { get; set; }

		public string ApiKey { get; set; }
	}

	public class ZendeskError
	{
		public string error { get; set; } = "";
	}

	public class TDatasourceZendesk : TDatasourceBase
	{
		private string mBaseApiUrl = "";
		/// <summary>
		/// Cursor for organization paging; an empty value means every page has been read, so later
		/// AddDatasourceRows calls skip that loop.
		/// </summary>
		private string mNextOrganizationsUrl = "";
		/// <summary>
		/// Cursor for user paging; once it is empty, the fetch loop stops and AddDatasourceRows
		/// returns false.
		/// </summary>
		private string mNextUsersUrl = "";
		/// <summary>
		/// Base for per-user popup links; the user id and "/assigned_tickets" are appended to it.
		/// </summary>
		private string mBasePopupUrl = "";
		/// <summary>
		/// Counts every user read, including users skipped for having no phone, so it can exceed
		/// the number of rows produced.
		/// </summary>
		private int mUserCount = 0;
		/// <summary>
		/// Maps organization id to name, so each user row can carry its organization name.
		/// </summary>
		private Dictionary<long, string> mOrganizations = new Dictionary<long, string>();
		/// <summary>
		/// Set by InitializeDatasource; ZendeskHttpGet reads credentials from it, so it must be
		/// non-null before any request.
		/// </summary>
		private TZendeskDatasourceSettings mSettings;
		
		/// <summary>
		/// Returns true while more user pages remain. A whole page is added at a time, so aList can
		/// overshoot aRequestSize: with aRequestSize 150 and pages of 100, the first page gives
		/// 100, which is below 150, so a second page follows and the list ends with up to 200 rows.
		/// </summary>
		protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
		{
			// Progress events are throttled to roughly one per 1000 ms using this tick baseline.
			int tickCount = Environment.TickCount;

			// grab all organizations
			if (!string.IsNullOrEmpty(IntegrationGuid))
			{
				try
				{
					// All organizations are loaded before any user, because user rows look up
					// organization names in the map this fills.
					while (!string.IsNullOrEmpty(mNextOrganizationsUrl))
					{
						GetOrganizations();
						int num = Environment.TickCount;
						if (num >= tickCount + 1000)
						{
							tickCount = num;
							FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mOrganizations.Count, aTotal);
						}
					}
					FireLogEvent(TDatasourceLogLevelEnum.Debug, "Zendesk organizations query finished with " + mOrganizations.Count + " items");
				}
				catch (Exception ex)
				{
					var error = "Error querying organizations: " + ex.Message;
					// The cursor still holds the failing page's URL, because GetOrganizations
					// advances it only after a page parses.
					FireLogEvent(TDatasourceLogLevelEnum.Error, error + ", Url=" + mNextOrganizationsUrl);
					// Failed is set before rethrowing; the new exception carries only the message
					// text.
					Failed = true;
					throw new Exception(error);
				}
			}

			// grab all users, but stop when aList gets enough items for aRequestSize
			try
			{
				while (aList.Count < aRequestSize && !string.IsNullOrEmpty(mNextUsersUrl))
				{

					AddDatasourceRowsUsers(aList);

					int num = Environment.TickCount;
					if (num >= tickCount + 1000)
					{
						tickCount = num;
						FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mOrganizations.Count + mUserCount, aTotal);
					}

					// This fires once, on the pass that consumed the last user page.
					if (string.IsNullOrEmpty(mNextUsersUrl))
					{
						FireLogEvent(TDatasourceLogLevelEnum.Debug, "Zendesk users query finished with " + mUserCount + " items");
					}

				}
			}
			catch (Exception ex)
			{
				var error = "Error querying users: " + ex.Message;
				FireLogEvent(TDatasourceLogLevelEnum.Error, error + ", Url=" + mNextUsersUrl);
				Failed = true;
				throw new Exception(error);
			}

			// aIndex reports users seen, not rows added, because of the phone filter.
			aIndex = mUserCount;

			// zendesk indicates next page(s) by giving us a url to query
			return !string.IsNullOrEmpty(mNextUsersUrl);
		}

		protected void AddDatasourceRowsUsers(List<string[]> aList)
		{
			HttpWebResponse webResponse = ZendeskHttpGet(mNextUsersUrl);

			using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
			{
				string responseText = reader.ReadToEnd();

				JObject usersJson = JObject.Parse(responseText);
				JArray usersJsonArray = (JArray)usersJson["users"];

				foreach (JToken jToken in usersJsonArray)
				{
					JObject jObject = (JObject)jToken;

					// Counted before the phone check, so skipped users still advance the count.
					mUserCount++;

					// right now i'm going to assume that 'phone' is mandatory,
					// so skip any user that doesn't have one.
					string phone = (string)jObject["phone"];
					if (string.IsNullOrEmpty(phone))
					{
						continue;
					}

					string id = (string)jObject["id"];
					string name = (string)jObject["name"];
					string organizationName = "";
					try
					{
						// A missing or null organization_id makes the long cast throw, which
						// yields an empty name. An id not present in the map leaves the name null,
						// which the ?? below turns into an empty string.
						mOrganizations.TryGetValue((long)jObject["organization_id"], out organizationName);
					}
					catch
					{
						organizationName = "";
					}

					string email = (string)jObject["email"];
					string popupUri = mBasePopupUrl + id + "/assigned_tickets";
					
					// The column order matches the field order declared in CreateDatasourceFields.
					// The ?? fallbacks keep nulls away from the Trim below.
					List<string> datasourceRow = new List<string>();
					datasourceRow.Add(id ?? "");
					datasourceRow.Add(phone);
					datasourceRow.Add(name ?? "");
					datasourceRow.Add(organizationName ?? "");
					datasourceRow.Add(email ?? "");
					datasourceRow.Add(popupUri ?? "");
					datasourceRow.Add("Phone");
					datasourceRow.Add("User");
					
					aList.Add((from d in datasourceRow select d.Trim()).ToArray());
				}

				// zendesk gives us url to next page of results
				if (usersJson["links"] != null && usersJson["links"]["next"] != null)
				{
					// Storing the next link here is what lets the while loop in AddDatasourceRows
					// continue on the next pass.
					mNextUsersUrl = (string)usersJson["links"]["next"];
				}
				else
				{
					mNextUsersUrl = "";
				}
			}
		}

		//
		// override this method, define here what fields the datasource provides
		//
		protected override void CreateDatasourceFields()
		{
			// Declares eight fields; their order is the column order of the row arrays built in
			// AddDatasourceRowsUsers.
			AddDatasourceField(new TDatasourceField()
			{
				Identifier = "Identifier",
				FieldLabel = "Identifier",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});

			AddDatasourceField(new TDatasourceField()
			{
				Identifier = "PhoneNumber",
				FieldLabel = "PhoneNumber",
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
				FieldType = TDatasourceFieldTypeEnum.Uri,
				Disabled = false
			});

			AddDatasourceField(new TDatasourceField()
			{
				Identifier = "Email",
				FieldLabel = "Email",
				FieldType = TDatasourceFieldTypeEnum.Uri,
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
				Identifier = "PhoneLabel",
				FieldLabel = "PhoneLabel",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});

			AddDatasourceField(new TDatasourceField()
			{
				Identifier = "Type",
				FieldLabel = "Type",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
		}

		/// <summary>
		/// Reads one page of organizations into the map, keeping only entries that have both an id
		/// and a name, then advances or clears the cursor.
		/// </summary>
		protected void GetOrganizations()
		{
			HttpWebResponse webResponse = ZendeskHttpGet(mNextOrganizationsUrl);

			using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
			{
				string responseText = reader.ReadToEnd();

				JObject organizationsJson = JObject.Parse(responseText);
				JArray organizationsJsonArray = (JArray)organizationsJson["organizations"];

				foreach (JToken jToken in organizationsJsonArray)
				{
					JObject jObject = (JObject)jToken;
					if (jObject["id"] != null && jObject["name"] != null)
					{
						// Dictionary.Add throws on a repeated id, and AddDatasourceRows reports
						// that as an organization query error.
						mOrganizations.Add((long)jObject["id"], (string)jObject["name"]);
					}
				}

				// zendesk gives us url to next page of results
				if (organizationsJson["links"] != null && organizationsJson["links"]["next"] != null)
				{
					mNextOrganizationsUrl = (string)organizationsJson["links"]["next"];
				}
				else
				{
					mNextOrganizationsUrl = "";
				}
			}
		}

		//
		// override this method
		// for datasource type specific settings
		//
		protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
		{
			// The base class handles its own settings first; the same JSON is then read again for
			// the Zendesk-specific fields.
			base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

			//
			// unpack the type specific settings into a settings class
			// and validate the settings
			//
			mSettings = JsonConvert.DeserializeObject<TZendeskDatasourceSettings>(aJsonDatasourceSettings);

			if (mSettings == null)
			{
				throw new ArgumentException("Invalid Zendesk settings.");
			}

			if (string.IsNullOrEmpty(mSettings.Url))
			{
				throw new ArgumentNullException("Url");
			}

			if (string.IsNullOrEmpty(mSettings.UserName))
			{
				throw new ArgumentNullException("UserName");
			}

			// Either credential is enough. When both are present, ZendeskHttpGet uses ApiKey.
			if (string.IsNullOrEmpty(mSettings.Password) && string.IsNullOrEmpty(mSettings.ApiKey))
			{
				throw new ArgumentNullException("Password/ApiKey");
			}

			// Building the base URLs also resets both page cursors to their first pages.
			MakeBaseUrls(mSettings.Url);
		}

		protected void MakeBaseUrls(string aSettingsUrl)
		{
			string _url = aSettingsUrl.Trim().ToLowerInvariant();

			_url = _url.StartsWith("https://") || _url.StartsWith("http://") ? _url : ("https://" + _url);

			// add the rest of the zendesk domain - shortcut for customers
			if (!_url.Contains(".zendesk.com"))
			{
				_url = _url.TrimEnd('/') + ".zendesk.com";
			}

			Uri _uri = new Uri(_url);

			string _host = _uri.Host;

			// extract host, this gives the the *.zendesk.com
			mBaseApiUrl = "https://" + _host + "/api/v2";
			mBasePopupUrl = "https://" + _host + "/agent/users/";

			// Requests 100 items per page; the following pages come from the returned next links.
			mNextOrganizationsUrl = mBaseApiUrl + "/organizations?page[size]=100";
			mNextUsersUrl = mBaseApiUrl + "/users?page[size]=100";
		}

		/// <summary>
		/// Returns the open response, which the caller reads. aIsRetry limits retries after a 500
		/// or a timeout to one, while aRateLimitRepeat counts consecutive 429 responses.
		/// </summary>
		protected HttpWebResponse ZendeskHttpGet(string aUrl, bool aIsRetry = false, int aRateLimitRepeat = 0)
		{
			// Calls with counts 0 through 10 go out, so after eleven 429 responses in a row, the
			// twelfth call throws without sending a request.
			if (aRateLimitRepeat > 10)
			{
				throw new Exception("Zendesk url " + aUrl + " returned 429-TooManyRequests over ten times in a row, waiting 30 seconds each time.");
			}

			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(aUrl);
			httpWebRequest.Accept = "application/json";
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "GET";
			// Timeout in milliseconds (60 seconds); exceeding it surfaces as
			// WebExceptionStatus.Timeout below.
			httpWebRequest.Timeout = 60000;

			if (!string.IsNullOrEmpty(mSettings.ApiKey))
			{
				// With an API key the Basic credential is "user/token:key"; otherwise it is
				// "user:password". Both are UTF-8 then Base64 encoded.
				var accessToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}/token:{1}", mSettings.UserName, mSettings.ApiKey)));
				httpWebRequest.Headers.Add("Authorization", "Basic " + accessToken);
			}
			else
			{
				var accessToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", mSettings.UserName, mSettings.Password)));
				httpWebRequest.Headers.Add("Authorization", "Basic " + accessToken);
			}

			try
			{
				var webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

				return webResponse;
			}
			catch (WebException ex)
			{
				// ProtocolError means the server answered with an HTTP error status, so a response
				// body may be available.
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse httpResponse = ex.Response as HttpWebResponse;
					if (httpResponse != null)
					{
						// The body is read on a best-effort basis; a read failure leaves it empty.
						String jsonResult = "";
						try
						{
							using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
							{
								jsonResult = streamReader.ReadToEnd();
							}
						}
						catch { }

						// retry on 500-InternalServerError.
						// this seems to happen sometimes and it is ok to retry once to see if it persists.
						if (!aIsRetry && httpResponse.StatusCode == HttpStatusCode.InternalServerError) 
						{
							// possible transient issue with zendesk
							Thread.Sleep(10000);

							// try again once
							return ZendeskHttpGet(aUrl, true, aRateLimitRepeat);
						}

						// zendesk throttles api queries, there are rate limits.
						// in this case we wait 30 seconds then try the request again.
						// we'll log this.
						if (httpResponse.StatusCode == (HttpStatusCode)429)

						{
							FireLogEvent(TDatasourceLogLevelEnum.Debug, "Zendesk url " + aUrl + " returned 429-TooManyRequests. Waiting 30 seconds.");

							// wait 30 seconds and try again
							Thread.Sleep(30000);
							// aIsRetry is reset to false, so a 500 that follows throttling still
							// gets its single retry, while the 429 count keeps growing.
							return ZendeskHttpGet(aUrl, false, aRateLimitRepeat + 1);
						}

						// zendesk tends to give a json encoded error message in these cases,
						// and we might as well include that in the exception message
						string zendeskMessage = "";
						// The body is parsed as JSON with an "error" property; anything
						// unparseable is ignored.
						if (!string.IsNullOrEmpty(jsonResult))
						{
							try
							{
								ZendeskError _zenDeskError = JsonConvert.DeserializeObject<ZendeskError>(jsonResult);

								if (!string.IsNullOrEmpty(_zenDeskError.error))
								{
									zendeskMessage = "Zendesk returned error message '" + _zenDeskError.error + "'";
								}
							}
							catch { }
						}
						// Zendesk's own error text takes precedence over the generic 401 and 403
						// messages below.
						if (!string.IsNullOrEmpty(zendeskMessage))
						{
							throw new Exception(zendeskMessage);
						}

						if (httpResponse.StatusCode == HttpStatusCode.Unauthorized) 
						{
							throw new Exception("Invalid Zendesk credentials");
						}

						if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
						{
							throw new Exception("Zendesk account does not have sufficient privileges");
						}

						// Fallback that includes the status name and the raw body.
						throw new Exception("Zendesk returned http error [" + httpResponse.StatusCode.ToString() + "] " + jsonResult);
					}
					else
					{
						throw new Exception("Zendesk returned error: " + ex.Message);
					}
				}
				// other rare cases where we can retry once
				else if (!aIsRetry && ex.Status == WebExceptionStatus.Timeout)
				{
					// could be some transient issue with zendesk
					Thread.Sleep(10000);

					// try again once
					return ZendeskHttpGet(aUrl, true, aRateLimitRepeat);
				}
				// other error, no retry
				else
				{
					// Covers every other failure: a second timeout, name resolution, connection
					// errors and similar.
					throw new Exception("Zendesk returned error: " + ex.Message);
				}
			}
		}

		//
		// override this method, for specifically supported Info requests from the server
		// these are defined and documented in `TDatasourceBase.DatasourceGetInfo`
		//
		protected override object DatasourceGetInfo(string aInfo)
		{
			// Handles only "ActiveSettings" and returns null for any other request. Null Password
			// or ApiKey values are reported as empty strings.
			FireLogEvent(TDatasourceLogLevelEnum.Trace, "DatasourceGetInfo (Info=" + aInfo + ")");
			//
			// Return the active connection settings
			//
			if (aInfo == "ActiveSettings")
			{
				Dictionary<string, object> settings = new Dictionary<string, object>();
				settings["ServerBaseUrl"] = mBaseApiUrl;
				settings["Username"] = mSettings.UserName;
				settings["Password"] = mSettings.Password ?? "";
				settings["ApiKey"] = mSettings.ApiKey ?? "";
				return settings;
			}

			return null;
		}
	}
}
