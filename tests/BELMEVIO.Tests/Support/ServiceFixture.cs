using System;
using System.IO;
using Ferb;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// The service as Main starts it (new TBELMEVIO(), Start()) in the test process, with the web API stand-in
    /// as its hosts and the Ferb stand-in on the pipes, signed in through Ferb as a user of a new tenant.
    /// What the service logs goes to service.log beside the tests.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string cUsername = "ann@tenant.test";
        public const string cPassword = "secret-1";

        public readonly string TenantGuid = Guid.NewGuid().ToString();
        public readonly TBELMEVIO Service;
        public readonly TFerb Ferb = new TFerb("VELVOVIK", "S-1-22-1-0", Guid.NewGuid().ToString("N"));
        private readonly StreamWriter mLog = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "service.log"), false) { AutoFlush = true };

        public ServiceFixture()
        {
            WebApisStandIn.Post("signin/users", new { Username = cUsername, Password = cPassword, TenantGuid, Email = cUsername });
            Ferb.Output = mLog;
            Ferb.Start();
            Service = new TBELMEVIO();
            Service.OnGuiLog += (s, e) => { lock (mLog) { mLog.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, e.Level, e.Message); } };
            // Start asks Ferb with "authme" for the ExtraPass; the service answers it with "sendsignindata"
            Service.Start();
            Assert.NotNull(Ferb.WaitFor(m => m.Name == "sendsignindata"));
            int lFrom = Ferb.Count;
            Ferb.SignIn(cUsername, cPassword);
            Assert.NotNull(Ferb.WaitFor(m => m.Name == "SignedInEvent", lFrom));
        }

        public void Dispose()
        {
            int lFrom = Ferb.Count;
            Ferb.SignOut();
            Ferb.WaitFor(m => m.Name == "SignedOutEvent", lFrom, 10);
            Service.Stop();
            Ferb.Dispose();
        }

        /// <summary>Queues scheduler tasks for the tenant and has Ferb ask the service to poll the scheduler now.</summary>
        public void Schedule(params object[] aTasks)
        {
            WebApisStandIn.Post("integration/tasks", new { TenantGuid, Tasks = aTasks });
            Ferb.CheckScheduler();
        }

        /// <summary>The first progress event of the integration with that task status, from message number aFrom on.</summary>
        public TFerbMessage WaitForProgress(string aIntegrationGuid, string aTaskStatus, int aFrom, string aStatus = null)
        {
            return Ferb.WaitFor(m => m.Name == "ReplicationProgressEvent" && (string)m.Json["Result"]["IntegrationGuid"] == aIntegrationGuid &&
                (string)m.Json["Result"]["TaskStatus"] == aTaskStatus && (aStatus == null || (string)m.Json["Result"]["ProgressInfo"]["Status"] == aStatus), aFrom);
        }

        public static JObject Integration(string aIntegrationGuid)
        {
            return (JObject)WebApisStandIn.Get("integration/integrations/" + aIntegrationGuid);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
