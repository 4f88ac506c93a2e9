/*
 * Finds custom field plugin DLLs in a folder named by a stored system parameter, loads them into
 * the shared settings and reconciles them with the custom field type rows in the database. The
 * constructor builds the data managers, checks the folder and may rewrite the stored path to a
 * newer folder layout. It then runs a first sync, so a built instance has already registered its
 * plugins. Each sync loads the DLLs, reports files that failed to load, inserts new plugins,
 * updates changed ones, copies database ids onto the loaded plugins and warns about rows whose
 * plugin was not loaded.
 */
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using Gallerel.Service.MonitoringService.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using VALRITO.Libraries.Utils.Helpers;

namespace Gallerel.Service.MonitoringService
{
    /// <summary>
    /// Class responsible for getting the loaded custom field plugins and syncing it to the database.
    /// </summary>
    public class CustomFieldPluginSyncer
    {
        internal static readonly ILog log = LogManager.GetLogger("CustomFieldPluginSyncer");

        private readonly CustomFieldTypeManager customFieldTypeManager;
        protected readonly AuditManager auditManager;
        private readonly SystemParameterManager systemParameterManager;
        private readonly MonitorViewManager _monitorViewManager;
        /// <summary>
        /// Holds the plugin folder path from the database. Every sync reads its Value, and
        /// UpdatePluginsFolderToGallerel5from4 may replace that value and save it back.
        /// </summary>
        private readonly SystemParameter _customFieldPluginsFolderValue;

        /// <summary>
        /// Shared settings. Sync replaces its CustomFieldPlugins list, and
        /// RegisterCustomFieldPlugins sets a CustomFieldTypeId on each entry.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;

        public CustomFieldPluginSyncer(
            string currentUser,
            ref ExtendedServiceSettings settings,
            LogAuditHelper logAuditHelper)
        {
            _settings = settings;

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            customFieldTypeManager = new CustomFieldTypeManager(settings.ConnectionString, currentUser);
            auditManager = new AuditManager(settings.ConnectionString, currentUser);
            _monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);

            Log("Loading customFields.");

            // The parameter is read only once, here. Later syncs reuse this object, so a path
            // changed in the database afterwards is not seen by this instance.
            _customFieldPluginsFolderValue =
                systemParameterManager.GetByKey(SystemParameterKeys.AlarmPluginsFolder);

            // A missing parameter stops construction before any folder check, audit entry or sync.
            if (_customFieldPluginsFolderValue == null)
            {
                throw new ArgumentException("CustomFieldPluginsFolder can not/should not be null.");
            }

            #region Access check & control

            bool foundFolder = Directory.Exists(_customFieldPluginsFolderValue.Value);

            // When the stored path does not exist, the newer folder layout is tried before
            // failing; if it is found, the stored parameter has already been rewritten.
            if (!foundFolder)
            {
                // Gallerel V5
                foundFolder = UpdatePluginsFolderToGallerel5from4(foundFolder);
            }

            if (!foundFolder)
            {
                // Failure
                throw new ArgumentException(
                    string.Concat(
                        "Folder '",
                        _customFieldPluginsFolderValue.Value,
                        "' does not exist or is not accessible for the service. Make sure that the SystemParameter CustomFieldPluginsFolder points to a valid accessible folder for plugins."));
            }

            #endregion

            // The success audit entry is written only after the folder is confirmed, possibly at
            // its rewritten path.
            auditManager.Save("Monitoring Service", "",
                string.Concat("CustomField plugin folder exists '",
                    _customFieldPluginsFolderValue.Value, "'."), SequentialGuid.NewSequentialGuid(), 0, LogAuditLevel.Information);
            Log("CustomField plugin folder found " + _customFieldPluginsFolderValue.Value + ".");

            // The first sync runs inside the constructor. firstRun adds the log line with the
            // number of plugins found.
            Sync(logAuditHelper, firstRun: true);

            stopwatch.Stop();
            Log(string.Format("Time elapsed in constructor: {0} ms", stopwatch.Elapsed.TotalMilliseconds));
            stopwatch.Reset();
        }

        /*
            * Gallerel 5
            * Update plugins path for new standard
            */
        private bool UpdatePluginsFolderToGallerel5from4(bool foundFolder)
        {
            // Example: a stored path of C:\Apps\IM Monitoring Service\plugins gives the parent
            // C:\Apps\IM Monitoring Service. Its name matches, so the candidate becomes
            // C:\Apps\Monitoring Service\plugins.
            var rootPath = Path.GetDirectoryName(_customFieldPluginsFolderValue.Value);

            if (Strings.Compare(Path.GetFileName(rootPath), "IM Monitoring Service", true))
            {
                rootPath = Path.GetDirectoryName(rootPath);
                var monitorServicePath = Path.Combine(rootPath, "Monitoring Service", "plugins");

                foundFolder = Directory.Exists(monitorServicePath);

                if (foundFolder)
                {
                    // Update DB SystemParameter
                    _customFieldPluginsFolderValue.Value = monitorServicePath;

                    // The new path is persisted only when the candidate folder exists, so a failed
                    // probe leaves the database unchanged.
                    systemParameterManager.Save(_customFieldPluginsFolderValue, SequentialGuid.NewSequentialGuid());
                }
            }

            // Returns the incoming flag unchanged when the parent folder name does not match; the
            // constructor passes false here.
            return foundFolder;
        }

        private void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPluginInstances)
        {
            if (notLoadedPluginInstances != null)
            {
                // Only the first error for each file name is reported, and later errors for the
                // same file are skipped.
                HashSet<string> writtenExceptionMessagePaths = new HashSet<string>();
                foreach (var errorInstance in notLoadedPluginInstances)
                {
                    if (writtenExceptionMessagePaths.Add(errorInstance.Filename))
                    {
                        List<string> exceptionMessagePaths = new List<string>();
                        string msg;

                        // This is an exact type check, so only a ReflectionTypeLoadException
                        // itself gets its loader exceptions expanded. Each loader exception is
                        // logged at Error level, but only distinct messages go into the summary.
                        if (errorInstance.Exception.GetType() == typeof(ReflectionTypeLoadException))
                        {
                            foreach (var ex in ((ReflectionTypeLoadException)errorInstance.Exception).LoaderExceptions)
                            {
                                var exmsg = ex.Message ?? "";
                                if (!exceptionMessagePaths.Contains(exmsg))
                                {
                                    exceptionMessagePaths.Add(exmsg);
                                }

                                log.Error($"{logAuditHelper.CorrelationId} {exmsg}", errorInstance.Exception);
                            }
                        }

                        if (exceptionMessagePaths.Count > 0)
                        {
                            // Joins the distinct loader messages with commas; for example, 'a' and
                            // 'b' give 'a, b'. This branch runs only when the list is non-empty,
                            // which Aggregate needs, since it throws on an empty sequence.
                            msg = $"Could not load Custom Field plugin \"{errorInstance.Instance}\" from file \"{errorInstance.Filename}\"! Error: {errorInstance.Exception.Message}, Detailed Error: {exceptionMessagePaths.Aggregate((current, next) => current + ", " + next)}";
                        }
                        else
                        {
                            // Log old style since error is not ReflectionTypeLoadException
                            msg = $"Could not load Custom Field plugin \"{errorInstance.Instance}\" from file \"{errorInstance.Filename}\"! Error: {errorInstance.Exception.Message}";
                        }

                        // Fatal is written both to the log and as a Failed audit entry, once per
                        // failing file.
                        log.Fatal($"{logAuditHelper.CorrelationId} {msg}", errorInstance.Exception);

                        // Only Fatal level is sent forward to client/dashboard.
                        auditManager.Save(logAuditHelper.CreateLog(msg, LogAuditStatus.Failed, LogAuditLevel.Fatal));
                    }
                }
            }
        }

        /// <summary>
        /// Reloads every *.dll in the plugin folder, replaces the plugin list in the settings, then
        /// reconciles it with the database. Only ReflectionTypeLoadException is caught, which turns
        /// it into a log and an Error audit entry; other exceptions propagate. Both paths return
        /// true.
        /// </summary>
        public bool Sync(LogAuditHelper logAuditHelper, bool firstRun = false)
        {
            try
            {
                // Get custom field plugins

				List<PluginLoadingError> notLoadedPluginInstances;
				// Load failures for single files come back through the out list instead of being
				// thrown.
				_settings.CustomFieldPlugins =
                    Plugins.GetPluginsSafe<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase>(
                        _customFieldPluginsFolderValue.Value, out notLoadedPluginInstances, "*.dll");

				LogNotLoadedPlugins(logAuditHelper, notLoadedPluginInstances);

				if (firstRun)
                {
                    Log($"Found '{_settings.CustomFieldPlugins.Count}' Custom Field plugins");
                }

                // Register customFields in database
                RegisterCustomFieldPlugins(logAuditHelper.CorrelationId);
            }
            catch (ReflectionTypeLoadException ex)
            {
                Log($"Exception thrown while loading customFields plugins: {ex}");
                var sb = new StringBuilder();
                // After each loader message comes the binding log when the inner error is a
                // FileNotFoundException that carries one. A blank line separates the entries.
                foreach (Exception exSub in ex.LoaderExceptions)
                {
                    sb.AppendLine(exSub.Message);
                    var exFileNotFound = exSub as FileNotFoundException;

                    if (exFileNotFound != null && !string.IsNullOrEmpty(exFileNotFound.FusionLog))
                    {
                        sb.AppendLine("Fusion Log:");
                        sb.AppendLine(exFileNotFound.FusionLog);
                    }

                    sb.AppendLine();
                }

                var msg = sb.ToString();

                Log(msg);

                auditManager.Save(msg, LogAuditLevel.Error);
            }

            return true;
        }

        /// <summary>
        /// Reconciles loaded plugins with database rows by PluginGUID. Example: with rows A(g1),
        /// B(g2) and C(no GUID) and loaded plugins g1 and g3, g3 is inserted and g1 is saved if any
        /// field differs. B is reported missing, and C is ignored.
        /// </summary>
        public void RegisterCustomFieldPlugins(Guid correlationId)
        {
            // A null list stops the method. An empty list skips the insert, update and id steps
            // but still reaches the missing check, where every row with a GUID is reported.
            if (_settings.CustomFieldPlugins == null)
            {
                throw new ArgumentNullException("customFieldPlugin");
            }

            bool saved = false;

            // All three reconciliation steps compare against this single in-memory read.
            var dbItems = customFieldTypeManager.GetAll(-1, -1, "");

            // Custom Field Plugins
            if (_settings.CustomFieldPlugins != null && _settings.CustomFieldPlugins.Count > 0)
            {
                #region Add new plugins

                // A loaded plugin is new when no row carries its GUID; rows without a GUID never
                // count as a match. The query is deferred and runs again at Count() and in the
                // loop, and both give the same result because dbItems does not change in between.
                var newPlugins = _settings.CustomFieldPlugins.Where(t =>
                    dbItems.All(d => d.PluginGUID == null || (d.PluginGUID != null && (Guid)d.PluginGUID != t.PluginGUID)));

                if (newPlugins.Count() > 0)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(
                        "Found {0} Custom Field plugins that are not in the configuration database!", newPlugins.Count()));
                    foreach (var newPlugin in newPlugins)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            string.Format(
                                "Adding a Custom Field plugin to the database. Name: {0}, Description: {1}, PluginId: {2}",
                                newPlugin.Name, newPlugin.Description, newPlugin.PluginGUID));
                        var customFieldType = new CustomFieldType
                        {
                            Name = newPlugin.Name,
                            PluginGUID = newPlugin.PluginGUID,
                            Description = newPlugin.Description,
                            WebSite = newPlugin.WebSite,
                            Version = newPlugin.Version,
                            Settings = newPlugin.Settings,
                            SettingsSchema = newPlugin.SettingsSchema
                        };

						customFieldTypeManager.Save(customFieldType, correlationId);

                        saved = true;
                    }
                }

                #endregion

                #region update plugins

                // Selects the plugins that already have a row with their GUID; each of them is
                // compared field by field below.
                var updatedPlugins =
                    _settings.CustomFieldPlugins.Where(t =>
                        dbItems.Any(d => d.PluginGUID != null && (Guid)d.PluginGUID == t.PluginGUID));

                if (updatedPlugins.Count() > 0)
                {
                    foreach (var updatedPlugin in updatedPlugins)
                    {
                        // When several rows share a GUID, only the first one is compared and
                        // saved.
                        var plugin =
                            dbItems.Where(d => d.PluginGUID != null && (Guid)d.PluginGUID == updatedPlugin.PluginGUID)
                                .First();
                        var updatePlugin = false;

                        // string.Compare treats two nulls as equal, so a field that is null on
                        // both sides does not trigger a save. Any difference copies the plugin's
                        // value over the row's.
                        if (string.Compare(plugin.Name, updatedPlugin.Name) != 0)
                        {
                            plugin.Name = updatedPlugin.Name;
                            updatePlugin = true;
                        }

                        if (string.Compare(plugin.Description, updatedPlugin.Description) != 0)
                        {
                            plugin.Description = updatedPlugin.Description;
                            updatePlugin = true;
                        }

                        if (string.Compare(plugin.WebSite, updatedPlugin.WebSite) != 0)
                        {
                            plugin.WebSite = updatedPlugin.WebSite;
                            updatePlugin = true;
                        }

                        if (string.Compare(plugin.SettingsSchema, updatedPlugin.SettingsSchema) != 0)
                        {
                            plugin.SettingsSchema = updatedPlugin.SettingsSchema;
                            updatePlugin = true;
                        }

                        if (string.Compare(plugin.Version, updatedPlugin.Version) != 0)
                        {
                            plugin.Version = updatedPlugin.Version;
                            updatePlugin = true;
                        }

                        // The plugin merges its current settings into the stored ones, and the row
                        // changes only if the merged text differs from what is stored.
                        var updatedSettings = updatedPlugin.UpdateSettings(plugin.Settings);
                        if (string.Compare(plugin.Settings, updatedSettings) != 0)
                        {
                            plugin.Settings = updatedSettings;
                            updatePlugin = true;
                        }

                        // A row is saved at most once, however many of its fields changed.
                        if (updatePlugin)
                        {
                            customFieldTypeManager.Save(plugin, correlationId);
                            saved = true;
                        }
                    }
                }

                #endregion

                // Reloading after any save lets rows inserted above carry their new ids into the
                // next step.
                if (saved)
                {
                    dbItems = customFieldTypeManager.GetAll(-1, -1, "");
                }

                foreach (var loadedPlugin in _settings.CustomFieldPlugins)
                {
                    // Copies each row's id onto its loaded plugin, so the plugin objects in the
                    // shared settings carry their database type id.
                    loadedPlugin.CustomFieldTypeId = dbItems
                        .FirstOrDefault(d => d.PluginGUID != null && (Guid)d.PluginGUID == loadedPlugin.PluginGUID)
                        .CustomFieldTypeId.Value;
                }
            }

            #region Not existing in config file

            // Db items exist but not in configuration
            var missing = dbItems.Except(dbItems.Join(
                _settings.CustomFieldPlugins,
                d => d.PluginGUID,
                p => (Guid?)p.PluginGUID,
                (d, p) => d)).ToList();

            // Remove any that are interal like Collector "Process".
            missing = missing.Where(p => p.PluginGUID != null).ToList();

            #region Alert missing modules

            // One Warn audit entry is written for each missing row on every sync, not only on the
            // first.
            if (missing != null && missing.Count > 0)
            {
                foreach (var missingCustomField in missing)
                {
                    var msg = string.Format("Missing plugin. There is a Custom Field plugin registered in the database but the custom plugin for it was not loaded from the plugins folder set by a systemparameter, either it is not accessible or it does not exist. CustomFields will not be executed. Name='{0}', Description='{1}', PluginGuid='{2}', CustomFieldId='{3}'.",
                        missingCustomField.Name, missingCustomField.Description, missingCustomField.PluginGUID, missingCustomField.CustomFieldTypeId.ToString());
                    auditManager.Save(msg, LogAuditLevel.Warn);
                }
            }
            #endregion

            #endregion
        }

        private void Log(string message)
        {
            // Output goes to Trace only when running interactively, so a non-interactive service
            // process writes nothing from here.
            if (Environment.UserInteractive)
            {
                message = "Gallerel Monitoring Service: " + message;
                Trace.WriteLine(message);
            }
        }
    }
}
