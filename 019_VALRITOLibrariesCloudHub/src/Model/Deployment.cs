/*
 * Deployment record whose lower-case property names match the JSON keys, so Json.NET binds them
 * without attributes; times stay strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class Deployment
    {
        public string deploymentId { get; set; }
        public string createTime { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public List<Instance> instances { get; set; }
    }

}
