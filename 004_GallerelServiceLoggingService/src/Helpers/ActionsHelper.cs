/*
 * Builds the list of actions the service advertises: two POST action descriptors, each with a
 * fixed GUID, a name, display text and one object-typed input field whose description names the
 * object the caller must send. Nothing is cached, so each call creates new objects.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.Mustache.Actions;
using VALRITO.Libraries.Models.Generic.Mustache.Fields;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Service.LoggingService.Helpers
{
    public static class ActionsHelper
    {

        /// <summary>
        /// Returns a new list in a fixed order, with the search field expression test first and the
        /// message type reindex second.
        /// </summary>
        public static List<Action> GetActions()
        {
            var returnList = new List<Action>();

            // The ActionId is a fixed GUID, so the action keeps the same identity across calls and
            // restarts.
            var gather = new Action
            {
                ActionId = Guid.Parse("3ec29828-d00d-422d-87cf-42f2cfe21b2e"),
                Name = "SearchFieldExpressionTest",
                DisplayName = "Search Field Expression Test",
                Description = "Test a search field expression and returns the values if any matches",
                Method = "POST",
                Fields = new List<Field>
                {
                    new Field
                    {
                        // The field name and FieldType.Object only describe what callers must
                        // send; nothing here checks the posted value.
                        Name = "expressionTest",
                        FieldType = FieldType.Object,
                        Description = "expressionTest should be an SearchFieldExpressionTest object"
                    }
                }
            };

            returnList.Add(gather);

            var reindexMassages = new Action
            {
                ActionId = Guid.Parse("c8a37006-fbd3-4f48-a1ff-58ffe34a7987"),
                Name = "Reindex",
                DisplayName = "Reindex Message Types",
                Description = "Reindexes Message Types",
                Method = "POST",
                Fields = new List<Field>
                {
                    new Field
                    {
                        Name = "messageTypes",
                        FieldType = FieldType.Object,
                        Description = "messageTypes should be an list of VALRITO.Libraries.Model.Config.MessageType objects"
                    }
                }
            };

            returnList.Add(reindexMassages);

            return returnList;
        }

    }
}
