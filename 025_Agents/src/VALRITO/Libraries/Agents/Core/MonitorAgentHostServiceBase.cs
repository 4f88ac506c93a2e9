/*
 * Hosts a monitor agent as a Windows service that exposes a JSON web API through WCF. The
 * constructor reads the agent assembly's file version, sets the service name on both the service
 * and its settings, and creates the logger that every Log method writes to. When the service
 * starts, `OnStart` calls `Init`, which a subclass implements. `Init` is expected to run the
 * verify helpers and then `StartWebServiceHost`. That method configures the endpoints, records one
 * connection per web endpoint, writes the README files and opens the host. `OnStop` closes the
 * host again.
 */
using VALRITO.Libraries.Contracts.Formatters;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Loggers;
using VALRITO.Libraries.Service.Validate;
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Configuration;
using VALRITO.Libraries.Common.Assemblies;
using System.IO;
using Newtonsoft.Json;
using System.Diagnostics;
using System.ServiceModel.Web;
using System.Reflection;
using System.Collections.Generic;
using System.ServiceProcess;
using Microsoft.ServiceBus;
using VALRITO.Libraries.Agents.Helpers;
using System.Security.Principal;
using VALRITO.Libraries.Contracts.Helpers;

namespace VALRITO.Libraries.Agents.Core
{
    /// <summary>
    /// Subclasses supply `Init`, which the service start calls.
    /// </summary>
    public abstract class MonitorAgentHostServiceBase : ServiceBase
    {
        /// <summary>
        /// This field is static, so every instance shares one logger. Each constructor call
        /// replaces the logger that earlier instances were using.
        /// </summary>
        private static Log4NetLogger _log4NetLogger;

        protected WebServiceHost _webServiceHost;
        protected ApiConnection _apiConnection;
        /// <summary>
        /// Holds one entry per web endpoint found by `StartWebServiceHost`. Entries from earlier
        /// calls stay in the list, and the whole list is written to the README files.
        /// </summary>
        protected List<ApiConnection> _apiConnections;

        protected readonly string _currentUser; 
        protected readonly string _version;
        protected IServiceSettings _settings;

        public MonitorAgentHostServiceBase(string serviceName, Type typeOfMonitorAgent, IServiceSettings settings)
        {
            // The version comes from the file of the assembly that defines `typeOfMonitorAgent`,
            // not from this library. That value is what gets logged and shown in the README.
            var ver = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeOfMonitorAgent).Location).FileVersion;

            this._apiConnections = new List<ApiConnection>();
            this._currentUser = WindowsIdentity.GetCurrent().Name;
            this._version = ver;
            this._settings = settings;

            // The service name is copied into the settings as well, because
            // `SourceInformationHelper` reads `AgentType` and connection names from the settings.
            this._settings.ServiceName = serviceName;
            this.ServiceName = serviceName;

            // The logger must exist before any Log call, including the version line just below.
            // The settings are passed by reference.
            _log4NetLogger = new Log4NetLogger(ref _settings, serviceName);
            // Every endpoint connection created later reuses this connection's `XApiKey`.
            this._apiConnection = new ApiConnection("URI=test;X-ApiKey=00000000-0000-0000-0000-000000000000");
        
            LogInformation("Monitor Agent version : " + _version);
        }


        public enum LogLevel
        {
            DEBUG = 0,
            INFO = 1,
            WARNING = 2,
            ERROR = 3,
            FATAL = 4,
        }


        public void LogDebug(string message, Exception exception = null)
        {
            // Debug messages are dropped unless the settings enable debug output. The other levels
            // always reach the logger.
            if (this._settings.EnableDebugOutput)
            {
                _log4NetLogger.LogDebug(message, exception);
            }
        }

        public void LogInformation(string message, Exception exception = null)
        {
            _log4NetLogger.LogInformation(message, exception);
        }

        public void LogWarning(string message, Exception exception = null)
        {
            _log4NetLogger.LogWarning(message, exception);
        }

        public void LogError(string message, Exception exception = null)
        {
            _log4NetLogger.LogError(message, exception);
        }

        public void LogFatal(string message, Exception exception = null)
        {
            _log4NetLogger.LogFatal(message, exception);
        }


        public abstract void Init();

        


        protected void VerifyEnvironment()
        {
            // An environment that is only whitespace counts as not set. A missing environment only
            // logs a warning; startup continues.
            if (!string.IsNullOrWhiteSpace(_settings.Environment))
            {
                LogInformation("Checking environment: '" + _settings.Environment + "' - OK!");
                return;
            }

            LogWarning("Checking environment: WARNING environment '" + _settings.Environment + "' is not set!");
        }


        protected void VerifyIfSettingsFileExists(string appSettingsKeyName)
        {
            //Check if settings file exist
            SettingsFileValidate.VerifyIfSettingsFileExists(appSettingsKeyName);
            // This line is reached only if the validation call above returns without throwing.
            LogInformation("Verified that the settings file exists: (" + ConfigurationManager.AppSettings[appSettingsKeyName] + ") OK!");
        }


        public static string ReadFromSettingsFile()
        {
            string settings;
            // The path comes from the `SettingsFile` app setting. If that key is missing,
            // `ToString` on null throws `NullReferenceException`.
            using (var reader = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"].ToString()))
            {
                settings = reader.ReadToEnd();
                reader.Close();
            }

            return settings;
        }


        public static void WriteToSettingsFile(string settings)
        {
            // Replaces the whole file, creating it if it does not exist, at the path from the
            // `SettingsFile` app setting.
            File.WriteAllText(ConfigurationManager.AppSettings["SettingsFile"].ToString(), settings);
        }


        protected string GetAndVerifyConnectionString(string name)
        {
            //Check if connection settings file exist
            var connectionString = SettingsFileValidate.GetAndVerifyConnectionString(name);
            LogInformation("Verified that connection string with name '" + name + "' is OK!");
            return connectionString;
        }


        private void WriteSourceInformation()
        {
            SourceInformationHelper.WriteSourceInformation(_settings, _version, _apiConnections);
        }

        /// <summary>
        /// Calling this again closes the previous host before building a new one from
        /// `serviceType`, so only one host is kept.
        /// </summary>
        protected void StartWebServiceHost(Type serviceType, Libraries.Contracts.ServiceContracts.IBaseContract serviceApi)
        {
            if (_webServiceHost != null)
            {
                LogWarning("Closing Web Service Host that expected to be closed");
                _webServiceHost.Close();
            }

            LogInformation("Create new host");
            _webServiceHost = new WebServiceHost(serviceType);
            // The behavior gets a factory that returns the same `serviceApi` object every time.
            _webServiceHost.Description.Behaviors.Add(new ServiceApiBehavior(() => serviceApi));

            LogInformation("Set behavior and content type mapper for end points");
            IEndpointBehavior behavior = new NewtonsoftJsonBehavior() { DefaultOutgoingRequestFormat = WebMessageFormat.Json, DefaultOutgoingResponseFormat = WebMessageFormat.Json };
            WebContentTypeMapper mapper = new NewtonsoftJsonContentTypeMapper();

            foreach (var endpoint in _webServiceHost.Description.Endpoints)
            {
                // Only endpoints whose binding contains a web message encoder are configured and
                // recorded; others are left as they are.
                if (endpoint.Binding != null && endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>() != null)
                {
                    var apiConnFwCore = new ApiConnection(endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"), _apiConnection.XApiKey);

                    LogInformation("End point address : " + endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"));

                    // The types are compared exactly, so a subclass of either binding does not get
                    // the mapper, although it still gets the behavior.
                    if (endpoint.Binding.GetType() == typeof(WebHttpBinding))
                        ((WebHttpBinding)endpoint.Binding).ContentTypeMapper = mapper;
                    else if (endpoint.Binding.GetType() == typeof(WebHttpRelayBinding))
                        ((WebHttpRelayBinding)endpoint.Binding).ContentTypeMapper = mapper;

                    endpoint.Behaviors.Add(behavior);

                    _apiConnections.Add(apiConnFwCore);
                }
            }

            // The README files are written before `Open`, so they list the endpoints even if
            // opening the host fails.
            WriteSourceInformation();

            // Logs True or False depending on whether the key is non-empty; the key itself is not
            // logged.
            LogInformation($"Connection secured with X-ApiKey : {!string.IsNullOrEmpty(_apiConnection.XApiKey)}");

            LogInformation("Opening host for connections");
            _webServiceHost.Open();

            LogInformation("Host started OK!");
        }

        protected override void OnStart(string[] args)
        {
            LogDebug("On Start");

            Init();
        }
        
        protected override void OnStop()
        {
            LogDebug("On Stop");

            try
            {
                if (_webServiceHost != null)
                {
                    // The field is set to null after closing, so a later start does not try to
                    // close this host again. Errors are logged rather than rethrown, so stopping
                    // still completes.
                    _webServiceHost.Close();
                    _webServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                LogError("An error occured while stoping the service", ex);
            }

        }
    }
}
