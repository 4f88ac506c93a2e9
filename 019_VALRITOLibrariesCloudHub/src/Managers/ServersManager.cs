/*
 * Reads server, application, log and deployment data through the hybrid or CloudHub connection
 * managers held by the base class, and deserializes the JSON bodies. Most methods return the
 * parsed data and set the out response to null on success. On failure they return null and hand
 * back the failed ApiResponse, so the caller can inspect its status and body. Server listing uses
 * the hybrid manager, while applications, logs and deployments use the CloudHub manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.CloudHub.Model;
using Newtonsoft.Json;

namespace VALRITO.Libraries.CloudHub.Managers
{
    public class ServersManager : BaseManager
    {
        public ServersManager(ref CloudHubConnectionManager cloudHubConnectionManager, ref HybridConnectionManager hybridConnectionManager) : base(ref cloudHubConnectionManager, ref hybridConnectionManager)
        {
        }

        public List<Server> GetServers(out ApiResponse response)
        {
            string requestUri = "servers";
            var serverResponse = hybridConnectionManager.GetRequest(requestUri);

            if (serverResponse.Exception == null)
            {
                response = null;
                // Success means no exception was recorded. The body is then parsed as a
                // ServerResponse and its Data list is returned.
                return JsonConvert.DeserializeObject<ServerResponse>(serverResponse.Body).Data;
            }
            response = serverResponse;
            return null;
        }

        /// <summary>
        /// Only the application name and limit are used to build the request; the other arguments
        /// are not applied; on an HTTP error or an empty body null is returned.
        /// </summary>
        public List<LogEvent> GetLogs(string applicationName, string deploymentId, string instanceId, long startTime, long endTime, string filter, int limit, int maxMessageLength, bool descending)
        {
            string requestUri = "applications/" + applicationName + "/logs?limit=" + limit;

            var logResponse = cloudHubConnectionManager.GetRequest(requestUri);
            if (logResponse.Exception != null || logResponse.Body == null)
            {
                return null;
            }

            // Each log entry from the API is converted to a LogEvent. A body that deserializes to
            // null gives null.
            return JsonConvert.DeserializeObject<List<LogEventApiResult>>(logResponse.Body)?.Select(l => l.ConvertToLogEvent()).ToList();
        }



        public Application GetApplicationByName(string applicationName, out ApiResponse response)
        {
            var requestUri = $"applications/{applicationName}";

            var applicationResponse = cloudHubConnectionManager.GetRequest(requestUri);
            if (applicationResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<Application>(applicationResponse.Body);
            }
            response = applicationResponse;
            return null;
        }

        public List<Deployment> GetDeploymentsByApplicationName(string applicationName, int numberOfItems, int page, out VALRITO.Libraries.Api.ApiResponse response)
        {
            int limit = numberOfItems;
            // Pages start at 1: page 3 with 25 items gives offset 50.
            int offset = (page - 1) * numberOfItems;

            var requestUri = $"applications/{applicationName}/deployments?limit={limit}&offset={offset}&orderByDate=DESC";
            var deploymentResponse = cloudHubConnectionManager.GetRequest(requestUri);

            if (deploymentResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<DeploymentsApiResult>(deploymentResponse.Body).data;
            }
            response = deploymentResponse;
            return null;
        }

        public List<Deployment> GetDeploymentsByApplicationName(string applicationName, out VALRITO.Libraries.Api.ApiResponse response)
        {
            // By default this fetches the first page of 25 deployments, newest first.
            int numberOfItems = 25;
            int page = 1;
            

            return GetDeploymentsByApplicationName(applicationName, numberOfItems, page, out response);
        }
    }
}
