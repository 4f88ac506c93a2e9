/*
 * Deployment instance record, bound to JSON by matching lower-case property names, with IP, status
 * and region kept as strings.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class Instance
    {
        public string instanceId { get; set; }
        public string publicIPAddress { get; set; }
        public string status { get; set; }
        public string region { get; set; }
    }
}
