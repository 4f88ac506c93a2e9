/*
 * Manages monitor agents by forwarding calls to the MonitorAgents data context: paged and unpaged
 * listing, counting, lookups by id, name or monitor view, saves, deletes, restores and status
 * updates. The boolean first argument given to SelectAll and CountAll decides whether soft-deleted
 * agents are included: true in the GetAll and CountAll variants, false in the Active ones. Writes
 * that take a correlation id pass it through GetGuid; AliveStatus and SaveLogText take none.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class MonitorAgentManager : BaseManager
    {
        private readonly MonitorAgents monitorAgentContext;

        public MonitorAgentManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            monitorAgentContext = new MonitorAgents(connectionString, domainUser);
        }

        /// <summary>
        /// This function returns ALL monitorAgents including the SoftDeleted ones
        /// </summary>
        /// <returns></returns>
        public List<MonitorAgent> GetAll()
        {
            return monitorAgentContext.SelectAll(true);
        }

        /// <summary>
        /// Passes false, so soft-deleted agents are left out, unlike the parameterless GetAll.
        /// </summary>
        public List<MonitorAgent> GetAllActive()
        {
            return monitorAgentContext.SelectAll(false);
        }

        /// <summary>
        /// numberOfItems and page have no defaults here; basicModel and orderBy go straight to the
        /// context.
        /// </summary>
        public List<MonitorAgent> GetAll(int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null)
        {
            return monitorAgentContext.SelectAll(true, numberOfItems, page, filter, agentType, basicModel, orderBy);
        }

        public List<MonitorAgent> GetAllActive(int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null)
        {
            return monitorAgentContext.SelectAll(false, numberOfItems, page, filter, agentType, basicModel, orderBy);
        }

        public int CountAll(string filter = "", string agentType = "")
        {
            return monitorAgentContext.CountAll(true, filter, agentType);
        }

        public int CountAllActive(string filter = "", string agentType = "")
        {
            return monitorAgentContext.CountAll(false, filter, agentType);
        }

        public MonitorAgent GetById(int monitorAgentId, bool basicModel = false)
        {
            return monitorAgentContext.SelectById(monitorAgentId, basicModel);
        }

        /// <summary>
        /// Obsolete with error set to true, so any call to it fails to compile; it performs the
        /// same lookup as GetById.
        /// </summary>
        [Obsolete("Use GetById(monitorAgentId, basicModel) instead", true)]
        public MonitorAgent GetByKey(int key, bool basicModel = false)
        {
            return monitorAgentContext.SelectById(key, basicModel);
        }

        public MonitorAgent GetByName(string name)
        {
            return monitorAgentContext.SelectByName(name);
        }

        public List<MonitorAgent> GetByMonitorViewId(int monitorViewId, bool includeDeleted = true)
        {
            return monitorAgentContext.SelectByMonitorViewId(monitorViewId, includeDeleted);
        }

        /// <summary>
        /// The messageViewId is passed to SelectAllByMonitorViewId, the same monitor-view query
        /// family used by GetByMonitorViewId.
        /// </summary>
        public IList<MonitorAgent> GetAllByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null)
        {
            return monitorAgentContext.SelectAllByMonitorViewId(messageViewId, numberOfItems, page, filter, orderBy);
        }

        public int CountAllByMessageViewId(int messageViewId, string filter = "")
        {
            return monitorAgentContext.CountAllByMonitorViewId(messageViewId, filter);
        }

        /// <summary>
        /// A null MonitorAgentId marks a new agent and selects Insert; any set id selects Update.
        /// The object returned is the one the context gives back.
        /// </summary>
        public virtual MonitorAgent Save(MonitorAgent source, Guid correlationId)
        {
            if (source.MonitorAgentId != null)
            {
                return monitorAgentContext.Update(source, GetGuid(correlationId));
            }
            else
            {
                return monitorAgentContext.Insert(source, GetGuid(correlationId));
            }
        }

        public virtual void Delete(MonitorAgent source, Guid correlationId)
        {
            // Reads MonitorAgentId.Value, so an agent with no id throws InvalidOperationException
            // before the context is called; only the id is used.
            monitorAgentContext.Delete(source.MonitorAgentId.Value, GetGuid(correlationId));
        }

        public void Delete(int monitorAgentId, Guid correlationId)
        {
            monitorAgentContext.Delete(monitorAgentId, GetGuid(correlationId));
        }

        public void Restore(int monitorAgentId, Guid correlationId)
        {
            monitorAgentContext.Restore(monitorAgentId, GetGuid(correlationId));
        }

        public DateTime AliveStatus(MonitorAgent source, bool aliveState)
        {
            // The UTC time is taken once, written with the ping and returned, so the caller gets
            // exactly the value that was stored.
            DateTime utcNow = DateTime.UtcNow;

            // Reads MonitorAgentId.Value, so an agent without an id throws before any update.
            monitorAgentContext.UpdatePing(source.MonitorAgentId.Value, aliveState, utcNow);

            return utcNow;
        }

        public void SaveLogText(MonitorAgent source, string logText)
        {
            monitorAgentContext.UpdateLogText(source.MonitorAgentId.Value, logText);
        }

        public MonitorAgent SaveSync(MonitorAgent source, Guid correlationId)
        {
            // Always goes to UpdateSync and never to Insert, regardless of whether MonitorAgentId
            // is set.
            return monitorAgentContext.UpdateSync(source, GetGuid(correlationId));
        }

        public bool IsNameAvailable(string sourceName)
        {
            // The name counts as available only when SelectByName returns no agent at all.
            MonitorAgent existing = monitorAgentContext.SelectByName(sourceName);
            if (existing == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The defaults of -1 for numberOfItems and page are forwarded unchanged; how they are
        /// treated is up to the context.
        /// </summary>
        public List<MonitorAgent> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            return monitorAgentContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
        }
    }
}
