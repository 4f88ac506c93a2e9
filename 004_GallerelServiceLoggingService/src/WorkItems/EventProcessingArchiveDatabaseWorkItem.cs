/*
 * Event-processing work item for the archive log databases. It gives the base class every
 * non-active log database, newest first, and labels itself with the type "Archive".
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;

using Gallerel.Service.LoggingService.Models;
using VALRITO.Libraries.Service.Contracts;

namespace Gallerel.Service.LoggingService.WorkItems
{
    internal class EventProcessingArchiveDatabaseWorkItem : EventProcessingDatabaseWorkItem
    {
        internal EventProcessingArchiveDatabaseWorkItem(double interval, string currentUser, ref IServiceSettings settings, ref ConcurrentBag<ProcessingPlugin> processingPlugins)
            : base(interval, currentUser, ref settings, ref processingPlugins, "EventProcessingArchiveDatabaseWorkItem", 360)
        {
        }

        protected override List<LogDatabase> GetLogDatabases()
        {
            var logDatabases = new LogDatabases(_settings.ConnectionString, CurrentUser).SelectAllNoneActive(false);

            // Sorts by StartDate, descending. A database with a later StartDate comes before one
            // with an earlier StartDate, and an empty result stays an empty list.
            return logDatabases.OrderByDescending(lt => lt.StartDate).ToList();
        }

        protected override string LogDatabaseType() => "Archive";
    }
}
