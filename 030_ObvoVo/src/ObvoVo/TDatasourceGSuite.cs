using BravaLor.Datasource2;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BELMEVIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace ObvoVo
{
	/// <summary>
	/// GSuite datasource
	/// </summary>
	public class TDatasourceGSuite : TDatasourceBase
	{
		private GSuiteDatasourceSettings mSettings;
		private string mAccessToken = "";
		private bool mPeopleConnectionsDone = false;
		private int mPeopleConnectionsQueried = 0;
		private string mPeopleConnectionsNextToken = null;
		private const string mPeopleConnectionsApiUrl = "https://people.googleapis.com/v1/people/me/connections";
		private const string mRefreshTokenRegistryKey = @"SOFTWARE\BravaLor\Datasources\GSuite";



		/// <summary>
		/// Custom implementation to add new datasource rows
		/// </summary>
		/// <param name="aIndex">Current data index (increment each time)</param>
		/// <param name="aRequestSize">Number of desired records (ignore)</param>
		/// <param name="aTotal">Toal number of records (ignore)</param>
		/// <param name="aList">List of imported records</param>
		/// <returns>If more data should be imported</returns>
		protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
		{
			// query GSuite people connections
			var pageSize = 1000;
			if (aRequestSize< pageSize)
			{ 
				pageSize = aRequestSize;
			}
			// A page is always consumed whole, so aList can end up larger than aRequestSize. A
			// connection with three distinct numbers adds three rows.
			while (aList.Count < aRequestSize && !mPeopleConnectionsDone)
			{
				// The People API caps pageSize at 1000. A request of 250 rows asks for pages of
				// 250, so one page usually fills aList.
				var url = mPeopleConnectionsApiUrl + "?personFields=names,emailAddresses,phoneNumbers,addresses,organizations&pageSize=" + pageSize.ToString();
				if (!String.IsNullOrEmpty(mPeopleConnectionsNextToken))
				{
					url = url + "&pageToken=" + mPeopleConnectionsNextToken;
				}

				var httpRequest = (HttpWebRequest)WebRequest.Create(url);
				httpRequest.Headers[HttpRequestHeader.Authorization] = string.Format("Bearer {0}", mAccessToken);
				httpRequest.Accept = "application/json";
				httpRequest.ContentType = "application/json";
				httpRequest.Method = "GET";
				httpRequest.Timeout = 120000;

				try
				{
					using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
					{
						using (var responseStream = new StreamReader(httpResponse.GetResponseStream()))
						{
							String responseData = responseStream.ReadToEnd();
							JObject obj = JObject.Parse(responseData);
							if (obj["connections"] != null)
							{
								JArray connections = (JArray)obj["connections"];
								foreach (JObject connection in connections)
								{
									if (connection["phoneNumbers"] != null)
									{
										JArray phoneNumbers = (JArray)connection["phoneNumbers"];
										String id = "";
										// The HashSet drops repeated numbers within one contact,
										// so the same number listed twice yields one row.
										HashSet<string> phonenumbers = new HashSet<string>();
										foreach (JObject phoneNumber in phoneNumbers)
										{
											if (String.IsNullOrEmpty(id))
											{
												// The link id comes from the first phone entry that
												// has one. A phone entry without metadata makes this
												// indexer throw, and the outer catch marks the
												// import failed.
												id = (string)phoneNumber["metadata"]["source"]["id"];
											}
											// Missing values are stored as empty strings so the
											// set still holds one placeholder. The placeholder is
											// skipped below, so a contact with only empty numbers
											// adds no rows.
											phonenumbers.Add((string)phoneNumber["value"] != null ? ((string)phoneNumber["value"]) : "");
										}

										if (String.IsNullOrEmpty(id))
										{
											// Rows without an id would get a broken contact link.
											// Throwing here ends the whole import through the
											// generic catch.
											throw new Exception("Missing identifier");
										}

										foreach (var phoneNumber in phonenumbers)
										{
											if (!String.IsNullOrEmpty(phoneNumber))
											{
												// Column order must match the field order in
												// CreateDatasourceFields: phone, name, organization,
												// email, address, city, country, url.
												string[] item = {
													phoneNumber, // phone
                                                    GetFirstItemFromObjectArray((JArray)connection["names"], "displayName", ""), // name
                                                    GetFirstItemFromObjectArray((JArray)connection["organizations"], "name", ""),
													GetFirstItemFromObjectArray((JArray)connection["emailAddresses"], "value",""),
													GetFirstItemFromObjectArray((JArray)connection["addresses"], "formattedValue",""),
													"", // city
													"", // country
													"https://contacts.google.com/u/1/contact/" + id // url
												};
												aList.Add(item);
											}
										}
									}
									// This counts every connection seen, including those without
									// phone numbers. It drives progress and aIndex, not the row
									// count.
									mPeopleConnectionsQueried++;
								}
							}
							else
							{
								FireLogEvent(TDatasourceLogLevelEnum.Error, "GSuite AddDatasourceRows response has no data. Response=" + responseData);
								// Any non-empty reply without "connections" stops paging after
								// logging the body.
								mPeopleConnectionsDone = true;
							}
							if (obj["nextPageToken"] != null)
							{
								mPeopleConnectionsNextToken = (string)obj["nextPageToken"];
							}
							else
							{
								// The empty string is set together with Done so that no stale
								// token is appended if this method is called again.
								mPeopleConnectionsNextToken = "";
								mPeopleConnectionsDone = true;
							}
							FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mPeopleConnectionsQueried, aTotal);
						}
					}
				}
				catch (WebException ex)
				{
					if (ex.Status == WebExceptionStatus.ProtocolError)
					{
						// A protocol error is logged (with the response, when there is one) and
						// rethrown, so the run fails.
						var resp = ex.Response as HttpWebResponse; // response could be null
						if (resp != null)
						{
							var exceptionDetails = "";
							using (var exceptionResponseStream = new StreamReader(resp.GetResponseStream()))
							{
								exceptionDetails = ": " + exceptionResponseStream.ReadToEnd();
							}
							FireLogEvent(TDatasourceLogLevelEnum.Error, "GSuite AddDatasourceRows() raised webexception[" + resp.StatusCode + ":" + ex.Message + "]" + exceptionDetails + ".");
							throw;
						}
						else
						{
							FireLogEvent(TDatasourceLogLevelEnum.Error, "GSuite AddDatasourceRows() raised webexception: " + ex.Message);
							throw;
						}
					}
					else
					{
						FireLogEvent(TDatasourceLogLevelEnum.Error, "GSuite AddDatasourceRows() raised webexception: " + ex.Message);
						throw;
					}


				}
				catch (Exception e)
				{
					FireLogEvent(TDatasourceLogLevelEnum.Info, "GSuite error querying PeopleConnections: " + e.Message);
					// Any non-web exception, including the missing identifier and JSON parse
					// errors, ends the import as failed rather than propagating.
					Failed = true;
					return false;
				}

			}
			// aIndex reports connections processed, not rows added.
			aIndex = mPeopleConnectionsQueried;
			return !mPeopleConnectionsDone;
		}

		/// <summary>
		/// Returns the first non-empty value of aIdentifier in aArray. A null array or a non-object
		/// element lands in the empty catch and gives aDefault.
		/// </summary>
		protected string GetFirstItemFromObjectArray(JArray aArray, string aIdentifier, string aDefault)
		{
			try
			{
				foreach (JObject item in aArray)
				{
					if (item[aIdentifier] != null)
					{
						string ret = (string)item[aIdentifier];
						if (!String.IsNullOrEmpty(ret))
						{
							return ret;
						}
					}
				}
			}
			catch
			{

			}
			return aDefault;
		}

		/// <summary>
		/// Fields are registered in the same order as the row columns built in AddDatasourceRows.
		/// </summary>
		protected override void CreateDatasourceFields()
		{
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "Phone",
				FieldLabel = "Phone",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "Name",
				FieldLabel = "Name",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "Organization",
				FieldLabel = "Organization",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "Email",
				FieldLabel = "Email",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "Address",
				FieldLabel = "Address",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "City",
				FieldLabel = "City",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "Country",
				FieldLabel = "Country",
				FieldType = TDatasourceFieldTypeEnum.String,
				Disabled = false
			});
			AddDatasourceField(new TDatasourceField
			{
				Identifier = "PopUpUri",
				FieldLabel = "PopUpUri",
				FieldType = TDatasourceFieldTypeEnum.Uri,
				Disabled = false
			});
		}

		/// <summary>
		/// Queries an access token using the provided refresh token 
		/// </summary>
		/// <param name="aRefreshToken"></param>
		/// <param name="aRetries">Number of retries before giving up</param>
		protected void GetAccessTokenFromRefreshToken(string aRefreshToken, int aRetries = 0)
		{
			if (string.IsNullOrEmpty(aRefreshToken))
			{
				throw new ArgumentNullException("RefreshToken");
			}

			try
			{
				// aquire tokens from GSuite
				var response = CrmPost<TCrmFrontendTokenResponse>("api/gsuite/tokens", new
				{
					DatasourceVersion = mSettings.DatasourceVersion,
					RefreshToken = aRefreshToken
				});
				// A null response leaves mAccessToken empty. InitializeDatasource then throws
				// "Unable to retrieve access token".
				if (response != null)
				{
					mAccessToken = response.AccessToken;
					// The new refresh token is written before any data is fetched, so a later
					// crash does not lose it.
					RegistryWriteRefreshToken(response.RefreshToken);
				}
			}
			catch (TDatasourceBase.DatasourceHttpException ex)
			{
				if (ex.ResponseCode != HttpStatusCode.GatewayTimeout) // GatewayTimeout
				{
					var responseBodyText = ": " + ex.ResponseBody;
					switch (ex.ResponseCode)
					{
						case HttpStatusCode.InternalServerError:
							if (aRetries == 0)
							{
								// try once more
								FireLogEvent(TDatasourceLogLevelEnum.Info, "GSuite GetAccessTokenFromRefreshToken() raised webexception [" + ex.ResponseCode + ":" + ex.ResponseError + "]" + responseBodyText + ". InternalServerError could mean a temporary server- or connectionside issue. Retrying in 1 minute");
								Thread.Sleep(60000);
								// Passing 1 caps the recursion at a single retry.
								GetAccessTokenFromRefreshToken(aRefreshToken, 1);
							}
							else
							{
								FireLogEvent(TDatasourceLogLevelEnum.Info, "GSuite GetAccessTokenFromRefreshToken() raised webexception[ " + ex.ResponseCode + ":" + ex.ResponseError + "]" + responseBodyText + ".");
								throw new Exception("GSuite token request failed: " + (int)ex.ResponseCode + " - " + ex.ResponseBody);
							}
							break;
						default:
							FireLogEvent(TDatasourceLogLevelEnum.Info, "GSuite GetAccessTokenFromRefreshToken() raised webexception[ " + ex.ResponseCode + ":" + ex.ResponseError + "]" + responseBodyText + ".");
							throw new Exception("GSuite token request failed: " + (int)ex.ResponseCode + " - " + ex.ResponseBody);
					}
				}
				else
				{
					FireLogEvent(TDatasourceLogLevelEnum.Info, "GSuite GetAccessTokenFromRefreshToken() raised webexception: " + ex.ResponseError);
					throw new Exception("GSuite token request failed: " + ex.ResponseError);
				}
			}
		}

		protected override int? GetTotal()
		{
			return null;
		}
		/// <summary>
		/// Requires a non-blank RefreshToken. A supplied AccessToken skips the token request
		/// entirely.
		/// </summary>
		protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
		{
			base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);


			mSettings = JsonConvert.DeserializeObject<GSuiteDatasourceSettings>(aJsonDatasourceSettings);
			if (mSettings == null)
			{
				throw new ArgumentException("Invalid GSuite settings.");
			}

			if (string.IsNullOrWhiteSpace(mSettings.RefreshToken))
			{
				throw new ArgumentException("Missing refresh token");
			}

			if(!String.IsNullOrEmpty(mSettings.AccessToken))
			{
				mAccessToken = mSettings.AccessToken;
			}
			else
			{
				// The rotated token stored for this configured token, else the configured token.
				GetAccessTokenFromRefreshToken(RegistryReadRefreshToken());
			}

			if (string.IsNullOrEmpty(mAccessToken))
			{
				throw new Exception("Unable to retrieve access token");
			}
			// ensure the settings object is not logged
			mSettings.AccessToken = "";
		}

		/// <summary>
		/// Precedence: CTI configuration refreshtoken, 
		/// Registry refreshtoken (no token from CRM or specific IF),
		/// Registry refreshtoken (changed token from CRM or specific IF)
		/// </summary>
		/// <returns></returns>
		protected string RegistryReadRefreshToken()
		{
			FireLogEvent(TDatasourceLogLevelEnum.Debug, "Reading refreshtoken");
			try
			{

				// The key is opened writable, which needs rights to HKLM. Without them the
				// exception is logged and the configured token is used.
				RegistryKey key = Registry.LocalMachine.OpenSubKey(mRefreshTokenRegistryKey, true);
				if (key != null)
				{
					var initialRefreshTokenRegistryKey = IntegrationGuid + "_initialrefreshtoken";
					var refreshTokenRegistryKey = IntegrationGuid + "_refreshtoken";
					if (key.GetValueNames().Contains(initialRefreshTokenRegistryKey))
					{
						// verify we haven't got a new refreshtoken from CRM
						string refreshToken = BELMEVIOProtection.UnencryptRegistry(key.GetValue(initialRefreshTokenRegistryKey).ToString(), "");
						// A stored initial token that cannot be decrypted decrypts to "" and
						// counts as changed. The configured token then replaces it, and any
						// rotated token is discarded.
						if (String.IsNullOrEmpty(refreshToken) || refreshToken != mSettings.RefreshToken)
						{
							// configured refreshtoken has changed since we last wrote registry (CRM/IF imports CTI
							// configuration using the default token. So we need to save the new one
							key.SetValue(initialRefreshTokenRegistryKey, BELMEVIOProtection.EncryptRegistry(mSettings.RefreshToken, ""));
							// A rotated token derived from an older configured token must not
							// outlive it.
							key.DeleteValue(refreshTokenRegistryKey, false);

							return mSettings.RefreshToken;
						}
						else
						{
							if (key.GetValueNames().Contains(refreshTokenRegistryKey))
							{

								string temp = key.GetValue(refreshTokenRegistryKey).ToString();
								return BELMEVIOProtection.UnencryptRegistry(temp, "");
							}
							// if there's no newer refresh token for this integration stored on the machine, 
							// we skip the rest and just return the configured value. This will kick off the 
							// normal process of acquiring access tokens and subsequently storing the refreshtoken
							// from GSuite. 
						}
					}
				}

			}
			catch (Exception e)
			{

				FireLogEvent(TDatasourceLogLevelEnum.Error, "Exception when reading refreshtoken: e=" + e.Message);
			}
			// return the refreshtoken configured for this IF (this could happen if the refreshtoken is nonstandard)
			// If this is the case we should be able to write the updated refreshtoken after the initial call to 
			// GetAccessTokenFromRefreshToken.
			return mSettings.RefreshToken;
		}

		/// <summary>
		/// Writes the refreshtoken to the platform registry. This way it can be reused between
		/// integration start, as GSuite by default invalidates the refresh token on access token request
		/// </summary>
		/// <param name="aRefreshToken"></param>
		/// <returns></returns>
		protected string RegistryWriteRefreshToken(string aRefreshToken)
		{
			FireLogEvent(TDatasourceLogLevelEnum.Debug, "Write refreshtoken");
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(mRefreshTokenRegistryKey, true);
				// If the subkey does not exist, nothing is written. This method never creates the
				// key.
				if (key != null)
				{
					var refreshTokenRegistryKey = IntegrationGuid + "_refreshtoken";
					// EncryptRegistry returns "" on failure, so an empty value can be stored.
					key.SetValue(refreshTokenRegistryKey, BELMEVIOProtection.EncryptRegistry(aRefreshToken, ""));
					// The configured token it derives from, so RegistryReadRefreshToken returns it while that is unchanged.
					key.SetValue(IntegrationGuid + "_initialrefreshtoken", BELMEVIOProtection.EncryptRegistry(mSettings.RefreshToken, ""));
				}
			}
			catch (Exception e)
			{

				FireLogEvent(TDatasourceLogLevelEnum.Error, "Exception when writing refreshtoken: e=" + e.Message);
			}
			// return the refreshtoken configured for this IF (this could happen if the refreshtoken is nonstandard)
			// If this is the case we should be able to write the updated refreshtoken after the initial call to 
			// GetAccessTokenFromRefreshToken.
			return mSettings.RefreshToken;
		}
	}
}
