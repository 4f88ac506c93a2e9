/*
 * Reads CloudHub application, deployment and log data through the connection managers inherited
 * from BaseManager and deserializes each JSON body into model objects. On success each method
 * returns the parsed result and sets its out ApiResponse to null. When the request carried an
 * exception, it returns null and hands back the failing ApiResponse; GetLogs has no out parameter
 * and returns only null. The hybrid listing goes through the hybrid connection manager, which only
 * the two-argument constructor supplies.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.CloudHub.Model;
using Newtonsoft.Json;
using System;

using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.CloudHub.Managers
{
    public class ApplicationsManager : BaseManager
    {
        /// <summary>
        /// With this constructor the hybrid connection manager stays null, so GetApplicationsHybrid
        /// can't be used.
        /// </summary>
        public ApplicationsManager( ref CloudHubConnectionManager cloudHubConnectionManager ) : base( ref cloudHubConnectionManager )
        {

        }

        public ApplicationsManager( ref CloudHubConnectionManager cloudHubConnectionManager, ref HybridConnectionManager hybridConnectionManager ) :
            base( ref cloudHubConnectionManager, ref hybridConnectionManager )

        {
        }

        public List<Application> GetApplications( out ApiResponse response )
        {
            var requestUri = "applications";

            var authResponse = cloudHubConnectionManager.GetRequest(requestUri);
            if (authResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<List<Application>>(authResponse.Body);
            }
            response = authResponse;
            return null;                   
        }

        public List<Application> GetApplicationsHybrid( out ApiResponse response )
        {
            var requestUri = "applications";

            // Same request path as GetApplications, but sent through the hybrid connection manager
            // and its base URI.
            var authResponse = hybridConnectionManager.GetRequest(requestUri);
            if (authResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<List<Application>>(authResponse.Body);
            }
            response = authResponse;
            return null;
        }


        public Application GetApplicationByName( string applicationName, out ApiResponse response)
        {
            var requestUri = "applications/" + applicationName;
            var authResponse = cloudHubConnectionManager.GetRequest(requestUri);
            if (authResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<Application>(authResponse.Body);
            }
            response = authResponse;
            return null;
        }

        /// <summary>
        /// Page numbers start at 1; each page holds numberOfItems deployments, newest first.
        /// </summary>
        public List<Deployment> GetDeploymentsByApplicationName(string applicationName, int numberOfItems, int page, out ApiResponse response)
        {
            var limit = numberOfItems;
            // For example, page 3 with 25 items gives offset 50, and page 1 gives offset 0.
            var offset = (page - 1) * numberOfItems;
            var requestUri = $"applications/{applicationName}" + $"/deployments?limit={limit}&offset={offset}&orderByDate=DESC";
            var authResponse = cloudHubConnectionManager.GetRequest(requestUri);
            if (authResponse.Exception == null)
            {
                response = null;
                var v2result = JsonConvert.DeserializeObject<DeploymentsApiResult>(authResponse.Body);
                // The deployments API wraps the list in an object, so only its data member is
                // returned.
                return v2result.data;
            }
            response = authResponse;
            return null;
        }

        public List<Deployment> GetDeploymentsByApplicationName(string applicationName, out ApiResponse response)
        {
            // Returns the first page of the 25 newest deployments.
            return GetDeploymentsByApplicationName(applicationName, 25, 1, out response);
        }


        public List<LogEvent> GetLogs(string applicationName
                                         , string deploymentId
                                         , string instanceId
                                         , long startTime
                                         , long endTime
                                         , string filter
                                         , int limit
                                         , int maxMessageLength
                                         , bool descending)
        {
            // The request carries only the application name and the limit.
            var requestUri = $"applications/{applicationName}" + $"/logs?limit={limit}";

            // On error the body may be null or an error payload, so no list is returned then.
            var authResponse = cloudHubConnectionManager.GetRequest(requestUri);
            // Failure is reported only through a null return, since this method has no out
            // ApiResponse.
            if (authResponse.Exception != null || authResponse.Body == null)
            {
                return null;
            }

            var logEventsApiResult = JsonConvert.DeserializeObject<List<LogEventApiResult>>(authResponse.Body);
            if (logEventsApiResult == null)
            {
                return null;
            }

            // Each raw log entry is converted to a LogEvent, keeping the API's order.
            var tmpResult = logEventsApiResult.Select(l => l.ConvertToLogEvent()).ToList();

            return tmpResult;
        }
    }
}
