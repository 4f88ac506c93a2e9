/*
 * Loads custom field plugins from a folder named by a system parameter and keeps the database's
 * custom field type records in step with them. The constructor builds its managers from the
 * settings' connection string, resolves the plugin folder (trying a relocated path when the stored
 * one does not exist), and then runs Sync once. Sync loads the plugins into the settings'
 * CustomFieldPlugins list, reports load failures to trace, log4net and the audit store, and calls
 * RegisterCustomFieldPlugins. That method inserts unknown plugins, updates changed records, copies
 * database ids back onto each loaded plugin and warns about records whose plugin was not loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using
	IM.Service.MonitoringService
			.Models;
using Newtonsoft.Json;
using StringExtensions = VALRITO.Libraries.Common.Generic.Strings;
using VALRITO.Libraries.Utils.Helpers;
using System.Diagnostics;
using System.IO;
using System.Text;
using VALRITO.Libraries.Model.Log;
using System.ServiceModel;

namespace IM.Service.MonitoringService
{
    public class CustomFieldPluginSyncer
    {
        private readonly CustomFieldTypeManager customFieldTypeManager;
        protected readonly AuditManager auditManager;
        private readonly SystemParameterManager systemParameterManager;
        private readonly MonitorViewManager _monitorViewManager;
        /// <summary>
        /// Holds the folder path read at construction; the relocation step may change its Value and
        /// save it back, and Sync reads it on every call.
        /// </summary>
        private readonly SystemParameter _customFieldPluginsFolderValue;
        /// <summary>
        /// Receives the loaded plugin list on each Sync, which RegisterCustomFieldPlugins then
        /// reads and updates.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Constructor to initialize custom field types
        /// </summary>
        public CustomFieldPluginSyncer(string currentUser, ref ExtendedServiceSettings settings, LogAuditHelper logAuditHelper)
        {
            _settings = settings;

            // Times the whole constructor, including the first Sync, and writes the result to
            // trace only.
            var stopWatch1 = new Stopwatch();

            stopWatch1.Start();

            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            customFieldTypeManager = new CustomFieldTypeManager(settings.ConnectionString, currentUser);
            auditManager = new AuditManager(settings.ConnectionString, currentUser);
            _monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);

            Log("Loading customFields.");
            // The folder is looked up under the AlarmPluginsFolder key; if no parameter comes
            // back, construction stops here.
            _customFieldPluginsFolderValue = systemParameterManager.GetByKey(SystemParameterKeys.AlarmPluginsFolder);
            if (_customFieldPluginsFolderValue == null)
            {
                throw new ArgumentException("CustomFieldPluginsFolder can not/should not be null.");
            }

            var folderFound = Directory.Exists(_customFieldPluginsFolderValue.Value);
            if (!folderFound)
            {
                // folderFound is false at this point, so the method returns false unless it finds
                // and stores the relocated folder.
                folderFound = UpdatePluginsFolderToGallerel5from4(folderFound);
            }

            if (!folderFound)
            {
                throw new ArgumentException($"Folder '{_customFieldPluginsFolderValue.Value}' does not exist or is not accessible for the service. Make sure that the systemparameter CustomFieldPluginsFolder points to a valid accessible folder for plugins.");
            }

            auditManager.Save($"CustomField plugin folder found {_customFieldPluginsFolderValue.Value}.", LogAuditLevel.Info);
            Log($"CustomField plugin folder found {_customFieldPluginsFolderValue.Value}.");

            // firstRun is true so the number of loaded plugins is also written to trace.
            Sync(logAuditHelper, true);

            stopWatch1.Stop();
            Log($"Time elapsed in constructor: {stopWatch1.Elapsed.TotalMilliseconds} ms");
            stopWatch1.Reset();
		}

        /// <summary>
        ///     Neme renamed (5.0) and location moved.
        /// </summary>
        /// <param name="foundFolder"></param>
        private bool UpdatePluginsFolderToGallerel5from4(bool foundFolder)
        {
            // Example: a stored value of "X\IM Monitoring Service\plugins" gives the directory
            // "X\IM Monitoring Service"; if its last segment matches "IM Monitoring Service", the
            // candidate becomes "X\Monitoring Service\plugins".
            var currentPluginFolder = Path.GetDirectoryName(_customFieldPluginsFolderValue.Value);
            if (
                Strings.Compare(
                    Path.GetFileName(currentPluginFolder),
                    "IM Monitoring Service",
                    true)
            )
            {

                currentPluginFolder = Path.GetDirectoryName(currentPluginFolder);
                var modifiedPluginFolder = Path.Combine(currentPluginFolder, "Monitoring Service", "plugins");
                foundFolder = Directory.Exists(modifiedPluginFolder);

                if (foundFolder)
                {
                    // The new path is written to the shared parameter object before saving, so the
                    // rest of the class uses it right away even without re-reading the parameter.
                    _customFieldPluginsFolderValue.Value = modifiedPluginFolder;
                    systemParameterManager.Save(
                        _customFieldPluginsFolderValue,
                        SequentialGuid.NewSequentialGuid());
                }
            }

            // When the parent folder name does not match, the input value is returned unchanged.
            return foundFolder;
		}

        /// <summary>
        /// Reports each failing plugin file once: later errors for a Filename already seen are
        /// skipped. A null list does nothing.
        /// </summary>
        private void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPluginInstances)
        {
            if (notLoadedPluginInstances != null)
            {
                var loggedPluginFiles = new HashSet<string>();

                foreach (var pluginLoadingError in notLoadedPluginInstances)
                {
                    if (loggedPluginFiles.Add(pluginLoadingError.Filename))
                    {
                        //Find all loader exceptions
                        var loaderExceptions = new List<string>();
                        // The type check is exact, so only a ReflectionTypeLoadException itself,
                        // not a subclass, has its loader exceptions expanded.
                        if (pluginLoadingError.Exception.GetType() == typeof(ReflectionTypeLoadException))
                        {
                            foreach (var ex in ((ReflectionTypeLoadException)pluginLoadingError.Exception).LoaderExceptions)
                            {
                                // Messages are collected without duplicates for the summary, but
                                // log.Error is still called for every loader exception, each time
                                // with the outer exception attached.
                                var msg = ex.Message ?? "";
                                if (!loaderExceptions.Contains(msg))
                                {
                                    loaderExceptions.Add(msg);
                                }

                                log.Error($"{logAuditHelper.CorrelationId} {msg}", pluginLoadingError.Exception);
                            }
                        }

                        string message;
                        if (loaderExceptions.Count > 0)
                        {
                            // Aggregate is safe here because the list has at least one entry; for
                            // messages "A" and "B" the detail reads "A, B".
                            message = $"Could not load Custom Field plugin \"{pluginLoadingError.Instance}\" from file \"{pluginLoadingError.Filename}\"! Error: {pluginLoadingError.Exception.Message}, Detailed Error: " +
                                        loaderExceptions.Aggregate((current, next) => current + ", " + next);
                        }
                        else
                        {
							message = $"Could not load Custom Field plugin \"{pluginLoadingError.Instance}\" from file \"{pluginLoadingError.Filename}\"! Error: {pluginLoadingError.Exception.Message}";
						}
                        
                        //Log to normal log
                        log.Fatal($"{logAuditHelper.CorrelationId} {message}", pluginLoadingError.Exception);

                        //Save to database, which makes the exception appear on UI
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Fatal));
                    }
                }
            }
        }
        
        /// <summary>
        /// Sync db-records with loaded plugins
        /// </summary>
        public bool Sync(LogAuditHelper logAuditHelper, bool firstRun = false)
        {
	        // Always returns true. Only a ReflectionTypeLoadException is caught, whether it comes
	        // from loading or from registration; any other exception, including the
	        // ArgumentNullException from RegisterCustomFieldPlugins, reaches the caller.
	        try
	        {
                // The list is replaced on every call, so plugins removed from the folder disappear
                // from the settings on the next Sync.
                _settings.CustomFieldPlugins = Plugins.GetPluginsSafe<ICustomFieldPluginBase>(_customFieldPluginsFolderValue.Value, out var notLoadedPluginInstances);

                LogNotLoadedPlugins(logAuditHelper, notLoadedPluginInstances);

                if (firstRun)
                {
                    Log($"Number of plugins found '{_settings.CustomFieldPlugins.Count}'");
                }

                // Runs only when loading did not throw, so after a caught
                // ReflectionTypeLoadException the database is not synced on that call.
                RegisterCustomFieldPlugins(logAuditHelper.CorrelationId);		    
	        }
            catch (ReflectionTypeLoadException reflectionTypeLoadException)
			{
				Log($"Exception thrown while loading customFields: {reflectionTypeLoadException}");

				var stringBuilder = new StringBuilder();
                foreach (Exception loaderException in reflectionTypeLoadException.LoaderExceptions)
                {
                    stringBuilder.AppendLine(loaderException.Message);
                    // FileNotFoundException may carry an assembly binding log; it is appended only
                    // when present, to show why a dependency could not be resolved.
                    if (loaderException is FileNotFoundException)
                    {
                        FileNotFoundException exFileNotFound = loaderException as FileNotFoundException;
                        if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
                        {
                            stringBuilder.AppendLine("Fusion Log:");
                            stringBuilder.AppendLine(exFileNotFound.FusionLog);
                        }
                    }
                    // A blank line separates the entries for each loader exception in the combined
                    // message.
                    stringBuilder.AppendLine();
                }

                string errorMessage = stringBuilder.ToString();
                Log(errorMessage);
                auditManager.Save(errorMessage, LogAuditLevel.Error);
			}
            
            return true;
		}


        #region [ RegisterCustomFieldPlugins ]

        /// <summary>
        ///     Register custom field plugins and adjust internal settings
        /// </summary>
		public void RegisterCustomFieldPlugins(Guid correlationId)
        {
            // A null list throws, but an empty list skips the insert and update steps and still
            // runs the missing-plugin audit, so every record with a PluginGUID is then warned
            // about.
            if (_settings.CustomFieldPlugins == null)
                throw new ArgumentNullException("customFieldPlugin");

            var updated = false;
			// Matching between loaded plugins and records is done only by PluginGUID against this
			// fetched list.
			var dbItems = customFieldTypeManager.GetAll();

            if (_settings.CustomFieldPlugins != null && _settings.CustomFieldPlugins.Count > 0)
            {
                #region /// Compare and add missing - if db-record cannot be found

                // The query is lazy: Count() runs it twice and the loop runs it again, each time
                // against dbItems as fetched above.
                var newPlugins = _settings.CustomFieldPlugins.Where(t => !dbItems.Any(d => d.PluginGUID == t.PluginGUID));
                if (newPlugins.Count() > 0)
                {
                    Trace.WriteLine(string.Format("Found {0} plugins that are not in database!", newPlugins.Count()));

                    foreach (var newP in newPlugins)
                    {
                        Trace.WriteLine(string.Format("Adding plugin to database. Name: {0}, Description: {1}, PluginId: {2}", newP.Name, newP.Description, newP.PluginGUID));

                        var dbItem = new CustomFieldType()
                        {
                            Name = newP.Name,
                            PluginGUID = newP.PluginGUID,
                            Description = newP.Description,
                            WebSite = newP.WebSite,
                            Version = newP.Version,
                            Settings = newP.Settings,
                            SettingsSchema = newP.SettingsSchema
                        };
                        // No id is set here; the refresh below is what brings the new record's
                        // CustomFieldTypeId into dbItems.
                        customFieldTypeManager.Save(dbItem); //Saves a new item
                        updated = true;
                    }
                }

                #endregion

                #region /// Update db-records - check and update info

                var updatePlugins = _settings.CustomFieldPlugins.Where(t => dbItems.Any(d => d.PluginGUID == t.PluginGUID));
                if (updatePlugins.Count() > 0)
                {
                    foreach (var cfp in updatePlugins)
                    {
                        // If several records share a PluginGUID, only the first is compared and
                        // updated.
                        var dbItem = dbItems.Where(d => d.PluginGUID == cfp.PluginGUID).First();

                        bool dbItemUpdated = false;

                        // string.Compare treats two nulls as equal but null and "" as different,
                        // so a null stored field is overwritten by an empty plugin value.
                        if (string.Compare(dbItem.Name, cfp.Name) != 0)
                        {
                            dbItem.Name = cfp.Name; dbItemUpdated = true;
                        }
                        if (string.Compare(dbItem.Description, cfp.Description) != 0)
                        {
                            dbItem.Description = cfp.Description; dbItemUpdated = true;
                        }
                        if (string.Compare(dbItem.WebSite, cfp.WebSite) != 0)
                        {
                            dbItem.WebSite = cfp.WebSite; dbItemUpdated = true;
                        }
                        if (string.Compare(dbItem.SettingsSchema, cfp.SettingsSchema) != 0)
                        {
                            dbItem.SettingsSchema = cfp.SettingsSchema; dbItemUpdated = true;
                        }
                        if (string.Compare(dbItem.Version, cfp.Version) != 0)
                        {
                            dbItem.Version = cfp.Version; dbItemUpdated = true;
                        }

                        // Settings are not copied from the plugin; the plugin's UpdateSettings
                        // receives the stored settings and its result is compared, so the plugin
                        // decides how existing values carry over.
                        var updatedSettings = cfp.UpdateSettings(dbItem.Settings);
                        if (string.Compare(dbItem.Settings, updatedSettings) != 0)
                        {
                            dbItem.Settings = updatedSettings; dbItemUpdated = true;
                        }

                        // Saving only when a field changed keeps unchanged records from being
                        // written on every Sync.
                        if (dbItemUpdated)
                        {
                            customFieldTypeManager.Save(dbItem);
                            updated = true;
                        }
                    }
                }

                #endregion

                // Refresh db-items
                if (updated)
                    dbItems = customFieldTypeManager.GetAll();

                #region /// Update local CustomFieldTypeId - and make sure data is up-to-date

                foreach (var plugin in _settings.CustomFieldPlugins)
                {
                    // Each loaded plugin takes the id of the first record with its PluginGUID;
                    // this relies on the insert step and refresh having produced a record with an
                    // assigned id for every plugin.
                    plugin.CustomFieldTypeId = dbItems.FirstOrDefault(d => d.PluginGUID == plugin.PluginGUID).CustomFieldTypeId.Value;
                }

                #endregion        
            }

            #region /// Audit custom fields registered in the database whose plugin was not loaded

            // The join keeps records that have a loaded plugin and Except removes them from all
            // records. Example: records with GUIDs A, B and null with only A loaded leave B and
            // the null record, and the next line drops the null one.
            var missingCustomFieldPluginitems = dbItems.Except(dbItems.Join(_settings.CustomFieldPlugins, d => d.PluginGUID, p => p.PluginGUID, (d, p) => (d))).ToList();
            missingCustomFieldPluginitems = missingCustomFieldPluginitems.Where(p => p.PluginGUID != null).ToList();

            if (missingCustomFieldPluginitems != null && missingCustomFieldPluginitems.Count > 0)
            {
                foreach (var cfType in missingCustomFieldPluginitems)
                {
                    var audit = $"Missing plugin. There is a Custom Field plugin registered in the database but the custom plugin for it was not loaded from the plugins folder set by a systemparameter, either it is not accessible or it does not exist. CustomFields will not be executed. Name='{cfType.Name}', Description='{cfType.Description}', PluginGuid='{cfType.PluginGUID}', CustomFieldId='{cfType.CustomFieldTypeId}'.";
                    // One warning per unmatched record is written on every Sync, so a plugin that
                    // stays missing is audited again each time.
                    auditManager.Save(audit, LogAuditLevel.Warn);
                }
            }

            #endregion
        }
        #endregion


        /// <summary>
        /// Writes only to trace with a fixed prefix; it does not reach log4net or the audit store.
        /// </summary>
        private void Log(string message)
        {
            message = "Gallerel Monitoring Service: " + message;

            System.Diagnostics.Trace.WriteLine(message);
        }



        /// <summary>
        /// Shared log4net logger used for plugin load failures, which are logged with their
        /// exceptions attached.
        /// </summary>
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger("CustomFieldPluginSyncer");

    }
}
