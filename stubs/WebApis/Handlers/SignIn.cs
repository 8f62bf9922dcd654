// Stands in for the sign-in service that 004_BELMEVIO/src/TAuthenticatorVA.cs calls:
//   POST https://signin.velvovik.com/api/signin {Username, Password, SigninMethod, Product}
//   -> 200 {Host, TenantGuid, SecurityToken, SecurityTokenExpirationTime, Username, Email, TemariHost}
//   -> 401 {"Error": "..."} for an unknown user or a wrong password.
// Host is the Integration API base (with a path), TemariHost the log service base. Every sign-in hands out
// a new security token of the user's tenant; the other stand-ins accept it as bearer until it expires.
// Control: POST /_control/signin/users {Username, Password, TenantGuid?, Email?, TokenLifetimeSeconds?}
//          -> {TenantGuid};  GET /_control/signin/attempts -> [{Username, Accepted}]

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TSignInService : IStandIn
    {
        private class TUser
        {
            public string Username;
            public string Password;
            public string TenantGuid;
            public string Email;
            public int TokenLifetimeSeconds;
        }

        private class TToken
        {
            public string TenantGuid;
            public DateTime ExpiresUtc;
        }

        private static readonly ConcurrentDictionary<string, TUser> sUsers = new ConcurrentDictionary<string, TUser>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, TToken> sTokens = new ConcurrentDictionary<string, TToken>();
        private static readonly ConcurrentQueue<object> sAttempts = new ConcurrentQueue<object>();

        public string Name => "signin";
        public string[] Hosts => new[] { "signin.velvovik.com" };

        /// <summary>The tenant whose security token the request carries as bearer; null when it is unknown or expired.</summary>
        public static string TenantOfToken(HttpRequest aRequest)
        {
            string lToken = TStandIn.Bearer(aRequest);
            return lToken != null && sTokens.TryGetValue(lToken, out TToken lEntry) && lEntry.ExpiresUtc > DateTime.UtcNow ? lEntry.TenantGuid : null;
        }

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/api/signin", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                string lUsername = (string)lBody["Username"] ?? "";
                bool lAccepted = sUsers.TryGetValue(lUsername, out TUser lUser) && lUser.Password == (string)lBody["Password"];
                sAttempts.Enqueue(new { Username = lUsername, Accepted = lAccepted });
                if (!lAccepted)
                {
                    TStandIn.Print(Name, "sign-in of " + lUsername + " refused");
                    return Results.Json(new { Error = "Unknown user or wrong password" }, statusCode: 401);
                }
                string lToken = Guid.NewGuid().ToString("N");
                DateTime lExpires = DateTime.UtcNow.AddSeconds(lUser.TokenLifetimeSeconds);
                sTokens[lToken] = new TToken { TenantGuid = lUser.TenantGuid, ExpiresUtc = lExpires };
                TStandIn.Print(Name, string.Format("{0} signed in ({1}, {2}), tenant {3}", lUser.Username, (string)lBody["SigninMethod"], (string)lBody["Product"], lUser.TenantGuid));
                return Results.Json(new
                {
                    Host = TIntegrationApi.cBaseUrl,
                    TenantGuid = lUser.TenantGuid,
                    SecurityToken = lToken,
                    SecurityTokenExpirationTime = lExpires,
                    Username = lUser.Username,
                    Email = lUser.Email,
                    TemariHost = TTemariLogService.cBaseUrl
                });
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/users", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TUser lUser = new TUser
                {
                    Username = (string)lBody["Username"],
                    Password = (string)lBody["Password"],
                    TenantGuid = (string)lBody["TenantGuid"] ?? Guid.NewGuid().ToString(),
                    Email = (string)lBody["Email"] ?? "",
                    TokenLifetimeSeconds = lBody["TokenLifetimeSeconds"]?.GetValue<int>() ?? 3600
                };
                sUsers[lUser.Username] = lUser;
                TStandIn.Print(Name, "user " + lUser.Username + " put in, tenant " + lUser.TenantGuid);
                return Results.Json(new { lUser.TenantGuid });
            });
            aControl.MapGet("/attempts", () => Results.Json(sAttempts.ToArray()));
        }
    }
}
