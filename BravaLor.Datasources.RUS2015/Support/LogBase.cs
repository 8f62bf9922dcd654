using System;
using BravaLor.Datasources.RUS2015.Events;

namespace BravaLor.Datasources.RUS2015.Support
{
    /// <summary>
    /// Raises OnLog for every message at or below LogLevel; Off silences it. The default lets every
    /// level through, the host filters further.
    /// </summary>
    public class LogBase
    {
        public DatasourceLogLevel LogLevel { get; set; } = DatasourceLogLevel.Trace;

        public event EventHandler<DatasourceLogEventArgs> OnLog;

        protected void fireLog(DatasourceLogLevel Level, string Message)
        {
            if (LogLevel != DatasourceLogLevel.Off && Level <= LogLevel)
            {
                OnLog?.Invoke(this, new DatasourceLogEventArgs { Level = Level, Message = Message });
            }
        }
    }
}
