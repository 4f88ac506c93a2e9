/*
 * Serves the monitoring service's API calls: it lists the available actions, forces an immediate
 * sync of one monitoring agent, runs a test of an alarm plugin, and switches maintenance mode on
 * or off. Each call checks authentication first and wraps its work in a try/catch that turns an
 * unexpected exception into a 500 response. Sync requests look up their worker in a dictionary of
 * synchronizer work items keyed by agent id, which the constructor takes from the caller.
 * Maintenance mode is a flag on the shared settings object: sync requests check it first, and
 * switching it stops or restarts every worker thread and rebuilds that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Models.Generic.Mustache.Actions;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Helpers;
using VALRITO.Libraries.Service.WorkItems;
using VALRITO.Libraries.Service.WorkItems.Base;
using Gallerel.Service.MonitoringService.Models;
using Gallerel.Service.MonitoringService.Contracts;
using Gallerel.Service.MonitoringService.Helpers;
using Gallerel.Service.MonitoringService.WorkItems;

namespace Gallerel.Service.MonitoringService
{
    internal class ServiceApi : ServiceApiBase, IMonitoringService
    {
        private readonly SystemParameterManager _systemParameterManager;
        private readonly Core _core;

        /// <summary>
        /// Hides the base settings field with the extended type so that InMaintenanceMode and
        /// WorkItemController can be reached; the cast in the constructor throws
        /// InvalidCastException if the caller passes any other IServiceSettings.
        /// </summary>
        private new readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Not readonly because MaintenanceMode replaces it with the coordinator's dictionary when
        /// it leaves maintenance mode; that rebinds only this instance's field, not the caller's
        /// variable.
        /// </summary>
        private Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;

        internal ServiceApi(string version, ref ApiConnection apiConnection, string currentUser,
            ref IServiceSettings settings, Core core,
            ref Dictionary<int, SourceSynchronizerWorkerItem> sourceSynchronizerWorkerItems)
            : base(version, ref apiConnection, currentUser, ref settings, typeof (Core))
        {
            // Stores the same Dictionary instance the caller holds, so workers the caller adds
            // later are visible here until MaintenanceMode replaces the field.
            this._sourceSynchronizerWorkerItems = sourceSynchronizerWorkerItems;
            this._settings = (ExtendedServiceSettings) settings;
            this._core = core;

            this._systemParameterManager = new SystemParameterManager(this._settings.ConnectionString, currentUser);
        }

        /// <inheritdoc />
        public override ApiCollection Actions(string filter = "")
        {
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                // Return collection of actions
                var collection = new Collection
                {
                    Version = _version,
                    Items = new List<Item>()
                };

                // Each action from ActionsHelper becomes one collection item whose Data is the
                // action object itself.
                foreach (var action in ActionsHelper.GetActions())
                {
                    var item = new Item
                    {
                        Data = action
                    };

                    collection.Items.Add(item);
                }

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                return Response_Exception(exception, "Monitoring Agent sync exception occurred", "500");
            }
        }

        /// <summary>
        /// Synchronize one Monitoring Agent, meaning ask for a new sync immediate as opposed to sync by schedule.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ApiCollection SyncSource(int sourceId, int timeout = 1)
        {
            // Alias that forwards the id and timeout unchanged, so both entry points behave the
            // same.
            return SyncMonitorAgent(sourceId, timeout);
        }

        /// <summary>
        /// Synchronize one Monitoring Agent, meaning ask for a new sync immediate as opposed to sync by schedule.
        /// </summary>
        /// <param name="monitorAgentId"></param>
        /// <param name="timeout">In seconds, how long should the function wait for the actual synchronization.</param>
        /// <returns></returns>
        public ApiCollection SyncMonitorAgent(int monitorAgentId, int timeout = 1)
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // Checked before any database access, so nothing is looked up or triggered while
                // the workers are stopped for maintenance.
                if (_settings.InMaintenanceMode)
                {
                    var error404Title = "Maintenance Mode";
                    var error404Details = "Gallerel Monitoring Service is in Maintenance Mode, please retry again later.";

                    return Response_BadRequest("400", error404Title, error404Details);

                }



                // Get the Monitoring Agent
                MonitorAgent monitorAgentFromDb = new MonitorAgentManager(_settings.ConnectionString, this._currentUser).GetById(monitorAgentId , basicModel: true);

                // An unknown id gives 404, but a known agent flagged as deleted gives 400 below.
                if (monitorAgentFromDb == null)
                {
                    var error404Title = "Not Found";
                    var error404Details = $"The specified MonitorAgentId '{monitorAgentId}' does not exist";

                    return Response_NotFound("404", error404Title, error404Details);
                }

                if (monitorAgentFromDb.IsDeleted)
                {
                    var error404Title = "Monitoring Agent is deleted";
                    var error404Details = $"The Monitoring Agent {monitorAgentFromDb.Name} is deleted";

                    return Response_BadRequest("400", error404Title, error404Details);

                }

                // Find worker thread
                
                string syncResult;

                // There is no entry when the service has not created a worker for this agent yet,
                // or when entering maintenance mode cleared the map; either way nothing can be
                // triggered, so the call returns 400.
                if (this._sourceSynchronizerWorkerItems.ContainsKey(monitorAgentId))
                {
                    // A worker that is pausing or has been asked to stop is not triggered, so
                    // RunNow is never called on a thread that is shutting down.
                    if (this._sourceSynchronizerWorkerItems[monitorAgentId].IsPausing ||
                        this._sourceSynchronizerWorkerItems[monitorAgentId].State ==
                        WorkItemState.StoppingRequested)
                    {
                        var error404Title = "Monitoring is paused";
                        var error404Details = $"The Gallerel Monitoring Service has paused synchronization with Monitoring Agent with Id '{monitorAgentId}'";

                        return Response_BadRequest("400", error404Title, error404Details);
                    }

                    // RunNow only requests a run; the wait below decides which message is
                    // returned, and both outcomes give 200.
                    this._sourceSynchronizerWorkerItems[monitorAgentId].RunNow();
                    
                    // Blocks this request for at most timeout seconds, so with the default of 1
                    // the caller waits up to one second. If the run signals completion in time the
                    // sync is reported as done, otherwise as started in the background. A negative
                    // timeout other than -1 makes WaitOne throw ArgumentOutOfRangeException, which
                    // the catch turns into a 500.
                    if (this._sourceSynchronizerWorkerItems[monitorAgentId].CompletedRun.WaitOne(TimeSpan.FromSeconds(timeout)))
                    {
                        syncResult = $"The request to synchronize with the Monitoring Agent {monitorAgentFromDb.Name} was successful";
                    }
                    else
                    {
                        syncResult = $"Background synchronization with the Monitoring Agent {monitorAgentFromDb.Name} has started";
                    }
                }
                else
                {
                    var error404Title = "Monitoring has not started yet";
                    var error404Details =
                        $"The Gallerel Monitoring Service has not started to monitor the Monitoring Agent {monitorAgentFromDb.Name} and it can therefore not be synced"; 

                    return Response_BadRequest("400", error404Title, error404Details);
                }

                var collection = base.CreateCollection_SingleOk(syncResult);

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exception)
            {
                return Response_Exception(exception, $"Failed to synchronize with the Monitoring Agent: {monitorAgentId}", "500");
            }
        }

        /// <summary>
        /// Execute a test of an Alarm Plugin
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public ApiCollection ExecuteTest(Alarm alarm, MonitorStatusCode status)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // Input checks run in order (null alarm, then missing AlarmId, then status), and
                // the first one that fails decides the 400 message.
                if (alarm == null)
                {
                    return Response_BadRequest("400", "Bad Request", "Parameter alarm must be set as an Alarm object");
                }

                if (alarm.AlarmId == null)
                {
                    return Response_BadRequest("400", "Bad Request", "Parameter alarm must be set as an Alarm object with an AlarmId");
                }

                // An enum parameter can carry any integer cast to it, for example
                // (MonitorStatusCode)999, so values that are not defined members are rejected
                // here.
                if (!Enum.IsDefined(typeof(MonitorStatusCode), status))
                {
                    return Response_BadRequest("400", "Bad Request", "Parameter status must be set to a correct MonitorStatusCode Enum value");
                }

                // A ref argument must be a variable of exactly the parameter's type, and a
                // readonly field can't be passed by ref outside the constructor, so the settings
                // are first copied into a local of the interface type.
                IServiceSettings settings = this._settings;
                var testAlarmPluginHelper = new TestAlarmPluginHelper(ref settings, this._currentUser);
                var testAlarmPluginResult = testAlarmPluginHelper.TestAlarmPlugin(alarm, status);

                String logText = null;

                // History Log
                if (testAlarmPluginResult != null && testAlarmPluginResult.History != null && testAlarmPluginResult.History.Count > 0)
                {
                    // Each history entry is formatted as "[StatusName] text" and the entries are
                    // joined with CRLF, so two entries give "[A] x\r\n[B] y". The Count > 0 guard
                    // matters because Aggregate without a seed throws on an empty sequence.
                    logText = testAlarmPluginResult.History.Select(h => $"[{Enum.GetName(typeof(AlarmHistoryStatusCode), h.StatusCode)}] {h.LogText}").Aggregate((c, n) => c + "\r\n" + n);
                }

                // Success
                if (testAlarmPluginResult == null || testAlarmPluginResult.Exception == null)
                {
                    var resultText = "Alarm execution was successful";

                    if (logText != null)
                    {
                        resultText = resultText + "\r\n" + logText;
                    }

                    return Response_Ok_WithEtag(CreateCollection_SingleOk(resultText));
                }

                // Exception
                string exceptionTitle = "An error occurred while testing the Alarm Plugin";
                // When the plugin reported an exception, the history log is appended to the title,
                // which is both logged and returned with the exception as a 500.
                if (testAlarmPluginResult != null)
                {
                    if (logText != null)
                    {
                        exceptionTitle = exceptionTitle + "\r\n" + logText;
                    }

                    this.LogError(exceptionTitle, testAlarmPluginResult.Exception);

                    return Response_Exception(testAlarmPluginResult.Exception, exceptionTitle, "500");
                }

                this.LogError(exceptionTitle, null);

                // Unknown error occurred
                return Response_InternalServerError("", "", exceptionTitle);
            }
            catch (Exception ex)
            {
                // Covers failures in the helper itself, as opposed to exceptions the plugin
                // reported through its result.
                LogError("Failed to execute a test of the Alarm Plugin!", ex);

                return Response_Exception(ex, "An error occurred while testing the Alarm Plugin", "500");
            }
        }

        /// <inheritdoc />
        public override ApiCollection Configuration()
        {
            // Reading the configuration is not supported through this API and always returns Not
            // Implemented.
            return Response_NotImplemented();
        }

        /// <inheritdoc />
        public override ApiCollection SaveConfiguration(string configuration)
        {
            // Saving the configuration is not supported through this API either, so the input is
            // ignored.
            return Response_NotImplemented();
        }

        #region Maintainence Mode

        /// <summary>
        /// Ask/Set the service to enter or exit Maintenance Mode.
        /// Shut down all worker threads
        /// Restart all worker threads
        /// </summary>
        /// <param name="isMaintenance">True if the Gallerel.Service should enter Maintenance Mode, otherwise False.</param>
        /// <returns></returns>
        public ApiCollection MaintenanceMode(bool isMaintenance)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var workItemController = ((ExtendedServiceSettings) this._settings).WorkItemController;

                // Each branch acts only if the flag actually changes, so repeating a call is a
                // no-op that still returns 200 with true.
                if (isMaintenance)
                {
                    if (!this._settings.InMaintenanceMode)
                    {
                        this._settings.InMaintenanceMode = true;

                        LogInformation($"Entering Maintenance Mode, stopping all {workItemController.CountWorkItems()} threads", null);
                        // Every work item the controller tracks is stopped, and then the
                        // synchronizer map is emptied so that no stopped workers remain in it.
                        workItemController.StopAll();
                        this._sourceSynchronizerWorkerItems.Clear();
                        LogInformation($"Successfully entered the Maintenance Mode, all threads are now stopped", null);
                    }
                }
                else
                {
                    if (this._settings.InMaintenanceMode)
                    {
                        LogInformation("Exiting Maintenance Mode, starting threads", null);

                        // Stopped items are removed before new threads start, so the count logged
                        // after the restart includes only the new work items.
                        workItemController.RemoveAll();

                        // The coordinator check interval from the core is needed to restart the
                        // coordinator, which in turn starts the synchronizer workers.
                        this._core.GetIntervals(out var coordinatorCheckInterval);

                       SourceCoordinatorWorkerItem sourceCoordinatorWorkerItem =   this._core.StartWorkerThreads(coordinatorCheckInterval, false);

                        // Adopts the coordinator's new synchronizer map so that later sync
                        // requests find the restarted workers instead of the emptied map.
                        this._sourceSynchronizerWorkerItems = sourceCoordinatorWorkerItem._sourceSynchronizerWorkerItems;

                        // The flag is cleared only after the threads are started, so sync requests
                        // keep getting the maintenance response during the restart; if starting
                        // throws, the flag stays true and a 500 is returned.
                        this._settings.InMaintenanceMode = false;

                        LogInformation(
                            $"Successfully exited the Maintenance Mode, all {workItemController.CountWorkItems()} threads are now restarted", null);
                    }
                }

                // Returns true whether or not the mode actually changed.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
            }
            catch (Exception exception)
            {
                return Response_Exception(exception,
                    $"An error occurred while asking/settings the Maintenance Mode='{isMaintenance}'", "500");
            }
        }

        #endregion
    }
}
