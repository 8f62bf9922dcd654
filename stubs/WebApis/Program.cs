// Stand-in for the web servers that the service (004_BELMEVIO) and its datasource plug-ins call: one program
// on 127.0.0.1 that they reach through the http_proxy/https_proxy variables.
//
// How a call reaches its handler:
//  - "CONNECT host:443" (an https:// call through the proxy) is answered 200 and the tunnel is taken over
//    with TLS, with a certificate for that host name signed by the stand-in CA (stubs/ca.crt, stubs/ca.key;
//    Mono trusts it after `cert-sync --user stubs/ca.crt`);
//  - a plain http:// call through the proxy ("POST http://host/path HTTP/1.1") is served directly;
//  - both end in one ASP.NET Core application, where each product's routes answer its own host names only.
//  Records are put in and read back through control routes on the stand-in's own address:
//  http://127.0.0.1:<port>/_control/<Name>/...  Every answer is computed from those records.
//
// Start: dotnet stubs/WebApis/bin/Debug/WebApis.dll [--port 18080] [--parent <pid>]
//        (--port 0: any free port; --parent: ends when that process has ended, e.g. the test run)
// The first line printed is "Listening on http://127.0.0.1:<port>"; then one line per call and per change.
//
// Adding a product (one file per product): add Handlers/<Product>.cs with a class that implements IStandIn
// (see Handlers/Progress.cs for a short one):
//   Name                 the control prefix, /_control/<Name>/...
//   Hosts                the host names of the URLs the plug-in calls, e.g. "api.leadsquared.com"
//   MapApi(aApi)         the product's routes on those hosts, e.g. aApi.MapGet("/v2/contacts", ...)
//   MapControl(aControl) the routes that put the product's records in and read them back
// The class is found by reflection; nothing else changes. Keep its records in memory, compute every answer
// from them (paging, filters, 401 for a wrong token, errors) and print what happens with TStandIn.Print.
// Shared checks: TSignInService.TenantOfToken(request) gives the tenant of the service's security token
// (bearer of the Integration API, the log service and the token service); TCrmTokenService.IsAccessToken
// tells whether a product's access token was handed out by the token service.

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis
{
    public interface IStandIn
    {
        string Name { get; }
        string[] Hosts { get; }
        void MapApi(IEndpointRouteBuilder aApi);
        void MapControl(IEndpointRouteBuilder aControl);
    }

    public static class TStandIn
    {
        private static readonly object sPrintLock = new object();

        public static void Print(string aName, string aMessage)
        {
            lock (sPrintLock)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, aName, aMessage);
            }
        }

        /// <summary>The JSON object of the request body (property names matched case-insensitively); empty when there is none.</summary>
        public static async Task<JsonObject> ReadJson(HttpRequest aRequest)
        {
            string lText = await new StreamReader(aRequest.Body, Encoding.UTF8).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(lText) ? new JsonObject() : JsonNode.Parse(lText, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
        }

        /// <summary>The token of an "Authorization: Bearer ..." header, or null.</summary>
        public static string Bearer(HttpRequest aRequest)
        {
            string lHeader = aRequest.Headers.Authorization.ToString();
            return lHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? lHeader.Substring(7).Trim() : null;
        }
    }

    public static class Program
    {
        private static X509Certificate2 sCa;
        private static readonly ConcurrentDictionary<string, X509Certificate2> sCertificates = new ConcurrentDictionary<string, X509Certificate2>();
        private static int sApplicationPort;

        public static async Task Main(string[] aArgs)
        {
            int lPort = 18080;
            int lIndex = Array.IndexOf(aArgs, "--port");
            if (lIndex >= 0 && lIndex + 1 < aArgs.Length)
            {
                lPort = int.Parse(aArgs[lIndex + 1]);
            }
            sCa = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "ca.crt"), Path.Combine(AppContext.BaseDirectory, "ca.key"));

            WebApplicationBuilder lBuilder = WebApplication.CreateBuilder();
            lBuilder.Logging.ClearProviders();
            lBuilder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 0));
            lBuilder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            WebApplication lApplication = lBuilder.Build();
            lApplication.Use(async (aContext, aNext) =>
            {
                await aNext(aContext);
                TStandIn.Print("call", string.Format("{0} {1}{2}{3} -> {4}", aContext.Request.Method, aContext.Request.Host, aContext.Request.Path, aContext.Request.QueryString, aContext.Response.StatusCode));
            });
            foreach (Type lType in typeof(Program).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IStandIn).IsAssignableFrom(t)))
            {
                IStandIn lStandIn = (IStandIn)Activator.CreateInstance(lType);
                lStandIn.MapApi(lApplication.MapGroup("").RequireHost(lStandIn.Hosts));
                lStandIn.MapControl(lApplication.MapGroup("/_control/" + lStandIn.Name).RequireHost("127.0.0.1:*", "localhost:*"));
            }
            lApplication.MapFallback((HttpContext aContext) => Results.NotFound("No stand-in answers " + aContext.Request.Host + aContext.Request.Path));
            await lApplication.StartAsync();
            sApplicationPort = new Uri(lApplication.Urls.First()).Port;

            TcpListener lListener = new TcpListener(IPAddress.Loopback, lPort);
            lListener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + ((IPEndPoint)lListener.LocalEndpoint).Port);
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient lClient = await lListener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(lClient));
                }
            });
            int lParent = Array.IndexOf(aArgs, "--parent");
            if (lParent >= 0 && lParent + 1 < aArgs.Length)
            {
                int lParentId = int.Parse(aArgs[lParent + 1]);
                _ = Task.Run(async () =>
                {
                    while (Running(lParentId))
                    {
                        await Task.Delay(1000);
                    }
                    lApplication.Lifetime.StopApplication();
                });
            }
            // Ctrl+C or SIGTERM ends the program
            await lApplication.WaitForShutdownAsync();
        }

        private static bool Running(int aProcessId)
        {
            try
            {
                using (Process lProcess = Process.GetProcessById(aProcessId))
                {
                    return !lProcess.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>One proxy connection: a CONNECT tunnel is decrypted first; then the bytes go to the application and back.</summary>
        private static async Task Serve(TcpClient aClient)
        {
            try
            {
                using (aClient)
                using (TcpClient lApplication = new TcpClient())
                {
                    Stream lClientStream = aClient.GetStream();
                    byte[] lHead = await ReadHead(lClientStream);
                    string lHeadText = Encoding.ASCII.GetString(lHead);
                    if (lHeadText.StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase))
                    {
                        string lHost = lHeadText.Split(' ')[1].Split(':')[0];
                        await lClientStream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        SslStream lTls = new SslStream(lClientStream);
                        await lTls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = Certificate(lHost) });
                        lClientStream = lTls;
                        lHead = Array.Empty<byte>();
                    }
                    else if (lHead.Length == 0)
                    {
                        return;
                    }
                    await lApplication.ConnectAsync(IPAddress.Loopback, sApplicationPort);
                    Stream lApplicationStream = lApplication.GetStream();
                    await lApplicationStream.WriteAsync(lHead);
                    await Task.WhenAny(lClientStream.CopyToAsync(lApplicationStream), lApplicationStream.CopyToAsync(lClientStream));
                }
            }
            catch (Exception lException) when (lException is IOException || lException is SocketException || lException is ObjectDisposedException)
            {
                // the caller went away
            }
            catch (Exception lException)
            {
                TStandIn.Print("proxy", "connection failed: " + lException.Message);
            }
        }

        /// <summary>The request line and headers (up to the empty line), or nothing when the stream ends first.</summary>
        private static async Task<byte[]> ReadHead(Stream aStream)
        {
            MemoryStream lHead = new MemoryStream();
            byte[] lByte = new byte[1];
            while (await aStream.ReadAsync(lByte) == 1)
            {
                lHead.WriteByte(lByte[0]);
                byte[] lBytes = lHead.GetBuffer();
                long lLength = lHead.Length;
                if (lLength >= 4 && lBytes[lLength - 4] == '\r' && lBytes[lLength - 3] == '\n' && lBytes[lLength - 2] == '\r' && lBytes[lLength - 1] == '\n')
                {
                    return lHead.ToArray();
                }
            }
            return Array.Empty<byte>();
        }

        /// <summary>A server certificate for the host name, signed by the stand-in CA.</summary>
        private static X509Certificate2 Certificate(string aHost)
        {
            return sCertificates.GetOrAdd(aHost, aName =>
            {
                RSA lKey = RSA.Create(2048);
                CertificateRequest lRequest = new CertificateRequest("CN=" + aName, lKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                lRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                lRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                lRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                SubjectAlternativeNameBuilder lNames = new SubjectAlternativeNameBuilder();
                lNames.AddDnsName(aName);
                lRequest.CertificateExtensions.Add(lNames.Build());
                byte[] lSerial = RandomNumberGenerator.GetBytes(16);
                lSerial[0] &= 0x7f;
                using (X509Certificate2 lCertificate = lRequest.Create(sCa, sCa.NotBefore, DateTimeOffset.UtcNow.AddYears(1), lSerial))
                {
                    return lCertificate.CopyWithPrivateKey(lKey);
                }
            });
        }
    }
}
