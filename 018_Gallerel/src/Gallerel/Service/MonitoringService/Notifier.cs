/*
 * Runs one alarm notification pass. Run reads the resources changed since the previous pass plus
 * any postponed ones, maps them to monitor views, and compares current view statuses with the
 * latest recorded history to collect the alarms to fire into alarm groups. A resource is parked in
 * postponedResources and re-checked on later passes when an alert-postponing auto-healing is
 * pending for it, or when one of its views is listed by the fetched user notifications. Views
 * whose status differs from history also get their alarms grouped and a new history row. Each
 * group is then sent through the alarm plugin with the matching id, and its history is saved.
 */
using VALRITO.Libraries.Common;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Contracts;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;
using log4net;
using Gallerel.Service.MonitoringService.Helpers;
using Gallerel.Service.MonitoringService.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gallerel.Service.MonitoringService
{
    /// <summary>
    /// Keeps state between Run calls. The last check time and the postponed resources carry over to
    /// the next pass. The alarm groups and tracked monitor views are rebuilt during a pass and
    /// cleared at its end.
    /// </summary>
    public class Notifier
    {
        private readonly AuditManager _auditManager;
        private readonly ResourceManager _resourceManager;
        private readonly AlarmManager _alarmManager;
        private readonly DistributedNotificationManager _distributedNotificationManager;
        private readonly IntegrationManager _integrationManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly MonitorViewManager _monitorViewManager;
        private readonly UserNotificationManager _userNotificationManager;
        private readonly SystemParameterManager systemParameterManager;
        private readonly StylesheetManager _stylesheetManager;
        private readonly RoleManager _roleManager;
        /// <summary>
        /// Cache wrapper over the shared cache for this connection string. It holds customer name,
        /// environment name and product key for 15 minutes, so the system parameter table is not
        /// read on every pass.
        /// </summary>
        private readonly IAppCache _cache;

        public int requestTries;

        private readonly ILog _log;

        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Starts at construction time, so the first pass only sees resources that changed after
        /// the notifier was created.
        /// </summary>
        private DateTime lastCheck = DateTime.UtcNow;
        private DateTime currentCheck = DateTime.UtcNow;
        /// <summary>
        /// Used as a set of monitor view ids, since every value is true. It is rebuilt in Run
        /// before the resource checks, and CheckChangedResources reads it, so that method needs Run
        /// to have filled it first.
        /// </summary>
        private Dictionary<int, bool> monitorViewsInMaintenanceMode;
        /// <summary>
        /// One group per distinct alarm, with the monitor views and resources it should report. It
        /// is filled during a pass, sent, then cleared.
        /// </summary>
        private List<AlarmGroup> alarmGroups = new List<AlarmGroup>();
        /// <summary>
        /// Keyed by resource id and kept across passes. An entry holds the previous status code and
        /// the old view statuses captured when the resource was first parked, so a later re-check
        /// compares against those rather than newer history.
        /// </summary>
        private Dictionary<int, ResourceInMonitorViews> postponedResources = new Dictionary<int, ResourceInMonitorViews>();
        /// <summary>
        /// Gives one MonitorView instance per id within a pass. A view reached through several
        /// resources therefore shares its loaded alarms, and later steps can recognise it by id in
        /// the alarm groups.
        /// </summary>
        private Dictionary<int, MonitorView> trackedMonitorViews = new Dictionary<int, MonitorView>();

        public Notifier(string currentUser, ref IServiceSettings settings)
        {
            // A direct cast, so settings of any other IServiceSettings type throw
            // InvalidCastException here.
            _settings = (ExtendedServiceSettings)settings;
            _log = LogManager.GetLogger("Notifier");
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Every manager below is built with the same connection string and user, and so is
            // this cache lookup.
            _cache = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));

            _auditManager = new AuditManager(settings.ConnectionString, currentUser);
            _resourceManager = new ResourceManager(settings.ConnectionString, currentUser);
            _alarmManager = new AlarmManager(settings.ConnectionString, currentUser);
            _distributedNotificationManager = new DistributedNotificationManager(settings.ConnectionString, currentUser);
            _integrationManager = new IntegrationManager(settings.ConnectionString, currentUser);
            _customFieldManager = new CustomFieldManager(settings.ConnectionString, currentUser);
            _customMetaDataManager = new CustomMetaDataManager(settings.ConnectionString, currentUser);
            _monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);
            _userNotificationManager = new UserNotificationManager(settings.ConnectionString, currentUser);
            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            _stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);
            _roleManager = new RoleManager(settings.ConnectionString, currentUser);

            sw.Stop();
            _log.Debug($"Time elapsed in notifier constructor: {sw.Elapsed.TotalMilliseconds} ms");
            sw.Reset();
        }

        public void Run(LogAuditHelper logAuditHelper)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            _log.Debug("Executing Notify");

            // currentCheck is captured before any query. It becomes lastCheck at the end, so
            // consecutive passes cover adjoining time windows with no gap.
            this.currentCheck = DateTime.UtcNow;

            List<Resource> changedResources = this._resourceManager.GetChangedBetweenTimes(this.lastCheck, currentCheck, false);
            // Current statuses come only from active monitor views that have a status code, keyed
            // by MessageViewId. ToDictionary throws if an id appears twice.
            var monitorStatus = this._monitorViewManager.GetAllActiveStatus().Where(mv => mv.StatusCode.HasValue).ToDictionary(mv => mv.MessageViewId, mv => mv.StatusCode.Value);
            Dictionary<int, MonitorStatusCode> monitorViewStatusesOld = this._monitorViewManager.GetAllLatestStatusHistories(null).ToDictionary(h => h.MonitorViewId, h => h.StatusCode);

            // The maintenance set is fetched only when there is resource work to do.
            // CheckChangedResources is the only reader of that set.
            if (changedResources.Count > 0 || postponedResources.Any())
            {
                monitorViewsInMaintenanceMode = this._userNotificationManager.GetByMonitorViewIds(null, null, true, null)
                    .SelectMany(un => un.MonitorViews)
                    .Where(mv => mv.MonitorViewId.HasValue)
                    .Select(mv => mv.MonitorViewId.Value)
                    .Distinct()
                    .ToDictionary(mvId => mvId, _ => true);

                // Postponed resources are re-checked first. That re-check empties and refills
                // postponedResources, so the changed-resource check below skips exactly the
                // resources that are still parked.
                CheckPostponedResources(monitorStatus);
                CheckChangedResources(changedResources, monitorViewStatusesOld, monitorStatus);
            }

            // Views are compared with their latest history even when no resource changed. A view
            // with no history entry counts as changed.
            Dictionary<int, MonitorStatusCode> changedMonitorViews = this.GetChangedMonitorViews(monitorStatus, monitorViewStatusesOld);
            if (changedMonitorViews.Any())
            {
                // Runs after the resource checks, so views already placed in a group by a resource
                // are not grouped again without a resource.
                CheckChangedMonitorViews(changedMonitorViews);
                // History is written only for views whose status changed. On the next pass they
                // compare as unchanged unless the status moves again.
                this.AddMonitorViewsHistory(changedMonitorViews);
            }

            if (this.alarmGroups.Count > 0)
            {
                // Name, website and description are loaded once for every grouped view, just
                // before sending.
                AddMonitorViewInformation();

                ExecuteAlarm(alarmGroups, logAuditHelper);
            }

            // Postponed resources are not cleared here, which is what carries them into the next
            // pass.
            this.alarmGroups.Clear();
            this.trackedMonitorViews.Clear();
            this.lastCheck = currentCheck;

            sw.Stop();
            _log.Debug($"Time elapsed in Notify: {sw.Elapsed.TotalMilliseconds} ms");
            sw.Reset();

        }

        /// <summary>
        /// Collects the ids of every view in every group, which may include repeats, and looks them
        /// all up in a single call. It then copies the display fields onto each group's view
        /// objects. A view instance shared by two groups simply receives the same values twice.
        /// </summary>
        private void AddMonitorViewInformation()
        {
            List<int> monitorViewIds = alarmGroups.SelectMany(ag => ag.MonitorViews).Select(mv => mv.MonitorViewId.Value).ToList();
            var monitorViews = _monitorViewManager.GetAllLightByIds(monitorViewIds);

            foreach (var alarmGroup in alarmGroups)
            {
                foreach (var monitorView in alarmGroup.MonitorViews)
                {
                    var monitorViewInfo = monitorViews.FirstOrDefault(i => i.MonitorViewId == monitorView.MonitorViewId);
                    monitorView.Name = monitorViewInfo.Name;
                    monitorView.WebSite = monitorViewInfo.WebSite;
                    monitorView.Description = monitorViewInfo.Description;
                }
            }
        }

        /// <summary>
        /// A changed view gets its alarms grouped without a resource, but only when no existing
        /// group already holds that view id. Its status is set from the new value, and its alarms
        /// are loaded once per pass.
        /// </summary>
        private void CheckChangedMonitorViews(Dictionary<int, MonitorStatusCode> changedMonitorViews)
        {
            foreach (var mvs in changedMonitorViews)
            {
                if (!this.alarmGroups.Any(a => a.MonitorViews.Any(i => i.MonitorViewId.Value == mvs.Key)))
                {
                    MonitorView monitorView = GetOrMakeMonitorView(mvs.Key);
                    monitorView.StatusCode = mvs.Value;
                    if (monitorView.Alarms == null)
                    {
                        monitorView.Alarms = this._alarmManager.GetAllByMonitorView(monitorView.MonitorViewId.Value).ToList();
                    }

                    AddAlarmGroups(null, monitorView, monitorView.Alarms);
                }
            }
        }

        /// <summary>
        /// Example: now {1:A, 2:B} and old {1:A, 2:C} gives {2:B}. With old {1:A}, view 2 is also
        /// returned because it has no history. Views that are only in old are ignored.
        /// </summary>
        private Dictionary<int, MonitorStatusCode> GetChangedMonitorViews(Dictionary<int, MonitorStatusCode> monitorViewStatusNow, Dictionary<int, MonitorStatusCode> monitorViewStatusOld)
        {
            return monitorViewStatusNow
                .Where(mvs => !monitorViewStatusOld.ContainsKey(mvs.Key) || monitorViewStatusOld[mvs.Key] != mvs.Value)
                .ToDictionary(mvs => mvs.Key, mvs => mvs.Value);
        }

        private void AddMonitorViewsHistory(Dictionary<int, MonitorStatusCode> changedMonitorViews)
        {
            this._monitorViewManager.AddStatusHistory(changedMonitorViews.Select(i => new KeyValuePair<int, MonitorStatusCode>(i.Key, i.Value)).ToList());
        }

        /// <summary>
        /// Creates the view on first request within a pass, holding only its id. Later calls return
        /// that same instance until Run clears the dictionary.
        /// </summary>
        private MonitorView GetOrMakeMonitorView(int mvId)
        {
            if (!trackedMonitorViews.ContainsKey(mvId))
            {
                trackedMonitorViews[mvId] = new MonitorView
                {
                    MonitorViewId = mvId
                };
            }

            return trackedMonitorViews[mvId];
        }

        /// <summary>
        /// Works from a copy of the parked entries and clears the field first, so
        /// CheckChangedResources can park a resource again while the snapshot is still read. A
        /// parked id that GetByIds does not return is not re-queued. Each returned resource gets
        /// back the PreviousStatusCode saved when it was parked, and is checked against the old
        /// view statuses captured then.
        /// </summary>
        public void CheckPostponedResources(Dictionary<int, MonitorStatusCode> monitorViewStatusNow)
        {
            List<int> resourceIds = this.postponedResources.Select(rimv => rimv.Value.ResourceId).ToList();
            if (resourceIds.Count() > 0)
            {
                List<Resource> resources = this._resourceManager.GetByIds(resourceIds);
                var postponedResources = new Dictionary<int, ResourceInMonitorViews>(this.postponedResources);
                this.postponedResources.Clear();

                foreach (Resource r in resources)
                {
                    r.PreviousStatusCode = postponedResources[r.ResourceId.Value].PreviousStatusCode;
                    var monitorViewStatusOld = postponedResources[r.ResourceId.Value].MonitorViewStatusOld;
                    this.CheckChangedResources(new List<Resource>() { r }, monitorViewStatusOld, monitorViewStatusNow);
                }
            }
        }

        /// <summary>
        /// For each resource, works out its monitor views. It then either parks the resource, or
        /// groups the alarms of every view whose status changed or that has ResourceState-triggered
        /// alarms.
        /// </summary>
        public void CheckChangedResources(List<Resource> changedResources, Dictionary<int, MonitorStatusCode> monitorViewStatusOld, Dictionary<int, MonitorStatusCode> monitorViewStatusNow)
        {
            if (changedResources.Count == 0)
            {
                return;
            }

            // One lookup for all resources. A resource missing from the result has no views, so
            // nothing is grouped for it.
            Dictionary<int, List<int>> monitorViewsIdsByResourceId = this._monitorViewManager.GetMonitorViewIdsByResources(changedResources.Select(r => r.ResourceId.Value).ToList());

            foreach (var r in changedResources)
            {
                // A resource whose previous status code equals its expected status code is
                // skipped, as is one already parked in this pass.
                if (r.ExpectedStatusCode == r.PreviousStatusCode)
                {
                    continue;
                }
                else if (this.postponedResources.ContainsKey(r.ResourceId.Value))
                {
                    continue;
                }

                List<MonitorView> monitorViews = null;
                if (monitorViewsIdsByResourceId.ContainsKey(r.ResourceId.Value))
                {
                    monitorViews = monitorViewsIdsByResourceId[r.ResourceId.Value].Select(mvId => this.GetOrMakeMonitorView(mvId)).ToList();
                }
                else
                {
                    monitorViews = new List<MonitorView>();
                }

                // Both postpone branches store the same snapshot. An auto-healing wins even when
                // the resource is also in a listed view.
                if (this.IsBeingAutoHealed(r))
                {
                    postponedResources[r.ResourceId.Value] = new ResourceInMonitorViews(r, monitorViews, monitorViewStatusOld);
                }
                else if (monitorViews.Any(mv => monitorViewsInMaintenanceMode.ContainsKey(mv.MonitorViewId.Value)))
                {
                    postponedResources[r.ResourceId.Value] = new ResourceInMonitorViews(r, monitorViews, monitorViewStatusOld);
                }
                else
                {
                    foreach (MonitorView mv in monitorViews)
                    {
                        // A view missing from the current statuses counts as
                        // ConfigurationNotValid. Its old status defaults to the current one, so a
                        // view with no history never counts as changed here. Example: a view
                        // absent from old whose current status is A compares A with A, so only its
                        // ResourceState alarms can fire.
                        MonitorStatusCode monitorViewStatus = GetMonitorStatusCodeOrDefault(monitorViewStatusNow, mv.MonitorViewId.Value);
                        MonitorStatusCode oldMonitorViewStatus = GetMonitorStatusCodeOrDefault(monitorViewStatusOld, mv.MonitorViewId.Value, monitorViewStatus);

                        mv.StatusCode = monitorViewStatus;

                        if (mv.Alarms == null)
                        {
                            mv.Alarms = this._alarmManager.GetAllByMonitorView(mv.MonitorViewId.Value).ToList();
                        }
                        // ResourceState alarms fire on every qualifying resource change, even when
                        // the view status did not move.
                        bool doScheduledAlarm = mv.Alarms.Any(a => a.AlarmTriggerType == AlarmTriggerTypes.ResourceState);

                        if (monitorViewStatus != oldMonitorViewStatus || doScheduledAlarm)
                        {
                            // Alarm should only be executed on a schedule, send only those who is part of schedule
                            List<Alarm> alarmsToExecute = mv.Alarms;
                            // When the status changed, all of the view's alarms are sent. When
                            // only ResourceState alarms qualify, the list is narrowed to those.
                            if (monitorViewStatus == oldMonitorViewStatus && doScheduledAlarm)
                            {
                                alarmsToExecute = mv.Alarms.Where(a => a.AlarmTriggerType == AlarmTriggerTypes.ResourceState).ToList();
                            }
                            AddAlarmGroups(r, mv, alarmsToExecute);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only if at least one auto-healing is active, not deleted, set to postpone alerts,
        /// matches the resource's current status code, and is IDLE or PENDING. A null AutoHealings
        /// list gives false.
        /// </summary>
        private bool IsBeingAutoHealed(Resource resource)
        {
            if (resource.AutoHealings != null && resource.AutoHealings.Any(ah => ah.IsActive && !ah.IsDeleted && ah.PostponeAlerts && ah.StatusCode == resource.StatusCode && (ah.State == AutoHealingState.IDLE || ah.State == AutoHealingState.PENDING)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts each alarm into its group, creating the group on first sight. It then adds the view
        /// and the resource to that group once each, keyed by id.
        /// </summary>
        private void AddAlarmGroups(Resource resource, MonitorView mv, List<Alarm> alarmsToExecute)
        {
            foreach (var a in alarmsToExecute)
            {
                // Groups are keyed by alarm id, specific stylesheet id and specific options. The
                // same alarm with a different stylesheet or different options therefore becomes a
                // separate group and is sent separately.
                var ag = alarmGroups.FirstOrDefault(existing => existing.Alarm.AlarmId == a.AlarmId && existing.Alarm.SpecificStylesheetId == a.SpecificStylesheetId && existing.Alarm.SpecificOptions == a.SpecificOptions);
                if (ag == null)
                {
                    ag = new AlarmGroup
                    {
                        Alarm = a
                    };
                    AlarmManager alarmManager = this._alarmManager;
                    int? alarmId = a.AlarmId;
                    // Settings, and the stylesheet when it is not overridden by a specific id,
                    // come from a fresh GetById. A specific stylesheet is resolved later, in
                    // ExecuteAlarm.
                    Alarm alarmById = alarmManager.GetById(alarmId.Value);

                    ag.Alarm.Settings = alarmById.Settings;

                    if (a.UsingStylesheet && !a.SpecificStylesheetId.HasValue)
                    {
                        ag.Alarm.Stylesheet = alarmById.Stylesheet;
                    }

                    alarmGroups.Add(ag);
                }

                // The view's resources, active integrations with their custom fields and metadata,
                // and roles are loaded each time the view joins another group, not once per pass.
                if (!ag.MonitorViews.Any(amv => amv.MonitorViewId == mv.MonitorViewId))
                {
                    mv.Resources = this._resourceManager.GetAllByMessageViewId(mv.MonitorViewId.Value, -1, -1, "");
                    mv.Integrations = this._integrationManager.GetAllActiveByMessageViewId(mv.MonitorViewId.Value).ToList();
                    mv.Roles = this._roleManager.GetAllActiveByMessageViewId(mv.MonitorViewId.Value).ToList();

                    if (mv.Integrations != null)
                    {
                        foreach (Integration i in mv.Integrations)
                        {
                            i.CustomFields = this._customFieldManager.GetCustomFieldsByIntegrationId(i.IntegrationId.Value);
                            i.CustomMetaDatas = this._customMetaDataManager.GetCustomMetaDatasByIntegrationId(i.IntegrationId.Value);
                        }
                    }

                    ag.MonitorViews.Add(mv);
                }

                // Resource is null for view-status-only groups. In that case the group keeps its
                // view but gets no resource entry.
                if (resource != null)
                {
                    if (!ag.Resources.Any(ar => ar.ResourceId == resource.ResourceId))
                    {
                        // Custom metadata is loaded once per resource instance. A resource in
                        // several groups reuses what was already loaded.
                        if (resource.CustomMetaDatas == null)
                        {
                            resource.CustomMetaDatas = this._customMetaDataManager.GetCustomMetaDatasByResourceId(resource.ResourceId.Value);
                        }
                        ag.Resources.Add(resource);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored code for the id, or def when the id is missing. def is
        /// ConfigurationNotValid unless a caller passes another value.
        /// </summary>
        private MonitorStatusCode GetMonitorStatusCodeOrDefault(Dictionary<int, MonitorStatusCode> mvs, int monitorViewId, MonitorStatusCode def = MonitorStatusCode.ConfigurationNotValid)
        {
            if (mvs.ContainsKey(monitorViewId))
            {
                return mvs[monitorViewId];
            }

            return def;
        }

        /// <summary>
        /// Values shared by all groups are computed once: the executing assembly's file version,
        /// the customer and environment names, and the product status. Each group is then sent to
        /// its plugin. The catch block is inside the loop, so one failing group is audited and
        /// logged while the remaining groups are still sent.
        /// </summary>
        private void ExecuteAlarm(List<AlarmGroup> alarmGroups, LogAuditHelper logAuditHelper)
        {
            if (alarmGroups.Count > 0)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                _log.Debug("Executing Alarm");

                var gallerelVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                var customerName = this._cache.GetOrAdd(
                            SystemParameterKeys.CustomerName,
                            () => this.systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value,
                            DateTimeOffset.Now.AddMinutes(15));
                var environmentName = this._cache.GetOrAdd(
                            SystemParameterKeys.EnvironmentName,
                            () => this.systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value,
                            DateTimeOffset.Now.AddMinutes(15));

                ProductStatus productStatus = this.GetProductStatus();

                _log.Debug($"AlarmGroups bigger than 0. AlarmGroups.Count: {alarmGroups.Count}");

                List<Stylesheet> stylesheets = new List<Stylesheet>();
                foreach (AlarmGroup ag in alarmGroups)
                {
                    // The plugin is matched by AlarmPluginId against the alarm's AlarmId. With no
                    // match, the group is only audited and logged as a failure.
                    IAlarmPluginBase plugin = this._settings.AlarmPlugins.Where(ap => ap.AlarmPluginId == ag.Alarm.AlarmId).FirstOrDefault();

                    if (plugin != null)
                    {
                        try
                        {
                            _log.Debug($"Executing Alarm [Id={plugin.AlarmPluginId}].");
                            _log.Debug($"Number of monitor views '{ag.MonitorViews.Count}', number of resources '{ag.Resources.Count}', Environment '{environmentName}', Customer '{customerName}', Version '{gallerelVersion}'.");

                            // Include product status
                            AlarmObject alarmObject = AlarmConvertModelContractHelper.CreateAlarmObject(ag.MonitorViews, ag.Resources, environmentName, customerName, gallerelVersion, this._settings);

                            if (alarmObject != null)
                            {
                                alarmObject.ProductStatus = productStatus;
                                _log.Debug($"Product status: IsTrial: {alarmObject.ProductStatus.IsTrial}");

                                Stylesheet currentStylesheet = null;
                                // A specific stylesheet is fetched once and reused by later groups
                                // in this call. Without a specific id, the stylesheet copied in
                                // AddAlarmGroups is used. When stylesheets are off, null is passed
                                // to CreateLightStylesheet.
                                if (ag.Alarm.UsingStylesheet)
                                {
                                    if (ag.Alarm.SpecificStylesheetId.HasValue)
                                    {
                                        currentStylesheet = stylesheets.FirstOrDefault(s => s.StylesheetId.Value == ag.Alarm.SpecificStylesheetId.Value);
                                        if (currentStylesheet == null)
                                        {
                                            currentStylesheet = this._stylesheetManager.GetById(ag.Alarm.SpecificStylesheetId.Value);
                                            stylesheets.Add(currentStylesheet);
                                        }
                                    }
                                    else
                                    {
                                        currentStylesheet = ag.Alarm.Stylesheet;
                                    }
                                }

                                // Distribute alarm
                                AlarmDistribution distribution = DistributeAlarmHelper.SendAlarm(plugin, ag.Alarm, alarmObject, DistributeAlarmHelper.CreateLightStylesheet(currentStylesheet));

                                // Save history
                                foreach (MonitorView mv in ag.MonitorViews)
                                {
                                    // History and the sent mark are written for every view before
                                    // a distribution exception is rethrown, so a failed send is
                                    // still recorded and then also audited as a failure. A null
                                    // StatusCode is recorded as ConfigurationNotValid.
                                    DistributeAlarmHelper.SaveHistory(this._distributedNotificationManager, distribution, mv, ag.Alarm, (Guid)logAuditHelper.CorrelationId);

                                    MonitorStatusCode mvStatusCode = mv.StatusCode.HasValue ? mv.StatusCode.Value : MonitorStatusCode.ConfigurationNotValid;
                                    this._alarmManager.SetSentForAlarmInMonitorView(plugin.AlarmPluginId, mv.MonitorViewId.Value, mvStatusCode, DateTime.UtcNow);
                                }

                                _log.Debug($"Alarm executed.");

                                if (distribution != null && distribution.Exception != null)
                                {
                                    throw distribution.Exception;
                                }
                            }
                            else
                            {
                                // A null alarm object falls into the same catch, so the group is
                                // audited as failed and the loop moves on.
                                throw new InvalidDataException("AlarmObject is null...");
                            }
                        }
                        catch (Exception ex)
                        {
                            string message = $"Alarm plugin failed to handle distributed alarm. Alarm '{plugin.Name}' with id {plugin.AlarmPluginId} Exception '{ex}'";
                            this._auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.High));
                            _log.Fatal(message);
                        }
                    }
                    else
                    {
                        string message = $"Alarm plugin failed to handle distributed alarm. Alarm '{ag.Alarm.Name}' with id {ag.Alarm.AlarmId}  was not found";

                        this._auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.High));
                        _log.Fatal(message);
                    }
                }

                sw.Stop();

                // Unlike the constructor and Run, this timing is logged only when debug output is
                // enabled in the settings.
                if (_settings.EnableDebugOutput)
                {
                    _log.Debug($"Time elapsed in ExecuteAlarm: {sw.Elapsed.TotalMilliseconds} ms");
                }
                sw.Reset();
            }
        }

        /// <summary>
        /// Reads the customer name and product key through the 15-minute cache, so a changed key
        /// can take up to that long to take effect. Verification is tried with the first argument
        /// 3, and with 1 only when that result is not valid.
        /// </summary>
        private ProductStatus GetProductStatus()
        {
            ProductStatus productStatus = new ProductStatus();

            var customerName = this._cache.GetOrAdd(
                      SystemParameterKeys.CustomerName,
                      () => this.systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value,
                      DateTimeOffset.Now.AddMinutes(15));
            string productKey = this._cache.GetOrAdd(
                            SystemParameterKeys.ProductKey,
                            () => this.systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value,
                            DateTimeOffset.Now.AddMinutes(15));

            SerialKey serialKey = SerialKeyVerification.VerifyKey(3, customerName, productKey);

            if (!serialKey.IsValid)
            {
                serialKey = SerialKeyVerification.VerifyKey(1, customerName, productKey);
            }

            // Only a trial key gets an expiration date. Any other key type leaves IsTrial false
            // and the date unset.
            productStatus.IsTrial = serialKey.Type == SerialKeyType.Trial;
            if (serialKey.Type == SerialKeyType.Trial)
            {
                productStatus.ExpirationDate = serialKey.ExpirationDate;
            }

            return productStatus;
        }

        /// <summary>
        /// The product is computed in int and then widened to double. Example: 5 seconds gives
        /// 5000.0.
        /// </summary>
        private double SecondsToMilliseconds(int seconds)
        {
            return (seconds * 1000);
        }

        /// <summary>
        /// Snapshot of a parked resource: its id, its previous status code, its views, and the old
        /// statuses of only those views.
        /// </summary>
        private class ResourceInMonitorViews
        {
            public Dictionary<int, MonitorStatusCode> MonitorViewStatusOld { get; set; }
            public List<MonitorView> MonitorViews { get; set; }
            public int ResourceId { get; set; }
            public MonitorStatusCode PreviousStatusCode { get; set; }

            public ResourceInMonitorViews(Resource r, List<MonitorView> mvs, Dictionary<int, MonitorStatusCode> mvsOld)
            {
                this.ResourceId = r.ResourceId.Value;
                this.PreviousStatusCode = r.PreviousStatusCode;
                this.MonitorViews = mvs;
                // Old statuses are narrowed to this resource's views. Example: old {1:A, 2:B, 3:C}
                // with views 1 and 3 keeps {1:A, 3:C}. A view without an old status stays missing,
                // so on re-check it defaults to its current status.
                this.MonitorViewStatusOld = mvsOld.Where(kvp => mvs.Any(mv => mv.MonitorViewId == kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }
    }
}
