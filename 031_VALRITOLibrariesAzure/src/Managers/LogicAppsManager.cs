using Flurl;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Exceptions;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.LogicApps.Workflows;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using VALRITO.Libraries.Common.Extensions;
using log4net;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;
using VALRITO.Libraries.Azure.Models.LogicApps.Builder.Batch;
using System;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowTriggers;
using VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;

namespace VALRITO.Libraries.Azure.Managers
{
	/// <summary>
	/// Responsible for management of a Logic App(s)
	/// </summary>
	public class LogicAppsManager : _BaseResourceManager, ILogicAppsManager
	{
		private static readonly ILog _log = LogManager.GetLogger("Logic Apps Manager");

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="azureApiConnection">A pre-configured API Connection</param>
		/// <param name="subscriptionId">The subscription ID that will be used when sending requests</param>
		/// <param name="resourceGroup">The resource group that will be used when sending requests</param>
		/// <param name="subscriptionName">The name of the subscription</param>
		public LogicAppsManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup, string subscriptionName) : base(azureApiConnection, subscriptionId, resourceGroup, subscriptionName) { }

		/// <summary>
		/// Lists a collections of workflows.
		/// </summary>
		/// <returns>A list of the <see cref="Workflow"/> type containing the available workflows</returns>
		public List<Workflow> GetWorkflows()
		{
			return GetList<Workflow>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows", ApiVersion.V_2016_06_01);
		}

		/// <summary>
		/// Gets a specific workflow
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <returns>A <see cref="Workflow"/> type object</returns>
		public Workflow GetWorkflow(string workflowName)
		{
			return Get<Workflow>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}", ApiVersion.V_2016_06_01);
		}

		/// <summary>
		/// Get a workflow instance detail
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <param name="runName">The ID of the instance</param>
		/// <param name="expand">Expand the request with more information</param>
		/// <returns>A <see cref="WorkflowRun"/> type object</returns>
		public WorkflowRun GetWorkflowRun(string workflowName, string runName, bool expand = false)
		{
			QueryParamCollection queryParamCollection = new QueryParamCollection();

			if(expand)
			{
				// Expanding adds the run's actions, connection parameters and the workflow
				// definition, which the tracked property lookup below relies on.
				queryParamCollection.Add("$expand", $"properties/actions,properties/connectionParameters,workflow/properties");
			}

			ApiResponse apiResponse = _azureApiConnection.Managment.HttpGet($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/runs/{runName}", queryParamCollection, ApiVersion.V_2016_10_01);

			// An error response throws before deserialization, so callers never get a run built
			// from a failed body.
			if(apiResponse.Exception != null)
			{
				throw new ApiResponseException(apiResponse);
			}

			//Deserialize the run instance
			WorkflowRun workflowRun = JsonConvert.DeserializeObject<WorkflowRun>(apiResponse.Body);

			// Parsing tracked properties is best effort: any failure here is logged and the run
			// deserialized above is still returned, so TrackedProperties may be partial or empty.
			try
			{
				//Parse the patched string to a new JObject
				JObject parse = JObject.Parse(apiResponse.Body);

				//If the instance contains Properties and the Properties have Actions
				if(workflowRun.Properties != null && workflowRun.Properties.Actions != null)
				{
					//Loop trough each action
					foreach(KeyValuePair<string, WorkflowRunActionProperties> item in workflowRun.Properties.Actions)
					{
						//If the action was not skipped
						if(!Strings.Compare(item.Value.Status, "Skipped"))
						{
							//Get the tracked properties inside the token
							foreach(JToken token in parse.SelectToken($"$.properties.workflow.properties.definition.actions").FindTokens(item.Key))
							{
								var tt = token.SelectToken("trackedProperties");
								if(tt != null)
								{
									JEnumerable<JProperty> trackedProperties = tt.Children<JProperty>();

									foreach(var prop in trackedProperties)
									{
										// Names are appended per matching token and per action, so
										// the same property name can appear more than once in
										// TrackedProperties.
										workflowRun.TrackedProperties.Add(prop.Name);
									}

								}

							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				_log.Error("Failed to get tracked properties from api response body", ex);
			}


			return workflowRun;
		}

		/// <summary>
		/// Gets the available actions for a specific instance
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <param name="runName">The ID of the instance</param>
		/// <returns>A liast of  <see cref="WorkflowRunAction"/> containing the instance actions</returns>
		public List<WorkflowRunAction> GetWorkflowRunActions(string workflowName, string runName)
		{
			return GetList<WorkflowRunAction>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/runs/{runName}/actions", ApiVersion.V_2016_10_01);
		}

		/// <summary>
		/// Gets the available repetitions an instances action might have. 
		/// This is relevant when the action is used inside a loop
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <param name="runName">The ID of the instance</param>
		/// <param name="actionName">The name of the action</param>
		/// <returns>A list of <see cref="WorkflowRunActionRepetition"/> containing the available repetitions</returns>
		public List<WorkflowRunActionRepetition> GetWorkflowRunActionsRepetitions(string workflowName, string runName, string actionName)
		{
			return GetList<WorkflowRunActionRepetition>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/runs/{runName}/actions/{actionName}/repetitions", ApiVersion.V_2016_10_01);
		}

		/// <summary>
		/// Enables a workflow
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <returns>A boolean indicating the result</returns>
		public bool EnableWorkflow(string workflowName)
		{
			string url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/enable";
			// Only an exact 200 counts as enabled; any other status, including other 2xx codes,
			// returns false without throwing.
			ApiResponse response = _azureApiConnection.Managment.HttpPost(url, ApiVersion.V_2016_06_01);

			if(response.StatusCode == HttpStatusCode.OK)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Disables a workflow
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <returns>A boolean indicating the result</returns>
		public bool DisableWorkflow(string workflowName)
		{
			string url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/disable";
			// Same rule as enabling: only 200 returns true, and failures are reported as false
			// rather than thrown.
			ApiResponse response = _azureApiConnection.Managment.HttpPost(url, ApiVersion.V_2016_06_01);

			if(response.StatusCode == HttpStatusCode.OK)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Lists all available triggers for a workflow
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <returns>A <see cref="WorkflowTrigger"/> contianing the workflows</returns>
		public List<WorkflowTrigger> GetTriggers(string workflowName)
		{
			return GetList<WorkflowTrigger>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/triggers", ApiVersion.V_2016_06_01);
		}

		/// <summary>
		/// Gets the name of the logic app trigger
		/// </summary>
		/// <exception cref="Exception"></exception>
		public string GetTrigger(string logicAppName)
		{

			//Create the url
			string url = $"/subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{logicAppName}/triggers";

			//Execute the request
			ApiResponse response = _azureApiConnection.Managment.HttpGet(url, apiVersion: ApiVersion.V_2016_06_01);

			//If the request was successful
			if(response.Exception == null)
			{
				// Only the first trigger in the returned list is used; an empty list makes the
				// indexer throw instead of returning null.
				dynamic res = JsonConvert.DeserializeObject<dynamic>(response.Body);

				//Trigger name
				return res.value[0].name;
			}
			else
			{
				//Fail
				throw new Exception("Could not get the name of the trigger");
			}

		}

		/// <summary>
		/// Re-submits an existing run
		/// </summary>
		/// <param name="logicAppName">The name of the logic app</param>
		/// <param name="triggerName">The name of the LAs trigger</param>
		/// <param name="runId">The ID of the run that we want to resubmit</param>
		/// <returns>A <see cref="bool"/> indicating if the request was successfulForSummary</returns>
		public bool ResubmitRun(string logicAppName, string triggerName, string runId)
		{

			// The response is discarded; callers that need the status or body should use the
			// overload with the out parameter.
			return ResubmitRun(logicAppName, triggerName, runId, out ApiResponse apiResponse);

		}

		/// <summary>
		/// Execute a workflow given a trigger
		/// </summary>
		/// <param name="workflowName">The name of the workflow we want to execute</param>
		/// <param name="triggerName">The name of the trigger that we want to use to invoke</param>
		/// <param name="queryParameters">Query parameters</param>
		/// <param name="headers">Custom headers</param>
		/// <param name="body">Message body</param>
		/// <returns>A <see cref="ApiResponse"/></returns>
		/// <exception cref="Exception"></exception>
		public ApiResponse Run(string workflowName, string triggerName, QueryParamCollection queryParameters = null, Dictionary<string, string> headers = null, string body = null)
		{

			//Build the url
			string url = $"/subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/triggers/{triggerName}/run";

			//Execute the call
			ApiResponse response = _azureApiConnection.Managment.HttpPost(url, queryParameters, headers, body, apiVersion: ApiVersion.V_2016_06_01);

			// The message is logged before rethrowing so the workflow and trigger names are
			// recorded, since the rethrown exception may not carry them.
			if(response.Exception != null)
			{
				string msg = $"Failed to execute the trigger {triggerName} with the workflow {workflowName}. {response.Exception.Message}";
				_log.Error(msg);
				throw response.Exception;
			}

			return response;

		}

		/// <summary>
		/// Execute a workflow given a trigger
		/// </summary>
		/// <param name="workflowName">The name of the workflow we want to execute</param>
		/// <param name="triggerName">The name of the trigger that we want to use to invoke</param>
		/// <returns>A <see cref="ApiResponse"/></returns>
		/// <exception cref="Exception"></exception>
		public ApiResponse Reset(string workflowName, string triggerName)
		{
			//Build the url
			string url = $"/subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/triggers/{triggerName}/reset";

			//Execute the call
			ApiResponse response = _azureApiConnection.Managment.HttpPost(url, apiVersion: ApiVersion.V_2016_06_01);

			// Same as Run: the failure is logged with its names, then the original exception is
			// rethrown unchanged.
			if(response.Exception != null)
			{
				string msg = $"Failed to reset the trigger {triggerName} with the workflow {workflowName}. {response.Exception.Message}";
				_log.Error(msg);
				throw response.Exception;
			}

			return response;

		}

		/// <summary>
		/// Re-submits an existing run
		/// </summary>
		/// <param name="logicAppName">The name of the logic app</param>
		/// <param name="triggerName">The name of the LAs trigger</param>
		/// <param name="runId">The ID of the run that we want to resubmit</param>
		/// <param name="apiResponse">Optional parameter used to read the response from Azure</param>
		/// <returns>A <see cref="bool"/> indicating if the request was successfulForSummary</returns>
		public bool ResubmitRun(string logicAppName, string triggerName, string runId, out ApiResponse apiResponse)
		{

			//Url to resubmit an LA instance
			string url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{logicAppName}/triggers/{triggerName}/histories/{runId}/resubmit";

			//Perform the request
			apiResponse = _azureApiConnection.Managment.HttpPost(url, apiVersion: ApiVersion.V_2016_10_01);

			//if the request was svessufull
			if(apiResponse.Exception == null)
			{
				return true;
			}

			return false;

		}

		/// <summary>
		/// Resubmits a collection of runs
		/// </summary>
		/// <param name="workflowName">The name of the workflow</param>
		/// <param name="runs">A list <see cref="ResubmitWorkflowRun"/></param>
		/// <returns>A List of <see cref="ResubmitWorkflowRunResult"/></returns>
		/// <exception cref="ApiResponseException"></exception>
		public List<ResubmitWorkflowRunResult> ResubmitRuns(string workflowName, List<ResubmitWorkflowRun> runs)
		{

			//Create the batch request object
			var request = new BatchRequest() { requests = new List<Request>() };

			//Add each run to the request
			foreach(var run in runs)
			{
				// Each URL is finalized with its own API version because the batch endpoint runs
				// every inner request as given, independently of the batch call's version.
				string url = (string)_azureApiConnection.Managment.FinalizeUrl($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflowName}/triggers/{run.Trigger}/histories/{run.Id}/resubmit", apiVersion: ApiVersion.V_2016_10_01);

				// The run ID is used as the request name so each entry in the batch response can
				// be matched back to its run through response.name.
				request.requests.Add(new Request() { httpMethod = "POST", name = run.Id, url = url });

			}

			//Call the batch endpoint to resubmit the runs
			ApiResponse apiResponse = _azureApiConnection.Managment.HttpPost("/batch", body: JsonConvert.SerializeObject(request), apiVersion: ApiVersion.V_2015_11_01);

			// An exception here covers only the batch call itself; failures of individual
			// resubmits come back inside the responses and are reported per result.
			if(apiResponse.Exception != null)
			{
				throw new ApiResponseException(apiResponse);
			}

			//Create the return
			var retVal = new List<ResubmitWorkflowRunResult>();

			//Deserialize the response body
			dynamic parsedResponse = JsonConvert.DeserializeObject<dynamic>(apiResponse.Body);

			//Iterate the responses
			foreach(var response in parsedResponse.responses)
			{

				bool successful = false;

				// Both 202 and 200 count as accepted resubmits; any other inner status code is
				// reported as unsuccessful.
				if(response.httpStatusCode == 202 || response.httpStatusCode == 200)
				{
					successful = true;
				}

				// The body is turned back into a JSON string, so the result holds the raw text
				// rather than a parsed object, and stays null when absent.
				string body = response.body != null ? $"{response.body}" : null;

				Dictionary<string, string> headers = null;

				if(response.headers != null)
				{

					headers = new Dictionary<string, string>();

					foreach(var header in response.headers)
					{
						// Header values are stringified the same way, so non-string JSON values
						// become their text form.
						headers.Add(header.Name, $"{header.Value}");
					}
				}

				// The inner status code is cast straight to HttpStatusCode, so an unlisted number
				// still yields an enum value holding that number.
				retVal.Add(new ResubmitWorkflowRunResult($"{response.name}", successful, new ApiResponse() { StatusCode = (HttpStatusCode)response.httpStatusCode, Body = body, Headers = headers }));

			}

			return retVal;
		}

		/// <summary>
		/// Gets a batch of workflows and the latest failed run
		/// </summary>
		/// <exception cref="Exception"></exception>
		public ApiResponse GetWorkflowsRunsBatch(List<Workflow> workflows)
		{

			//Create the batch request object
			var request = new BatchRequest() { requests = new List<Request>() };

			//Add each run to the request
			foreach(var workflow in workflows)
			{
				// Each workflow asks for at most 10 runs, and only those with status Failed.
				var queryParameters = new QueryParamCollection() { { "$top", 10 }, { "$filter", "status eq 'Failed'" } };

				string url = (string)_azureApiConnection.Managment.FinalizeUrl($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Logic/workflows/{workflow.Name}/runs", queryParameters, apiVersion: ApiVersion.V_2016_06_01);

				// Request names are random GUIDs, so the batch responses cannot be matched back to
				// a workflow by name; callers have to rely on response order or on the contents.
				request.requests.Add(new Request() { httpMethod = "GET", name = Guid.NewGuid().ToString(), url = url });

			}

			//Perform the request
			return _azureApiConnection.Managment.HttpPost("/batch", body: JsonConvert.SerializeObject(request), apiVersion: ApiVersion.V_2015_11_01);

		}

		/// <summary>
		/// Get the summary of workflows
		/// </summary>
		public void GetWorkflowsBatch()
		{

			// The query is limited to fixed resource groups and the current subscription, and
			// returns at most 10000 rows using the Basic dataset.
			var request = new Content() { subscriptions = new List<string>() { _subscriptionId }, query = "where resourceGroup in~ ('Fail','Gallerel-Demo') and type =~ 'Microsoft.Logic/workflows' | project resourceGroup,id,name,properties.createdTime,properties.changedTime,properties.state,properties.version,properties.accessEndpoint,properties.provisioningState|sort by resourceGroup asc", options = new Options() { top = 10000, dataset = "Basic" } };

			var response = _azureApiConnection.Managment.HttpPost("/providers/Microsoft.ResourceGraph/resources", body: JsonConvert.SerializeObject(request), apiVersion: ApiVersion.V_2019_04_01);
		}

	}
}
