/*
 * Reads Data Factory factories and pipelines and queries pipeline runs through the base manager's
 * API connection, all with the same fixed API version. Factories are listed across the whole
 * subscription, while single factories, pipelines and run queries need a resource group and
 * factory name. The run query is sent as a JSON body serialized with Newtonsoft, and its reply is
 * deserialized the same way, with failures raised as exceptions rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Managers
{
    public class DataFactoryManager : _BaseResourceManager
    {
        public DataFactoryManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId) { }

        #region Data Factories
        public List<Models.DataFactory.Factory> GetDataFactories(List<string> excludeFilters = null)
        {
            var factories = GetList<Models.DataFactory.Factory>($"subscriptions/{_subscriptionId}/providers/Microsoft.DataFactory/factories", ApiVersion.V_2018_06_01);
            
            // Unlike the other lookups here, this one covers every resource group in the
            // subscription. Names matching any exclude pattern anywhere are dropped, since
            // Regex.IsMatch is unanchored. With no patterns, the fetched list is returned
            // unchanged, null included.
            if (factories != null && factories.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filtered = new List<Models.DataFactory.Factory>();

                foreach (var factory in factories)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => System.Text.RegularExpressions.Regex.IsMatch(factory.Name, x)))
                    {
                        filtered.Add(factory);
                    }
                }

                return filtered;
            }
            
            return factories;
        }

        public Models.DataFactory.Factory GetFactory(string resourceGroupName, string factoryName)
        {
            return Get<Models.DataFactory.Factory>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}", ApiVersion.V_2018_06_01);
        }
        #endregion

        #region Pipelines
        public List<Models.DataFactory.DataFactoryPipeline.Pipeline> GetPipelinesByDataFactory(string resourceGroupName, string factoryName)
        {
            return GetList<Models.DataFactory.DataFactoryPipeline.Pipeline>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers//Microsoft.DataFactory/factories/{factoryName}/pipelines", ApiVersion.V_2018_06_01);
        }

        public Models.DataFactory.DataFactoryPipeline.PipelineRuns.PipelineRunsResponse QueryPipelineRunsByDataFactory(string resourceGroupName, string factoryName, Models.DataFactory.DataFactoryPipeline.PipelineRuns.PipelineRunsQuery query)
        {
            var result = _azureApiConnection.Managment.HttpPost($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers//Microsoft.DataFactory/factories/{factoryName}/queryPipelineRuns", JsonConvert.SerializeObject(query), apiVersion: ApiVersion.V_2018_06_01);

            // An error reported on the result is raised as ApiResponseException first. A reply
            // with no error but no body raises a plain Exception, so the method deserializes only
            // when a body is present.
            if (result.Exception != null)
            {
                throw new Api.Exceptions.ApiResponseException(result);
            }
            else if (result.Body == null)
            {
                throw new Exception("No content returned. The response body is null.");
            }
            else
            {
                return JsonConvert.DeserializeObject<Models.DataFactory.DataFactoryPipeline.PipelineRuns.PipelineRunsResponse>(result.Body);
            }
        }
        #endregion
    }
}
