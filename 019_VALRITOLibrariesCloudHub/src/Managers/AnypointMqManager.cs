using VALRITO.Libraries.Api;
using VALRITO.Libraries.CloudHub.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.CloudHub.Managers
{
    /// <summary>
    /// Wraps the MQ admin, stats and messaging endpoints. Every method returns null (or false) on
    /// failure and hands back the failed ApiResponse through the out parameter; on success the out
    /// parameter is null, except in GetMessagesWithLock.
    /// </summary>
    public class AnypointMqManager : BaseManager
    {
        /// <summary>
        /// Maximum number of queue names sent in one stats request by GetQueueDepth.
        /// </summary>
        private const int SPLITAMOUNT = 20;

        /// <summary>
        /// The MQ connection manager is stored in the base class; the CloudHub and hybrid managers
        /// stay null for this manager.
        /// </summary>
        public AnypointMqManager(ref AnypointMqConnectionManager anypointMqConnectionManager) : base(ref anypointMqConnectionManager)
        {
        }

        /// <summary>
        /// Creates a queue on AMQ
        /// </summary>
        /// <param name="name">The queue name</param>
        /// <param name="queue">The details of the queue to be created</param>
        /// <param name="response">Api Response object</param>
        /// <returns>The queue details or null if creation failed</returns>
        public AnypointMQQueueDetails CreateQueue(string name, AnypointMQQueueCoreDetails queue,
            out ApiResponse response)
        {
            // The queue name is inserted into the path unescaped, so names with '/', '?' or spaces
            // change the request URI.
            var requestUri = $"destinations/queues/{name}";

            var putResponse = anypointMqConnectionManager.PutRequest(requestUri, JsonConvert.SerializeObject(queue),
                AnypointMqAPIType.Admin);
            if (putResponse.Exception == null)
            {
                response = null;
                // The name is set from the argument because the created-queue body is deserialized
                // without relying on it carrying the name.
                var queueDetails = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(putResponse.Body);

                // Overwrites whatever name came back, so the returned object always carries the
                // caller's name.
                queueDetails.Name = name;
                return queueDetails;
            }
            response = putResponse;
            return null;
        }

        /// <summary>
        /// Updates a queue on AMQ
        /// </summary>
        /// <param name="name">The queue name</param>
        /// <param name="queue">The details of the queue to be updated</param>
        /// <param name="response">Api Response object</param>
        /// <returns>The queue details or null if the update failed</returns>
        public AnypointMQQueueDetails UpdateQueue(string name, AnypointMQQueueCoreDetails queue,
            out ApiResponse response)
        {
            var requestUri = $"destinations/queues/{name}";

            var patchResponse =
                anypointMqConnectionManager.PatchRequest(requestUri, JsonConvert.SerializeObject(queue),
                    AnypointMqAPIType.Admin);
            if (patchResponse.Exception == null)
            {
                response = null;
                // A PATCH sends the serialized core details; any property that serializes as null
                // is still sent.
                var queueDetails = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(patchResponse.Body);

                queueDetails.Name = name;
                return queueDetails;
            }

            response = patchResponse;
            return null;
        }

        /// <summary>
        /// Deletes a queue from AMQ by queue name
        /// </summary>
        /// <param name="name">The queue name</param>
        /// <returns>Returns true if the delete is successful</returns>
        public bool DeleteQueue(string name, out ApiResponse response)
        {
            var requestUri = $"destinations/queues/{name}";

            // The variable name is misleading: this is the DELETE response.
            var putResponse = anypointMqConnectionManager.DeleteRequest(requestUri, null, AnypointMqAPIType.Admin);
            if (putResponse.Exception == null)
            {
                response = null;
                // The body is parsed but the result is not used; a body that fails to deserialize
                // throws instead of returning true.
                var queueDetails = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(putResponse.Body);
                return true;
            }
            response = putResponse;
            return false;
        }

        /// <summary>
        /// Gets all the queues from AMQ
        /// </summary>
        /// <returns>A list of details for the queues in AMQ</returns>
        public List<AnypointMQQueueDetails> GetAllQueues(out ApiResponse response)
        {
            // The destinations list holds more than queues; the filter below keeps only entries
            // whose Type is exactly "queue".
            var requestUri = "destinations";

            var authResponse = anypointMqConnectionManager.GetRequest(requestUri, AnypointMqAPIType.Admin);
            if (authResponse.Exception == null)
            {
                response = null;
                // A null or "null" body deserializes to null and the Where call then throws.
                return JsonConvert.DeserializeObject<List<AnypointMQQueueDetails>>(authResponse.Body)
                    .Where(a => a.Type == "queue")
                    .ToList();
            }

            response = authResponse;

            return null;
        }

        /// <summary>
        /// Gets the queue details by queue name
        /// </summary>
        /// <param name="queueName">The queue name</param>
        public AnypointMQQueueDetails GetQueueByName(string queueName, out ApiResponse response)
        {
            var requestUri = $"destinations/queues/{queueName}";

            var authResponse = anypointMqConnectionManager.GetRequest(requestUri, AnypointMqAPIType.Admin);
            if (authResponse.Exception == null)
            {
                response = null;
                var queueDetails = JsonConvert.DeserializeObject<AnypointMQQueueDetails>(authResponse.Body);
                // Falls back to the requested name only when the response leaves Name blank,
                // unlike CreateQueue which always overwrites.
                queueDetails.Name = string.IsNullOrWhiteSpace(queueDetails.Name) ? queueName : queueDetails.Name;
                return queueDetails;
            }

            response = authResponse;

            return null;
        }

        /// <summary>
        /// Gets the queue depth by queue name
        /// </summary>
        /// <param name="queueNames">List of queue names</param>
        public List<AnypointMQStatsSimple> GetQueueDepth(List<string> queueNames, out ApiResponse response)
        {
            // Offset into queueNames of the next chunk to request.
            var splitAmount = 0;
            List<AnypointMQStatsSimple> queueStats = new List<AnypointMQStatsSimple>();

            // Sends the names in chunks of SPLITAMOUNT. With 45 names: requests of 20, 20 and 5.
            // An empty list still sends one request with no ids, since the exit test runs after
            // the request.
            while (true)
            {
                // The last chunk takes only what is left, so GetRange never reads past the end.
                var newAmount = splitAmount + SPLITAMOUNT > queueNames.Count
                    ? queueNames.Count - splitAmount
                    : SPLITAMOUNT;

                var names = queueNames.GetRange(splitAmount, newAmount);

                // Names are comma-joined without URL encoding; a name containing ',' or '&' breaks
                // the query.
                var requestUri = $"queues?destinationIds={string.Join(",", names)}";

                var statsResponse = anypointMqConnectionManager.GetRequest(requestUri, AnypointMqAPIType.Stats);
                if (statsResponse.Exception == null)
                {
                    response = null;
                    queueStats.AddRange(JsonConvert.DeserializeObject<List<AnypointMQStatsSimple>>(statsResponse.Body));
                }
                else
                {
                    response = statsResponse;
                    // Any failed chunk discards stats already gathered from earlier chunks.
                    return null;
                }

                splitAmount += newAmount;
                // Exit check after advancing; splitAmount equals Count once the final partial
                // chunk is consumed.
                if (splitAmount >= queueNames.Count)
                    break;
            }

            return queueStats;
        }

        /// <summary>
        /// Post a message to a queue in AMQ
        /// </summary>
        /// <param name="message">The message contents</param>
        public SendBatchResponse PostMessage(string queueName, AnypointMQMessage message, out ApiResponse response)
        {
            // A single message goes through the batch endpoint as a one-element list.
            var messageList = new List<AnypointMQMessage> {message};

            var messageResponses = PostMessages(queueName, messageList, out response);

            // Null on failure; also null if the service returns an empty list.
            return messageResponses?.FirstOrDefault();
        }

        /// <summary>
        /// Post messages to a queue in AMQ
        /// </summary>
        /// <param name="messages">List of messages contents</param>
        public List<SendBatchResponse> PostMessages(string queueName, List<AnypointMQMessage> messages, out ApiResponse response)
        {
            var messageResult = new List<SendBatchResponse>();
            var requestUri = $"destinations/{queueName}/messages";

            // Messages are sent with PUT to the Api endpoint, not the Admin one.
            var putResponse =
                anypointMqConnectionManager.PutRequest(requestUri, JsonConvert.SerializeObject(messages),
                    AnypointMqAPIType.Api);
            if (putResponse.Exception == null)
            {
                response = null;
                messageResult = JsonConvert.DeserializeObject<List<SendBatchResponse>>(putResponse.Body);
            }
            else
            {
                response = putResponse;
                return null;
            }

            return messageResult;
        }

        /// <summary>
        /// Gets the queue stats by queue name
        /// </summary>
        /// <param name="queueName">The queue name</param>
        public AnypointMqStats GetQueueStats(string queueName, out ApiResponse response)
        {
            // Stats are requested over a fixed period of 600 (seconds by the service's
            // convention), regardless of caller.
            var requestUri = $"queues/{queueName}/?period=600";

            var authResponse = anypointMqConnectionManager.GetRequest(requestUri, AnypointMqAPIType.Stats);
            if (authResponse.Exception == null)
            {
                response = null;
                return JsonConvert.DeserializeObject<AnypointMqStats>(authResponse.Body);
            }
            response = authResponse;

            return null;
        }
        /// <summary>
        /// Gets a batch of messages from the queue, locking them for the given time
        /// </summary>
        /// <param name="queueName">The queue name</param>
        public List<AnypointMQMessage> GetMessagesWithLock(string queueName, int batchSize, int lockTTL, out ApiResponse response)
        {
            // Long-polls for up to 10000 ms; batchSize and lockTtl are passed through unchecked.
            var requestUri = $"destinations/{queueName}/messages?pollingTime=10000&batchSize={batchSize}&lockTtl={lockTTL}";

            var authResponse = anypointMqConnectionManager.GetRequest(requestUri, AnypointMqAPIType.Api);
            if (authResponse.Exception == null)
            {
                // Unlike the other methods, the successful response is also returned through the
                // out parameter, so callers cannot treat a non-null response as failure here.
                response = authResponse;
                return JsonConvert.DeserializeObject<List<AnypointMQMessage>>(authResponse.Body);
            }
            response = authResponse;

            return null;
        }

        /// <summary>
        /// Gets a batch of messages from the queue without a lock
        /// </summary>
        /// <param name="queueName">The queue name</param>
        public List<AnypointMQMessage> GetMessages(string queueName, int batchSize, int lockTTL, out ApiResponse response)
        {
            // The lockTTL argument is ignored; a lock TTL of 0 is always sent.
            return GetMessagesWithLock(queueName, batchSize, 0, out response);
        }

        /// <summary>
        /// Gets the first message in the queue
        /// </summary>
        /// <param name="queueName">The queue name</param>
        public AnypointMQMessage GetFirstMessage(string queueName, out ApiResponse response)
        {
            // Requests a batch of one with no lock.
            var message = GetMessages(queueName, 1, 0, out response);

            return message?.FirstOrDefault();
        }

        /// <summary>
        /// Deletes a message from AMQ by queue name
        /// </summary>
        /// <param name="queueName">The queue name</param>
        /// <param name="messageToBeDeleted">The message to be deleted</param>
        /// <returns>The delete result or null if the delete failed</returns>
        public AckNackBatchResponse DeleteMessage(string queueName, MessageToBeDeleted messageToBeDeleted, out ApiResponse response)
        {
            // A single delete goes through the batch endpoint as a one-element list.
            var messages = new List<MessageToBeDeleted> { messageToBeDeleted };

            var deleteBatchResponses = DeleteMessages(queueName, messages, out response);

            return deleteBatchResponses?.FirstOrDefault();
        }

        /// <summary>
        /// Deletes messages from AMQ by queue name
        /// </summary>
        /// <param name="queueName">The queue name</param>
        /// <param name="messagesToBeDeleted">List of messages to be deleted</param>
        /// <returns>The delete results or null if the delete failed</returns>
        public List<AckNackBatchResponse> DeleteMessages(string queueName, List<MessageToBeDeleted> messagesToBeDeleted, out ApiResponse response)
        {
            var batchResponses = new List<AckNackBatchResponse>();
            var requestUri = $"destinations/{queueName}/messages";

            // The acknowledgement list travels as the body of a DELETE request.
            var deleteResponse =
                anypointMqConnectionManager.DeleteRequest(requestUri, JsonConvert.SerializeObject(messagesToBeDeleted), AnypointMqAPIType.Api);
            if (deleteResponse.Exception == null)
            {
                response = null;
                batchResponses = JsonConvert.DeserializeObject<List<AckNackBatchResponse>>(deleteResponse.Body);
            }
            else
            {
                response = deleteResponse;
                return null;
            }

            return batchResponses;
        }
    }
}
