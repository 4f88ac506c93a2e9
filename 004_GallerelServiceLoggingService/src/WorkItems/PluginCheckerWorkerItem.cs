/*
 * A timed work item that scans a plugin folder for search field expression type plugins, adds
 * newly found ones to a bag shared with its creator, and hands the bag to the plugin helper for
 * registration. The constructor resolves the folder once from a cached system parameter. When that
 * folder is missing, it tries the renamed sibling folder; failing that, it falls back to a plugins
 * folder beside the entry assembly and creates it if needed. Run loads five plugin interface kinds
 * from that folder, logs load failures once per file, then merges new plugins by GUID.
 */
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;
using Gallerel.Service.LoggingService.Helpers;
using Gallerel.Service.LoggingService.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Environment = System.Environment;
using Timer = System.Timers.Timer;

namespace Gallerel.Service.LoggingService.WorkItems
{
    internal class PluginCheckerWorkerItem : CoreServiceWorkItem
    {
        private readonly IAppCache _cache;

        /// <summary>
        /// Not readonly because Run passes it by ref to RegisterPlugins, which a readonly field
        /// does not allow outside the constructor.
        /// </summary>
        private ConcurrentBag<ProcessingPlugin> _processingPlugins;
        private readonly IServiceSettings _settings;
        /// <summary>
        /// Resolved once in the constructor and read by Run and by
        /// UpdatePluginsFolderToGallerel5From4.
        /// </summary>
        private readonly string _searchFieldExpressionTypesPluginFolderValue;

        internal PluginCheckerWorkerItem(double interval, string currentUser, ref IServiceSettings settings, ref ConcurrentBag<ProcessingPlugin> processingPlugins) : base(interval, currentUser, ref settings)
        {
            // The system parameter lookups below go through this cache with a five-minute expiry,
            // so the migration helper's lookup of the same key can be served from it.
            _cache = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));

            _settings = settings;
            _processingPlugins = processingPlugins;

            WorkItemName = "PluginCheckerWorkerItem";

            var searchFieldExpressionTypesPluginFolder = _cache.GetOrAdd(SystemParameterKeys.SearchFieldExpressionTypesPluginFolder,
                () => systemParameterManager.GetByKey(SystemParameterKeys.SearchFieldExpressionTypesPluginFolder),
                DateTimeOffset.Now.AddMinutes(5)
            );

            // Only a missing parameter stops construction; any parameter that exists goes on to
            // the directory check.
            if (searchFieldExpressionTypesPluginFolder == null)
            {
                throw new ArgumentException("Gallerel Logging Service: SearchFieldExpressionTypesPluginFolder can not/should not be null.");
            }

            // Must be assigned before the directory check, because
            // UpdatePluginsFolderToGallerel5From4 derives the candidate folder from this field.
            _searchFieldExpressionTypesPluginFolderValue = searchFieldExpressionTypesPluginFolder.Value;

            //In version 5 -> in new folder Logging Service
            if (!System.IO.Directory.Exists(_searchFieldExpressionTypesPluginFolderValue))
            {
                //First identify the Plugins folder -> in default Program Files not the Service Files Folder...
                var updatedPluginsFolder = UpdatePluginsFolderToGallerel5From4(false);

                //Found in the new folder? The parameter now names it; the checker reads it from there.
                if (updatedPluginsFolder)
                {
                    _searchFieldExpressionTypesPluginFolderValue = searchFieldExpressionTypesPluginFolder.Value;
                    return;
                }

                // Fallback path: a plugins subfolder in the entry assembly's directory. It is
                // applied to the parameter object only, with no Save call here.
                searchFieldExpressionTypesPluginFolder.Value = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "plugins");

                //Look for /plugins
                if (!System.IO.Directory.Exists(searchFieldExpressionTypesPluginFolder.Value))
                {
                    // Created so the folder exists for later scans even before any plugin is
                    // placed there.
                    System.IO.Directory.CreateDirectory(searchFieldExpressionTypesPluginFolder.Value);
                }

                _searchFieldExpressionTypesPluginFolderValue = searchFieldExpressionTypesPluginFolder.Value;
            }
        }

        /// <summary>
        /// Looks for the renamed product folder beside the configured one. For a configured path
        /// X/IM Logging Service/plugins it checks X/Logging Service/plugins, and if that exists it
        /// writes and saves the new path. The foundFolder argument is simply returned when the
        /// parent name does not match; the constructor passes false.
        /// </summary>
        private bool UpdatePluginsFolderToGallerel5From4(bool foundFolder)
        {
            const string oldProductFolderName = "IM Logging Service";
            const string newFolderName = "Logging Service";
            const string pluginFolderName = "plugins";

            var folder = System.IO.Path.GetDirectoryName(_searchFieldExpressionTypesPluginFolderValue);

            // Applies only when the configured folder's parent directory name matches
            // oldProductFolderName through Strings.Compare.
            if (Strings.Compare(System.IO.Path.GetFileName(folder), oldProductFolderName, true))
            {
                folder = System.IO.Path.GetDirectoryName(folder);
                var newFolder = System.IO.Path.Combine(folder, newFolderName, pluginFolderName);
                foundFolder = System.IO.Directory.Exists(newFolder);
                // When the new folder is absent, the parameter is left untouched and the
                // constructor goes on to the entry-assembly fallback.
                if (!foundFolder) return foundFolder;
                
                var searchFieldExpressionTypesPluginFolder = _cache.GetOrAdd(SystemParameterKeys.SearchFieldExpressionTypesPluginFolder,
                    () => systemParameterManager.GetByKey(SystemParameterKeys.SearchFieldExpressionTypesPluginFolder),
                    DateTimeOffset.Now.AddMinutes(5)
                );

                searchFieldExpressionTypesPluginFolder.Value = newFolder;
                // Persists the new path, so later starts find an existing folder and skip this
                // migration.
                systemParameterManager.Save(searchFieldExpressionTypesPluginFolder, SequentialGuid.NewSequentialGuid()); //Force saving!
            }

            return foundFolder;
        }

        /// <summary>
        /// In each pass, the audit helper's CorrelationId prefixes every log line, which ties this
        /// pass's errors to its audit entries.
        /// </summary>
        protected override void Run()
        {
            var logAuditHelper = new LogAuditHelper("Logging Service", "Plugin Checker Worker")
                { 
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };

            logAuditHelper.StartTimer();

            var searchFieldPluginHelper =
                new SearchFieldPluginHelper(CurrentUser, _settings.ConnectionString);

            // Shared by all five scans: GetPlugins receives it and LogNotLoadedPlugins reads it
            // afterwards.
            var notLoadedPluginInstances = new List<PluginLoadingError>();

            var searchFieldExpressionTypes = new List<ISearchFieldExpressionTypeBase>();
            // Each interface kind is scanned separately in the same folder, and the results are
            // merged into one list of the common base interface.
            searchFieldExpressionTypes.AddRange(searchFieldPluginHelper.GetPlugins<ISearchFieldExpressionType>(_searchFieldExpressionTypesPluginFolderValue, notLoadedPluginInstances));
            searchFieldExpressionTypes.AddRange(searchFieldPluginHelper.GetPlugins<ISearchFieldMultipleValuesExpressionType>(_searchFieldExpressionTypesPluginFolderValue, notLoadedPluginInstances));
            searchFieldExpressionTypes.AddRange(searchFieldPluginHelper.GetPlugins<ISearchFieldContextBodyExpressionType>(_searchFieldExpressionTypesPluginFolderValue, notLoadedPluginInstances));
            searchFieldExpressionTypes.AddRange(searchFieldPluginHelper.GetPlugins<ISearchFieldContextBodyMultipleExpressionType>(_searchFieldExpressionTypesPluginFolderValue, notLoadedPluginInstances));
            searchFieldExpressionTypes.AddRange(searchFieldPluginHelper.GetPlugins<ISearchFieldContextBodyFieldExpressionType>(_searchFieldExpressionTypesPluginFolderValue, notLoadedPluginInstances));

            LogNotLoadedPlugins(logAuditHelper, notLoadedPluginInstances);

            // Only plugins whose PluginGUID is not yet in the shared bag are wrapped and added, so
            // a repeated pass over an unchanged folder adds nothing. The new entries get only
            // Plugin set.
            _processingPlugins.AddRange(searchFieldExpressionTypes.Where(p => !_processingPlugins.Any(e =>
                    e.Plugin.PluginGUID == p.PluginGUID)).Select(p => new ProcessingPlugin()
                {
                    Plugin = p
                })
                .ToList());

            //Register Plugins in database
            searchFieldPluginHelper.RegisterPlugins(ref _processingPlugins, false);
        }

        /// <summary>
        /// Logs each failing file once; a later error for a filename already seen is skipped. For a
        /// ReflectionTypeLoadException, each loader exception is logged on its own and the distinct
        /// messages are joined, so A, B, A gives "A, B".
        /// </summary>
        private void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPluginInstances)
        {
            //Log if not loaded..
            if (notLoadedPluginInstances != null)
            {
                var loggedFilenames = new HashSet<string>();

                foreach (var item in notLoadedPluginInstances)
                {
                    if (!loggedFilenames.Add(item.Filename)) continue;
                    var exceptionMessages = new List<string>();

                    // The match is on the exact type, so a subclass of ReflectionTypeLoadException
                    // takes the plain message path.
                    if (item.Exception.GetType() == typeof(ReflectionTypeLoadException))
                    {
                        foreach (var exception in ((ReflectionTypeLoadException)item.Exception).LoaderExceptions)
                        {
                            // A null message becomes an empty string, so the Contains check and
                            // the join still work.
                            var exceptionMessage = exception.Message ?? "";

                            if (!exceptionMessages.Contains(exceptionMessage))
                            {
                                exceptionMessages.Add(exceptionMessage);
                            }
                            base.LogError($"{logAuditHelper.CorrelationId} {exceptionMessage}", item.Exception);
                        }
                    }

                    // Aggregate throws on an empty sequence, so the detailed part is built only
                    // when at least one loader message was collected.
                    var loggedError = exceptionMessages.Count > 0 ? 
                        $"Could not load Search Field plugin \"{item.Instance}\" from file \"{item.Filename}\"! Error: {item.Exception.Message}, Detailed Error: {exceptionMessages.Aggregate((current, next) => current + ", " + next)}" : 
                        $"Could not load Search Field plugin \"{item.Instance}\" from file \"{item.Filename}\"! Error: {item.Exception.Message}";

                    //Also log in LoggingService log-file!
                    LogFatal($"{logAuditHelper.CorrelationId} {loggedError}", item.Exception);
                    // Each failure is also saved as an error audit record, created by this pass's
                    // audit helper.
                    auditManager.Save(logAuditHelper.CreateLog(loggedError, LogAuditStatus.Error, LogAuditLevel.Error));
                }

            }
        }
    }
}
