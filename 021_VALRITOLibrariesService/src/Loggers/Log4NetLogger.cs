using VALRITO.Libraries.Models.Generic.Diagnostics;
using LogMessage = VALRITO.Models.Generic.Diagnostics.LogMessage;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using VALRITO.Libraries.Service.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.Service.Loggers
{
    /// <summary>
    /// Provides unified logger to the IoT-Integration services
    /// </summary>
    public class Log4NetLogger
    {
        /// <summary>
        /// The logger is static, so every instance shares the one created last; a later instance
        /// with another name redirects logging for all earlier ones.
        /// </summary>
        private static ILog _log = null;
        /// <summary>
        /// This is a relative path, so it is resolved against the process working directory, not
        /// the executable folder.
        /// </summary>
        private static string _fileName = "diagnostic.log.json";

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLogger"/> class.
        /// </summary>
        /// <param name="settings">The service settings.</param>
        /// <param name="name">If provided this will override the ServiceName from the settings.</param>
        public Log4NetLogger(ref IServiceSettings settings, string name = null)
        {
            _settings = settings;

            // Reads log4net settings from the application configuration file on every
            // construction, before any logger is requested.
            XmlConfigurator.Configure();

            // An explicit name wins and skips the settings name, which is then left as it was,
            // possibly null.
            if (name != null)
            {
                _log = LogManager.GetLogger(name);
                return;
            }

            // A null service name is replaced with an empty string so the logger lookup gets a
            // non-null name and the trace prefix prints nothing.
            if (_settings.ServiceName == null)
                _settings.ServiceName = string.Empty;

            _log = LogManager.GetLogger(_settings.ServiceName);
        }

        private IServiceSettings _settings;

        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void LogInformation(string message, Exception exception = null)
        {
            Log(message, LogLevel.INFO, exception);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void LogError(string message, Exception exception = null)
        {
            Log(message, LogLevel.ERROR, exception);
        }

        /// <summary>
        /// Logs a debug message if debug output is enabled.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void LogDebug(string message, Exception exception = null)
        {
            if (_settings.EnableDebugOutput)
            {
                Log(message, LogLevel.DEBUG, exception);
            }
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void LogWarning(string message, Exception exception = null)
        {
            Log(message, LogLevel.WARNING, exception);
        }

        /// <summary>
        /// Logs an fatal error message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void LogFatal(string message, Exception exception = null)
        {
            Log(message, LogLevel.FATAL, exception);
        }

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="level">The log level. If LogLevel is debug and debug output is disabled, the message is not logged.</param>
        /// <param name="exception">The exception.</param>
        public void Log(string message, LogLevel level = LogLevel.DEBUG, Exception exception = null)
        {
            switch (level)
            {
                case LogLevel.DEBUG:
                    // Debug messages are dropped unless debug output is enabled; the other levels
                    // are always written.
                    if (_settings.EnableDebugOutput)
                        _log.Debug(message, exception);
                    break;
                case LogLevel.ERROR:
                    _log.Error(message, exception);
                    break;
                case LogLevel.FATAL:
                    _log.Fatal(message, exception);
                    break;
                case LogLevel.WARNING:
                    _log.Warn(message, exception);
                    break;
                // Information and any unlisted level are written at Info.
                default:
                    _log.Info(message, exception);
                    break;
            }

            // With debug output on, every message, whatever its level, is also sent to Trace
            // prefixed with the service name.
            if (_settings.EnableDebugOutput)
                Trace.WriteLine($"{_settings.ServiceName} {message}");
        }

        /// <summary>
        /// Gets the name of the current log file containing all log messages
        /// </summary>
        public string GetLogFileName()
        {
            return _fileName;
        }

        /// <summary>
        /// Gets all log messages from the current log file
        /// </summary>
        /// <param name="page">Number of the currently requested results page</param>
        /// <param name="numberOfItems">Number of items to display per results page</param>
        /// <param name="level">Specify the returned log messages log level</param>
        /// <param name="fromDate">Start date to filter results after</param>
        /// <param name="toDate">End date to filter results after</param>
        /// <param name="filter">Specify a string to search in the log messages</param>
        /// <returns>List of LogMessages</returns>
        public List<LogMessage> GetLog(int page = 1, int numberOfItems = 25, LogLevel? level = null, DateTime? fromDate = null, DateTime? toDate = null, string filter = "")
        {
            List<LogMessage> logMessages = new List<LogMessage>();

            // Due to how the log4net file appender is implemented, log message indicies are handled differently.
            // Unlike with an in memory data source, in this case the file has to be avaluated first, so start and end idx
            // can be set
            page--;
            int startIdx = numberOfItems * page;
            int endIdx = startIdx + numberOfItems;

            // Opened with ReadWrite sharing so the file can be read while log4net still holds it
            // open for writing.
            using (StreamReader r = new StreamReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8, true, 1024))
            {
                string line = string.Empty;
                int currentItemIdx = 0;

                while ((line = r.ReadLine()) != null)
                {
                    // Each line is expected to be one JSON log entry; a line that fails to parse
                    // throws and ends the whole read.
                    LogMessage logMessage = JsonConvert.DeserializeObject<LogMessage>(line);

                    if (level != null)
                    {
                        // The level is matched by enum name, ignoring case, against the level text
                        // stored in the entry.
                        string levelString = Enum.GetName(level.GetType(), level);
                        if (String.Compare(logMessage.level, levelString, true) != 0)
                        {
                            continue;
                        }
                    }

                    if (fromDate != null && logMessage.date < fromDate)
                    {
                        continue;
                    }

                    if (toDate != null && logMessage.date > toDate)
                    {
                        continue;
                    }

                    // The filter must occur within the message, case-sensitive; an empty or
                    // whitespace filter matches everything.
                    if (!string.IsNullOrWhiteSpace(filter) && (logMessage.message == null || !logMessage.message.Contains(filter)))
                    {
                        continue;
                    }

                    // Counted only after all filters pass, so paging runs over matching entries,
                    // not file lines.
                    currentItemIdx++;

                    if (currentItemIdx > startIdx && currentItemIdx <= endIdx)
                    {
                        logMessages.Add(logMessage);
                    }
                    // At the startIdx the first element will be reached, begin filling the returned array
                    else if (currentItemIdx > endIdx)
                    {
                        // Once the endIdx is reached, the file can be closed.
                        break;
                    }
                }
            }

            return logMessages;
        }
    }
}
