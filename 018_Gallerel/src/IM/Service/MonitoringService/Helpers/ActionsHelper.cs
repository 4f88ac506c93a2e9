/*
 * Builds the fixed list of two actions that the monitoring service offers. The first is a POST
 * action that runs an alarm test, taking an alarm object and a numeric status. The second is a GET
 * action that syncs one monitoring agent, taking its id and a timeout. Each call to GetActions
 * creates new Field and Action objects. A caller can therefore change the returned list without
 * affecting later calls.
 */
using VALRITO.Libraries.Models.Generic.Mustache.Actions;
using VALRITO.Libraries.Models.Generic.Mustache.Fields;
using System;
using System.Collections.Generic;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace IM.Service.MonitoringService.Helpers
{
    public class ActionsHelper
    {
        public static List<Action> GetActions()
        {
            var actions = new List<Action>();

            var alarmField = new Field()
            {
                Name = "alarm",
                FieldType = FieldType.Object,
                Description = "alarm is the Alarm object"
            };

            var statusField = new Field()
            {
                Name = "status",
                FieldType = FieldType.Number,
                Description = "status is a int of enum MonitorStatusCode OK = 0, WARNING = 1, ERROR = 2, UNAVAILABLE = 3, CONNECTION_ERROR = 4"
            };

            Action executeTestAction = new Action()
            {
                ActionId = Guid.Parse("9598fca9-1ae5-47b1-871d-1db4dce2d910"),
                Name = "ExecuteTest",
                DisplayName = "Execute Test",
                Description = "Invoke the alarm plugin and send a test message according to the specified settings",
                Method = "POST",
                Fields = new List<Field>() { alarmField, statusField }
            };

            actions.Add(executeTestAction);

            var sourceIdField = new Field()
            {
                Name = "sourceId",
                FieldType = FieldType.Number,
                Description = "The id of the Monitoring Agent in this action"
            };

            var timeoutField = new Field()
            {
                Name = "timeout",
                FieldType = FieldType.Number,
                Description = "The number of seconds to wait for the synchronization to complete or leave it to run in the background"
            };

            Action executeSourceSync = new Action()
            {
                ActionId = Guid.Parse("5842c091-93d7-4058-8da9-39e9af3b86cc"),
                Name = "SyncMonitorAgent",
                DisplayName = "Sync Monitoring Agent",
                Description = "Synchronize the monitoring state with the Monitoring Agent and reset the interval timer.",
                Method = "GET",
                Fields = new List<Field>() { sourceIdField, timeoutField }
            };

            actions.Add(executeSourceSync);

            // The list order is fixed: ExecuteTest first, then SyncMonitorAgent.
            return actions;
        }
    }
}
