/*
 * Runs a timer that refreshes the shared DeposcoInternalHolder from current settings on each tick.
 * Each tick then queues a job that calls Init on every holder entry in turn. The interval comes
 * from DeposcoBackgroundServiceRateInSeconds and is re-read whenever the settings service raises
 * PropertyChanged. A CurrentValue change also stops and restarts the timer, so the new interval
 * takes effect. StopAsync disposes the timer.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Gallerel.Agent.Core.Services;
using Gallerel.Agent.Core.WorkerItems;
using Gallerel.MonitoringAgent.Deposco.App.Helpers;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using log4net;
using System.ComponentModel;

namespace Gallerel.MonitoringAgent.Deposco.App.WorkerItems
{
    public class DeposcoBackgroundService : IHostedService, IDisposable
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger("Gallerel Monitoring Agent - (TimedHostedService)");

        /// <summary>
        /// Null until StartAsync runs. Each restart replaces it after StopAsync has disposed the
        /// previous one.
        /// </summary>
        private Timer _doWorkTimer = null;
        /// <summary>
        /// Kept in a field so that StartAsync, including the start after a settings change, uses
        /// the latest value.
        /// </summary>
        private double deposcoBackgroundServiceRateInSeconds;

        private readonly ISettingsService<SettingsModel> _settingsService;
        private readonly DeposcoInternalHolder _deposcoInternalHolder;
        private readonly IBackgroundTaskQueue _taskQueue;
        private readonly IHttpClientFactory _httpClientFactory;


        public DeposcoBackgroundService(ISettingsService<SettingsModel> settingsService, DeposcoInternalHolder deposcoInternalHolder, IBackgroundTaskQueue taskQueue, IHttpClientFactory httpClientFactory)
        {
            this._taskQueue = taskQueue;
            this._httpClientFactory = httpClientFactory;
            this._settingsService = settingsService;
            // Subscribes for the life of the service, so later settings edits reach the handler
            // below.
            this._settingsService.PropertyChanged += SettingsService_PropertyChanged;

            this._deposcoInternalHolder = deposcoInternalHolder;
            this.deposcoBackgroundServiceRateInSeconds = this._settingsService.CurrentValue.DeposcoBackgroundServiceRateInSeconds;
            // Passes the factory to DeposcoFactory through a static setter, so that code can use
            // it without injection.
            DeposcoFactory.SetHttpClientFactory(this._httpClientFactory);
        }

        private void SettingsService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _logger.Info("Property changed in settings service");
            this.deposcoBackgroundServiceRateInSeconds = this._settingsService.CurrentValue.DeposcoBackgroundServiceRateInSeconds; //Set the property in local background service so it is also in line with settings
            // Only a CurrentValue change restarts the timer. Other property changes just update
            // the stored rate, which StartAsync reads the next time it runs.
            if (e.PropertyName == "CurrentValue")
            {                
                this.StopAsync(new CancellationToken());
                this.StartAsync(new CancellationToken());
            }
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The first tick runs at once (due time zero), then one every rate seconds. For
            // example, a rate of 30 gives ticks at 0 s, 30 s and 60 s; a rate of 0 makes the timer
            // fire only once.
            this._doWorkTimer = new Timer(async (state) => await this.SetDeposcoInternalHolder(), null, TimeSpan.Zero, TimeSpan.FromSeconds(this.deposcoBackgroundServiceRateInSeconds));
            return Task.CompletedTask;
        }

        private Task SetDeposcoInternalHolder()
        {

            // Extra start logging is written only when the settings Debug flag is on.
            if (this._settingsService.CurrentValue.Debug)
                _logger.Debug("Start processing data for Deposco internal holder");
            // The holder is refreshed before the job is queued. The job reads Deposcos when it
            // runs, not when it is queued, so it sees this update.
            DeposcoBackgroundServiceHelper.UpdateDeposcoHolderFromServiceSettings(this._settingsService, this._deposcoInternalHolder, this._httpClientFactory);

            // Init runs as a queued job instead of inside the timer callback, so the tick returns
            // at once. Entries are awaited one after another, so a slow Init delays the rest.
            this._taskQueue.QueueBackgroundWorkItem(async token =>
            {
                //Start update of all the deposcos settings
                foreach (var deposco in this._deposcoInternalHolder.Deposcos.Values)
                {
                    await deposco.Init();
                }
            });
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.Debug("Deposco Background Service stopped....");
            // Stopping only disposes the timer; a job that is already queued is not cancelled
            // here.
            this.Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {            
            // The null-conditional call lets Dispose run before StartAsync has created a timer.
            this._doWorkTimer?.Dispose();            
            _logger.Debug("Disposing Timers....");

        }
    }
}
