/*
 * Builds the catalogue of actions that the monitoring service exposes. One action runs an alarm
 * plugin test and takes an alarm object and a status code. The other synchronizes a monitoring
 * agent and takes the agent id and a timeout in seconds.
 */
using VALRITO.Libraries.Models.Generic.Mustache.Actions;
using VALRITO.Libraries.Models.Generic.Mustache.Fields;
using System;
using System.Collections.Generic;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Service.MonitoringService.Helpers
{
    public class ActionsHelper
    {
        /// <summary>
        /// Nothing is cached: every call builds new Field and Action objects in a new list, with
        /// ExecuteTest first and SyncMonitorAgent second, so callers may change the result without
        /// affecting later calls.
        /// </summary>
        public static List<Action> GetActions()
        {
            var actions = new List<Action>();

            var alarmField = new Field() { Name = "alarm", FieldType = FieldType.Object, Description = "alarm is the Alarm object" };
            var statusField = new Field() { Name = "status", FieldType = FieldType.Int, Description = "status is a int of enum MonitorStatusCode OK = 0, WARNING = 1, ERROR = 2, UNAVAILABLE = 3, CONNECTION_ERROR = 4" };
            // The ActionId values are fixed literals, so each action keeps the same id on every
            // call and across restarts.
            var executeTestAction = new Action() { ActionId = new Guid("9598fca9-1ae5-47b1-871d-1db4dce2d910"), Name = "ExecuteTest", DisplayName = "Execute Test", Description = "Invoke the alarm plugin and send a test message according to the specified settings", Method = "POST", Fields = new List<Field>() { alarmField, statusField } };

            actions.Add(executeTestAction);

            // The variable is named for a source, but the field it defines is monitorAgentId.
            var sourceIdField = new Field() { Name = "monitorAgentId", FieldType = FieldType.Int, Description = "The id of the Monitoring Agent in this action" };
            var timeoutField = new Field() { Name = "timeout", FieldType = FieldType.Int, Description = "The number of seconds to wait for the synchronization to complete or leave it to run in the background" };
            // The fields are sent as named fields of a JSON body, as the contract's wrapped POST reads them.
            var syncSourceAction = new Action() { ActionId = new Guid("5842c091-93d7-4058-8da9-39e9af3b86cc"), Name = "SyncMonitorAgent", DisplayName = "Sync Monitoring Agent", Description = "Synchronize the monitoring state with the Monitoring Agent and reset the interval timer.", Method = "POST", Fields = new List<Field>() { sourceIdField, timeoutField } };

            actions.Add(syncSourceAction);

            return actions;
        }
    }
}
