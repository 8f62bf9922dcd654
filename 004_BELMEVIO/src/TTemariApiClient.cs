using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace BELMEVIO
{
    public class TTemariLogRecord
    {
        public string ClientTime { get; set; }
        public string Message { get; set; }
        public string MessageType { get; set; }
    }

    /// <summary>
    /// Queues the service's log records while signed in and uploads them to the log service
    /// (POST &lt;location&gt;/api/log, JSON {"Records":[...]}, bearer token).
    /// </summary>
    public class TTemariApiClient
    {
        private readonly object mLock = new object();
        private readonly List<TTemariLogRecord> mQueue = new List<TTemariLogRecord>();
        private string mSecurityToken = "";
        private string mTemariLocation = "";

        public string SecurityToken
        {
            set { lock (mLock) { mSecurityToken = value ?? ""; } }
        }

        /// <summary>The log service address as the authenticator hands it on, encrypted.</summary>
        public string TemariLocationEncrypted
        {
            set { lock (mLock) { mTemariLocation = BELMEVIOProtection.UnencryptRegistry(value ?? "", ""); } }
        }

        public event EventHandler<TGuiLogEventArgs> OnGuiLog;

        /// <summary>Records logged while nobody is signed in are not kept: the queue belongs to a sign-in.</summary>
        public void AddLog(TTemariLogRecord aRecord)
        {
            lock (mLock)
            {
                if (mSecurityToken != "")
                {
                    mQueue.Add(aRecord);
                }
            }
        }

        public void ClearLogQueue()
        {
            lock (mLock)
            {
                mQueue.Clear();
            }
        }

        /// <summary>Uploads the queue; what was sent leaves the queue only when the upload succeeded.</summary>
        public void SendLogQueue()
        {
            List<TTemariLogRecord> lRecords;
            string lToken, lLocation;
            lock (mLock)
            {
                if (mQueue.Count == 0 || mSecurityToken == "" || mTemariLocation == "")
                {
                    return;
                }
                lRecords = new List<TTemariLogRecord>(mQueue);
                lToken = mSecurityToken;
                lLocation = mTemariLocation;
            }

            try
            {
                HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(lLocation.TrimEnd('/') + "/api/log");
                lRequest.Method = "POST";
                lRequest.ContentType = "application/json; charset=utf-8";
                lRequest.Headers.Add("Authorization", "Bearer " + lToken);
                lRequest.Timeout = 10000;
                byte[] lBody = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(new { Records = lRecords }));
                using (Stream lStream = lRequest.GetRequestStream())
                {
                    lStream.Write(lBody, 0, lBody.Length);
                }
                using (lRequest.GetResponse())
                {
                }
                lock (mLock)
                {
                    mQueue.RemoveRange(0, Math.Min(lRecords.Count, mQueue.Count));
                }
            }
            catch (Exception lException)
            {
                OnGuiLog?.Invoke(this, new TGuiLogEventArgs { Message = "Log upload failed: " + lException.Message });
            }
        }
    }
}
