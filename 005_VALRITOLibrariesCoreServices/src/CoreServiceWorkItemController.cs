/*
 * Serves as the base for core-service controllers, which get system-parameter and audit managers
 * and can host a REST web service. StartWebServiceHost closes any host already held, builds a new
 * WebServiceHost for the given type and supplies the API object through ServiceApiBehavior. It
 * then switches each web-encoded endpoint to Newtonsoft JSON and opens the host. _apiConnection
 * must be set before that call, because its log line dereferences it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Contracts.Formatters;
using VALRITO.Libraries.Contracts.Helpers;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Core;
using VALRITO.Libraries.Models.Generic.Diagnostics;
using Microsoft.ServiceBus;

namespace VALRITO.Libraries.CoreServices
{
    public abstract class CoreServiceWorkItemController : WorkItemControllerServiceCore
    {
        protected WebServiceHost _webServiceHost;

        protected ApiConnection _apiConnection;

        public readonly SystemParameterManager systemParameterManager;
        public readonly AuditManager auditManager;

        public CoreServiceWorkItemController(Type serviceType, ref IServiceSettings settings) : base(serviceType, ref settings)
        {
            // _settings and _currentUser are filled by the base constructor, which has already run
            // at this point.
            systemParameterManager = new SystemParameterManager(_settings.ConnectionString, _currentUser);
            auditManager = new AuditManager(_settings.ConnectionString, _currentUser);
        }

        protected void StartWebServiceHost(Type serviceType, IBaseContract serviceApi)
        {
            // Calling this again replaces the host, so the previous one is closed before the field
            // is overwritten.
            if (_webServiceHost != null)
            {
                Log("Closing the Web Service Host that is now also expected to close", LogLevel.INFO);
                _webServiceHost.Close();
            }

            Log("Creating a new host");
			_webServiceHost = new WebServiceHost(serviceType);
            // The factory lambda returns the same serviceApi instance on every call.
            _webServiceHost.Description.Behaviors.Add(new ServiceApiBehavior(() => serviceApi));

            Log("Set behavior and content type mapper for endpoints");
            IEndpointBehavior jsonFormatBehavior = new NewtonsoftJsonBehavior
            {
                DefaultOutgoingRequestFormat = WebMessageFormat.Json,
				DefaultOutgoingResponseFormat = WebMessageFormat.Json
            };
            WebContentTypeMapper webContentTypeMapper = new NewtonsoftJsonContentTypeMapper();
            foreach (ServiceEndpoint endpoint in _webServiceHost.Description.Endpoints)
            {
                if (endpoint.Binding is null)
                {
                    continue;
                }
                // Only endpoints whose binding has a web message encoding element get the JSON
                // mapper and behavior. Other endpoints keep their defaults.
                MessageEncodingBindingElement found = endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>();
                if (found != null)
                {
                    Log($"Endpoint address: {endpoint.Address}");
                    // Exact type matching means that subclasses of these bindings still get the
                    // JSON behavior but keep their own content type mapper.
                    if (endpoint.Binding.GetType() == typeof(WebHttpBinding))
                    {
                        ((WebHttpBinding)endpoint.Binding).ContentTypeMapper = webContentTypeMapper;
                    }
                    else if (endpoint.Binding.GetType() == typeof(WebHttpRelayBinding))
                    {
                        ((WebHttpRelayBinding)endpoint.Binding).ContentTypeMapper = webContentTypeMapper;
                    }
					endpoint.Behaviors.Add(jsonFormatBehavior);
				}
			}
			// This logs true only when XApiKey is non-null and its string is non-empty.
			Log($"Connection is secure using an X-ApiKey: {(_apiConnection.XApiKey?.ToString().Length > 0)}");
            Log("Opening host for connections...");
            _webServiceHost.Open();
            Log("Host started OK!");
        }

    }
}
