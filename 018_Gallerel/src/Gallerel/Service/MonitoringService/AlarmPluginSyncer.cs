/*
 * Loads alarm plugin assemblies from a folder named by a cached system parameter and reconciles
 * them with the alarm records stored in the database. The constructor resolves and validates that
 * folder, then runs a first Sync. Sync loads the plugin DLLs into the settings' AlarmPlugins list,
 * reports load failures and hands over to RegisterAlarmPlugins. That method inserts alarms for
 * plugins with no matching PluginGUID, updates matched ones field by field (stylesheets and
 * monitor-view specific options included), gives each loaded plugin its database AlarmId, and
 * audits a warning for database alarms whose plugin was not loaded.
 */
namespace Gallerel.Service.MonitoringService
{
    using VALRITO.Libraries.Common;
    using VALRITO.Libraries.Common.Cache;
    using VALRITO.Libraries.Common.Generic;
    using Assemblies = VALRITO.Libraries.Common.Assemblies;
    using VALRITO.Libraries.Core;
    using VALRITO.Libraries.Model.Log;
    using VALRITO.Libraries.Plugins.Core.Alarms;
    using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
    using VALRITO.Libraries.Utils.Helpers;
    using LazyCache;
    using Gallerel.Service.MonitoringService.Models;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using VALRITO.Libraries.Model.Config;

    public class AlarmPluginSyncer
    {        
        /// <summary>
        /// LazyCache wrapper over the cache that CacheManager returns for the connection string;
        /// the constructor reads the plugin folder parameter through it.
        /// </summary>
        private readonly IAppCache _cache;
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger("AlarmPluginSyncer");
        private readonly AlarmManager alarmManager;
        private readonly StylesheetManager stylesheetManager;
        
        /// <summary>
        /// The manager for audit/logging.
        /// </summary>
        protected readonly AuditManager auditManager;
        
        private readonly SystemParameterManager systemParameterManager;
        private readonly MonitorViewManager monitorViewManager;
        /// <summary>
        /// Parameter object taken from the cache; its Value is the folder that every Sync scans,
        /// and the folder fallback may rewrite it in the constructor.
        /// </summary>
        private readonly SystemParameter _alarmPluginsFolderValue;
        /// <summary>
        /// Settings object handed in by the caller; Sync replaces its AlarmPlugins list, and
        /// RegisterAlarmPlugins reads that list back and writes AlarmPluginId into each entry.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;



        /// <summary>
        /// Builds the managers, resolves the plugin folder and performs the first Sync. It throws
        /// ArgumentException when the parameter is missing or no usable folder can be found, so a
        /// constructed instance has a folder that existed when it was checked.
        /// </summary>
        public AlarmPluginSyncer(string currentUser, ref ExtendedServiceSettings settings, LogAuditHelper logAuditHelper)
        {
            this._settings = settings;

            var sw = new Stopwatch();
            sw.Start();

            _cache = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));

            // The managers must exist before the cache factory below runs, because that factory
            // calls systemParameterManager.
            this.systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            this.alarmManager = new AlarmManager(settings.ConnectionString, currentUser);
            this.auditManager = new AuditManager(settings.ConnectionString, currentUser);
            this.stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);
            this.monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);

            this.Log("Loading alarms.");


            // The folder parameter is cached for 15 minutes under its key. The object returned
            // here is the one whose Value UpdatePluginsFolderToGallerel5from4 may rewrite and
            // save.
            this._alarmPluginsFolderValue = this._cache.GetOrAdd(SystemParameterKeys.AlarmPluginsFolder, () =>
            {
                return systemParameterManager.GetByKey(SystemParameterKeys.AlarmPluginsFolder);
            }, DateTimeOffset.Now.AddMinutes(15));

            // GetOrAdd returns whatever the factory produced, so a parameter missing from the
            // database arrives here as null.
            if (this._alarmPluginsFolderValue == null)
                throw new ArgumentException(SystemParameterKeys.AlarmPluginsFolder + " can not/should not be null.");

            // Directory.Exists also returns false for a null, invalid or unreadable path, so each
            // of those leads to the fallback and then to the exception below.
            var exists = Directory.Exists(_alarmPluginsFolderValue.Value);

            if (exists == false)
            {
                exists = this.UpdatePluginsFolderToGallerel5from4(exists);
            }

            if (exists == false)
                throw new ArgumentException("Folder '" + _alarmPluginsFolderValue.Value + "' does not exist or is not accessible for the service. Make sure that the system parameter " + SystemParameterKeys.AlarmPluginsFolder + " points to a valid accessible folder for plugins.");

            this.auditManager.Save("Monitoring Service", "", "Alarm plugin folder exists '" + _alarmPluginsFolderValue.Value + "'.", SequentialGuid.NewSequentialGuid(), 0, LogAuditLevel.Information);
            this.Log("Alarm plugin folder found " + _alarmPluginsFolderValue.Value + ".");

            // A DLL with exactly this name is deleted from the plugin folder before loading, so
            // the loader in Sync never picks it up; no other file is touched.
            if (File.Exists(global::System.IO.Path.Combine(_alarmPluginsFolderValue.Value, "IM.Plugin.Alarm.Email.dll")))
            {
                File.Delete(global::System.IO.Path.Combine(_alarmPluginsFolderValue.Value, "IM.Plugin.Alarm.Email.dll"));
            }

            // firstRun set to true makes Sync trace the number of plugins found.
            this.Sync(logAuditHelper, true);

            sw.Stop();
            this.Log($"Time elapsed in constructor: {sw.Elapsed.TotalMilliseconds} ms");

            sw.Reset();
        }

        /// <summary>
        /// Tries a sibling plugins folder when the configured one is missing. Example: a configured
        /// '...\IM Monitoring Service\plugins' gives the parent '...\IM Monitoring Service'; that
        /// name matches, so the candidate becomes '...\Monitoring Service\plugins'. Only when the
        /// candidate exists is the parameter rewritten and saved. When the parent name does not
        /// match, the incoming flag is returned unchanged, which is false when the constructor
        /// calls it.
        /// </summary>
        private bool UpdatePluginsFolderToGallerel5from4(bool foundFolder)
        {
            var folder = Path.GetDirectoryName(this._alarmPluginsFolderValue.Value);
            if (Strings.Compare(global::System.IO.Path.GetFileName(folder), "IM Monitoring Service", true))
            {
                folder = Path.GetDirectoryName(folder);
                var newDefaultFolder = global::System.IO.Path.Combine(folder, "Monitoring Service", "plugins");

                foundFolder = Directory.Exists(newDefaultFolder);

                if (foundFolder == true)
                {
                    // The new path is written into the same parameter object that the rest of the
                    // class reads, and then saved through the system parameter manager.
                    this._alarmPluginsFolderValue.Value = newDefaultFolder;
                    this.systemParameterManager.Save(this._alarmPluginsFolderValue, SequentialGuid.NewSequentialGuid());
                }
            }

            return foundFolder;
        }

        /// <summary>
        /// Reports each plugin load failure once per file: the HashSet of file names skips any
        /// later error from a file that has already been reported. For a
        /// ReflectionTypeLoadException the distinct loader messages are collected, so messages 'A',
        /// 'B', 'A' give 'Detailed Error: A, B', while each loader message is still logged at Error
        /// level, duplicates included. The composed message goes to the Fatal log and to the audit
        /// store. A null list does nothing.
        /// </summary>
        private void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<Assemblies.PluginLoadingError> notLoadedPluginInstances)
        {
            if (notLoadedPluginInstances != null)
            {
                HashSet<string> files = new HashSet<string>();
                foreach (Assemblies.PluginLoadingError npi in notLoadedPluginInstances)
                {
                    if (files.Add(npi.Filename))
                    {
                        var loadingErrorDetails = new List<string>();
                        // This is an exact type test, so a subclass of ReflectionTypeLoadException
                        // gets no detailed messages.
                        if (npi.Exception.GetType() == typeof(ReflectionTypeLoadException))
                        {
                            foreach (var e in ((ReflectionTypeLoadException)npi.Exception).LoaderExceptions)
                            {
                                // A null message becomes empty so that the Contains check and the
                                // join below both work on it.
                                var em = e.Message ?? "";
                                if (!loadingErrorDetails.Contains(em))
                                {
                                    loadingErrorDetails.Add(em);
                                }

                                log.Error($"{logAuditHelper.CorrelationId} {em}", npi.Exception);
                            }
                        }

                        string messageException;
                        // Aggregate throws on an empty sequence, which is why the detailed form is
                        // used only when at least one message was collected.
                        if (loadingErrorDetails.Count > 0)
                        {
                            messageException = "Could not load Alarm plugin \"" + npi.Instance + "\" from file \"" + npi.Filename + "\"! Error: " + npi.Exception.Message + ", Detailed Error: " + loadingErrorDetails.Aggregate((current, next) => current + ", " + next);
                        }
                        else
                        {
                            messageException = "Could not load Alarm plugin \"" + npi.Instance + "\" from file \"" + npi.Filename + "\"! Error: " + npi.Exception.Message;
                        }

                        log.Fatal($"{logAuditHelper.CorrelationId} {messageException}", npi.Exception);
                        this.auditManager.Save(logAuditHelper.CreateLog(messageException, LogAuditStatus.ApplicationError, LogAuditLevel.Fatal));
                    }
                }
            }
        }


        /// <summary>
        /// Reloads every *.dll plugin from the folder into _settings.AlarmPlugins, reports failures
        /// and registers the result in the database. A ReflectionTypeLoadException from any of
        /// these steps is caught, and its loader messages, with Fusion logs for missing files, are
        /// joined into one text that is traced and audited at Error level. Other exceptions
        /// propagate to the caller. Whenever the method returns, it returns true.
        /// </summary>
        public bool Sync(LogAuditHelper logAuditHelper, bool firstRun = false)
        {
            try
            {
                List<Assemblies.PluginLoadingError> notLoadedPluginInstances;
                // Plugins that fail to load go to the out list and are kept apart from the loaded
                // ones.
                _settings.AlarmPlugins = Assemblies.Plugins.GetPluginsSafe<IAlarmPluginBase>(_alarmPluginsFolderValue.Value, out notLoadedPluginInstances, "*.dll");
                
                this.LogNotLoadedPlugins(logAuditHelper, notLoadedPluginInstances);

                if (firstRun == true)
                {
                    this.Log($"Found '{_settings.AlarmPlugins.Count}' Alarm Plugins");
                }

                // Registration runs after the list has been replaced, so it always works on the
                // set that was just loaded.
                RegisterAlarmPlugins(logAuditHelper.CorrelationId);
            }
            catch (ReflectionTypeLoadException ex)
            {
                this.Log($"Exception thrown while loading alarms: {ex}");
                var errorLoading = new StringBuilder();
                foreach (Exception e in ex.LoaderExceptions)
                {                    
                    errorLoading.AppendLine(e.Message);

                    // FusionLog holds the assembly binding log for a missing file; an empty log is
                    // not written out.
                    if (e is FileNotFoundException)
                    {
                        var castedLoaderException = e as FileNotFoundException;
                        if (!string.IsNullOrEmpty(castedLoaderException.FusionLog))
                        {
                            errorLoading.AppendLine("Fusion Log:");
                            errorLoading.AppendLine(castedLoaderException.FusionLog);
                        }
                    }

                    // A blank line separates the entries for each loader exception.
                    errorLoading.AppendLine();
                }

                string ret = errorLoading.ToString();

                Log(ret);
                this.auditManager.Save(ret, LogAuditLevel.Error);
            }

            return true;
        }


        /// <summary>
        /// Reconciles _settings.AlarmPlugins with the database alarms by PluginGUID in three steps:
        /// insert new plugins, update matched ones, then audit database rows that have no plugin.
        /// It throws ArgumentNullException when the list has not been filled by Sync. Code that
        /// reads AlarmPluginId from the plugins depends on this method, since the final loop of the
        /// non-empty branch sets it.
        /// </summary>
        public void RegisterAlarmPlugins(Guid correlationId)
        {
            if (_settings.AlarmPlugins == null) throw new ArgumentNullException("alarmPlugin");

            bool updated = false;
            // Snapshot of the stored alarms that every comparison below uses; it is reloaded at
            // most once, after changes.
            var dbItems = alarmManager.GetAll();

            if (_settings.AlarmPlugins != null && _settings.AlarmPlugins.Count > 0)
            {
                // Check for add
                var plugins = _settings.AlarmPlugins.Where(t => dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID) == false);
                // plugins is a deferred query; Count() and the foreach each re-run it against the
                // same dbItems snapshot, which the inserts do not change, so both see the same
                // set.
                if (plugins.Count() > 0)
                {
                    Trace.WriteLine($"Found {plugins.Count()} plugin(s) that are not in the database!");

                    foreach (var plugin in plugins)
                    {
                        Trace.WriteLine(string.Format("Adding plugin to database. Name: {0}, Description: {1}, PluginId: {2}", plugin.Name, plugin.Description, plugin.PluginGUID));

                        var alarmToSave = new Alarm();

                        alarmToSave.Assembly.PluginGUID = plugin.PluginGUID;
                        alarmToSave.Name = plugin.Name;
                        alarmToSave.Description = plugin.Description;
                        alarmToSave.Settings = plugin.Settings;
                        alarmToSave.SettingsSchema = plugin.SettingsSchema;
                        alarmToSave.Assembly.Version = plugin.Version;

                        alarmToSave.UsingStylesheet = plugin.UsingStylesheet;

                        // A stylesheet is linked only when the plugin both uses one and supplies
                        // it.
                        if (plugin.UsingStylesheet && plugin.Stylesheet != null)
                        {
                            alarmToSave.Stylesheet = this.CreateOrUpdateOrGetStylesheetByUniqueName(plugin, correlationId);
                        }

                        var type = plugin.GetType();

                        var basTypeSpecificOptions = typeof(AlarmPluginSpecificOptions);
                        var basTypeSpecificOptionsDistribution = typeof(AlarmPluginSpecificOptionsDistribution);

                        // Only a plugin whose immediate base class is exactly one of these two
                        // types contributes specific options; a class derived further down is
                        // stored without them.
                        if (type.BaseType == basTypeSpecificOptions)
                        {
                            alarmToSave.SpecificOptions = ((IAlarmPluginSpecificOptions)plugin).SpecificOptions;
                            alarmToSave.SpecificOptionsSchema = ((IAlarmPluginSpecificOptions)plugin).SpecificOptionsSchema;
                        }
                        else if (type.BaseType == basTypeSpecificOptionsDistribution)
                        {
                            alarmToSave.SpecificOptions = ((IAlarmPluginSpecificOptionsDistribution)plugin).SpecificOptions;
                            alarmToSave.SpecificOptionsSchema = ((IAlarmPluginSpecificOptionsDistribution)plugin).SpecificOptionsSchema;
                        }

                        this.alarmManager.Insert(alarmToSave, correlationId);

                        updated = true;
                    }
                }

                // Check for update                
                var commonIEnumerable = _settings.AlarmPlugins.Where(t => dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));

                // These are the plugins that already have a database row; each one is compared
                // with the first row that carries its GUID.
                if (commonIEnumerable.Count() > 0)
                {
                    foreach (var plugin in commonIEnumerable)
                    {
                        // Every plugin in this set matched a row in the same snapshot, so First
                        // finds one.
                        var alarmUpdate = dbItems.Where(d => d.Assembly.PluginGUID == plugin.PluginGUID).First();

                        var pluginHaveChanged = false;
                        // string.Compare treats two nulls as equal, so a field that is null on
                        // both sides counts as unchanged.
                        if (string.Compare(alarmUpdate.Name, plugin.Name) != 0)
                        {
                            alarmUpdate.Name = plugin.Name;
                            pluginHaveChanged = true;
                        }

                        if (string.Compare(alarmUpdate.SettingsSchema, plugin.SettingsSchema) != 0)
                        {
                            alarmUpdate.SettingsSchema = plugin.SettingsSchema;
                            pluginHaveChanged = true;
                        }

                        if (alarmUpdate.UsingStylesheet != plugin.UsingStylesheet)
                        {
                            alarmUpdate.UsingStylesheet = plugin.UsingStylesheet;
                            pluginHaveChanged = true;

                        }

                        // Only a version change sets specificOptionsCountChanged, and it is the
                        // only thing that lets an existing stylesheet be checked again below.
                        var specificOptionsCountChanged = false;
                        if (string.Compare(alarmUpdate.Assembly.Version, plugin.Version) != 0)
                        {
                            alarmUpdate.Assembly.Version = plugin.Version;
                            pluginHaveChanged = true;
                            specificOptionsCountChanged = true;
                        }

                        // The plugin receives the stored settings and returns the settings to
                        // keep; the alarm is marked changed only when the text differs.
                        string updatedSettings = plugin.UpdateSettings(alarmUpdate.Settings);
                        if (string.Compare(alarmUpdate.Settings, updatedSettings) != 0)
                        {
                            alarmUpdate.Settings = updatedSettings;
                            pluginHaveChanged = true;
                        }

                        // Three stylesheet cases: with none stored, one is created; with one
                        // stored and a version change, it is checked again; when the plugin no
                        // longer uses stylesheets, the link is removed.
                        if (plugin.UsingStylesheet == true)
                        {
                            if (alarmUpdate.Stylesheet == null)
                            {
                                if (plugin.Stylesheet != null)
                                {
                                    alarmUpdate.Stylesheet = this.CreateOrUpdateOrGetStylesheetByUniqueName(plugin, correlationId);
                                    pluginHaveChanged = true;
                                }
                            }
                            else if (plugin.Stylesheet != null && specificOptionsCountChanged)
                            {
                                var updatedStylesheet = this.UpdateStylesheetByUniqueName(alarmUpdate.Stylesheet, plugin, correlationId);
                                // Only a different StylesheetId counts as a change; a stylesheet
                                // revived in place keeps its id, so it does not mark the alarm as
                                // changed.
                                if (alarmUpdate.Stylesheet.StylesheetId != updatedStylesheet.StylesheetId)
                                {
                                    alarmUpdate.Stylesheet = updatedStylesheet;
                                    pluginHaveChanged = true;
                                }
                            }
                        }
                        else
                        {
                            if (alarmUpdate.Stylesheet != null)
                            {
                                alarmUpdate.Stylesheet = null;
                                pluginHaveChanged = true;
                            }
                        }


                        var type = plugin.GetType();

                        var basTypeSpecificOptions = typeof(AlarmPluginSpecificOptions);
                        var basTypeSpecificOptionsDistribution = typeof(AlarmPluginSpecificOptionsDistribution);

                        // The same base-type test as on insert decides which interface supplies
                        // the schema and options; both are compared case-sensitively.
                        if (type.BaseType == basTypeSpecificOptions)
                        {
                            var updatedSpecificOptionsSchema = ((IAlarmPluginSpecificOptions)plugin).SpecificOptionsSchema;
                            if (string.Compare(alarmUpdate.SpecificOptionsSchema, updatedSpecificOptionsSchema, false) != 0)
                            {
                                alarmUpdate.SpecificOptionsSchema = updatedSpecificOptionsSchema;
                                pluginHaveChanged = true;
                            }

                            var updatedSpecificOptions = ((IAlarmPluginSpecificOptions)plugin).SpecificOptions;
                            if (string.Compare(alarmUpdate.SpecificOptions, updatedSpecificOptions, false) != 0)
                            {
                                alarmUpdate.SpecificOptions = updatedSpecificOptions;
                                pluginHaveChanged = true;
                            }
                        }
                        else if (type.BaseType == basTypeSpecificOptionsDistribution)
                        {
                            var updatedSpecificOptionsSchema = ((IAlarmPluginSpecificOptionsDistribution)plugin).SpecificOptionsSchema;
                            if (string.Compare(alarmUpdate.SpecificOptionsSchema, updatedSpecificOptionsSchema, false) != 0)
                            {
                                alarmUpdate.SpecificOptionsSchema = updatedSpecificOptionsSchema;
                                pluginHaveChanged = true;
                            }

                            var updatedSpecificOptions = ((IAlarmPluginSpecificOptionsDistribution)plugin).SpecificOptions;
                            if (string.Compare(alarmUpdate.SpecificOptions, updatedSpecificOptions, false) != 0)
                            {
                                alarmUpdate.SpecificOptions = updatedSpecificOptions;
                                pluginHaveChanged = true;
                            }
                        }

                        if (pluginHaveChanged == true)
                        {
                            // The changed alarm is passed to Save and then to UpdatePlugin, both
                            // with the same correlation id.
                            this.alarmManager.Save(alarmUpdate, correlationId);
                            this.alarmManager.UpdatePlugin(alarmUpdate, correlationId);

                            // For these plugins the stored options of every monitor view that uses
                            // this alarm are migrated through UpdateSpecificOptions. Each light
                            // view is reloaded in full by MessageViewId to find its entry for this
                            // AlarmId, and it is sent to UpdateAlarmPlugin only when the migrated
                            // text differs.
                            if (type.BaseType == basTypeSpecificOptions)
                            {
                                foreach (var message in monitorViewManager.GetMonitorViewsLightByAlarm(alarmUpdate))
                                {
                                    var messageAlarm = this.monitorViewManager.GetById(message.MessageViewId.Value).Alarms.Where(a => a.AlarmId == alarmUpdate.AlarmId).FirstOrDefault();

                                    if (messageAlarm != null)
                                    {
                                        string updatedSpecificOptions = ((IAlarmPluginSpecificOptions)plugin).UpdateSpecificOptions(messageAlarm.SpecificOptions);

                                        if (string.Compare(messageAlarm.SpecificOptions, updatedSpecificOptions) != 0)
                                        {
                                            messageAlarm.SpecificOptions = updatedSpecificOptions;
                                            // Alarms is replaced by a one-entry list, so the view
                                            // passed to UpdateAlarmPlugin carries only this alarm.
                                            message.Alarms = new List<Alarm>() { messageAlarm };
                                            this.monitorViewManager.UpdateAlarmPlugin(message, correlationId);
                                        }
                                    }
                                }

                                updated = true;
                            }
                            else if (type.BaseType == basTypeSpecificOptionsDistribution)
                            {
                                // Same migration for plugins derived from the distribution base
                                // type, using that interface's UpdateSpecificOptions.
                                foreach (var message in monitorViewManager.GetMonitorViewsLightByAlarm(alarmUpdate))
                                {
                                    var messageAlarm = this.monitorViewManager.GetById(message.MessageViewId.Value).Alarms.Where(a => a.AlarmId == alarmUpdate.AlarmId).FirstOrDefault();

                                    if (messageAlarm != null)
                                    {
                                        string updatedSpecificOptions = ((IAlarmPluginSpecificOptionsDistribution)plugin).UpdateSpecificOptions(messageAlarm.SpecificOptions);
                                        if (string.Compare(messageAlarm.SpecificOptions, updatedSpecificOptions) != 0)
                                        {
                                            messageAlarm.SpecificOptions = updatedSpecificOptions;
                                            message.Alarms = new List<Alarm>() { messageAlarm };
                                            this.monitorViewManager.UpdateAlarmPlugin(message, correlationId);
                                        }
                                    }
                                }
                            }

                            updated = true;
                        }
                    }
                }

                // The reload gives the rows inserted above their AlarmId values, which the loop
                // below needs.
                if (updated)
                    dbItems = alarmManager.GetAll();

                foreach (var plugin in _settings.AlarmPlugins)
                {
                    // Each loaded plugin takes the AlarmId of its row; for example, a plugin
                    // inserted above is found in the reloaded list and gets its new id.
                    plugin.AlarmPluginId = dbItems.FirstOrDefault(d => d.Assembly.PluginGUID == plugin.PluginGUID).AlarmId.Value;
                }
            }

            // Check for deletion
            var pluginPluginsToMarkAsDeleted = dbItems.Except(dbItems.Join(_settings.AlarmPlugins, d => d.Assembly.PluginGUID, p => p.PluginGUID, (d, p) => d)).ToList();
            // Database alarms left after removing those joined to a loaded plugin by GUID have no
            // plugin. Each one gets a warning audit only, and the rows are not changed here. When
            // no plugin was loaded, every database alarm is reported.
            if (pluginPluginsToMarkAsDeleted != null && pluginPluginsToMarkAsDeleted.Count > 0)
            {
                foreach (var alarmToMarkAsDeleted in pluginPluginsToMarkAsDeleted)
                {
                    var warningMessageToLog = $"Missing plugin. There is an alarm plugin registered in the database but the custom plugin for it was not loaded from the plugins folder set by a system parameter, either it is not accessible or it does not exist. Alarms will not be executed. Name='{alarmToMarkAsDeleted.Name}', Description='{alarmToMarkAsDeleted.Description}', PluginGuid='{alarmToMarkAsDeleted.Assembly.PluginGUID}', AlarmId='{alarmToMarkAsDeleted.AlarmId}'.";
                    this.auditManager.Save(warningMessageToLog, LogAuditLevel.Warn);
                }
            }
        }

        /// <summary>
        /// Checks an alarm's stored stylesheet against the plugin's template of the same type. A
        /// differing template hands the work to CreateOrUpdateOrGetStylesheetByUniqueName, which
        /// may return a stylesheet with another id. A matching but deleted stylesheet is revived
        /// with the plugin's description and saved in place. Otherwise the same object comes back
        /// untouched.
        /// </summary>
        private Stylesheet UpdateStylesheetByUniqueName(Stylesheet stylesheet, IAlarmPluginBase ap, Guid correlationId)
        {
            if ((stylesheet.TemplateType == StylesheetTemplateType.XSLT && !Strings.Compare(stylesheet.Template, ap.Stylesheet.XSLT, false)) ||
                (stylesheet.TemplateType == StylesheetTemplateType.Liquid && !Strings.Compare(stylesheet.Template, ap.Stylesheet.Liquid, false)))
            {
                return this.CreateOrUpdateOrGetStylesheetByUniqueName(ap, correlationId);
            }
            else if (stylesheet.IsDeleted)
            {
                stylesheet.Description = ap.Stylesheet.Description;
                stylesheet.IsDeleted = false;

                this.stylesheetManager.Save(stylesheet, correlationId);
            }

            return stylesheet;
        }

        /// <summary>
        /// Finds a stylesheet by a name built from the plugin name and then creates, refreshes or
        /// reuses it. Names are tried in turn: for a plugin named 'Email', 'Email Alarm Plugin'
        /// first, then 'Email Alarm Plugin (1)', '(2)' and so on. A free name gets a new
        /// stylesheet, which is Liquid when the plugin provides Liquid and XSLT otherwise. A found
        /// XSLT or Liquid stylesheet is returned, after being revived and overwritten when it is
        /// deleted or differs. Only a found stylesheet of another template type moves the search on
        /// to the next name.
        /// </summary>
        public Stylesheet CreateOrUpdateOrGetStylesheetByUniqueName(IAlarmPluginBase ap, Guid correlationId)
        {
            Stylesheet stylesheet;
            int count = 0;
            do
            {
                string uniqueName;
                if (count == 0)
                {
                    uniqueName = ap.Name + " Alarm Plugin";
                }
                else
                {
                    uniqueName = string.Format("{0} Alarm Plugin ({1})", ap.Name, count);
                }

                stylesheet = this.stylesheetManager.GetByName(uniqueName);
                if (stylesheet == null)
                {
                    stylesheet = new Stylesheet { Name = uniqueName, Description = ap.Stylesheet.Description, MessageTypes = new List<MessageType>(), IsDeleted = false };
                    if (ap.Stylesheet.Liquid != null)
                    {
                        stylesheet.Template = ap.Stylesheet.Liquid;
                        stylesheet.TemplateType = StylesheetTemplateType.Liquid;
                    }
                    else
                    {
                        stylesheet.Template = ap.Stylesheet.XSLT;
                        stylesheet.TemplateType = StylesheetTemplateType.XSLT;
                    }

                    // The caller gets the object returned by the manager's Save, not the local
                    // instance built here.
                    return this.stylesheetManager.Save(stylesheet, correlationId);
                }

                if (stylesheet.TemplateType == StylesheetTemplateType.XSLT)
                {
                    if (stylesheet.IsDeleted ||
                         !Strings.Compare(stylesheet.Description, ap.Stylesheet.Description, true) ||
                         !Strings.Compare(stylesheet.Template, ap.Stylesheet.XSLT))
                    {
                        // The description, template and deleted flag are overwritten together, so
                        // the saved stylesheet mirrors the plugin's XSLT version.
                        stylesheet.Description = ap.Stylesheet.Description;
                        stylesheet.Template = ap.Stylesheet.XSLT;
                        stylesheet.IsDeleted = false;
                        stylesheet = this.stylesheetManager.Save(stylesheet, correlationId);
                    }

                    return stylesheet;
                }

                if (stylesheet.TemplateType == StylesheetTemplateType.Liquid)
                {
                    if (stylesheet.IsDeleted ||
                         !Strings.Compare(stylesheet.Description, ap.Stylesheet.Description, true) ||
                         !Strings.Compare(stylesheet.Template, ap.Stylesheet.Liquid, true))
                    {
                        // Same refresh for Liquid stylesheets, taking the plugin's Liquid
                        // template.
                        stylesheet.Description = ap.Stylesheet.Description;
                        stylesheet.Template = ap.Stylesheet.Liquid;
                        stylesheet.IsDeleted = false;
                        stylesheet = this.stylesheetManager.Save(stylesheet, correlationId);
                    }

                    return stylesheet;
                }

                count++;
            }
            while (stylesheet != null);

            return null;
        }

        /// <summary>
        /// Writes to Trace with a service prefix only when the process runs in an interactive
        /// session; otherwise the message is dropped.
        /// </summary>
        private void Log(string message)
        {
            if (Environment.UserInteractive)
            {
                message = "Gallerel Monitoring Service: " + message;

                Trace.WriteLine(message);
            }
        }
    }
}
