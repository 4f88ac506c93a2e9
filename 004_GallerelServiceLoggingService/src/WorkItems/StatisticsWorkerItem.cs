/*
 * Defines a work item that hands interval, user and settings to its base class and keeps its own
 * settings reference.
 */
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Service.Contracts;

namespace Gallerel.Service.LoggingService.WorkItems

{
    public class StatisticsWorkerItem : CoreServiceWorkItem
    {
        private IServiceSettings _settings;

        public StatisticsWorkerItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            _settings = settings;
            // Taken from nameof, so the name follows any rename of the class.
            WorkItemName = nameof(StatisticsWorkerItem);
        }

        protected override void Run()
        {
        }
    }
}
