using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// The web API stand-in (stubs/WebApis) for the whole test run: started once on a free port, its CA
    /// trusted for Mono (cert-sync --user), and http_proxy/https_proxy of this process pointed at it, so that
    /// every web call of the service and the plug-ins reaches it. Control calls go to it directly. What it
    /// prints goes to webapis.log beside the tests; it ends when the test process has ended.
    /// </summary>
    public static class WebApisStandIn
    {
        /// <summary>
        /// With the default thread-safe mode, Start runs at most once even if several threads read
        /// Address. An exception from Start is cached, and every later read throws it again.
        /// </summary>
        private static readonly Lazy<string> sAddress = new Lazy<string>(Start);

        public static string Address => sAddress.Value;

        public static JToken Get(string aControlPath)
        {
            return Call("GET", aControlPath, null);
        }

        public static JToken Post(string aControlPath, object aBody = null)
        {
            return Call("POST", aControlPath, aBody);
        }

        /// <summary>Signs a new user of a new tenant in at the sign-in stand-in and returns its security token.</summary>
        public static string SignedInSecurityToken()
        {
            string lUsername = Guid.NewGuid().ToString("N") + "@tenant.test";
            Post("signin/users", new { Username = lUsername, Password = "pw" });
            // No proxy is set on this request, unlike in Call, so it leaves through the proxy
            // variables that the Post above made sure were set.
            string lAnswer = new WebClient { Headers = { [HttpRequestHeader.ContentType] = "application/json" } }
                .UploadString("https://signin.velvovik.com/api/signin", JsonConvert.SerializeObject(new { Username = lUsername, Password = "pw" }));
            return (string)JObject.Parse(lAnswer)["SecurityToken"];
        }

        private static JToken Call(string aMethod, string aControlPath, object aBody)
        {
            HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(Address + "/_control/" + aControlPath);
            lRequest.Method = aMethod;
            // Bypasses http_proxy, which Start points at this same address, so the control path is
            // requested directly.
            lRequest.Proxy = null;
            if (aBody != null)
            {
                byte[] lBody = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(aBody));
                lRequest.ContentType = "application/json";
                using (Stream lStream = lRequest.GetRequestStream())
                {
                    lStream.Write(lBody, 0, lBody.Length);
                }
            }
            // A non-success status makes GetResponse throw a WebException, so a rejected control
            // call fails the test. An empty body fails in JToken.Parse.
            using (WebResponse lResponse = lRequest.GetResponse())
            using (StreamReader lReader = new StreamReader(lResponse.GetResponseStream()))
            {
                return JToken.Parse(lReader.ReadToEnd());
            }
        }

        private static string Start()
        {
            string lRoot = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent folders until one holds BELMEVIO.slnx. TrimEnd drops the trailing
            // separator of BaseDirectory, so that GetDirectoryName yields the parent rather than
            // the same folder.
            while (!File.Exists(Path.Combine(lRoot, "BELMEVIO.slnx")))
            {
                lRoot = Path.GetDirectoryName(lRoot.TrimEnd(Path.DirectorySeparatorChar));
            }
            Run("cert-sync", "--quiet --user \"" + Path.Combine(lRoot, "stubs", "ca.crt") + "\"");

            StreamWriter lLog = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webapis.log"), false) { AutoFlush = true };
            string lAddress = null;
            ManualResetEvent lListening = new ManualResetEvent(false);
            Process lProcess = new Process
            {
                StartInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                    "\"" + Path.Combine(lRoot, "stubs", "WebApis", "bin", "Debug", "WebApis.dll") + "\" --port 0 --parent " + Process.GetCurrentProcess().Id)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            lProcess.OutputDataReceived += (s, e) =>
            {
                lock (lLog)
                {
                    lLog.WriteLine(e.Data);
                }
                // e.Data is null when the output stream closes. Only the first "Listening on "
                // line sets the address.
                if (lAddress == null && e.Data != null && e.Data.StartsWith("Listening on "))
                {
                    lAddress = e.Data.Substring("Listening on ".Length).Trim();
                    lListening.Set();
                }
            };
            lProcess.Start();
            lProcess.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => lProcess.Kill();
            if (!lListening.WaitOne(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("stubs/WebApis did not start");
            }
            Environment.SetEnvironmentVariable("http_proxy", lAddress);
            Environment.SetEnvironmentVariable("https_proxy", lAddress);
            return lAddress;
        }

        private static void Run(string aFileName, string aArguments)
        {
            using (Process lProcess = Process.Start(new ProcessStartInfo(aFileName, aArguments) { UseShellExecute = false }))
            {
                lProcess.WaitForExit();
            }
        }
    }
}
