// Stands in for the log upload service of 004_BELMEVIO/src/TTemariApiClient.cs:
//   POST https://temari.velvovik.com/api/log {"Records": [{ClientTime, Message, MessageType}]}, bearer = the
//   service's security token (401 otherwise).
// Control: GET /_control/temari/records?tenantGuid= -> [{TenantGuid, ClientTime, Message, MessageType}]

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TTemariLogService : IStandIn
    {
        public const string cBaseUrl = "https://temari.velvovik.com";

        private readonly ConcurrentQueue<(string TenantGuid, JsonNode Record)> mRecords = new ConcurrentQueue<(string, JsonNode)>();

        public string Name => "temari";
        public string[] Hosts => new[] { "temari.velvovik.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/api/log", async (HttpRequest aRequest) =>
            {
                string lTenantGuid = TSignInService.TenantOfToken(aRequest);
                if (lTenantGuid == null)
                {
                    return Results.Json(new { Error = "Unauthorized" }, statusCode: 401);
                }
                JsonArray lRecords = (await TStandIn.ReadJson(aRequest))["Records"] as JsonArray;
                if (lRecords == null)
                {
                    return Results.BadRequest(new { Error = "Records is required" });
                }
                foreach (JsonNode lRecord in lRecords)
                {
                    mRecords.Enqueue((lTenantGuid, lRecord.DeepClone()));
                }
                TStandIn.Print(Name, string.Format("{0} log record(s) from tenant {1}", lRecords.Count, lTenantGuid));
                return Results.Ok();
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapGet("/records", ([Microsoft.AspNetCore.Mvc.FromQuery(Name = "tenantGuid")] string aTenantGuid) => Results.Json(mRecords.Where(r => aTenantGuid == null || r.TenantGuid == aTenantGuid)
                .Select(r => new { r.TenantGuid, ClientTime = (string)r.Record["ClientTime"], Message = (string)r.Record["Message"], MessageType = (string)r.Record["MessageType"] }).ToList()));
        }
    }
}
