/*
 * On each run where the serial key is valid, builds an AutoHealingsHelper and runs it. The helper
 * receives the connection string, the current user, the audit manager, a log helper with a fresh
 * correlation id, and the dictionary of source synchronizer work items shared with the caller. The
 * isRunning flag makes a run that starts while another is active return at once. The finally block
 * always clears the flag. Exceptions go to the log4net logger and are saved as an audit entry with
 * status CompleteWithFailures.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using log4net;
using Gallerel.Service.MonitoringService.Helpers;
using Gallerel.Service.MonitoringService.Models;

namespace Gallerel.Service.MonitoringService.WorkItems;

/// <summary>
///     Performs Auto Healings at the moment.
/// </summary>
public class AutoHealingWorkerItem : CoreServiceWorkItem
{
    private readonly ExtendedServiceSettings _settings;
    private static readonly ILog _log = LogManager.GetLogger("AutoHealingWorkerItem");
    /// <summary>
    /// Holds the same dictionary object the caller passed in, so changes the caller makes are seen
    /// here. It is passed on to the helper by ref, so the helper can replace what this field points
    /// to.
    /// </summary>
    private Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;
    /// <summary>
    /// Guards against overlapping runs and is cleared in the finally block.
    /// </summary>
    private bool isRunning = false;

    /// <summary>
    ///     Constructor for AutoHealingWorkerItem.
    /// </summary>
    /// <param name="interval">Run interval.</param>
    /// <param name="currentUser">Current user.</param>
    /// <param name="settings">Settings.</param>
    /// <param name="sourceSynchronizerWorkerItems">Collection of SourceSynchronizerWorkerItems.</param>
    public AutoHealingWorkerItem(
        double interval,
        string currentUser,
        ref IServiceSettings settings,
        ref Dictionary<int, SourceSynchronizerWorkerItem> sourceSynchronizerWorkerItems) : base(interval, currentUser, ref settings)
    {
        _sourceSynchronizerWorkerItems = sourceSynchronizerWorkerItems;
        WorkItemName = "AutoHealingWorkerItem";
        _settings = (ExtendedServiceSettings)settings;
    }

    protected override void Run()
    {
        // Already running, return, no need to clutter logs and database with several executions...
        if (isRunning)
        {
            return;
        }

        // Set before the try, so the finally block resets it even when the helper throws.
        isRunning = true;

        LogAuditHelper logAuditHelper = new LogAuditHelper("Monitoring Service", "Auto Healing Worker");
        // Each run gets a new sequential correlation id, so audit entries from one run can be
        // grouped.
        logAuditHelper.CorrelationId = VALRITO.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

        try
        {
            if (IsSerialKeyValid)
            {
                logAuditHelper.StartTimer();

                AutoHealingsHelper autoHealingsHelper = new AutoHealingsHelper(_settings.ConnectionString, CurrentUser, auditManager, logAuditHelper, ref _sourceSynchronizerWorkerItems);
                autoHealingsHelper.Run();
            }
        }
        catch (Exception ex)
        {
            // Only the exception message goes into the audit text; the full exception is written
            // to the log file.
            var logMessage = $"There is a problem with the Run applying the auto healing rules. Message: {ex.Message}.";

            _log.Error(logMessage, ex);

            auditManager.Save(
                logAuditHelper.CreateLog(
                    $"{logMessage} Please review the diagnostics file for details",
                    LogAuditStatus.CompleteWithFailures,
                    LogAuditLevel.Error));
        }
        finally
        {
            isRunning = false;
        }
    }
}
