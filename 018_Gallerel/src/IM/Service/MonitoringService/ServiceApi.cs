/*
 * Exposes the monitoring service's authenticated API: it lists available actions, triggers an
 * on-demand sync of one monitoring agent through its running synchronizer work item, test-runs an
 * alarm plugin, and switches maintenance mode on or off. Each operation except the configuration
 * stubs checks authentication first and turns thrown exceptions into a 500 response. The
 * dictionary of synchronizer work items, keyed by agent id, comes from the constructor's caller
 * and is shared with it; sync requests look agents up there, and maintenance mode either clears it
 * or swaps in the dictionary of a freshly started coordinator. The settings' InMaintenanceMode
 * flag both blocks syncing and decides whether a maintenance request changes anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems.Base;
using IM.Service.MonitoringService.WorkItems;
using Core = IM.Service.MonitoringService.Core;

namespace IM.Service.MonitoringService
{
   internal class ServiceApi : ServiceApiBase, Gallerel.Service.MonitoringService.Contracts.IMonitoringService
   {
      #region Declarations

      private readonly SystemParameterManager _systemParameterManager;
      private readonly Core _core;
      private readonly Models.ExtendedServiceSettings _settings;
      /// <summary>
      /// Not readonly because leaving maintenance mode replaces it with the new coordinator's
      /// dictionary.
      /// </summary>
      private Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;

      #endregion

      #region Constructors

      internal ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings,
         Core core, ref Dictionary<int, SourceSynchronizerWorkerItem> sourceSynchronizerWorkerItems) : base(version, ref apiConnection,
         currentUser, ref settings, typeof(Core))
      {
         _sourceSynchronizerWorkerItems = sourceSynchronizerWorkerItems;
         // The cast throws InvalidCastException if the supplied settings are not
         // ExtendedServiceSettings, so construction fails for any other settings type.
         _settings = (Models.ExtendedServiceSettings)settings;
         _core = core;
         _systemParameterManager = new SystemParameterManager(_settings.ConnectionString, currentUser);
      }
      #endregion

      #region Public methods

      public override VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection Actions(string filter = "")
      {
         try
         {
            if (!IsAuthenticated())
               return Response_Unauthorized();

            var items = new VALRITO.Libraries.Models.Generic.Api.Collection_Json.Collection
            {
               Version = _version,
               Items = new List<VALRITO.Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            // Each action becomes the Data of its own collection item, in the order the helper
            // returns them.
            var actions = Helpers.ActionsHelper.GetActions();

            foreach (var action in actions)
            {
               var item = new VALRITO.Libraries.Models.Generic.Api.Collection_Json.Item
               {
                  Data = action
               };

               items.Items.Add(item);
            }

            return Response_Ok_WithEtag(items);
         }
         catch (Exception ex)
         {
            return Response_Exception(ex, "Monitoring Agent sync exception occurred", "500");
         }
      }

      public VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection SyncSource(int sourceId, int timeout = 1)
      {
         // Alias that forwards unchanged, so both entry points share every check and response.
         return SyncMonitorAgent(sourceId, timeout);
      }

      public VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection SyncMonitorAgent(int monitorAgentId, int timeout = 1)
      {
         try
         {
            if (!IsAuthenticated())
               return Response_Unauthorized();

            // Checked before the database lookup, so no agent is loaded while the work items are
            // stopped.
            if (_settings.InMaintenanceMode)
            {
               return Response_BadRequest("400", "Maintenance Mode",
                  "Gallerel Monitoring Service is set in Maintenance Mode and the Agent can not therefore not be synced");
            }

            var manager = new MonitorAgentManager(_settings.ConnectionString, _currentUser);
            var monitorAgent = manager.GetById(monitorAgentId, true);

            if (monitorAgent == null)
            {
               return Response_NotFound("404", "Not Found",
                  $"The specified  MonitorAgentId '{monitorAgentId}' did not match with any of the existing Monitoring Agents");
            }

            if (monitorAgent.IsDeleted)
            {
               return Response_BadRequest("400", "Monitoring Agent is deleted",
                  $"The Monitoring Agent with Id '{monitorAgentId}' is deleted and can not be synced");
            }

            string message;

            // An agent can exist and not be deleted yet have no work item here, for example right
            // after the dictionary was cleared; that case is reported as not started.
            if (_sourceSynchronizerWorkerItems.ContainsKey(monitorAgentId))
            {
               // A pausing or paused work item is refused rather than forced to run.
               if (_sourceSynchronizerWorkerItems[monitorAgentId].IsPausing || _sourceSynchronizerWorkerItems[monitorAgentId].State == WorkItemState.Paused)
               {
                  return Response_BadRequest("400", "Monitoring is paused",
                     $"The Gallerel Monitoring Service has paused synchronization with Monitoring Agent with Id '{monitorAgentId}'");
               }

               // The run is only requested here; the wait below just decides which message is
               // returned, and a run that outlasts the wait keeps going in the background.
               _sourceSynchronizerWorkerItems[monitorAgentId].RunNow();

               // Waits up to timeout seconds. With the default of 1, a run that signals
               // CompletedRun after 0.4 s gives the success message, and one taking 3 s gives the
               // background message. A timeout of 0 only tests the current state, while a negative
               // timeout such as -1 becomes -1000 ms, which WaitOne rejects with an exception that
               // is returned as a 500.
               if (_sourceSynchronizerWorkerItems[monitorAgentId].CompletedRun.WaitOne(TimeSpan.FromSeconds(timeout)))
               {
                  message = @"The request to synchronize with the Monitoring Agent was successful";
               }
               else
               {
                  message = @"Background synchronization with the Monitoring Agent has started";
               }
            }
            else
            {
               return Response_BadRequest("400", "Monitoring has not started yet",
                  $"The Gallerel Monitoring Service has not started to monitor the Monitoring Agent with id '{monitorAgentId}' and it can therefore not be synced");
            }

            return Response_Ok_WithEtag(CreateCollection_SingleOk(message));
         }
         catch (Exception ex)
         {
            return Response_Exception(ex, $"Failed to synchronize with the Monitoring Agent: {monitorAgentId}", "500");
         }
      }

      public VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection ExecuteTest(VALRITO.Libraries.Model.Config.Alarm alarm, VALRITO.Libraries.Model.Config.MonitorStatusCode status)
      {
         try
         {
            if (!IsAuthenticated())
               return Response_Unauthorized();

            if (alarm == null)
            {
               return Response_BadRequest("400", "Bad Request", "Parameter alarm must be set as an Alarm object");
            }

            if (alarm.AlarmId == null)
            {
               return Response_BadRequest("400", "Bad Request", "Parameter alarm must be set as an Alarm object with an AlarmId");
            }

            // Rejects values cast from integers that match no member of the enum.
            if (!Enum.IsDefined(typeof(VALRITO.Libraries.Model.Config.MonitorStatusCode), status))
            {
               return Response_BadRequest("400", "Bad Request", "Parameter status must be set to a correct MonitorStatusCode Enum value");
            }

            // A ref argument must be a variable of exactly the parameter's type, so the readonly
            // field of the derived type is copied into a local first.
            IServiceSettings settings = _settings;
            var helper = new Helpers.TestAlarmPluginHelper(ref settings, _currentUser);
            var response = helper.TestAlarmPlugin(alarm, status);

            //Get History
            string history = null;
            // The Count check matters because Aggregate without a seed throws on an empty
            // sequence. Two entries produce "[Name1] text1\r\n[Name2] text2"; a status code with
            // no enum name yields "[] text".
            if (response != null && response.History != null && response.History.Count > 0)
            {
               history = response.History.Select(h => $"[{Enum.GetName(typeof(VALRITO.Libraries.Plugins.Core.Alarms.Models.AlarmHistoryStatusCode), h.StatusCode)}] {h.LogText}")
                   .Aggregate((c, n) => c + "\r\n" + n);
            }

            //Show result
            if (response == null || response.Exception == null)
            {
               // A null response counts as success, just like a response with no exception.
               string text = "Alarm execution was successful";

               if (history != null)
                  text += "\r\n" + history;

               return Response_Ok_WithEtag(CreateCollection_SingleOk(text));
            }

            string exceptionMessage = "An error occurred while testing the Alarm Plugin";
            if (response != null)
            {
               if (history != null)
                  exceptionMessage += "\r\n" + history;

               LogError(exceptionMessage, response.Exception);
               return Response_Exception(response.Exception, exceptionMessage, "500");
            }
            else
            {
               LogError(exceptionMessage, null);
               return Response_InternalServerError("", "", exceptionMessage);
            }

         }
         catch (Exception ex)
         {
            // Errors thrown during validation, helper construction or the test run are logged here
            // as well as returned.
            LogError("Failed to execute a test of the Alarm Plugin!", ex);
            return Response_Exception(ex, "An error occurred while testing the Alarm Plugin", "500");
         }
      }

      public override VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection Configuration()
      {
         // This service has no configuration to read, so the request is answered as not
         // implemented.
         return Response_NotImplemented();
      }

      public override VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection SaveConfiguration(string configuration)
      {
         return Response_NotImplemented();
      }

      /// <summary>
      /// Stops or starts all threads in Monitoring Service.
      /// </summary>
      /// <param name="isMaintenance"></param>
      /// <returns></returns>
      public VALRITO.Libraries.Models.Generic.Api.Collection_Json.ApiCollection MaintenanceMode(bool isMaintenance)
      {
         try
         {
            if (!IsAuthenticated())
               return Response_Unauthorized();

            // The controller owns every running work item; the synchronizer dictionary only
            // indexes the per-agent ones.
            var workItemController = _settings.WorkItemController;

            if (isMaintenance)
            {
               //Stop Monitoring Agent threads
               if (!_settings.InMaintenanceMode)
               {
                  // The flag is set before stopping, so sync requests that arrive meanwhile are
                  // refused by the maintenance check instead of reaching work items being stopped.
                  _settings.InMaintenanceMode = true;

                  // The count is taken before StopAll, so the log reports how many threads are
                  // being stopped.
                  LogInformation($"Entering Maintenance Mode, stopping all {workItemController.CountWorkItems()} threads", null);

                  workItemController.StopAll();
                  // Clear empties the shared dictionary instance itself, so the constructor's
                  // caller sees it emptied too.
                  _sourceSynchronizerWorkerItems.Clear();

                  LogInformation("Successfully entered the Maintenance Mode, all threads are now stopped", null);
               }
            }
            else
            {
               //Start Monitoring Agent threads
               if (_settings.InMaintenanceMode)
               {
                  LogInformation("Exiting Maintenance Mode, starting threads", null);

                  // The stopped items are removed before new ones start, so the controller holds
                  // only the restarted set.
                  workItemController.RemoveAll();
                  _core.GetIntervals(out double sourceInterval);
                  var sourceCoordinatorWorkItem = _core.StartWorkerThreads(sourceInterval, false);
                  // Only this field is repointed; other holders of the original dictionary keep
                  // the emptied instance.
                  _sourceSynchronizerWorkerItems = sourceCoordinatorWorkItem._sourceSynchronizerWorkerItems;

                  // Cleared only after the threads started; if starting throws, the service stays
                  // in maintenance mode and a 500 is returned.
                  _settings.InMaintenanceMode = false;

                  LogInformation($"Successfully exited the Maintenance Mode, all {workItemController.CountWorkItems()} threads are now restarted", null);
               }
            }

            // Returns true both when the mode changed and when the request matched the current
            // mode and did nothing.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
         }
         catch (Exception ex)
         {
            return Response_Exception(ex, $"An error occurred while asking/settings the Maintenance Mode='{isMaintenance}'", "500");
         }
      }
      #endregion
   }
}
