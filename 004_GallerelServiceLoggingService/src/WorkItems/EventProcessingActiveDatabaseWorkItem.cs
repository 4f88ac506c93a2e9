/*
 * Event-processing work item bound to the active log database. It runs the base-class processing
 * against a one-element list holding the database that LogDatabasesManager reports as active, and
 * it labels itself with the type "Active".
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using Gallerel.Service.LoggingService.Models;
using VALRITO.Libraries.Service.Contracts;

namespace Gallerel.Service.LoggingService.WorkItems
{
    internal class EventProcessingActiveDatabaseWorkItem : EventProcessingDatabaseWorkItem
    {
        internal EventProcessingActiveDatabaseWorkItem(double interval, string currentUser, ref IServiceSettings settings, ref ConcurrentBag<ProcessingPlugin> processingPlugins)
            : base(interval, currentUser, ref settings, ref processingPlugins, "EventProcessingActiveDatabaseWorkItem", 5)
        {
        }

        protected override List<LogDatabase> GetLogDatabases()
        {
            var logDatabasesManager = new LogDatabasesManager(_settings.ConnectionString, CurrentUser);

            // The override has to return a list, so the single active database is wrapped in a
            // one-element list.
            return new List<LogDatabase> { logDatabasesManager.SelectActiveLogDatabase() };
        }

        protected override string LogDatabaseType()
        {
            return "Active";
        }
    }
}
