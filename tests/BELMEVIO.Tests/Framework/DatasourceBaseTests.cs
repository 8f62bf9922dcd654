/*
 * Exercises TDatasourceBase through two small subclasses and a loopback HTTP server.
 * TRowsDatasource logs each hook call so a test can check the order of the run. It can also fail,
 * or cancel itself in the middle of a portion. Its Get and ClientGet wrappers call the base's
 * protected HTTP helpers against TStatusServer. That server answers a scripted list of statuses,
 * so repeat and error handling can be counted request by request. TOAuthDatasource stands in for
 * the token exchange, letting a test check what the base does with the refreshed access token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Text;
using System.Threading;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>The rules of TDatasourceBase that every plug-in rests on.</summary>
    public class DatasourceBaseTests
    {
        /// <summary>
        /// Each hook adds an entry to Calls, so a test can compare the whole run sequence in one
        /// assert.
        /// </summary>
        private class TRowsDatasource : TDatasourceBase
        {
            public List<string[]> Rows = new List<string[]>();
            /// <summary>
            /// Called at the start of every portion with the current index, before any rows are
            /// read; the cancel test uses it to cancel mid-export.
            /// </summary>
            public Action<TRowsDatasource, int> OnPortion;
            public string FailWith;
            public readonly List<string> Calls = new List<string>();
            public int BeforeRepeatCalls;
            public bool RepeatAllowed = true;

            protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
            {
                base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
                Calls.Add("Initialize " + aFullImport);
            }

            protected override void CreateDatasourceFields()
            {
                Calls.Add("CreateFields");
                AddDatasourceField(new TDatasourceField { Identifier = "name", FieldLabel = "Name", FieldType = TDatasourceFieldTypeEnum.Name });
                AddDatasourceField(new TDatasourceField { Identifier = "phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            }

            protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
            {
                // Rows are served by position: up to aRequestSize rows from aIndex, then aIndex
                // moves on by that size, and the result is true while rows remain past the new
                // index.
                Calls.Add("Rows " + aIndex);
                OnPortion?.Invoke(this, aIndex);
                // A failing portion sets FailReason and Failed and returns false, so the base
                // stops reading and reports that reason.
                if (FailWith != null)
                {
                    FailReason = FailWith;
                    Failed = true;
                    return false;
                }
                aList.AddRange(Rows.Skip(aIndex).Take(aRequestSize));
                aIndex += aRequestSize;
                return aIndex < Rows.Count;
            }

            protected override void FinalizeDatasource()
            {
                Calls.Add("Finalize");
            }

            /// <summary>
            /// Counts how often the base asks before repeating a request; the returned flag is the
            /// answer the base acts on.
            /// </summary>
            protected override bool PerformHttpRequestBeforeRepeat(WebExceptionStatus aResponseStatus, HttpStatusCode? aResponseCode, string aResponseBody)
            {
                BeforeRepeatCalls++;
                return RepeatAllowed;
            }

            public bool Get(string aUrl, int[] aIntervals, out HttpStatusCode? aCode, out string aBody)
            {
                // Proxy is cleared so the request goes straight to the loopback server.
                HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(aUrl);
                lRequest.Proxy = null;
                WebExceptionStatus lStatus = WebExceptionStatus.Pending;
                aCode = null;
                aBody = null;
                // 401 is the only status passed as one that may be repeated; the intervals array
                // comes from the test, and the status, code and body are read back through the
                // refs.
                return PerformHttpRequest(lRequest, new[] { HttpStatusCode.Unauthorized }, false, true, aIntervals, ref lStatus, ref aCode, ref aBody);
            }

            public string ClientGet(string aUrl)
            {
                // On a failed answer this throws DatasourceHttpException, as the HttpGet test
                // shows; otherwise the response body is returned.
                HttpGet(aUrl, new HttpClientHandler { UseProxy = false }, "application/json", null, 10, out string lResponse);
                return lResponse;
            }
        }

        /// <summary>
        /// GetTokens records the refresh token it was given and installs IssuedToken as the access
        /// token; an empty IssuedToken acts as a refused exchange.
        /// </summary>
        private class TOAuthDatasource : TDatasourceBaseOAuth
        {
            public string IssuedToken;
            public string AskedWith;
            public string AccessToken => mAccessToken;

            protected override string GetTokens(string aRefreshToken)
            {
                AskedWith = aRefreshToken;
                mAccessToken = IssuedToken;
                return mAccessToken;
            }

            protected override string DatasourceCaption() => "TestCrm";
            protected override void CreateDatasourceFields() { }
            protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList) => false;
        }

        /// <summary>Answers the given statuses in turn on a loopback port, then 200 with the request count.</summary>
        private class TStatusServer : IDisposable
        {
            private readonly HttpListener mListener = new HttpListener();
            public readonly string Url;
            public int Requests;

            /// <summary>
            /// Each constructed server owns its own port and listener, and every request it
            /// answers, including the first, goes through the same counter.
            /// </summary>
            public TStatusServer(params int[] aStatuses)
            {
                // a port the system hands out as free, not a random one that another socket may hold
                TcpListener lFree = new TcpListener(IPAddress.Loopback, 0);
                lFree.Start();
                int lPort = ((IPEndPoint)lFree.LocalEndpoint).Port;
                lFree.Stop();
                Url = "http://127.0.0.1:" + lPort + "/";
                mListener.Prefixes.Add(Url);
                mListener.Start();
                new Thread(() =>
                {
                    while (mListener.IsListening)
                    {
                        HttpListenerContext lContext;
                        // GetContext throws once Dispose closes the listener; the catch ends the
                        // thread instead of letting it fault.
                        try { lContext = mListener.GetContext(); } catch { return; }
                        // Interlocked.Increment returns the 1-based request number, so lIndex is
                        // 0-based: with statuses (401), request 1 gets 401 and request 2 gets 200.
                        int lIndex = Interlocked.Increment(ref Requests) - 1;
                        lContext.Response.StatusCode = lIndex < aStatuses.Length ? aStatuses[lIndex] : 200;
                        // The body carries the 1-based request number, so a test can tell which
                        // request produced an answer: "answer 2" means one repeat happened.
                        byte[] lBody = Encoding.UTF8.GetBytes("answer " + (lIndex + 1));
                        lContext.Response.OutputStream.Write(lBody, 0, lBody.Length);
                        lContext.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                mListener.Close();
            }
        }

        private static TDatasourceSchedulerUpdateTask Task(string aIntegrationGuid, TDatasourceSchedulerAction aAction)
        {
            // Settings are empty JSON; the number settings are country 31 and area 20, serialized
            // the way the base reads them.
            return new TDatasourceSchedulerUpdateTask
            {
                IntegrationGuid = aIntegrationGuid,
                UpdateReference = "update",
                ActionId = aAction,
                DatasourceSettings = "{}",
                DatasourceFields = "",
                NumberSettings = JsonConvert.SerializeObject(new TDatasourceNumberSettings { CountryCode = "31", AreaCode = "20" })
            };
        }

        [Fact]
        public void HooksRunInOrderAndPreviewStopsAtRequestSize()
        {
            TRowsDatasource lDatasource = new TRowsDatasource();
            // Ten rows n0 to n9, with phones padded to three digits, for example "0612345007".
            for (int i = 0; i < 10; i++) lDatasource.Rows.Add(new[] { "n" + i, "0612345" + i.ToString("D3") });

            // Portions of 3 against a request size of 5: the first portion gives 3 rows, the
            // second starts at index 3, and reading stops once 5 rows are gathered.
            TDatasourceGetDataResult lResult = lDatasource.GetData(new TDatasourceDataPreviewRequest { JsonDatasourceSettings = "{}", PortionSize = 3, RequestSize = 5 });

            Assert.Equal(new[] { "Initialize True", "CreateFields", "Rows 0", "Rows 3", "Finalize" }, lDatasource.Calls);
            Assert.Equal(5, lResult.DatasourceRows.Count);
            // The result is cut to exactly 5 rows, so the last one is n4 even though the second
            // portion began at n3.
            Assert.Equal("n4", lResult.DatasourceRows[4][0]);
        }

        [Fact]
        public void FailedRunReportsTheReasonAndPreviewThrowsIt()
        {
            TRowsDatasource lDatasource = new TRowsDatasource { FailWith = "Token refused by TestCrm" };
            List<string> lFailed = new List<string>();
            bool lCompleted = false;
            lDatasource.OnFailed += (s, e) => lFailed.Add(e.Error);
            lDatasource.OnCompleted += (s, e) => lCompleted = true;

            // A failed run raises OnFailed with the FailReason set by the hook and never raises
            // OnCompleted.
            lDatasource.Export(Task(Guid.NewGuid().ToString(), TDatasourceSchedulerAction.FullUpdate), true);

            Assert.Equal(new[] { "Token refused by TestCrm" }, lFailed);
            Assert.False(lCompleted);
            // A preview run with the same failure throws instead, with that reason as the
            // exception message.
            Exception lException = Assert.ThrowsAny<Exception>(() => lDatasource.GetData(new TDatasourceDataPreviewRequest { JsonDatasourceSettings = "{}", PortionSize = 10, RequestSize = 10 }));
            Assert.Equal("Token refused by TestCrm", lException.Message);
        }

        [Fact]
        public void CancelEndsTheExportWithoutCompletingOrKeepingState()
        {
            string lIntegrationGuid = Guid.NewGuid().ToString();
            // The index is 0 on the first portion, so the cancel happens at the start of the
            // second one.
            TRowsDatasource lDatasource = new TRowsDatasource { OnPortion = (d, aIndex) => { if (aIndex > 0) d.Cancel(); } };
            for (int i = 0; i < 10; i++) lDatasource.Rows.Add(new[] { "n" + i, "0612345" + i.ToString("D3") });
            bool lCancelled = false, lCompleted = false, lAdded = false;
            lDatasource.OnCancelled += (s, e) => lCancelled = true;
            lDatasource.OnCompleted += (s, e) => lCompleted = true;
            lDatasource.OnAddData += (s, e) => lAdded = true;

            lDatasource.Export(Task(lIntegrationGuid, TDatasourceSchedulerAction.FullUpdate), true, 4);

            Assert.True(lCancelled);
            Assert.False(lCompleted);
            Assert.False(lAdded);
            // A cancelled export adds no data, leaves no hash file for the integration and clears
            // Updating.
            Assert.False(File.Exists(TDeltaManager.IntegrationHashFilePath(lIntegrationGuid)));
            Assert.False(lDatasource.Updating);
        }

        [Fact]
        public void PerformHttpRequestRepeatsOnARepeatCodeWhenTheHookAgrees()
        {
            using (TStatusServer lServer = new TStatusServer(401))
            {
                TRowsDatasource lDatasource = new TRowsDatasource();
                // 401 then 200: the hook agrees once, the request is sent again, and the second
                // answer is returned as success.
                Assert.True(lDatasource.Get(lServer.Url, new[] { 0 }, out HttpStatusCode? lCode, out string lBody));
                Assert.Equal(HttpStatusCode.OK, lCode);
                Assert.Equal("answer 2", lBody);
                Assert.Equal(1, lDatasource.BeforeRepeatCalls);
            }
            using (TStatusServer lServer = new TStatusServer(401, 401))
            {
                TRowsDatasource lDatasource = new TRowsDatasource { RepeatAllowed = false };
                // The hook refuses, so only the first request is made, and its 401 and body come
                // back with false.
                Assert.False(lDatasource.Get(lServer.Url, new[] { 0, 0 }, out HttpStatusCode? lCode, out string lBody));
                Assert.Equal(HttpStatusCode.Unauthorized, lCode);
                Assert.Equal("answer 1", lBody);
                Assert.Equal(1, lServer.Requests);
            }
            // 404 is not a repeat code, so the hook is never consulted and the call fails at once.
            using (TStatusServer lServer = new TStatusServer(404))
            {
                TRowsDatasource lDatasource = new TRowsDatasource();
                Assert.False(lDatasource.Get(lServer.Url, new[] { 0 }, out HttpStatusCode? lCode, out string lBody));
                Assert.Equal(HttpStatusCode.NotFound, lCode);
                Assert.Equal(0, lDatasource.BeforeRepeatCalls);
            }
        }

        [Fact]
        public void HttpGetThrowsTheStatusAndBodyOfAFailedAnswer()
        {
            using (TStatusServer lServer = new TStatusServer(403))
            {
                TRowsDatasource lDatasource = new TRowsDatasource();
                // The exception carries the 403 and the body of that answer.
                TDatasourceBase.DatasourceHttpException lException = Assert.Throws<TDatasourceBase.DatasourceHttpException>(() => lDatasource.ClientGet(lServer.Url));
                Assert.Equal(HttpStatusCode.Forbidden, lException.ResponseCode);
                Assert.Equal("answer 1", lException.ResponseBody);
                // The next request is answered with 200, so a plain body comes back.
                Assert.Equal("answer 2", lDatasource.ClientGet(lServer.Url));
            }
        }

        [Fact]
        public void OAuthInitializeExchangesTheRefreshTokenAndFailsWithoutAccessToken()
        {
            TOAuthDatasource lDatasource = new TOAuthDatasource { IssuedToken = "access-2" };
            // The exchange is called with the stored refresh token, and its result replaces the
            // access token from the settings.
            lDatasource.GetData(new TDatasourceDataPreviewRequest { JsonDatasourceSettings = "{\"AccessToken\":\"access-1\",\"RefreshToken\":\"refresh-1\"}", PortionSize = 10, RequestSize = 10 });
            Assert.Equal("refresh-1", lDatasource.AskedWith);
            Assert.Equal("access-2", lDatasource.AccessToken);

            TOAuthDatasource lRefused = new TOAuthDatasource { IssuedToken = "" };
            // With no access token after the exchange, the run fails with a message built from the
            // datasource caption.
            Exception lException = Assert.ThrowsAny<Exception>(() => lRefused.GetData(new TDatasourceDataPreviewRequest { JsonDatasourceSettings = "{\"RefreshToken\":\"old\"}", PortionSize = 10, RequestSize = 10 }));
            Assert.Equal("TestCrm: no access token. Sign in to TestCrm again.", lException.Message);
        }
    }
}
