/*
 * Wraps Azure Resource Manager calls for Standard Logic Apps that are hosted as sites. It lists
 * and reads workflows, switches a workflow on or off through the site's app settings, reads runs
 * along with their tracked properties, lists run actions and repetitions, and resubmits runs
 * singly or in one batch. Plain reads go through the inherited GetList, Get and Post helpers.
 * Toggling, run reads and resubmits call the management connection directly and raise
 * ApiResponseException when the response carries an exception. The subscription and resource group
 * given to the constructor are built into every URL.
 */
using Flurl.Util;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Exceptions;
using VALRITO.Libraries.Api.Providers;
using VALRITO.Libraries.Azure;
using VALRITO.Libraries.Azure.Connections.Abstracts;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.AppServices.WebSites.Config;
using VALRITO.Libraries.Azure.Models.LogicApps.Standard.Workflows;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;
using VALRITO.Libraries.Common.Extensions;
using VALRITO.Libraries.Common.Generic;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Azure.Managers
{
    public class LogicAppsManagerStandard : _BaseResourceManager
    {
        /// <summary>
        /// Used only to record failures while collecting tracked properties in GetWorkflowRun,
        /// which are logged rather than thrown.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Logic Apps Manager");

        public LogicAppsManagerStandard(IAzureApiConnection azureApiConnection, String subscriptionId, String resourceGroup, String subscriptionName) : base(azureApiConnection, subscriptionId, resourceGroup, subscriptionName)
        {
        }

        public List<Workflow> GetWorkflows(string siteName)
        {
            return GetList<Workflow>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/workflows",
                ApiVersion.V_2022_03_01);
        }

        public Workflow GetWorkflow(string siteName, string workflowName)
        {
            return Get<Workflow>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/workflows/{workflowName}",
                ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Returns the app settings of the whole site, not of one workflow, by posting to the
        /// appsettings list endpoint. EnableDisableWorkflow reads the current settings through this
        /// method before changing them.
        /// </summary>
        public AppSettings GetWorkflowDetails(string siteName, string workflowName)
        {
            string url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/config/appsettings/list";
            var headers = new Dictionary<string, string>()
            {
                { "commandName", "Microsoft_Azure_EMA.getAppSettings"}
            };

            return Post<AppSettings>(url, headers: headers, apiVersion: ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Writes the FlowState key for one workflow into the settings in memory and sends nothing.
        /// For workflow "orders" with enable true, "Workflows.orders.FlowState" becomes "Enabled".
        /// An existing value is overwritten, otherwise the key is added. Null settings are left as
        /// they are, and a non-null Properties dictionary is assumed.
        /// </summary>
        private void UpdateAppSettingsEnabledDisabled(ref AppSettings appSettings, string workflowName, bool enable)
        {
            if (appSettings == null)
            {
                return;
            }

            var flowKey = $"Workflows.{workflowName}.FlowState";
            if( appSettings.Properties.ContainsKey(flowKey) )
            {
                appSettings.Properties[flowKey] = enable ? "Enabled" : "Disabled";
            }
            else
            {
                appSettings.Properties.Add(flowKey, enable ? "Enabled" : "Disabled");
            }
        }

        public bool EnableWorkflow(string siteName, string workflowName)
        {
            return EnableDisableWorkflow(siteName, workflowName, true);
        }

        public bool DisableWorkflow(string siteName, string workflowName)
        {
             return EnableDisableWorkflow(siteName, workflowName, false);
        }

        /// <summary>
        /// Read-modify-write on the site's settings. The PUT replaces the full settings set, so
        /// fetching first keeps every other setting while only the FlowState key changes.
        /// </summary>
        private bool EnableDisableWorkflow(string siteName, string workflowName, bool enable)
        {
            var details = GetWorkflowDetails(siteName, workflowName);

            UpdateAppSettingsEnabledDisabled(ref details, workflowName, enable);

            string url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/config/appsettings";
            var body = JsonConvert.SerializeObject(details, Formatting.None);
            var headers = new Dictionary<string, string>()
            {
                { "commandName", "Microsoft_Azure_EMA.setAppSettings"}
            };

            var response = _azureApiConnection.Managment.HttpPut(url, headers: headers, body: body, apiVersion: ApiVersion.V_2022_03_01);

            // Any status other than 200 gives false. Unlike the run methods, the response
            // exception is not checked here, so a failed call also returns false instead of
            // throwing.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads one run through the host runtime management API. Tracked property names are taken
        /// from the workflow definition in the response body, and that definition is part of what
        /// expand asks the API to include.
        /// </summary>
        public WorkflowRun GetWorkflowRun(String logicAppStandardName, String workflowName, String runName, Boolean expand = false)
        {
            var queryParams = new Flurl.QueryParamCollection();

            if (expand)
            {
                queryParams.Add("$expand", "properties/actions,properties/connectionParameters,workflow/properties");
            }

            var response = _azureApiConnection.Managment.HttpGet($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{logicAppStandardName}/hostruntime/runtime/webhooks//workflow/api/management/workflows/{workflowName}/runs/{runName}", queryParams, ApiVersion.V_2018_11_01);

            if (response.Exception != null)
            {
                throw new ApiResponseException(response);
            }
                        
            // The run is deserialized before the tracked-property pass, so an error in that pass
            // is logged and the run is still returned without the names that were not collected.
            var responseBody = JsonConvert.DeserializeObject<WorkflowRun>(response.Body);

            try
            {
                // The body is parsed a second time as a JObject because the definition's
                // trackedProperties are read as raw JSON rather than from the typed model.
                JObject jsonApiResponse = JObject.Parse(response.Body);

                if (responseBody.Properties != null && responseBody.Properties.Actions != null)
                {
                    foreach (var action in responseBody.Properties.Actions)
                    {
                        // Actions whose status Strings.Compare matches against "Skipped" are
                        // passed over, so only actions that took part in the run add names.
                        if (!Strings.Compare(action.Value.Status, "Skipped"))
                        {
                            // Searches the definition's actions for tokens matching the run
                            // action's key. This lets an action nested inside scopes or conditions
                            // be found by name.
                            var actionTokens = jsonApiResponse.SelectToken("$.properties.workflow.properties.definition.actions")
                               .FindTokens(action.Key);

                            foreach (JToken actionToken in actionTokens)
                            {
                                var trackedProperiesToken = actionToken.SelectToken("trackedProperties");

                                if (trackedProperiesToken != null)
                                {
                                    // Only the property names under trackedProperties are
                                    // collected, not their values. Each matching token adds its
                                    // names.
                                    var properties = trackedProperiesToken.Children<JProperty>();

                                    foreach (var property in properties)
                                    {
                                        responseBody.TrackedProperties.Add(property.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get tracked properties from api response body", ex);
            }

            return responseBody;
        }

        /// <summary>
        /// Goes to the same management path as the run read, but through the list helper and the
        /// 2022-03-01 API version.
        /// </summary>
        public List<WorkflowRunAction> GetWorkflowRunActions(String logicAppStandardName, String workflowName, String runName)
        {
            return GetList<WorkflowRunAction>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{logicAppStandardName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/runs/{runName}/actions", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Lists the repetitions of one action, such as the iterations of a loop, for the given
        /// run.
        /// </summary>
        public List<WorkflowRunActionRepetition> GetWorkflowRunActionsRepetitions(String logicAppStandardName, String workflowName, String runName, String actionName)
        {
            return GetList<WorkflowRunActionRepetition>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{logicAppStandardName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/runs/{runName}/actions/{actionName}/repetitions", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// The run id is used as the trigger history id. The method either returns true or throws,
        /// so it never returns false.
        /// </summary>
        public Boolean ResubmitRun(String logicAppName, String workflowName, String runId, String triggerName)
        {
            string url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{logicAppName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/triggers/{triggerName}/histories/{runId}/resubmit";

            var response = _azureApiConnection.Managment.HttpPost(url, ApiVersion.V_2018_11_01);

            if (response.Exception != null)
            {
                throw new ApiResponseException(response);
            }

            return true;
        }


        /// <summary>
        /// Sends every resubmit as a single ARM batch call instead of one request per run. Each
        /// sub-request is named with its run id so that each result in the response can be matched
        /// back to its run.
        /// </summary>
        public List<ResubmitWorkflowRunResult> ResubmitRuns(String logicAppName, String workflowName, List<ResubmitWorkflowRun> runs)
        {
            var requests = new BatchRequest() { requests = new List<Request>() };

            foreach (var run in runs)
            {
                // Sub-requests in a batch need the full URL including the API version, so
                // FinalizeUrl on the concrete Azure_Api builds it. Any other connection type makes
                // this cast throw InvalidCastException.
                var url = (string)((Azure_Api)_azureApiConnection.Managment).FinalizeUrl($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{logicAppName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/triggers/{run.Trigger}/histories/{run.Id}/resubmit", null, ApiVersion.V_2018_11_01);
                requests.requests.Add(new Request() { httpMethod = "POST", name = run.Id, url = url });
            }

            // The batch endpoint uses its own API version, 2020-06-01, while the inner resubmit
            // URLs keep 2018-11-01.
            var response = _azureApiConnection.Managment.HttpPost($"/batch", body: JsonConvert.SerializeObject(requests), apiVersion: ApiVersion.V_2020_06_01);

            if (response.Exception != null)
            {
                throw new ApiResponseException(response);
            }

            var results = new List<ResubmitWorkflowRunResult>();

            var deserializeObject = JsonConvert.DeserializeObject<dynamic>(response.Body);
            foreach (dynamic responseSet in deserializeObject.responses)
            {
                var hasHeaders = false;
                // The flag is true only for status 200 or 202. For example 202 gives true and 409
                // gives false.
                if (responseSet.httpStatusCode == 202 || responseSet.httpStatusCode == 200)
                {
                    hasHeaders = true;
                }

                string body = null;
                if (responseSet.body != null)
                {
                    // The body of a sub-response is turned back into JSON text so that it fits the
                    // string Body of ApiResponse.
                    body = responseSet.body.ToString();
                }

                Dictionary<string, string> headers = null;
                if (responseSet.headers != null)
                {
                    headers = new Dictionary<string, string>();
                    foreach (dynamic headerSet in responseSet.headers)
                    {
                        // Each header becomes a name and value pair. Value.Value reads the raw
                        // value held inside the JSON token.
                        headers.Add(headerSet.Name, headerSet.Value.Value);
                    }
                }

                // The interpolation turns the dynamic name into a string, and the numeric status
                // code is cast to HttpStatusCode.
                results.Add(new ResubmitWorkflowRunResult($"{responseSet.name}", hasHeaders, new ApiResponse() { StatusCode = (System.Net.HttpStatusCode)responseSet.httpStatusCode, Body = body, Headers = headers }));
            }

            return results;
        }
    }
}
