using System.Runtime.InteropServices;

namespace BravaLor.Datasources.DelphiComDll.Interface
{
    /// <summary>
    /// What the Delphi host calls on a datasource COM object. Requests and results are JSON text.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B0E7B52-3C0D-4C7E-9E55-2A63D1F0C4A1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatasourceDelphiComDll
    {
        [DispId(1)] string GetInfo(string JsonDatasourceGetInfoRequest);
        [DispId(2)] string GetData(string JsonDatasourceGetDataRequest);
        [DispId(3)] void Export(string JsonDatasourceExportRequest);
        [DispId(4)] void Cancel();
    }

    /// <summary>
    /// The events the host receives; a missing number is -1.
    /// </summary>
    [ComVisible(true)]
    [Guid("9C4F2A61-7D3B-4B8E-A1F0-6E2D5C8B3A97")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDatasourceDelphiComDllEvents
    {
        [DispId(1)] void OnNextData(string JsonData);
        [DispId(2)] void OnProgressInfo(int Status, string Message, int Progress, int TotalRecords);
        [DispId(3)] void OnStatusChanged(int Status);
        [DispId(4)] void OnLog(int Level, string Message);
        [DispId(5)] void OnCompleted();
        [DispId(6)] void OnFailed(string Error);
        [DispId(7)] void OnCancelled();
    }
}
