/*
 * Defines the message contract for FERB traffic: an enum of command types and an enum of response
 * types, generic request and response envelopes with an untyped payload and an Id, and small
 * classes for the parameters and results of single messages. The EnumMember values hold the
 * camel-case names of the members.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.Serialization;
using Newtonsoft.Json;


namespace BELMEVIO
{
    /// <summary>
    /// The list of FERB message parameter types
    /// </summary>
    enum TFerbCommandType
    {
        /// <summary>
        /// Each member has a fixed numeric value next to its EnumMember name.
        /// </summary>
        [EnumMember(Value = "incomingData")]
        IncomingData = 0,

        [EnumMember(Value = "getData")]
        GetData = 1,

        [EnumMember(Value = "getInfo")]
        GetInfo = 2,

        [EnumMember(Value = "cancelTask")]
        CancelTasks = 3,

        [EnumMember(Value = "setDatasourceSettingsForIntegrationLocal")]
        SetLocalDatasourceSettings = 4,

        [EnumMember(Value = "signIn")]
        SignIn = 5,

        [EnumMember(Value = "signOut")]
        SignOut = 6,

        [EnumMember(Value = "checkScheduler")]
        CheckScheduler = 7,

        [EnumMember(Value = "getPreview")]
        WizardGetPreview = 8,

        /// <summary>
        /// These aliases share the numeric value of an existing member, so WizardGetData == GetData
        /// is true, and a switch cannot list both as separate cases.
        /// </summary>
        WizardGetData = GetData,
        WizardGetInfo = GetInfo,
        SetDatasourceSettingsLocal = SetLocalDatasourceSettings
    }

    /// <summary>
    /// The list of FERB message response types
    /// </summary>
    public enum TFerbResponseType
    {
        [EnumMember(Value = "incomingDataReply")]
        IncomingDataReply = 0,

        [EnumMember(Value = "getDataReply")]
        GetDataReply = 1,

        [EnumMember(Value = "getInfoReply")]
        GetInfoReply = 2,

        [EnumMember(Value = "cancelTaskReply")]
        CancelTasksReply = 3,

        [EnumMember(Value = "setDatasourceSettingsForIntegrationLocalReply")]
        SetLocalDatasourceSettingsReply = 4,

        [EnumMember(Value = "signInReply")]
        SignInReply = 5,

        [EnumMember(Value = "progressInfo")]
        ProgressInfo = 6,

        [EnumMember(Value = "keepAlive")]
        KeepAlive = 7,

        [EnumMember(Value = "signedIn")]
        SignedInEvent = 8,

        [EnumMember(Value = "signedOut")]
        SignedOutEvent = 9,

        [EnumMember(Value = "commandError")]
        CommandError = 10,

        /// <summary>
        /// As with the command aliases, each of these equals an existing member and cannot be told
        /// apart from it at runtime.
        /// </summary>
        KeepAliveEvent = KeepAlive,
        ReplicationProgressEvent = ProgressInfo,
        WizardGetDataResponse = GetDataReply,
        WizardGetInfoResponse = GetInfoReply
    }

    /// <summary>
    /// Class that represent generic request
    /// </summary>
    class TFerbRequest
    {
        /// <summary>
        /// The command type that tells which parameter shape Params carries.
        /// </summary>
        public TFerbCommandType Command { get; set; }
        /// <summary>
        /// Typed as object, so any of the parameter classes below, or raw JSON, can be placed here.
        /// </summary>
        public object Params { get; set; }
        /// <summary>
        /// Carries the Id of the request in its envelope; the response envelope has a field of the
        /// same name.
        /// </summary>
        public string Id { get; set; }
    }

    class TFerbCancelTasksParams
    {
        public string IntegrationGuid { get; set; }
    }

    class TFerbGetDataParams
    {
        public string DatasourceType { get; set; }
        public object DatasourceFields { get; set; }
        public object DatasourceSettings { get; set; }
        public int ReturnSize { get; set; }
    }

    class TFerbGetInfoParams
    {
        public string DatasourceType { get; set; }
        public object Request { get; set; }
    }

    class TFerbSetDatasourceSettingsLocalParams
    {
        public string IntegrationGuid { get; set; }
        public string DatasourceSettings { get; set; }
    }

    class TFerbSignInParams
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Product { get; set; }
        /// <summary>
        /// Sent as plain strings next to the credentials.
        /// </summary>
        public string SigninMethod { get; set; }
        public string PasswordEncryption { get; set; }
    }

    /// <summary>
    /// Class that represent generic received response
    /// </summary>
    class TFerbResponse
    {
        /// <summary>
        /// May hold one of the alias values, which are equal to their base members.
        /// </summary>
        public TFerbResponseType Response { get; set; }
        public object Result { get; set; }
        /// <summary>
        /// A string field that sits next to Result in the same envelope.
        /// </summary>
        public string Error { get; set; }
        public string Id { get; set; }
    }

    class TFerbGetInfoResponse
    {
        public object Info { get; set; }
    }

    class TFerbProgressInfoResponse
    {
        public string IntegrationGuid { get; set; }
        public string Reference { get; set; }
        public string TaskStatus { get; set; }
        public TFerbProgressInfo ProgressInfo { get; set; }
    }

    public class TFerbProgressInfo
    {
        public string FailReason { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Nullable, so a value that is not present stays null instead of becoming 0.
        /// </summary>
        public int? Progress { get; set; }
        public double? Percentage { get; set; }
    }

    class TFerbSignedInResponse
    {
        public string Username { get; set; }
    }

    class TFerbKeepAliveResponse
    {
        public string Username { get; set; }
        /// <summary>
        /// A list of task strings carried in the keep-alive message.
        /// </summary>
        public List<string> Tasks { get; set; }
    }
}
