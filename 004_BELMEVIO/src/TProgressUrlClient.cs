/*
 * Reports a task's progress to an HTTP endpoint and removes it once the task ends. Update picks
 * the path: a Completed, Cancelled or Failed status sends a DELETE carrying the reference as the
 * UpdateId query parameter, and any other status POSTs a JSON body. The message is serialized
 * twice: TProgressUrlMessage becomes a JSON string inside TProgressUrlPostRequest.Message, which
 * is then serialized again as the body. Request errors never reach the caller; they are reported
 * as Debug messages through OnLog.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace BELMEVIO
{
  /// <summary>
  /// Serialized separately and carried as a string in TProgressUrlPostRequest.Message, not as a
  /// nested object.
  /// </summary>
  internal class TProgressUrlMessage
  {
    public string IntegrationGuid { get; set; }

    public string Reference { get; set; }

    public string TaskStatus { get; set; }

    public TFerbProgressInfo ProgressInfo { get; set; }
  }

  /// <summary>
  /// Outer POST body; UpdateId holds the same reference that the DELETE passes as its query
  /// parameter.
  /// </summary>
  internal class TProgressUrlPostRequest
  {
    public string UpdateId { get; set; }
    public string Message { get; set; }
  }

  internal class TProgressUrlClient
  {
    protected void DeleteProgress(string aProgressUrl, string aUpdateId)
    {
      try
      {
        UriBuilder loBuilder = new UriBuilder(aProgressUrl);
        NameValueCollection loParameters = HttpUtility.ParseQueryString(loBuilder.Query);
        loParameters["UpdateId"] = aUpdateId;
        loBuilder.Query = loParameters.ToString();
        HttpWebRequest loWebRequest = WebRequest.Create(loBuilder.Uri) as HttpWebRequest;
        loWebRequest.Accept = "application/json; charset=utf-8";
        loWebRequest.ContentType = "application/json; charset=utf-8";
        loWebRequest.Method = "DELETE";
        // Timeout is in milliseconds; a slower server causes a WebException, which is only logged.
        loWebRequest.Timeout = 1000;

        // the connection is handed back only when the response is closed
        using (WebResponse loWebResponse = loWebRequest.GetResponse())
        {
        }
      }
      catch (WebException loEx)
      {
        FireLogEvent(TLogLevelEnum.Debug, "WebException in TProgressUrlClient.DeleteProgress: E=" + loEx.Message);
      }
      catch (Exception loEx)
      {
        FireLogEvent(TLogLevelEnum.Debug, "Exception in TProgressUrlClient.DeleteProgress: E=" + loEx.Message);
      }
    }

    protected void PostProgress(string aProgressUrl, TProgressUrlPostRequest aRequest)
    {
      try
      {
        UriBuilder loBuilder = new UriBuilder(aProgressUrl);
        HttpWebRequest loWebRequest = WebRequest.Create(loBuilder.Uri) as HttpWebRequest;
        loWebRequest.Accept = "application/json; charset=utf-8";
        loWebRequest.ContentType = "application/json; charset=utf-8";
        loWebRequest.Method = "POST";
        loWebRequest.Timeout = 1000;

        string lRequest = JsonConvert.SerializeObject(aRequest);
        // UTF8Encoding(false) writes no byte-order mark, so the body starts directly with the JSON
        // text.
        byte[] loBuffer = new UTF8Encoding(false).GetBytes(lRequest);

        using (Stream loStream = loWebRequest.GetRequestStream())
        {
          loStream.Write(loBuffer, 0, loBuffer.Length);
          loStream.Close();
        }

        // the connection is handed back only when the response is closed
        using (WebResponse loWebResponse = loWebRequest.GetResponse())
        {
        }
      }
      catch (WebException loEx)
      {
        FireLogEvent(TLogLevelEnum.Debug, "WebException in TProgressUrlClient.PostProgress: E=" + loEx.Message);
      }
      catch (Exception loEx)
      {
        FireLogEvent(TLogLevelEnum.Debug, "Exception in TProgressUrlClient.PostProgress: E=" + loEx.Message);
      }
    }

    protected void FireLogEvent(TLogLevelEnum aLevel, string aMessage)
    {
      // With no subscriber, log messages are dropped.
      if (OnLog != null)
      {
        OnLog(this, new TLogEventArgs { Level = aLevel, Message = aMessage });
      }
    }

    public void Update(string aProgressUrl, string aIntegrationGuid, string aReference, TTaskStatusEnum aTaskStatus, TFerbProgressInfo aProgressInfo)
    {
      // These three statuses remove the progress entry instead of posting it.
      if (aTaskStatus == TTaskStatusEnum.Completed ||
          aTaskStatus == TTaskStatusEnum.Cancelled ||
          aTaskStatus == TTaskStatusEnum.Failed)
      {
        DeleteProgress(aProgressUrl, aReference);
      }
      else
      {
        TProgressUrlMessage loMessage = new TProgressUrlMessage { IntegrationGuid = aIntegrationGuid, Reference = aReference, ProgressInfo = aProgressInfo, TaskStatus = aTaskStatus.ToString() };
        // TaskStatus is sent as the enum member's name from ToString, not as its numeric value.
        TProgressUrlPostRequest loRequest = new TProgressUrlPostRequest { UpdateId = aReference, Message = JsonConvert.SerializeObject(loMessage) };
        PostProgress(aProgressUrl, loRequest);
      }
    }

    /// <summary>
    /// This event may be empty.
    /// </summary>
    public event EventHandler<TLogEventArgs> OnLog;
  }
}
