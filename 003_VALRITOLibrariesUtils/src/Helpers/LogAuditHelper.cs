using System;
using System.Diagnostics;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Log;

namespace VALRITO.Libraries.Utils.Helpers
{
    /// <summary>
    /// Helper class that simplyfies audit logging by starting and stopping the timer.
    /// </summary>
    public class LogAuditHelper
    {
        /// <summary>
        /// Set once per instance, so every log created from one helper shares the same id.
        /// </summary>
        public SequentialGuid CorrelationId { get; set; }

        /// <summary>
        /// Variable that contains information about the source where the log generated
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Variable that contains information about the function where the log generated.
        /// </summary>
        public string Function { get; set; }

        /// <summary>
        /// Variable that contains information about the request source. Who initiated the request.
        /// </summary>
        public string RequestSource { get; set; }

        /// <summary>
        /// Elapsed time accumulates across Start/Stop pairs until ResetTimer is called.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// Setting initial informations.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="function"></param>
        /// <param name="requestSource"></param>
        public LogAuditHelper(string source, string function ,string requestSource = null)
        {
            Source = source;
            Function = function;
            RequestSource = requestSource;

            CorrelationId = SequentialGuid.NewSequentialGuid();
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void StartTimer()
        {
            // Starting an already running stopwatch has no effect.
            _stopwatch.Start();
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void StopTimer()
        {
            _stopwatch.Stop();
        }

        /// <summary>
        /// Resets the timer.
        /// </summary>
        public void ResetTimer()
        {
            _stopwatch.Reset();
        }

        /// <summary>
        /// Calculates the time needed between start and stop. Returns a <see cref="LogAudit"/> with
        /// the desired information.
        /// </summary>
        /// <param name="logOperation">Operation that will be logged</param>
        /// <param name="logAuditStatus"></param>
        /// <param name="logAuditLevel"></param>
        /// <returns></returns>
        public LogAudit CreateLog(string logOperation, LogAuditStatus logAuditStatus, LogAuditLevel logAuditLevel)
        {
            // It can be called while the timer is running. Duration is the elapsed time so far in
            // milliseconds, for example 1.5 s → 1500.
            return new LogAudit
            {
                CorrelationId = (Guid)CorrelationId,
                Source = Source,
                Function = Function,
                RequestSource = RequestSource,
                Operation = logOperation,
                LogAuditLevel = logAuditLevel,
                LogAuditStatus = logAuditStatus,
                Duration = _stopwatch.Elapsed.TotalMilliseconds
            };
        }

        public string ToString(string logText)
        {
            // The 0.# format keeps at most one decimal, so 12.34 gives "12.3" and 12.0 gives "12".
            // The separator follows the current culture.
            return string.Format("[{0}] {1}, {2:0.#} ms", CorrelationId, logText ,_stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}
