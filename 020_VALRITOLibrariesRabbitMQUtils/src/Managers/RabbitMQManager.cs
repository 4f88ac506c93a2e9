/*
 * Reads queue, node, overview and current-user data from the RabbitMQ management HTTP API through
 * the shared connection manager and maps the JSON into public model types. Each method sends a GET
 * for one resource path. When the response has no exception, it deserializes the body with
 * Json.NET into an internal ApiResult type and converts that. Otherwise it returns null and passes
 * the failed ApiResponse out. On success the out parameter is null, so a non-null out value marks
 * failure.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.RabbitMQ.Utils.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace VALRITO.Libraries.RabbitMQ.Utils.Managers
{
    public class RabbitMQManager : BaseManager
    {
        public RabbitMQManager(ref RabbitMQConnectionManager RabbitMQConnectionManager) : base(ref RabbitMQConnectionManager) { }

        public List<Queue> GetQueues(out ApiResponse response)
        {
            string request = "queues";
            ApiResponse apiResponse = RabbitMQConnectionManager.GetRequest(request);

            if (apiResponse.Exception == null)
            {
                response = null;
                // A body of "[]" yields an empty list; a body of "null" makes DeserializeObject
                // return null, and Select then throws.
                return JsonConvert.DeserializeObject<List<QueueApiResult>>(apiResponse.Body).Select(a => a.ConvertToQueue()).ToList();
            }
            else
            {
                response = apiResponse;
                return null;
            }
        }

        public Queue GetQueue(string vhostName, string queueName, out ApiResponse response)
        {
            // Both segments are URL-encoded, so the vhost "/" becomes "%2f" and a queue named
            // orders is requested as "queues/%2f/orders".
            string request = string.Format("queues/{0}/{1}", HttpUtility.UrlEncode(vhostName), HttpUtility.UrlEncode(queueName));
            ApiResponse apiResponse = RabbitMQConnectionManager.GetRequest(request);

            if (apiResponse.Exception == null)
            {
                response = null;
                // A non-JSON body makes DeserializeObject throw here; only request failures are
                // returned through the out parameter.
                return JsonConvert.DeserializeObject<QueueApiResult>(apiResponse.Body).ConvertToQueue();
            }
            else
            {
                response = apiResponse;
                return null;
            }
        }

        public Overview GetOverview(out ApiResponse response)
        {
            string request = "overview";
            ApiResponse apiResponse = RabbitMQConnectionManager.GetRequest(request);

            if (apiResponse.Exception == null)
            {
                response = null;
                // ConvertToOverView also converts the listeners list, so an overview without
                // listeners fails inside that conversion.
                return JsonConvert.DeserializeObject<OverviewApiResult>(apiResponse.Body).ConvertToOverView();
            }
            else
            {
                response = apiResponse;
                return null;
            }
        }

        public WhoAmI WhoAmI(out ApiResponse response)
        {
            string request = "whoami";
            ApiResponse apiResponse = RabbitMQConnectionManager.GetRequest(request);

            if (apiResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<WhoAmIApiResult>(apiResponse.Body).ConvertToWhoAmI();
            }
            else
            {
                response = apiResponse;
                return null;
            }
        }

        public List<Node> GetNodes(out ApiResponse response)
        {
            string request = "nodes";
            ApiResponse apiResponse = RabbitMQConnectionManager.GetRequest(request);

            if (apiResponse.Exception == null)
            {
                response = null;
                // Each node entry is converted separately, preserving the order the API returned.
                return JsonConvert.DeserializeObject<List<NodeApiResult>>(apiResponse.Body).Select(a => a.ConvertToNode()).ToList();
            }
            else
            {
                response = apiResponse;
                return null;
            }
        }

        public Node GetNode(string nodeName, out ApiResponse response)
        {
            // Node names often contain '@', which UrlEncode turns into "%40".
            string nodeNameEncoded = HttpUtility.UrlEncode(nodeName);
            string request = "nodes/" + nodeNameEncoded;
            ApiResponse apiResponse = RabbitMQConnectionManager.GetRequest(request);

            if (apiResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<NodeApiResult>(apiResponse.Body).ConvertToNode();
            }
            else
            {
                response = apiResponse;
                return null;
            }
        }
    }
}
