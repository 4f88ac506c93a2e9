/*
 * Runs one pass of auto-healing over resources that the ResourceManager reports as having had
 * auto-healing. For each resource, Run picks a matching AutoHealing rule and skips it if the rule
 * is inactive, still inside its retry interval or out of attempts. Otherwise it calls the matching
 * action on the resource's monitor agent through ApiConnectionManager, then records the outcome
 * through AutoHealingManager.Attempt, log4net and the audit log. Agents whose action returned a
 * response are collected, and once all resources are done their SourceSynchronizerWorkerItem is
 * run at once, using the dictionary shared with the constructor's caller. Failures inside the
 * per-resource try block are logged and do not stop the loop.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Models.Generic.Mustache.Actions;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.WorkItems.Base;
using VALRITO.Libraries.Utils.Helpers;
using IM.Service.MonitoringService.Models;
using IM.Service.MonitoringService.WorkItems;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IM.Service.MonitoringService.Helpers
{
    public class AutoHealingsHelper
    {
        private readonly string _connectionString;
        private readonly string _currentUser;
        private readonly AuditManager _auditManager;
        private readonly LogAuditHelper _logAuditHelper;

        /// <summary>
        /// Holds the caller's dictionary object itself, so entries the caller adds or removes later
        /// are seen by Run; Run only reads it.
        /// </summary>
        private readonly Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;

        public AutoHealingsHelper(string connectionString, string currentUser, AuditManager auditManager, LogAuditHelper logAuditHelper, ref Dictionary<int, SourceSynchronizerWorkerItem> sourceSynchronizerWorkerItems)
        {
            _sourceSynchronizerWorkerItems = sourceSynchronizerWorkerItems;

            _connectionString = connectionString;
            _currentUser = currentUser;
            _auditManager = auditManager;
            _logAuditHelper = logAuditHelper;
        }

        public void Run()
        {
            var message = string.Empty;

            var resourceManager = new ResourceManager(this._connectionString, this._currentUser);
            // Only resources returned here are considered; the attempt and interval checks below
            // decide which of them are acted on.
            var autoHealingAttemptsLeftResourceList = resourceManager.GetAllWhereAutoHealingHasOccurred();

            // To avoid to apply healing on the same agent (applications) several times
            var sourceToSynchronize = new HashSet<int>();

            // Taken once, so every resource in this pass is compared against and stamped with the
            // same time.
            var now = DateTime.UtcNow;

            var autoHealingManager = new AutoHealingManager(this._connectionString, this._currentUser);

            foreach (var resource in autoHealingAttemptsLeftResourceList)
            {
                // This lookup runs outside the try block, so an exception from it ends Run instead
                // of being logged per resource.
                var matchedAutoHealing = GetMatchedAutoHealing(resource);

                try
                {
                    // A missing or inactive rule is skipped without any database or audit record.
                    if (matchedAutoHealing == null || matchedAutoHealing.IsActive == false)
                        continue;

                    if (matchedAutoHealing.LastAttempt.HasValue)
                    {
                        // TimeInterval is in seconds: with LastAttempt 10:00:00 and TimeInterval
                        // 300, the rule is skipped until 10:05:00.
                        if (matchedAutoHealing.LastAttempt.Value.AddSeconds(matchedAutoHealing.TimeInterval) > now)
                            continue;
                    }

                    // With Attempts 3 and UsedAttempts 2 an attempt is made; the increment then
                    // brings UsedAttempts to 3, so the next pass takes the equality branch below.
                    if (matchedAutoHealing.UsedAttempts < matchedAutoHealing.Attempts)
                    {
                        var apiConnectionMonitoring = new ApiConnectionManager(resource.MonitorAgent.ServiceURL, resource.MonitorAgent.AuthenticationKey);

                        // If the agent is not reachable, nothing is recorded and the rule is left
                        // unchanged, so it is tried again on a later pass.
                        if (apiConnectionMonitoring.IsAlive())
                        {
                            // Actions are listed per category name; SingleOrDefault throws if two
                            // actions share the id, and that exception is caught and logged below.
                            var action = apiConnectionMonitoring.Actions(resource.Category.Name).SingleOrDefault(a => a.ActionId == matchedAutoHealing.Action);

                            if (action != null)
                            {
                                var response = ExecuteAction(resource, apiConnectionMonitoring, action);

                                // ExecuteAction returns null only when the action's method is not
                                // one of the four handled verbs.
                                if (response != null)
                                {
                                    //Add agent to list of agents to synchronize
                                    sourceToSynchronize.Add(resource.MonitorAgent.MonitorAgentId.Value);

                                    // Save to database
                                    matchedAutoHealing.UsedAttempts++;
                                    // Setting LastAttempt starts the wait interval checked above
                                    // for the next attempt.
                                    matchedAutoHealing.LastAttempt = now;
                                    matchedAutoHealing.ResultMessage = response.Body;
                                    // Pending marks that the action was sent; its result is left
                                    // for later handling.
                                    matchedAutoHealing.State = AutoHealingState.Pending;

                                    // Attempt persists the changed rule together with this run's
                                    // correlation id.
                                    autoHealingManager.Attempt(matchedAutoHealing, this._logAuditHelper.CorrelationId);

                                    message = string.Format("Executed action '{0}' in an attempt to auto-heal the Resource: '{1}' ResourceId: {2}, AutoHealingId: {3}, attempt {4} of {5}", action.DisplayName, resource.Name, resource.ResourceId.Value, matchedAutoHealing.AutoHealingId, matchedAutoHealing.UsedAttempts, matchedAutoHealing.Attempts);
                                    log.Info(message);
                                    this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Information));
                                }
                                else
                                {
                                    //Save to database
                                    matchedAutoHealing.State = AutoHealingState.Error;
                                    // UsedAttempts is not incremented here, so an unsupported
                                    // method does not use up an attempt.
                                    autoHealingManager.Attempt(matchedAutoHealing, this._logAuditHelper.CorrelationId);

                                    message = string.Format("Action '{0}' use a none implemented method '{1}', could not auto heal the Resource: '{2}' ResourceId: {3}, AutoHealingId: {4}", action.DisplayName, action.Method, resource.Name, resource.ResourceId.Value, matchedAutoHealing.AutoHealingId);
                                    log.Error(message);
                                    this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Error));
                                }
                            }
                            else
                            {
                                //Save to database
                                matchedAutoHealing.State = AutoHealingState.Error;
                                // A missing action also leaves UsedAttempts and LastAttempt
                                // unchanged and only marks the rule as Error.
                                autoHealingManager.Attempt(matchedAutoHealing, this._logAuditHelper.CorrelationId);

                                message = string.Format("Action '{0}' with action id '{1}' was not found as a valid action, could not auto heal the Resource: '{2}' ResourceId: {3}, AutoHealingId: {4}", matchedAutoHealing.ActionDisplayName, matchedAutoHealing.Action, resource.Name, resource.ResourceId.Value, matchedAutoHealing.AutoHealingId);
                                log.Error(message);
                                this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Error));
                            }
                        }
                    }
                    else if (matchedAutoHealing.UsedAttempts == matchedAutoHealing.Attempts)
                    {
                        // Once the rule is saved as Error, later passes find it at the limit and
                        // in Error, so the warning is written only once. If UsedAttempts is above
                        // Attempts, neither branch runs.
                        if (matchedAutoHealing.State != AutoHealingState.Error)
                        {
                            matchedAutoHealing.State = AutoHealingState.Error;
                            autoHealingManager.Attempt(matchedAutoHealing, this._logAuditHelper.CorrelationId);

                            message = string.Format("No attempts left, already used {0} of {1} in a try to apply auto-healing on the Resource: '{2}' ResourceId: {3}, AutoHealingId: {4}", matchedAutoHealing.UsedAttempts, matchedAutoHealing.Attempts, resource.Name, resource.ResourceId.Value, matchedAutoHealing.AutoHealingId);
                            log.Warn(message);
                            this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Warning));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged per resource so the loop continues with the next resource.
                    message = string.Format("Failed to apply auto-healing to the Resource: '{0}' ResourceId: {1}, AutoHealingId: {2}", resource.Name, resource.ResourceId.Value, matchedAutoHealing.AutoHealingId);
                    log.Error(message, ex);
                    this._auditManager.Save(this._logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Error));
                }
            }

            // Synchronize the applications to be sure that they are in sync
            foreach (var agentId in sourceToSynchronize)
            {
                // Agents without a registered synchronizer item are skipped.
                if (_sourceSynchronizerWorkerItems.ContainsKey(agentId))
                {
                    // A paused or stopped item is not triggered; it is left to its own schedule.
                    if (!_sourceSynchronizerWorkerItems[agentId].IsPausing && _sourceSynchronizerWorkerItems[agentId].State != WorkItemState.ServiceStopped)
                    {
                        // The HashSet ensures each agent is synchronized once, even if several of
                        // its resources were healed.
                        _sourceSynchronizerWorkerItems[agentId].RunNow(); // Run WorkItem!
                    }
                }
            }
        }

        /// <summary>
        /// Verbs are matched with string.Equals, which is ordinal and case-sensitive, so "post"
        /// gives no match and a null response. POST and PUT send a body built from the resource;
        /// DELETE and GET send a query string.
        /// </summary>
        private static VALRITO.Libraries.Api.ApiResponse ExecuteAction(Resource resource, ApiConnectionManager apiConnectionMonitoring, VALRITO.Libraries.Models.Generic.Mustache.Actions.Action action)
        {
            VALRITO.Libraries.Api.ApiResponse response = null;

            if (action.Method.Equals("POST"))
            {
                var body = CreateActionBodyFromResource(resource);

                response = apiConnectionMonitoring.PostAction(action.Name, body);
            }
            else if (action.Method.Equals("PUT"))
            {
                var body = CreateActionBodyFromResource(resource);

                response = apiConnectionMonitoring.PutAction(action.Name, body);
            }
            else if (action.Method.Equals("DELETE"))
            {
                var queryString = CreateQueryString(resource);

                response = apiConnectionMonitoring.DeleteAction(action.Name, queryString);
            }
            else if (action.Method.Equals("GET"))
            {
                var queryString = CreateQueryString(resource);

                response = apiConnectionMonitoring.GetAction(action.Name, queryString.ToString());
            }
            return response;
        }

        /// <summary>
        /// Example: name "Queue A" with category "Cat" and no application gives
        /// "resourceName=Queue%20A&amp;categoryName=Cat", since Encode is told not to turn spaces
        /// into plus signs.
        /// </summary>
        private static string CreateQueryString(Resource resource)
        {
            var queryString = new StringBuilder();

            // The resource name is always included; category and application follow only when
            // present.
            queryString.Append("resourceName=").Append(Flurl.Url.Encode(resource.Name, false));

            if (resource.Category != null)
            {
                queryString.Append("&categoryName=").Append(Flurl.Url.Encode(resource.Category.Name, false));
            }
            if (resource.Application != null)
            {
                queryString.Append("&applicationName=").Append(Flurl.Url.Encode(resource.Application.Name, false));
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Fields for a missing category or application are not set and keep the ActionBody
        /// default.
        /// </summary>
        private static ActionBody CreateActionBodyFromResource(Resource resource)
        {
            var actionBody = new ActionBody { resourceName = resource.Name };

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
        /// Rules are tried in descending order of Filter, so non-empty filters are checked before
        /// null or empty ones. The first rule whose trimmed filter occurs in LogText wins, and the
        /// first rule without a filter matches any resource. With filters "timeout", "queue" and ""
        /// and LogText "queue timeout", "timeout" is checked first and is returned.
        /// </summary>
        private static AutoHealing GetMatchedAutoHealing(Resource resource)
        {
            foreach (var ah in resource.AutoHealings.OrderByDescending(ah => ah.Filter))
            {
                if (!string.IsNullOrEmpty(ah.Filter))
                {
                    // Contains is case-sensitive, and a resource without a LogText can only match
                    // a rule that has no filter.
                    if (resource.LogText != null && resource.LogText.Contains(ah.Filter.Trim()))
                    {
                        return ah;
                    }
                }
                else
                {
                    return ah;
                }
            }
            return null;
        }

        /// <summary>
        /// The logger name is fixed here and does not depend on the class name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("AutoHealingHelper");
    }
}
