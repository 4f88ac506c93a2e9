/*
 * Page of deployments with a total count; it has no access modifier, so it is internal to this
 * assembly.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.CloudHub.Model
{

    [Serializable]
    class DeploymentsApiResult
    {
        public List<Deployment> data { get; set; }
        public int total { get; set; }
    }

}
