using BravaLor.Datasource2;

namespace BravaLor.Datasources.RUS2015.Support
{
    /// <summary>
    /// Legacy log levels; the numbers are those of TDatasourceLogLevelEnum, into which the service casts
    /// them. The later names are other spellings of the same levels.
    /// </summary>
    public enum DatasourceLogLevel
    {
        Off = (int)TDatasourceLogLevelEnum.Off,
        Error = (int)TDatasourceLogLevelEnum.Error,
        Warning = (int)TDatasourceLogLevelEnum.Warning,
        Info = (int)TDatasourceLogLevelEnum.Info,
        Debug = (int)TDatasourceLogLevelEnum.Debug,
        Trace = (int)TDatasourceLogLevelEnum.Trace
    }

    /// <summary>
    /// Legacy run status; the numbers are those of TDatasourceStatusEnum. Export is the legacy name of a
    /// run that is reading data.
    /// </summary>
    public enum DatasourceStatus
    {
        Unknown = (int)TDatasourceStatusEnum.Unknown,
        Initializing = (int)TDatasourceStatusEnum.Initializing,
        Export = (int)TDatasourceStatusEnum.RetrievingData,
        Cancelling = (int)TDatasourceStatusEnum.Cancelling,
        Cancelled = (int)TDatasourceStatusEnum.Cancelled
    }

    /// <summary>
    /// Legacy field types; the numbers are those of TDatasourceFieldTypeEnum, since both share the JSON
    /// of a field list.
    /// </summary>
    public enum DatasourceFieldType
    {
        Unknown = (int)TDatasourceFieldTypeEnum.Unknown,
        String = (int)TDatasourceFieldTypeEnum.String,
        PhoneNumber = (int)TDatasourceFieldTypeEnum.PhoneNumber
    }
}
