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
        Trace = (int)TDatasourceLogLevelEnum.Trace,

        ERROR = Error,
        Critical = Error,
        WARN = Warning,
        INFO = Info,
        Information = Info,
        Extended = Debug,
        Verbose = Debug,
        Debug5 = Trace,
        Event = Trace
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
    /// of a field list. The later names are the other spellings the plug-ins use for the same meaning.
    /// </summary>
    public enum DatasourceFieldType
    {
        Unknown = (int)TDatasourceFieldTypeEnum.Unknown,
        String = (int)TDatasourceFieldTypeEnum.String,
        PhoneNumber = (int)TDatasourceFieldTypeEnum.PhoneNumber,
        Name = (int)TDatasourceFieldTypeEnum.Name,
        Uri = (int)TDatasourceFieldTypeEnum.Uri,

        Text = String,
        PoorString = String,
        MultiLineString = String,
        OriginatorID = Name,
        DisplayName = Name,
        Subject = Name,
        UniqueId = Name,
        Phone = PhoneNumber,
        TelephoneNumber = PhoneNumber,
        PopupUri = Uri,
        Url = Uri,
        AbsoluteUri = Uri,
        LinkUri = Uri,
        BrowserPopUpLink = Uri
    }
}
