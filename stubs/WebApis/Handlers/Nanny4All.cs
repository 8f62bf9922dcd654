// Stands in for the Nanny4All web API that 009_BELMEVIODatasourceNanny4All calls on the customer's own domain
// (any host under nanny4all.test, e.g. the setting Domain "demo.nanny4all.test"):
//   POST https://<domain>/web-api/login?login=<user>&password=<password>  (no body)
//        -> {success: true, errors: [], data: {access_token}}; 401 {success: false, errors: [{message}]} otherwise
//   GET  https://<domain>/web-api/get-parents   Authorization: Bearer <access_token>
//        -> {success: true, errors: [], data: [{full_name, phone, link}]}, link = https://<domain>/parents/<id>;
//        401 {success: false, errors: [{message}]} for an unknown token
// Control: POST /_control/nanny4all/accounts {UserName, Password, Parents: [{id, full_name, phone}]}

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TNanny4All : IStandIn
    {
        private class TAccount
        {
            public string Password;
            public JsonArray Parents;
        }

        private readonly ConcurrentDictionary<string, TAccount> mAccounts = new ConcurrentDictionary<string, TAccount>();
        private readonly ConcurrentDictionary<string, string> mTokens = new ConcurrentDictionary<string, string>();

        public string Name => "nanny4all";
        public string[] Hosts => new[] { "*.nanny4all.test" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/web-api/login", (HttpRequest aRequest) =>
            {
                string lLogin = aRequest.Query["login"];
                if (lLogin == null || !mAccounts.TryGetValue(lLogin, out TAccount lAccount) || lAccount.Password != aRequest.Query["password"])
                {
                    TStandIn.Print(Name, "sign-in of " + lLogin + " refused");
                    return Results.Json(new { success = false, errors = new[] { new { message = "These credentials do not match our records." } } }, statusCode: 401);
                }
                string lToken = Guid.NewGuid().ToString("N");
                mTokens[lToken] = lLogin;
                TStandIn.Print(Name, lLogin + " signed in");
                return Results.Json(new { success = true, errors = new object[0], data = new { access_token = lToken } });
            });
            aApi.MapGet("/web-api/get-parents", (HttpRequest aRequest) =>
            {
                string lToken = TStandIn.Bearer(aRequest);
                if (lToken == null || !mTokens.TryGetValue(lToken, out string lLogin) || !mAccounts.TryGetValue(lLogin, out TAccount lAccount))
                {
                    return Results.Json(new { success = false, errors = new[] { new { message = "Unauthenticated." } } }, statusCode: 401);
                }
                var lData = lAccount.Parents.Select(p => new
                {
                    full_name = (string)p["full_name"],
                    phone = (string)p["phone"],
                    link = "https://" + aRequest.Host.Host + "/parents/" + p["id"]
                }).ToList();
                TStandIn.Print(Name, string.Format("{0}: {1} parents", lLogin, lData.Count));
                return Results.Json(new { success = true, errors = new object[0], data = lData });
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/accounts", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TAccount lAccount = new TAccount { Password = (string)lBody["Password"], Parents = (JsonArray)lBody["Parents"]?.DeepClone() ?? new JsonArray() };
                mAccounts[(string)lBody["UserName"] ?? ""] = lAccount;
                TStandIn.Print(Name, string.Format("account {0} put in with {1} parents", (string)lBody["UserName"], lAccount.Parents.Count));
                return Results.Json(new { Parents = lAccount.Parents.Count });
            });
        }
    }
}
