// Stand-in for the Delphi host program that uses the legacy plug-ins' COM classes (*DelphiComDll in 001, 003
// and 017). It does the host's part and no more: creates the COM class registered under a ProgId, joins its
// event sink to the class's events by name (as COM's connection point does), calls GetInfo, GetData or
// Export with a JSON request and prints the result and every event it gets.
//
// Usage: mono DelphiComHost.exe <plug-in assembly> <ProgId> getinfo|getdata|export <json request>
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BravaLor.Datasources.DelphiComDll.Interface;

namespace DelphiComHost
{
    internal class TEventSink : IDatasourceDelphiComDllEvents
    {
        public void OnNextData(string JsonData) => Console.WriteLine("event OnNextData " + JsonData);
        public void OnProgressInfo(int Status, string Message, int Progress, int TotalRecords) => Console.WriteLine($"event OnProgressInfo status={Status} message=\"{Message}\" progress={Progress} total={TotalRecords}");
        public void OnStatusChanged(int Status) => Console.WriteLine("event OnStatusChanged status=" + Status);
        public void OnLog(int Level, string Message) => Console.WriteLine($"event OnLog level={Level} {Message}");
        public void OnCompleted() => Console.WriteLine("event OnCompleted");
        public void OnFailed(string Error) => Console.WriteLine("event OnFailed " + Error);
        public void OnCancelled() => Console.WriteLine("event OnCancelled");
    }

    internal static class Program
    {
        private static int Main(string[] aArgs)
        {
            if (aArgs.Length != 4)
            {
                Console.Error.WriteLine("usage: DelphiComHost <plug-in assembly> <ProgId> getinfo|getdata|export <json request>");
                return 2;
            }

            Type lClass = Assembly.LoadFrom(aArgs[0]).GetTypes()
                .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == aArgs[1]);
            if (lClass == null)
            {
                Console.Error.WriteLine("no COM class with ProgId " + aArgs[1]);
                return 1;
            }
            object lObject = Activator.CreateInstance(lClass);

            TEventSink lSink = new TEventSink();
            foreach (MethodInfo lMethod in typeof(IDatasourceDelphiComDllEvents).GetMethods())
            {
                EventInfo lEvent = lClass.GetEvent(lMethod.Name);
                lEvent.AddEventHandler(lObject, Delegate.CreateDelegate(lEvent.EventHandlerType, lSink, lMethod));
            }

            IDatasourceDelphiComDll lDatasource = (IDatasourceDelphiComDll)lObject;
            try
            {
                switch (aArgs[2])
                {
                    case "getinfo":
                        Console.WriteLine("GetInfo returned " + lDatasource.GetInfo(aArgs[3]));
                        break;
                    case "getdata":
                        Console.WriteLine("GetData returned " + lDatasource.GetData(aArgs[3]));
                        break;
                    default:
                        lDatasource.Export(aArgs[3]);
                        Console.WriteLine("Export returned");
                        break;
                }
            }
            catch (Exception lException)
            {
                Console.WriteLine("call failed: " + lException.Message);
                return 1;
            }
            return 0;
        }
    }
}
