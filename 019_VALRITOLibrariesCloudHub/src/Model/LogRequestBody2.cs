/*
 * Request body for a log search, serialized with the keys named in its attributes. Every property
 * is always written: unset numbers go out as 0, Descending as false, and unset strings as null,
 * since no null handling is set here.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class LogRequestBody2
    {
        [JsonProperty("deploymentId")]
        public string DeploymentId { get; set; }

        [JsonProperty("instanceId")]
        public string InstanceId { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("startTime")]
        public long StartTime { get; set; }

        [JsonProperty("endTime")]
        public long EndTime { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        /// <summary>
        /// Loggers filtering. For example: com.mycompany.endpont,org.mule.routing.
        /// Optional
        /// </summary>
        [JsonProperty("loggerName")]
        public string LoggerName { get; set; }

        /// <summary>
        /// Thread name filtering. For example: http.requester,batch.loader.2.
        /// Optional
        /// </summary>
        [JsonProperty("threadName")]
        public string ThreadName { get; set; }

        /// <summary>
        /// Limit and LimitMsgLen get no default in this class, so leaving them unset sends 0 for
        /// each.
        /// </summary>
        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("limitMsgLen")]
        public int LimitMsgLen { get; set; }

        [JsonProperty("descending")]
        public bool Descending { get; set; }

        // paging

        [JsonProperty("upperId")]
        public string UpperId { get; set; }

        [JsonProperty("lowerId")]
        public string LowerId { get; set; }

    }

}
