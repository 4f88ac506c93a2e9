/*
 * Models the cluster summary. OverviewApiResult receives the overview JSON, and ConvertToOverView
 * copies its version, cluster and node fields into a public Overview. ConvertToOverView also turns
 * each ListenersApiResult into a Listener through ListenersApiResultToListener.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    [Serializable]
    public class Overview
    {
        public string ManagementVersion { get; set; }
        public string RabbitmqVersion { get; set; }
        public string ClusterName { get; set; }
        public string Node { get; set; }
        public List<Listener> Listeners { get; set; }
    }

    [Serializable]
    internal class OverviewApiResult
    {
        /// <summary>
        /// The attribute names equal the property names, so they pin binding to the exact JSON
        /// keys.
        /// </summary>
        [JsonProperty("management_version")]
        public string management_version { get; set; }

        [JsonProperty("rabbitmq_version")]
        public string rabbitmq_version { get; set; }

        [JsonProperty("cluster_name")]
        public string cluster_name { get; set; }

        /// <summary>
        /// No attribute here, so Json.NET binds this by plain name matching.
        /// </summary>
        public string node { get; set; }

        public List<ListenersApiResult> listeners { get; set; }

        internal Overview ConvertToOverView()
        {
            return new Overview()
            {
                ManagementVersion = management_version,
                RabbitmqVersion = rabbitmq_version,
                ClusterName = cluster_name,
                Node = node,
                Listeners = listeners.ConvertAll<Listener>(new Converter<ListenersApiResult, Listener>(ListenersApiResultToListener))
            };
        }

        /// <summary>
        /// Copies node, port and protocol field by field; the port stays an int.
        /// </summary>
        internal Listener ListenersApiResultToListener(ListenersApiResult l)
        {
            return new Listener()
            {
                Node = l.node,
                Port = l.port,
                Protocol = l.protocol
            };
        }
    }

    /// <summary>
    /// Public, unlike the other result types. It has no conversion method of its own:
    /// OverviewApiResult converts it.
    /// </summary>
    public class ListenersApiResult
    {
        public string node { get; set; }
        public string protocol { get; set; }
        public int port { get; set; }
    }
}
