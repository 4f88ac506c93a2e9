/*
 * Finds the Azure Table Storage tables where a Logic Apps Standard app keeps its workflow data,
 * and reads rows from them. Table names are rebuilt from the app name and a flow id through
 * StoragePrefixGenerator, wrapped in predicates, and matched against the account's table list.
 * Each matching table is then opened with its own TableClient. Every client is built fresh from
 * the account name, key and table endpoint URI, using shared-key auth. The flows table must be
 * found first, because its rows supply the flow ids that name each runs table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;

using VALRITO.Libraries.Azure.Helpers;
using VALRITO.Libraries.Azure.Models.LogicApps.Standard.AzureStorageTableEntities;
using VALRITO.Libraries.Azure.Models.LogicApps.Standard.Request;
using VALRITO.Libraries.Common.Generic;
using static VALRITO.Libraries.Azure.Helpers.LogicAppStandardHelper;

namespace VALRITO.Libraries.Azure.Managers
{
    public class LogicAppsStandardByAzureStorageManager
    {
        /// <summary>
        /// Runs the whole chain: find the flows table, read its distinct flow ids, then query each
        /// flow's runs table for completed runs newer than a timestamp.
        /// </summary>
        private void Example()
        {
            var storageAccountKey = "<storage-account-key>";
            var storageAccountName = "standardlogicapps";
            var storageAccountUri = "https://" + storageAccountName + ".table.core.windows.net/";
            var logicAppName = "standardLogicApp77";

            var flowsTable = QueryFlowsTable(storageAccountKey, storageAccountName, storageAccountUri, logicAppName).FirstOrDefault();

            // Rows are deduplicated by FlowId so that each runs table is queried only once per
            // flow.
            var workflows = GetTableClient(storageAccountKey, storageAccountName, storageAccountUri, flowsTable).Query<WorkflowIdNameMap>().DistinctByProperty(row => row.FlowId).ToList();

            TableServiceClient tableServiceClient = GetTableServiceClient(storageAccountKey, storageAccountName, storageAccountUri);

            foreach (var flow in workflows)
            {
                // The filter is an OData string sent to the service, with operator keywords taken
                // from ComparisonOperators.
                var filter2 = "Timestamp " + ComparisonOperators.GreaterThan + " datetime'2022-10-20T09:56:24.0347106Z' " + ComparisonOperators.AND + " SystemCompletionState " + ComparisonOperators.Equal + " 'Completed'";
                var runsList = QueryFlowRuns(storageAccountKey, storageAccountName, storageAccountUri, tableServiceClient, flow.FlowId, logicAppName, filter2);
            }
        }

        private List<WorkflowRunTableEntity> QueryFlowRuns(string storageAccountKey, string accountName, string storageUri, TableServiceClient tableServiceClient, string flowId, string logicAppName, string filter)
        {
            // SingleOrDefault throws if two tables match, and the null from no match is turned
            // into an exception, so a missing runs table fails here rather than during the row
            // query.
            var runsTable = QueryTableWithFuncPredicate(tableServiceClient, RunsTableByFullNamePredicate(logicAppName, flowId)).SingleOrDefault() ?? throw new Exception("No runs table matches the provided logicApps and flowId.");

            TableClient tableClient = GetTableClient(storageAccountKey, accountName, storageUri, runsTable);

            // The filter is applied by the service, and ToList pages through every matching row
            // before returning.
            return tableClient.Query<WorkflowRunTableEntity>(filter).ToList();
        }

        public List<TableItem> QueryFlowsTable(string storageAccountKey, string accountName, string storageUri, string logicAppName)
        {
            var tableServiceClient = GetTableServiceClient(storageAccountKey, accountName, storageUri);
            return QueryTableWithFuncPredicate(tableServiceClient, FlowsTableByLogicAppNamePredicate(logicAppName));
        }

        public static TableServiceClient GetTableServiceClient(string storageAccountKey, string accountName, string storageUri)
        {
            return new TableServiceClient(new Uri(storageUri), new TableSharedKeyCredential(accountName, storageAccountKey));
        }

        public static TableClient GetTableClient(string storageAccountKey, string accountName, string storageUri, TableItem tableItem)
        {
            return new TableClient(new Uri(storageUri), tableItem.Name, new TableSharedKeyCredential(accountName, storageAccountKey));
        }

        public List<TableItem> QueryTableWithFuncPredicate(TableServiceClient tableServiceClient, Func<TableItem, bool> whereCondition)
        {
            // Query() lists every table in the account. Because the predicate is a Func rather
            // than an expression, matching happens in memory, so the cost grows with the account's
            // table count.
            return tableServiceClient.Query().Where(whereCondition).ToList();
        }

        public static Func<TableItem, bool> FlowsTableByLogicAppNamePredicate(string logicAppName)
        {
            var cleanLogicAppName = StoragePrefixGenerator.Generate(logicAppName);
            // For example, if Generate returned abc for the app name, the table sought would be
            // flowabcflows.
            var tableNameToQuery = "flow" + cleanLogicAppName + "flows";

            // The name is computed once, when the predicate is built, not again for each table
            // tested.
            return t => Strings.Compare(t.Name, tableNameToQuery, true);
        }

        public static Func<TableItem, bool> RunsTableByFullNamePredicate(string logicAppName, string flowId)
        {
            var cleanLogicAppName = StoragePrefixGenerator.Generate(logicAppName);
            var cleanFlowId = StoragePrefixGenerator.Generate(flowId);
            // The runs table name nests both prefixes: flow, then the app prefix, then the flow
            // prefix, then runs.
            var tableNameToQuery = "flow" + cleanLogicAppName + cleanFlowId + "runs";

            return t => Strings.Compare(t.Name, tableNameToQuery, true);
        }
    }
}
