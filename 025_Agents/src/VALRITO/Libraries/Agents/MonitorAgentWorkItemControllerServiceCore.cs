/*
 * Adds a monitor agent's web API hosting to a work item controller service. The base class
 * supplies the settings, version and logging methods. The constructor prepares an empty connection
 * list and a default connection whose key every endpoint reuses. `StartWebServiceHost` then
 * configures each web endpoint, records its machine-addressed URL, writes the README files through
 * `SourceInformationHelper`, and opens the host. The verify helpers are for the subclass to call
 * before starting the host.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Microsoft.ServiceBus;
using Newtonsoft.Json;
using VALRITO.Libraries.Agents.Helpers;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Contracts.Formatters;
using VALRITO.Libraries.Contracts.Helpers;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Validate;
using System.Configuration;
using VALRITO.Libraries.Service.Core;
using VALRITO.Libraries.Models.Generic.Diagnostics;

namespace VALRITO.Libraries.Agents
{
    public abstract class MonitorAgentWorkItemControllerServiceCore : WorkItemControllerServiceCore
    {
        protected WebServiceHost _webServiceHost;
        protected ApiConnection _apiConnection;
        protected List<ApiConnection> _apiConnections;

        /// <summary>
        /// The settings are passed by reference, both here and to the base constructor.
        /// </summary>
        public MonitorAgentWorkItemControllerServiceCore(Type serviceType, ref IServiceSettings settings)
         : base(serviceType, ref settings)
        {
            this._apiConnections = new List<ApiConnection>();
            // Endpoints recorded in `StartWebServiceHost` take their `XApiKey` from this
            // connection.
            this._apiConnection = new ApiConnection("URI=test;X-ApiKey=00000000-0000-0000-0000-000000000000");

            this.LogInformation("Monitor Agent version '" + this._version + "' started. Service Name: " + settings.ServiceName + ".");
        }

        protected void VerifyEnvironment()
        {
            // Whitespace-only counts as not set. The check only warns and does not stop startup.
            if (!string.IsNullOrWhiteSpace(_settings.Environment))
            {
                LogInformation("Checking environment: (" + _settings.Environment + ") OK!");
                return;
            }

            LogWarning("Checking environment: WARNING environment '" + _settings.Environment + "' is not set!");
        }

        protected void VerifyIfSettingsFileExists(string appSettingsKeyName)
        {
            //Check if settings file exist
            SettingsFileValidate.VerifyIfSettingsFileExists(appSettingsKeyName);
            LogInformation("Checking that settings file exist: (" + ConfigurationManager.AppSettings[appSettingsKeyName] + ") OK!");
        }

        private void WriteSourceInformation()
        {
            SourceInformationHelper.WriteSourceInformation(_settings, _version, _apiConnections);
        }

        protected void StartWebServiceHost(Type serviceType, Libraries.Contracts.ServiceContracts.IBaseContract serviceApi)
        {
            // Calling this again closes the previous host before building a new one.
            if (_webServiceHost != null)
            {
                Log("Closing Host that is expected to be closed.", LogLevel.WARNING);
                _webServiceHost.Close();
            }

            Log("Create new Host", LogLevel.DEBUG);
            _webServiceHost = new WebServiceHost(serviceType);
            _webServiceHost.Description.Behaviors.Add(new ServiceApiBehavior(() => serviceApi));

            Log("Set behavior and content type mapper for endpoints.", LogLevel.DEBUG);
            IEndpointBehavior behavior = new NewtonsoftJsonBehavior() { DefaultOutgoingRequestFormat = WebMessageFormat.Json, DefaultOutgoingResponseFormat = WebMessageFormat.Json };
            WebContentTypeMapper mapper = new NewtonsoftJsonContentTypeMapper();

            // Only endpoints with a web message encoder are given the JSON mapper and behavior and
            // are recorded as connections.
            foreach (var endpoint in _webServiceHost.Description.Endpoints)
            {
                if (endpoint.Binding != null && endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>() != null)
                {
                    var apiConnFwCore = new ApiConnection(endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"), _apiConnection.XApiKey);

                    LogInformation("Service URL: " + endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"));

                    // At debug level, the original address (still containing localhost) is logged
                    // as well.
                    Log(string.Format("Endpoint address: {0}", endpoint.Address), LogLevel.DEBUG);

                    // The types are compared exactly, so subclasses of these bindings do not get
                    // the mapper.
                    if (endpoint.Binding.GetType() == typeof(WebHttpBinding))
                        ((WebHttpBinding)endpoint.Binding).ContentTypeMapper = mapper;
                    else if (endpoint.Binding.GetType() == typeof(WebHttpRelayBinding))
                        ((WebHttpRelayBinding)endpoint.Binding).ContentTypeMapper = mapper;

                    endpoint.Behaviors.Add(behavior);

                    // Entries from earlier calls are not cleared, so they also appear in the
                    // README files.
                    _apiConnections.Add(apiConnFwCore);
                }
            }

            // The README files are written before `Open`, so they exist even if the host fails to
            // open.
            WriteSourceInformation();

            // Logs True or False for a non-empty key. If `XApiKey` were null, calling `ToString`
            // on it would throw.
            Log(string.Format("Connection is secured with an X-ApiKey : {0}", _apiConnection.XApiKey.ToString().Length > 0 ), LogLevel.DEBUG);
            Log("Opening host for connections...", LogLevel.DEBUG);
            _webServiceHost.Open();
            Log("Host started", LogLevel.DEBUG);
        }
    }
}
