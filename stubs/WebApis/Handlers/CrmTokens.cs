// Stands in for the token service that the plug-in base's CrmPost/CrmGet reach (BravaLor.Datasource2,
// TDatasourceBase.Http.cs), bearer = the service's security token (401 otherwise):
//   POST https://crm.velvovik.com/api/<product>/tokens  JSON body as the plug-in builds it, e.g.
//        {refresh_token}, {RefreshToken, Region}, {domain, code}: a body holding (as any of its values) a
//        refresh token put in for the product is answered {AccessToken (new), RefreshToken, AccessTokenExpiresIn,
//        and the extra fields put in with it}; so is a body without values when a grant was put in for the tenant
//        of the bearer (the product's sign-in is kept by the service, e.g. Infolinq); any other body 401.
//        A grant put in with AccessTokenClaims {...} hands out its access tokens shaped as a JWT (base64url
//        header.payload., unsigned) whose payload holds those claims and a jti, as products with JWT access
//        tokens do (e.g. Outreach: its plug-in reads the subdomain from the bento claim).
//        A grant put in with Rotates (any value) rotates its refresh token as Google's and Bullhorn's OAuth servers
//        do: each answer holds a new RefreshToken, and the refresh token used is refused from then on.
//   GET  https://crm.velvovik.com/api/<product>/apikey  -> the object put in for the product, 404 without one.
// Control: POST /_control/crm/{product}/tokens {RefreshToken | Tenant, AccessTokenExpiresIn?, AccessTokenClaims?, Rotates?, ...extra answer fields}
//          POST /_control/crm/{product}/apikey {...}
// A product's handler checks its bearer with TCrmTokenService.IsAccessToken(product, token).

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TCrmTokenService : IStandIn
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>> sRefreshTokens = new ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, string> sAccessTokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, JsonObject> sApiKeys = new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);

        public string Name => "crm";
        public string[] Hosts => new[] { "crm.velvovik.com" };

        /// <summary>True when the token service handed out aAccessToken for aProduct.</summary>
        public static bool IsAccessToken(string aProduct, string aAccessToken)
        {
            return aAccessToken != null && sAccessTokens.TryGetValue(aAccessToken, out string lProduct) && string.Equals(lProduct, aProduct, StringComparison.OrdinalIgnoreCase);
        }

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/api/{aProduct}/tokens", async (string aProduct, HttpRequest aRequest) =>
            {
                if (TSignInService.TenantOfToken(aRequest) == null)
                {
                    return Results.Json(new { Error = "Unauthorized" }, statusCode: 401);
                }
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                HashSet<string> lValues = lBody.Select(p => p.Value is JsonValue lValue && lValue.TryGetValue(out string lText) ? lText : null).Where(v => v != null).ToHashSet();
                string lTenant = lBody.Count == 0 ? TSignInService.TenantOfToken(aRequest) : null;
                JsonObject lGrant = sRefreshTokens.GetValueOrDefault(aProduct)?.Values.FirstOrDefault(g => lValues.Contains((string)g["RefreshToken"]) || (lTenant != null && (string)g["Tenant"] == lTenant));
                if (lGrant == null)
                {
                    TStandIn.Print(Name, aProduct + ": token request refused, no known refresh token in " + lBody.ToJsonString());
                    return Results.Json(new { Error = "invalid_grant" }, statusCode: 401);
                }
                JsonObject lAnswer = (JsonObject)lGrant.DeepClone();
                lAnswer["AccessToken"] = aProduct + "-" + Guid.NewGuid().ToString("N");
                if (lAnswer["AccessTokenClaims"] is JsonObject lClaims)
                {
                    lAnswer.Remove("AccessTokenClaims");
                    lClaims["jti"] = (string)lAnswer["AccessToken"];
                    lAnswer["AccessToken"] = Base64Url("{\"alg\":\"none\"}") + "." + Base64Url(lClaims.ToJsonString()) + ".";
                }
                lAnswer["AccessTokenExpiresIn"] = lGrant["AccessTokenExpiresIn"]?.DeepClone() ?? 3600;
                sAccessTokens[(string)lAnswer["AccessToken"]] = aProduct;
                TStandIn.Print(Name, aProduct + ": access token handed out for " + ((string)lGrant["RefreshToken"] ?? "tenant " + lTenant));
                if (lAnswer.Remove("Rotates"))
                {
                    string lRotated = aProduct + "-refresh-" + Guid.NewGuid().ToString("N");
                    lGrant["RefreshToken"] = lRotated;
                    lAnswer["RefreshToken"] = lRotated;
                }
                return Results.Json(lAnswer);
            });
            aApi.MapGet("/api/{aProduct}/apikey", (string aProduct, HttpRequest aRequest) =>
            {
                if (TSignInService.TenantOfToken(aRequest) == null)
                {
                    return Results.Json(new { Error = "Unauthorized" }, statusCode: 401);
                }
                return sApiKeys.TryGetValue(aProduct, out JsonObject lKey) ? Results.Json(lKey) : Results.NotFound(new { Error = "No API key for " + aProduct });
            });
        }

        private static string Base64Url(string aText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(aText)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/{aProduct}/tokens", async (string aProduct, HttpRequest aRequest) =>
            {
                JsonObject lGrant = await TStandIn.ReadJson(aRequest);
                sRefreshTokens.GetOrAdd(aProduct, _ => new ConcurrentDictionary<string, JsonObject>())[(string)lGrant["RefreshToken"] ?? (string)lGrant["Tenant"] ?? ""] = lGrant;
                TStandIn.Print(Name, aProduct + ": grant for " + ((string)lGrant["RefreshToken"] ?? "tenant " + (string)lGrant["Tenant"]) + " put in");
                return Results.Json(new { Product = aProduct });
            });
            aControl.MapPost("/{aProduct}/apikey", async (string aProduct, HttpRequest aRequest) =>
            {
                sApiKeys[aProduct] = await TStandIn.ReadJson(aRequest);
                TStandIn.Print(Name, aProduct + ": API key put in");
                return Results.Json(new { Product = aProduct });
            });
        }
    }
}
