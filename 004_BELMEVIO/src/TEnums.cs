using BravaLor.Datasource2;

namespace BELMEVIO
{
    public enum TLogLevelEnum
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
        Trace = 5,
        Verbose = 6
    }

    /// <summary>
    /// The state of a task as Ferb and the progress URL are told it (sent by name).
    /// </summary>
    public enum TTaskStatusEnum
    {
        Initializing,
        Active,
        Cancelling,
        Cancelled,
        Completed,
        Failed
    }

    /// <summary>
    /// The action of a scheduler task. Each export action has the number of the matching
    /// TDatasourceSchedulerAction, into which TTaskManager converts it by number.
    /// </summary>
    public enum TSchedulerAction
    {
        Cancel = 0,
        StartFull = TDatasourceSchedulerAction.FullUpdate,
        StartDelta = TDatasourceSchedulerAction.Incremental,
        RestartFull = TDatasourceSchedulerAction.FullUpdateWithPurge,
        RestartDelta = TDatasourceSchedulerAction.IncrementalWithPurge
    }

    /// <summary>
    /// Status names shown to Ferb in a progress event.
    /// </summary>
    public enum TFerbIntegrationStatusEnum
    {
        RetrievingData,
        AddingNewRecords,
        DeletingOldRecords,
        UpdatingDatabase,
        Failed,
        Cancelling
    }

    public enum TIntegrationApiStatusEnum
    {
        AddingNewRecords,
        DeletingOldRecords,
        UpdatingDatabase,
        Failed
    }

    public class TDatasourceCancellingEventArgs : TDatasourceEventArgs
    {
    }
}
