/*
 * Keeps the alarm rows in the database in step with the alarm plugins loaded from the folder named
 * by a system parameter. The constructor builds the managers from one connection string and user,
 * finds and checks that folder, deletes one specific old plugin file, and then runs a first sync.
 * Each sync loads the plugins into the shared settings object and reports files that failed to
 * load. It then inserts plugins that have no row, updates rows whose plugin changed (including
 * stylesheets and the options stored on monitor views), and writes each alarm id back onto its
 * plugin. Finally it audits rows that have no loaded plugin.
 */
namespace IM.Service.MonitoringService
{
    using VALRITO.Libraries.Common.Assemblies;
    using VALRITO.Libraries.Common.Generic;
    using VALRITO.Libraries.Core;
    using VALRITO.Libraries.Model.Config;
    using VALRITO.Libraries.Model.Config.Interfaces;
    using VALRITO.Libraries.Model.Log;
    using VALRITO.Libraries.Plugins.Core.Alarms;
    using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
    using VALRITO.Libraries.Utils.Helpers;
    using IM.Service.MonitoringService.Models;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using VALRITO.Libraries.Model.Log.SearchParameters;
    using VALRITO.Libraries.Model.Config.SearchParameters;
    using System.Diagnostics;

    public class AlarmPluginSyncer
    {
        /// <summary>
        /// Static and shared by all instances. It receives the plugin load errors, while the
        /// private Log method writes only to trace output.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger("AlarmPluginSyncer");
        private readonly AlarmManager alarmManager;
        private readonly StylesheetManager stylesheetManager;
        protected readonly AuditManager auditManager;
        private readonly SystemParameterManager systemParameterManager;
        private readonly MonitorViewManager monitorViewManager;

        /// <summary>
        /// Read once in the constructor. Its Value may be rewritten by the folder fallback, and
        /// every later Sync loads from whatever Value holds then.
        /// </summary>
        private readonly VALRITO.Libraries.Model.Config.SystemParameter _alarmPluginsFolderValue;
        /// <summary>
        /// Sync replaces AlarmPlugins here on each run. RegisterAlarmPlugins reads that list and
        /// sets AlarmPluginId on each plugin in it.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmPluginSyncer"/> class.
        /// </summary>
        /// <exception cref="System.ArgumentException">AlarmPluginsFolder can not/should not be null.</exception>
        public AlarmPluginSyncer(string currentUser, ref ExtendedServiceSettings settings, LogAuditHelper logAuditHelper)
        {
            _settings = settings;

            // The timing covers the whole constructor, including the first sync with its database
            // work.
            Stopwatch stopWatch = new Stopwatch();

            stopWatch.Start();

            // All five managers get the same connection string and currentUser, so every save and
            // audit made by this instance goes through them.
            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            alarmManager = new AlarmManager(settings.ConnectionString, currentUser);
            auditManager = new AuditManager(settings.ConnectionString, currentUser);
            stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);
            monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);

            Log("Loading alarms.");

            // If the parameter is missing, construction stops here, before any folder check or
            // sync.
            _alarmPluginsFolderValue =
                systemParameterManager.GetByKey(SystemParameterKeys.AlarmPluginsFolder);

            if (_alarmPluginsFolderValue == null)
                throw new ArgumentException("AlarmPluginsFolder can not/should not be null.");

            // The configured folder is tried first. The fallback below runs only when this check
            // fails.
            var foundFolder = Directory.Exists(_alarmPluginsFolderValue.Value);

            if (!foundFolder)
            {
                // When the configured folder is missing, this tries the sibling layout described
                // in UpdatePluginsFolderToGallerel5from4. On success the parameter is rewritten in
                // the database.
                foundFolder=UpdatePluginsFolderToGallerel5from4(foundFolder);
            }
            

            // Construction fails when neither folder exists. The message quotes the configured
            // value, because the fallback changes that value only when it succeeds.
            if (!foundFolder)
                throw new ArgumentException("Folder '" + this._alarmPluginsFolderValue.Value +
                    "' does not exist or is not accessible for the service. Make sure that the system parameter AlarmPluginsFolder points to a valid accessible folder for plugins.");

            // Both the audit entry and the trace line show the folder actually in use, which after
            // a fallback is the rewritten path.
            auditManager.Save(
                "Alarm plugin folder found " + _alarmPluginsFolderValue.Value + ".",
                LogAuditLevel.Information);

            Log("Alarm plugin folder found " + _alarmPluginsFolderValue.Value + ".");

            // This one file is removed before the first sync scans the folder, so it is not among
            // the loaded plugins.
            var pathToOldFile = Path.Combine(_alarmPluginsFolderValue.Value, "IM.Plugin.Alarm.Email.dll");

            if (File.Exists(pathToOldFile))
            {
                File.Delete(pathToOldFile);
            }

            // firstRun only makes Sync also trace the number of plugins found.
            Sync(logAuditHelper, firstRun: true);

            stopWatch.Stop();

            Log($"Time elapsed in constructor: {stopWatch.Elapsed.TotalMilliseconds} ms");

            stopWatch.Reset(); 
        }

        /// <summary>
        /// Tries a sibling location when the configured folder is missing. Example: for a
        /// configured path X\A\plugins, the parent X\A is checked. If its last segment equals the
        /// expected service folder name, ignoring case, the candidate becomes X\Monitoring
        /// Service\plugins. If the names differ, or the candidate does not exist, the incoming
        /// false is returned and the parameter is left untouched.
        /// </summary>
        private bool UpdatePluginsFolderToGallerel5from4(bool foundFolder)
        {
            var oldPH = Path.GetDirectoryName(_alarmPluginsFolderValue.Value);

            if(Strings.Compare(Path.GetFileName(oldPH), "IM Monitoring Service", true))
            { 

                oldPH=Path.GetDirectoryName(oldPH);

                var newPH = Path.Combine(oldPH, "Monitoring Service", "plugins");

                foundFolder = Directory.Exists(newPH);

                if (foundFolder)
                {
                    _alarmPluginsFolderValue.Value = newPH;

                    // Writing the new path to the database lets later starts find the folder
                    // without this fallback.
                    systemParameterManager.Save(_alarmPluginsFolderValue, SequentialGuid.NewSequentialGuid());
                }

            }

            return foundFolder;
        }

        /// <summary>
        /// Reports each failing file only once. The HashSet keyed on Filename skips later errors
        /// for a file already reported, so a file with several failing plugins yields one fatal log
        /// and one audit entry. A null list does nothing.
        /// </summary>
        private void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPluginInstances)
        {
            if (notLoadedPluginInstances != null)
            {
                var loadedError = new HashSet<string>();

                foreach (var pluginLoadingError in notLoadedPluginInstances)
                {
                    if (loadedError.Add(pluginLoadingError.Filename))
                    {
                        var innerErrors = new List<string>();

                        // The detailed part is built only when the exception is exactly
                        // ReflectionTypeLoadException, not a subclass. Each loader message is
                        // logged, including repeats, but it is kept only once for the summary. A
                        // null message becomes empty.
                        if (pluginLoadingError.Exception.GetType() == typeof(ReflectionTypeLoadException))
                            foreach (var cte in ((ReflectionTypeLoadException)pluginLoadingError.Exception).LoaderExceptions)
                            {
                                var innerError = cte.Message ?? "";

                                if (!innerErrors.Contains(innerError))
                                    innerErrors.Add(innerError);

                                log.Error($"{logAuditHelper.CorrelationId.ToString()} {innerError}", pluginLoadingError.Exception);
                            }

                        string error;

                        if (innerErrors.Count > 0)
                        {
                            // Aggregate joins the messages with commas. It throws on an empty
                            // sequence, which the Count check rules out.
                            error =
                                $"Could not load Alarm plugin \"{pluginLoadingError.Instance}\" from file \"{pluginLoadingError.Filename}\"! Error: {pluginLoadingError.Exception.Message}, Detailed Error: {innerErrors.Aggregate((current, next) => current + ", " + next)}";
                        }
                        else
                            error =
                                $"Could not load Alarm plugin \"{pluginLoadingError.Instance}\" from file \"{pluginLoadingError.Filename}\"! Error: {pluginLoadingError.Exception.Message}";

                        log.Fatal($"{logAuditHelper.CorrelationId.ToString()} {error}", pluginLoadingError.Exception);
                        // The audit entry carries the helper's correlation id and is marked
                        // Failure and Fatal.
                        auditManager.Save(logAuditHelper.CreateLog(error, LogAuditStatus.Failure, LogAuditLevel.Fatal));
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the plugin list from the folder into the settings and then registers it against
        /// the database. A ReflectionTypeLoadException raised here is caught, traced and audited as
        /// Critical. Any other exception propagates to the caller. If loading throws, AlarmPlugins
        /// keeps its previous list. The method returns true on every path that does not throw.
        /// </summary>
        public bool Sync(LogAuditHelper logAuditHelper, bool firstRun = false)
        {
            try
            {
                _settings.AlarmPlugins = Plugins.GetPluginsSafe<IAlarmPluginBase>(this._alarmPluginsFolderValue.Value, out var pluginLoadingErrors);

                // Files that failed to load are reported first. The plugins that did load still go
                // on to registration.
                LogNotLoadedPlugins(logAuditHelper, pluginLoadingErrors);


                if (firstRun)
                {
                    Log($"Number of plugins found '{_settings.AlarmPlugins.Count}'");
                }

                var correlationId = (Guid)logAuditHelper.CorrelationId;
                RegisterAlarmPlugins(correlationId);
            }
            catch (ReflectionTypeLoadException e)
            {
                Log("Exception thrown while loading alarms: " + e);

                var sb = new StringBuilder();

                // Each loader message is followed by a blank line. Missing-file errors also get
                // their fusion log when one is present.
                foreach (Exception exSub in e.LoaderExceptions)
                {
                    sb.AppendLine(exSub.Message);
                    if (exSub is FileNotFoundException)
                    {
                        FileNotFoundException exFileNotFound = exSub as FileNotFoundException;
                        if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
                        {
                            sb.AppendLine("Fusion Log:");
                            sb.AppendLine(exFileNotFound.FusionLog);
                        }
                    }
                    sb.AppendLine();
                }

                var sErrorMessage = sb.ToString();

                Log(sErrorMessage);

                auditManager.Save(sErrorMessage, LogAuditLevel.Critical);
            }

            return true;
        }

        /// <summary>
        /// Reconciles the loaded plugins with the alarm rows by PluginGUID in four steps: insert
        /// missing rows, update changed rows, copy alarm ids onto the plugins, and audit rows that
        /// have no plugin. AlarmPlugins must already be set, for example by Sync. With an empty
        /// list the first three steps are skipped, and every database alarm is then reported as
        /// missing.
        /// </summary>
        public void RegisterAlarmPlugins(Guid correlationId)
        {
            if (_settings.AlarmPlugins == null) throw new ArgumentNullException("alarmPlugin");

            var somethingEdited = false;

            // This is a snapshot. Inserts and saves below do not change it, so it is read again
            // only when something was edited.
            var dbItems = alarmManager.GetAll();

            if (_settings.AlarmPlugins != null && _settings.AlarmPlugins.Count > 0)
            {
                //Add items missing in database
                var itemsToAdd = _settings.AlarmPlugins
                        .Where(t => !dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));
                if (itemsToAdd.Count() > 0)
                {
                    Trace.WriteLine(
                        $"Found {itemsToAdd.Count()} plugin(s) that are not in the database!");

                    foreach (var plugin in itemsToAdd)
                    {
                        Trace.WriteLine(
                            $"Adding plugin to database. Name: {plugin.Name}, Description: {plugin.Description}, PluginId: {plugin.PluginGUID}");

                        // The nested Assembly initializer sets properties on the Assembly object
                        // that Alarm already holds. It does not create a new one, so Alarm must
                        // supply it.
                        var alarm = new Alarm()
                        {
                            Name = plugin.Name,
                            Description = plugin.Description,
                            Settings = plugin.Settings,
                            SettingsSchema = plugin.SettingsSchema,
                            Assembly = { PluginGUID = plugin.PluginGUID, Version = plugin.Version },
                            UsingStylesheet = plugin.UsingStylesheet
                        };

                        // A stylesheet is attached only when the plugin both uses one and provides
                        // one.
                        if (plugin.UsingStylesheet && plugin.Stylesheet != null)
                        {
                            alarm.Stylesheet = this.CreateOrUpdateOrGetStylesheetByUniqueName(plugin);
                        }

                        // Are we running with special options?
                        var t = ((object)plugin).GetType();
                        var baseType = typeof(AlarmPluginSpecificOptions);
                        var baseTypeDistribution = typeof(AlarmPluginSpecificOptionsDistribution);
                        if (t.BaseType == baseType)
                        {
                            alarm.SpecificOptions = (plugin as IAlarmPluginSpecificOptions).SpecificOptions;
                            alarm.SpecificOptionsSchema = (plugin as IAlarmPluginSpecificOptions).SpecificOptionsSchema;
                        }
                        else if (t.BaseType == baseTypeDistribution)
                        {
                            alarm.SpecificOptions = (plugin as IAlarmPluginSpecificOptionsDistribution).SpecificOptions;
                            alarm.SpecificOptionsSchema = (plugin as IAlarmPluginSpecificOptionsDistribution).SpecificOptionsSchema;
                        }

                        alarmManager.Insert(alarm);

                        somethingEdited = true;
                    }
                }
                

                //Update items present in database
                var itemsToUpdate = _settings.AlarmPlugins.Where(t => dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));
                
                if (itemsToUpdate.Count() > 0)
                {
                    foreach (var plugin in itemsToUpdate)
                    {
                        // First cannot fail here, because each plugin was selected for having a
                        // matching row.
                        var alarmUpdate = dbItems.Where(d => d.Assembly.PluginGUID == plugin.PluginGUID).First();
                        
                        bool updatedPluginProp = false;

                        //Check if name is updated
                        if (String.Compare(alarmUpdate.Name, plugin.Name) != 0)
                        {
                            alarmUpdate.Name = plugin.Name;
                            updatedPluginProp = true;
                        }

                        //Check if settings schema is updated
                        if (String.Compare(alarmUpdate.SettingsSchema, plugin.SettingsSchema) != 0)
                        {
                            alarmUpdate.SettingsSchema = plugin.SettingsSchema;
                            updatedPluginProp = true;
                        }

                        //Check if UsingStylesheet is updated
                        if ((alarmUpdate.UsingStylesheet != plugin.UsingStylesheet))
                        {
                            alarmUpdate.UsingStylesheet = plugin.UsingStylesheet;
                            updatedPluginProp = true;
                        }

                        //Check if version is updated
                        var versionUpdated = false;

                        if (String.Compare(alarmUpdate.Assembly.Version, plugin.Version) != 0)
                        {
                            alarmUpdate.Assembly.Version = plugin.Version;
                            updatedPluginProp = true;
                            versionUpdated = true;
                        }

                        //Check if settings is updated
                        var sSettings = plugin.UpdateSettings(alarmUpdate.Settings);

                        if (String.Compare(alarmUpdate.Settings, sSettings) != 0)
                        {
                            alarmUpdate.Settings = sSettings;
                            updatedPluginProp = true;
                        }

                        //Check if stylesheet is updated
                        if (plugin.UsingStylesheet)
                        {
                            if (alarmUpdate.Stylesheet == null)
                            {
                                if (plugin.Stylesheet != null)
                                {
                                    alarmUpdate.Stylesheet = this.CreateOrUpdateOrGetStylesheetByUniqueName(plugin);
                                    updatedPluginProp = true;
                                }
                            }
                            else
                            {
                                if(plugin.Stylesheet!= null && versionUpdated)
                                {
                                    var newSt=this.UpsateStylesheetByUniqueName(alarmUpdate.Stylesheet, plugin);

                                    if(alarmUpdate.Stylesheet.StylesheetId != newSt.StylesheetId)
                                    {
                                        alarmUpdate.Stylesheet = newSt;
                                        updatedPluginProp = true;
                                    }
                                }
                                
                            }
                        }
                        else if (alarmUpdate.Stylesheet != null)
                        {
                            alarmUpdate.Stylesheet = null;
                            updatedPluginProp = true;
                        }

                        // Are we running with special options?
                        var t = ((object)plugin).GetType();
                        var baseType = typeof(AlarmPluginSpecificOptions);
                        var baseTypeDistribution = typeof(AlarmPluginSpecificOptionsDistribution);
                        if (t.BaseType == baseType)
                        {
                            var sspOptionsSchema = (plugin as IAlarmPluginSpecificOptions).SpecificOptionsSchema;

                            if (String.Compare(alarmUpdate.SpecificOptionsSchema, sspOptionsSchema, false) != 0)
                            {
                                alarmUpdate.SpecificOptionsSchema = sspOptionsSchema;
                                updatedPluginProp = true;
                            }


                            var sspOptions = (plugin as IAlarmPluginSpecificOptions).SpecificOptions;

                            if (String.Compare(alarmUpdate.SpecificOptions, sspOptions, false) != 0)
                            {
                                alarmUpdate.SpecificOptions = sspOptions;
                                updatedPluginProp = true;
                            }
                        }

                        else if (t.BaseType == baseTypeDistribution)
                        {
                            var sspOptionsSchema = (plugin as IAlarmPluginSpecificOptionsDistribution).SpecificOptionsSchema;

                            if (String.Compare(alarmUpdate.SpecificOptionsSchema, sspOptionsSchema, false) != 0)
                            {
                                alarmUpdate.SpecificOptionsSchema = sspOptionsSchema;
                                updatedPluginProp = true;
                            }


                            var sspOptions = (plugin as IAlarmPluginSpecificOptionsDistribution).SpecificOptions;

                            if (String.Compare(alarmUpdate.SpecificOptions, sspOptions, false) != 0)
                            {
                                alarmUpdate.SpecificOptions = sspOptions;
                                updatedPluginProp = true;
                            }
                        }

                        // Nothing is written, and no monitor view is touched, unless at least one
                        // field above changed.
                        if (updatedPluginProp)
                        {
                            //Save changes plugin
                            alarmManager.Save(alarmUpdate);

                            alarmManager.UpdatePlugin(alarmUpdate);

                            //Update SpecificOptions in Monitor Views
                            if (t.BaseType == baseType)
                            {
                                // For plugins with specific options, each linked monitor view is
                                // loaded in full by id to reach its alarms. The plugin then
                                // migrates that view's own options for this alarm, and only a
                                // changed result is written back.
                                foreach (VALRITO.Libraries.Model.Config.MonitorView messageView in
                                   monitorViewManager.GetMonitorViewsLightByAlarm(alarmUpdate))
                                {
                                    var view = monitorViewManager.GetById(messageView.MessageViewId.Value);


                                    var alarm = view.Alarms.Where(a => a.AlarmId == alarmUpdate.AlarmId).FirstOrDefault();

                                    if (alarm != null)
                                    {
                                        var sSpOptions = (plugin as IAlarmPluginSpecificOptions).UpdateSpecificOptions(alarm.SpecificOptions);
                                        if (String.Compare(alarm.SpecificOptions, sSpOptions) != 0)
                                        {
                                            alarm.SpecificOptions = sSpOptions;
                                            // The light view is sent with an Alarms list that
                                            // holds only this alarm.
                                            messageView.Alarms = new List<Alarm> { alarm };
                                            monitorViewManager.UpdateAlarmPlugin(messageView, correlationId);
                                        }
                                    }
                                }
                            }
                            else if (t.BaseType == baseTypeDistribution)
                            {
                                foreach (VALRITO.Libraries.Model.Config.MonitorView messageView in
                                    monitorViewManager.GetMonitorViewsLightByAlarm(alarmUpdate))
                                {
                                    // Same view update as above, but the options are migrated
                                    // through the distribution interface.
                                    var view = monitorViewManager.GetById(messageView.MessageViewId.Value);

                                    var alarm = view.Alarms.Where(a => a.AlarmId == alarmUpdate.AlarmId).FirstOrDefault();
                                    if (alarm != null)
                                    {
                                        var sSpOptions = (plugin as IAlarmPluginSpecificOptionsDistribution).UpdateSpecificOptions(alarm.SpecificOptions);
                                        if (String.Compare(alarm.SpecificOptions, sSpOptions) != 0)
                                        {
                                            alarm.SpecificOptions = sSpOptions;
                                            messageView.Alarms = new List<Alarm> { alarm };
                                            monitorViewManager.UpdateAlarmPlugin(messageView, correlationId);
                                        }
                                    }
                                }
                            }

                            somethingEdited = true;
                        }
                    }
                }

                /* Some edited --> reload dbItems */
                if (somethingEdited)
                {
                    dbItems = alarmManager.GetAll();
                }

                /* Add id to plugin */
                foreach (var plugin in _settings.AlarmPlugins)
                {
                    // Every loaded plugin now has a row, either found earlier or inserted above.
                    // Each plugin gets the AlarmId of the first row with its GUID.
                    plugin.AlarmPluginId =
                        dbItems.FirstOrDefault(d => d.Assembly.PluginGUID == plugin.PluginGUID).AlarmId.Value;
                }
            }

            //Log plugins registered in the database that were not loaded.
            List<Alarm> itemsToRemove = dbItems.Except(dbItems.Join(_settings.AlarmPlugins,
                d => d.Assembly.PluginGUID,
                p => p.PluginGUID,
                (d, p) => d))
                .ToList();

            if (itemsToRemove != null && itemsToRemove.Count > 0)
            {
                foreach (Alarm item in itemsToRemove)
                {
                    /* Log missing plugin in auditManager */
                    var text = $"Missing plugin. There is an alarm plugin registered in the database but the custom plugin for it was not loaded from the plugins folder set by a system parameter, either it is not accessible or it does not exist. Alarms will not be executed. Name='{item.Name}', Description='{item.Description}', PluginGuid='{item.Assembly.PluginGUID}', AlarmId='{item.AlarmId}'.";

                    // Rows without a plugin are only audited as errors. They are not deleted or
                    // changed here.
                    auditManager.Save(text, LogAuditLevel.Error);
                }
            }
        }

        /// <summary>
        /// Keeps the current stylesheet when its template equals the plugin's template of the same
        /// type, compared case-sensitively, and undeletes it if needed. Otherwise it falls back to
        /// the name search. Example: a Liquid stylesheet whose text differs from the plugin's
        /// Liquid goes to the name search, which may reuse a numbered stylesheet or create one. A
        /// template type that is neither XSLT nor Liquid is returned unchanged.
        /// </summary>
        private Stylesheet UpsateStylesheetByUniqueName(Stylesheet stylesheet, IAlarmPluginBase ap)
        {
            if ((stylesheet.TemplateType == StylesheetTemplateType.XSLT &&
                      !Strings.Compare(stylesheet.Template, ap.Stylesheet.XSLT, ignorecasing: false))
                     ||
                     (stylesheet.TemplateType == StylesheetTemplateType.Liquid &&
                     !Strings.Compare(stylesheet.Template, ap.Stylesheet.Liquid, ignorecasing: false)))
            {
                return CreateOrUpdateOrGetStylesheetByUniqueName(ap);
            }
            else
            {
                if (stylesheet.IsDeleted)
                {
                    stylesheet.IsDeleted = false;
                    this.stylesheetManager.Save(stylesheet);
                }

                return stylesheet;
            }
        }

        /// <summary>
        /// Tries names in turn: "&lt;Name&gt; Alarm Plugin", then "&lt;Name&gt; Alarm Plugin (1)",
        /// "(2)" and so on. The first free name gets a new stylesheet built from the plugin. An
        /// existing stylesheet whose template matches the plugin's template of the same type is
        /// reused. A name held by a different template moves the search to the next number.
        /// Example: if the base name holds other XSLT and "(1)" is free, a new "(1)" is saved and
        /// returned.
        /// </summary>
        public Stylesheet CreateOrUpdateOrGetStylesheetByUniqueName(IAlarmPluginBase ap)
        {
            Stylesheet stylesheet;
            int number = 0;
            do
            {
                string name = string.Empty;
                if (number == 0)
                {
                    name = ap.Name + " Alarm Plugin";
                }
                else
                {
                    name = $"{ap.Name} Alarm Plugin ({number})";
                }

                stylesheet = stylesheetManager.GetByName(name);
                if (stylesheet == null)
                {
                    stylesheet = new Stylesheet()
                    {
                        Name = name,
                        Description = ap.Stylesheet.Description,
                        MessageTypes = new List<MessageType>()
                    };

                    // Liquid wins when the plugin supplies it. XSLT is used otherwise, whatever
                    // its value.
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

                    // The result of the manager's Save is returned, not the local object.
                    return stylesheetManager.Save(stylesheet);
                }
                else if ((stylesheet.TemplateType == StylesheetTemplateType.XSLT &&
                        String.Compare(stylesheet.Template, ap.Stylesheet.XSLT) == 0)
                    ||
                    (stylesheet.TemplateType == StylesheetTemplateType.Liquid &&
                    String.Compare(stylesheet.Template, ap.Stylesheet.Liquid) == 0))
                {
                    // A matching stylesheet that was marked deleted is restored before being
                    // reused.
                    if (stylesheet.IsDeleted)
                    {
                        stylesheet.IsDeleted = false;
                        this.stylesheetManager.Save(stylesheet);
                    }
            
                    return stylesheet;
                }

                // Only reached when the name is taken by a stylesheet with a different template or
                // template type.
                number++;

               
            } while (stylesheet != null);

            return null;
        }

        /// <summary>
        /// Logs the specified message in the trace output.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Log(String message)
        {
            // Every trace line written by this class gets the same fixed prefix.
            message = "Gallerel Monitoring Service: " + message;

            Trace.WriteLine(message);
        }
    }
}
