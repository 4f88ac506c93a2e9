/*
 * Runs one pass of automatic repair over the resources that the resource manager reports for
 * auto-healing. For each resource, Run picks a matching rule and honours its retry interval and
 * attempt limit. It then checks that the resource's monitoring agent responds and calls the agent
 * action the rule names, passing the resource, category and application names. Each attempt is
 * recorded through AutoHealingManager.Attempt together with log and audit entries. Afterwards Run
 * asks the synchronizer work item of every agent that answered an action to run at once, so the
 * outcome can be read back. Construct the helper with connection settings, audit objects and the
 * shared synchronizer dictionary, then call Run.
 */
namespace Gallerel.Service.MonitoringService.Helpers
{
    using VALRITO.Libraries.Api;
    using VALRITO.Libraries.Core;
    using VALRITO.Libraries.Model.Config;
    using VALRITO.Libraries.Model.Log;
    using VALRITO.Libraries.Models.Generic.Mustache.Actions;
    using VALRITO.Libraries.Service.WorkItems.Base;
    using VALRITO.Libraries.Utils.Helpers;
    using log4net;
    using Gallerel.Service.MonitoringService.Models;
    using Gallerel.Service.MonitoringService.WorkItems;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

    /// <summary>
    /// Keeps no per-run state. Everything Run changes lives in the fetched resources, in what the
    /// managers persist, or in the shared work items.
    /// </summary>
    public class AutoHealingsHelper
    {
        private readonly string _connectionString;
        private readonly string _currentUser;
        private readonly AuditManager _auditManager;
        private readonly LogAuditHelper _logAuditHelper;

        /// <summary>
        /// The same dictionary instance as the caller's, keyed by monitor agent ID, so entries the
        /// caller adds or removes later are visible to Run.
        /// </summary>
        private readonly Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;

        private static readonly ILog log = LogManager.GetLogger("AutoHealingHelper");

        public AutoHealingsHelper(string connectionString, string currentUser, AuditManager auditManager, LogAuditHelper logAuditHelper, ref Dictionary<int, SourceSynchronizerWorkerItem> sourceSynchronizerWorkerItems)
        {
            // Storing the reference rather than a copy is what lets Run trigger the caller's live
            // work items.
            this._sourceSynchronizerWorkerItems = sourceSynchronizerWorkerItems;

            this._connectionString = connectionString;
            this._currentUser = currentUser;

            this._auditManager = auditManager;
            this._logAuditHelper = logAuditHelper;
        }

        public void Run()
        {
            string message = string.Empty;

            // A fresh manager is created on each run. An empty result ends Run without creating
            // any other manager or connection.
            var resources = new ResourceManager(this._connectionString, this._currentUser).GetAllWhereAutoHealingHasOccurred();

            if (resources.Count > 0)
            {
                // A set, so each agent is triggered at most once per run even when several of its
                // resources were acted on.
                HashSet<int> monitorAgentsToSync = new HashSet<int>();

                // One timestamp for the whole pass: every interval check and every LastAttempt
                // written in this run uses the same UTC value.
                DateTime currentTime = DateTime.UtcNow;

                AutoHealingManager manager = new AutoHealingManager(this._connectionString, this._currentUser);

                // Matching happens before the try below, so an exception from
                // GetMatchedAutoHealing leaves Run instead of being contained to this resource.
                foreach (Resource resource in resources)
                {
                    // Get auto healings...
                    AutoHealing autoHealing = GetMatchedAutoHealing(resource);

                    // A null rule or an inactive one skips the resource without any record.
                    // Exceptions raised inside, including SingleOrDefault finding two actions with
                    // the same ID, are caught per resource, and the loop goes on.
                    try
                    {
                        if (autoHealing != null && autoHealing.IsActive)
                        {
                            if (autoHealing.LastAttempt.HasValue)
                            {
                                // Throttle: with TimeInterval 300 and a last attempt 100 seconds
                                // ago, the next allowed time is 200 seconds away and the resource
                                // is skipped; a last attempt 400 seconds ago passes. A rule with
                                // no LastAttempt runs straight away.
                                if (autoHealing.LastAttempt.Value.AddSeconds(autoHealing.TimeInterval) > currentTime)
                                {
                                    // Not performing auto healing yet.
                                    continue;
                                }
                            }

                            // Example: Attempts 3 and UsedAttempts 2 allow one more try, which
                            // raises UsedAttempts to 3. The next due run then falls into the
                            // exhausted branch below.
                            if (autoHealing.UsedAttempts < autoHealing.Attempts)
                            {
                                // Get action...
                                var apiConnectionMonitoring = new ApiConnectionManager(resource.MonitorAgent.ServiceURL, resource.MonitorAgent.AuthenticationKey);

                                // At this stage, we must verify that the Monitoring Agent is alive/functions.
                                if (apiConnectionMonitoring.IsAlive())
                                {
                                    // Actions are listed for the resource's category name and
                                    // matched on the rule's action ID. If the agent is not alive,
                                    // nothing is recorded and UsedAttempts is unchanged, so the
                                    // resource is tried again on a later run.
                                    var actionContainer = apiConnectionMonitoring
                                        .Actions(resource.Category.Name)
                                        .SingleOrDefault(a => a.ActionId == autoHealing.Action);

                                    // Find correct action.
                                    if (actionContainer != null)
                                    {
                                        // Perform action
                                        var response = ExecuteAction(resource, apiConnectionMonitoring, actionContainer);

                                        // The ResourceState (updated in Agent) will determine if auto healing attempt was successful or not.
                                        if (response != null)
                                        {
                                            // Only agents that returned a response are queued for
                                            // the synchronizer trigger at the end of Run.
                                            monitorAgentsToSync.Add(resource.MonitorAgent.MonitorAgentId.Value);

                                            // Log atempt...
                                            autoHealing.UsedAttempts++;
                                            // LastAttempt and UsedAttempts move only when a
                                            // response arrives; the failure branches below leave
                                            // both unchanged.
                                            autoHealing.LastAttempt = currentTime;
                                            autoHealing.ResultMessage = response.Body;
                                            // PENDING, because success is judged later from the
                                            // resource state that the agent reports.
                                            autoHealing.State = AutoHealingState.PENDING;

                                            manager.Attempt(autoHealing, (Guid)this._logAuditHelper.CorrelationId);

                                            message = string.Format("Executed action '{0}' in an attempt to auto-heal the Resource: '{1}' ResourceId: {2}, AutoHealingId: {3}, attempt {4} of {5}",
                                                actionContainer.DisplayName, resource.Name, resource.ResourceId.Value, autoHealing.AutoHealingId,
                                                autoHealing.UsedAttempts, autoHealing.Attempts);

                                            log.Info(message);

                                            this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Info, LogAuditLevel.Verbose));
                                        }
                                        else
                                        {
                                            // ExecuteAction returns null for a method other than
                                            // exactly POST, PUT, DELETE or GET. The rule is marked
                                            // ERROR without using up an attempt, and because ERROR
                                            // alone does not block the attempt branch, later runs
                                            // try again while attempts remain.
                                            autoHealing.State = AutoHealingState.ERROR;
                                            manager.Attempt(autoHealing, (Guid)this._logAuditHelper.CorrelationId);

                                            message = string.Format("Action '{0}' use a none implemented method '{2}', could not auto heal the Resource: '{1}' ResourceId: {3}, AutoHealingId: {4}",
                                                    actionContainer.DisplayName, resource.Name, actionContainer.Method, resource.ResourceId.Value, autoHealing.AutoHealingId);

                                            log.Error(message);

                                            this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Info, LogAuditLevel.Error));
                                        }
                                    }
                                    else
                                    {
                                        // Same handling when the agent lists no action with the
                                        // rule's ID for the resource's category.
                                        autoHealing.State = AutoHealingState.ERROR;
                                        manager.Attempt(autoHealing, (Guid)this._logAuditHelper.CorrelationId);

                                        message = string.Format("Action '{0}' with action id '{2}' was not found as a valid action, could not auto heal the Resource: '{1}' ResourceId: {3}, AutoHealingId: {4}",
                                            autoHealing.ActionDisplayName, resource.Name, autoHealing.Action, resource.ResourceId.Value, autoHealing.AutoHealingId);

                                        log.Error(message);

                                        this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Info, LogAuditLevel.Error));
                                    }
                                }
                            }
                            else if (autoHealing.UsedAttempts == autoHealing.Attempts && autoHealing.State != AutoHealingState.ERROR)
                            {
                                // Reached when the attempts are used up. The State check makes
                                // this warning and audit entry happen once, since later runs see
                                // ERROR and do nothing. A UsedAttempts value above Attempts
                                // matches neither branch and is left alone.
                                autoHealing.State = AutoHealingState.ERROR;
                                manager.Attempt(autoHealing, (Guid)this._logAuditHelper.CorrelationId);

                                message = string.Format("No attempts left, already used {0} of {1} in a try to apply auto-healing on the Resource: '{2}' ResourceId: {3}, AutoHealingId: {4}",
                                    autoHealing.UsedAttempts, autoHealing.Attempts, resource.Name, resource.ResourceId.Value, autoHealing.AutoHealingId);

                                log.Warn(message);

                                this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Audit));
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one resource is logged with its exception and audited, and
                        // the loop moves on to the next resource.
                        message = string.Format("Failed to execute an auto-healing operation on the Resource: '{0}' ResourceId: {1}, AutoHealingId: {2}",
                                resource.Name, resource.ResourceId.Value, autoHealing.AutoHealingId);

                        log.Error(message, ex);
                        this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Error));
                    }
                }

                // Try to force Sync SourceSynchronizer for the Monitoring Agents we just did an Auto-Healing attempt.
                foreach (int monitorAgentId in monitorAgentsToSync)
                {
                    // Agents without a synchronizer entry are skipped. An item that is pausing or
                    // already running is left alone rather than triggered again.
                    if (this._sourceSynchronizerWorkerItems.ContainsKey(monitorAgentId))
                    {
                        if (!this._sourceSynchronizerWorkerItems[monitorAgentId].IsPausing
                            && this._sourceSynchronizerWorkerItems[monitorAgentId].State != WorkItemState.Running)
                        {
                            this._sourceSynchronizerWorkerItems[monitorAgentId].RunNow();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the action's HTTP method: POST and PUT send the names as a body, while
        /// DELETE and GET send them as a query string. The comparison is ordinal and
        /// case-sensitive, so "post" falls through and returns null.
        /// </summary>
        private static ApiResponse ExecuteAction(Resource resource, ApiConnectionManager apiConnectionMonitoring, Action action)
        {
            ApiResponse apiResponse = null;

            if (action.Method.Equals("POST"))
            {
                ActionBody actionBody = CreateActionBodyFromResource(resource);
                apiResponse = apiConnectionMonitoring.PostAction(action.Name, actionBody);
            }
            else if (action.Method.Equals("PUT"))
            {
                ActionBody actionBody = CreateActionBodyFromResource(resource);
                apiResponse = apiConnectionMonitoring.PutAction(action.Name, actionBody);
            }
            else if (action.Method.Equals("DELETE"))
            {
                string queryString = CreateQueryString(resource);
                apiResponse = apiConnectionMonitoring.DeleteAction(action.Name, queryString);
            }
            else if (action.Method.Equals("GET"))
            {
                var queryString = CreateQueryString(resource);
                apiResponse = apiConnectionMonitoring.GetAction(action.Name, queryString.ToString());
            }

            return apiResponse;
        }

        /// <summary>
        /// Builds resourceName first and adds categoryName and applicationName only when those
        /// objects exist. Example: name "Order Queue" with category "Send Ports" and no application
        /// gives resourceName=Order%20Queue&amp;categoryName=Send%20Ports, since the false argument
        /// makes Flurl encode spaces as %20 rather than +.
        /// </summary>
        private static string CreateQueryString(Resource resource)
        {
            StringBuilder queryString = new StringBuilder();

            queryString.Append("resourceName=").Append(global::Flurl.Url.Encode(resource.Name, false));

            if (resource.Category != null)
            {
                queryString.Append("&categoryName=").Append(global::Flurl.Url.Encode(resource.Category.Name, false));
            }

            if (resource.Application != null)
            {
                queryString.Append("&applicationName=").Append(global::Flurl.Url.Encode(resource.Application.Name, false));
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Follows the same optional rules as the query string: a missing category or application
        /// leaves that field unset on the body.
        /// </summary>
        private static ActionBody CreateActionBodyFromResource(Resource resource)
        {
            ActionBody actionBody = new ActionBody() { resourceName = resource.Name };

            if (resource.Category != null)
            {
                actionBody.categoryName = resource.Category.Name;
            }

            if (resource.Application != null)
            {
                actionBody.applicationName = resource.Application.Name;
            }

            return actionBody;
        }

        /// <summary>
        /// Filters are sorted descending as strings, which places null and empty filters after
        /// every non-empty one, so a matching filter always beats a default rule. The first
        /// non-empty filter found in LogText is returned, otherwise the first default rule,
        /// otherwise null. Example: rules with filters "timeout" and "" return the timeout rule for
        /// LogText "Read timeout after 30s", and the default rule for "Access denied".
        /// </summary>
        private static AutoHealing GetMatchedAutoHealing(Resource resource)
        {
            foreach (AutoHealing autoHealing in resource.AutoHealings.OrderByDescending(ah => ah.Filter))
            {
                // Do we have a filter (=not default)?
                if (!string.IsNullOrEmpty(autoHealing.Filter))
                {
                    // A plain case-sensitive substring test on the trimmed filter; a null LogText
                    // never matches.
                    if (resource.LogText == null || !resource.LogText.Contains(autoHealing.Filter.Trim()))
                    {
                        continue;
                    }
                    else
                    {
                        // A filter made only of spaces trims to empty, which every non-null
                        // LogText contains, so it matches like a default rule while still sorting
                        // among the filtered ones.
                        return autoHealing;
                    }
                }
                else
                {
                    // A default rule is reached only after every non-empty filter ahead of it in
                    // the sort has failed to match.
                    return autoHealing;
                }
            }

            return null;
        }
    }
}
