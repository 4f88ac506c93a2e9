/*
 * When the serial key is valid, each run creates a log helper with a new correlation id and passes
 * it first to the alarm plugin syncer and then to the custom field plugin syncer. Both syncers are
 * built once in the constructor and reused across runs. One try wraps both calls, so if the alarm
 * sync throws, the custom field sync is skipped for that run and the exception is saved as an
 * error audit entry.
 */
using System;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringService.Models;

namespace Gallerel.Service.MonitoringService.WorkItems;

/// <summary>
///     Worker Item.
/// </summary>
internal class PluginCheckerWorkerItem : CoreServiceWorkItem
{
    private readonly ExtendedServiceSettings _settings;
    private readonly AlarmPluginSyncer _alarmPluginSyncer;
    private readonly CustomFieldPluginSyncer _customFieldPluginSyncer;

    internal PluginCheckerWorkerItem(double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = "PluginCheckerWorkerItem";
        _settings = (ExtendedServiceSettings)settings;

        // This helper has a started timer but no correlation id and is handed to both syncers at
        // construction; each run passes its own helper to Sync.
        var logMessageHelper = new LogAuditHelper("Monitoring Service", "Plugin Checker Worker");
        logMessageHelper.StartTimer();

        // The settings field is passed by ref to both syncers.
        _alarmPluginSyncer = new AlarmPluginSyncer(currentUser, ref _settings, logMessageHelper);
        _customFieldPluginSyncer = new CustomFieldPluginSyncer(currentUser, ref _settings, logMessageHelper);
    }

    protected override void Run()
    {
        if (IsSerialKeyValid)
        {
            try
            {
                var logMessageHelper = new LogAuditHelper("Monitoring Service", "Plugin Checker Worker")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };
                logMessageHelper.StartTimer();

                _alarmPluginSyncer.Sync(logMessageHelper);
                _customFieldPluginSyncer.Sync(logMessageHelper);
            }
            catch (Exception exception)
            {
                auditManager.Save(
                    $"Gallerel Monitoring Service: {exception}",
                    LogAuditLevel.Error);
            }
        }
    }
}
