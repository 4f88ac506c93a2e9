using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The AutoHealingManager
    /// </summary>
    public class AutoHealingManager : BaseManager
    {
        /// <summary>
        /// AutoHealing Context
        /// </summary>
        private readonly AutoHealings autoHealingContext;
        /// <summary>
        /// AutoHealingManager Constructor
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="domainUser"></param>
        public AutoHealingManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            autoHealingContext = new AutoHealings(connectionString, domainUser);
        }

        /// <summary>
        /// Update AutoHealing state
        /// </summary>
        /// <param name="autoHealing"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public virtual AutoHealing Update(AutoHealing autoHealing, Guid correlationId)
        {
            // An empty correlation id is replaced through GetGuid before the state change is
            // stored.
            return autoHealingContext.Update(autoHealing, GetGuid(correlationId));
        }

        /// <summary>
        /// Insert Attempt
        /// </summary>
        /// <param name="autoHealing"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public virtual AutoHealing Attempt(AutoHealing autoHealing, Guid correlationId)
        {
            // Records a healing attempt. Unlike the other writes in this layer it does not use the
            // retry policy, so a failed attempt is not retried here.
            return autoHealingContext.Attempt(autoHealing, GetGuid(correlationId));
        }
        /// <summary>
        /// Count all resources, with or without filter.
        /// </summary>
        /// <param name="includeDeleted">Include deleted items</param>
        /// <param name="filter">Filter</param>
        /// <param name="statusCodes">List AutoHealing StatusCode</param>
        /// <param name="monitorAgentIds">List MonitorAgent Ids</param>
        /// <param name="categoryIds">List Category Ids</param>
        /// <param name="applicationIds">List Application Ids</param>
        /// <param name="autoHealingStates">List AutoHealing States</param>
        /// <param name="monitorViewIds">List MonitorView Ids</param>
        /// <returns>Count number of all items</returns>
        public int CountByResource(bool includeDeleted = false, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<int> monitorViewIds = null)
        {
            // Null lists are passed straight through; the data layer decides whether a null list
            // means no filter on that field.
            return autoHealingContext.CountByResource(includeDeleted, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, monitorViewIds);
        }
    }
}
