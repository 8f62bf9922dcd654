namespace BravaLor.Datasource2
{
    /// <summary>
    /// Status of a datasource run. The numbers are shared with the legacy
    /// BravaLor.Datasources.RUS2015.Support.DatasourceStatus, which the host casts into this enum.
    /// </summary>
    public enum TDatasourceStatusEnum
    {
        Unknown = 0,
        Initializing = 1,
        InitializeIntegration = 2,
        RetrievingData = 3,
        RetrievingRelationships = 4,
        RetrievingEntitlements = 5,
        RetrievingLocations = 6,
        RetrievingSchema = 7,
        Cancelling = 8,
        Cancelled = 9
    }

    /// <summary>
    /// Log levels of a datasource. The numbers are shared with the legacy DatasourceLogLevel.
    /// </summary>
    public enum TDatasourceLogLevelEnum
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
        Trace = 5
    }

    /// <summary>
    /// What a datasource field holds. PhoneNumber fields are the ones exported as numbers.
    /// </summary>
    public enum TDatasourceFieldTypeEnum
    {
        Unknown = 0,
        String = 1,
        PhoneNumber = 2,
        Name = 3,
        Organization = 4,
        Email = 5,
        Address = 6,
        City = 7,
        Country = 8,
        Uri = 9,
        Int = 10,
        DateTime = 11,
        ImageUri = 12,
        MultiEnum = 13
    }

    /// <summary>
    /// The update asked for by the scheduler. BELMEVIO.TSchedulerAction reaches this enum by number:
    /// StartFull = FullUpdate, StartDelta = Incremental, RestartFull = FullUpdateWithPurge,
    /// RestartDelta = IncrementalWithPurge. The legacy wrapper reads the same values under its own names.
    /// </summary>
    public enum TDatasourceSchedulerAction
    {
        Unknown = 0,
        FullUpdate = 1,
        Incremental = 2,
        FullUpdateWithPurge = 3,
        IncrementalWithPurge = 4,

        UpdateFull = FullUpdate,
        UpdateDelta = Incremental,
        RenameIntegration = FullUpdateWithPurge,
        DeleteIntegration = IncrementalWithPurge
    }
}
