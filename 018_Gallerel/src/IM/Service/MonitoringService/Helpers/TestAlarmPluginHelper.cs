/*
 * Sends a test alarm through one alarm plugin and returns the outcome. TestAlarmPlugin checks that
 * the settings hold loaded plugins, picks the plugin whose id matches the incoming alarm, loads
 * the stored alarm and the customer, environment and version system parameters, and builds an
 * alarm object for the requested status. It then chooses a stylesheet and settings, from the
 * stored alarm or from the caller, and passes everything to DistributeAlarmHelper.TestAlarm. Every
 * manager it creates uses the settings' connection string and the user given to the constructor.
 */
using System;
using System.Linq;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Loggers;
using IM.Service.MonitoringService.Models;

namespace IM.Service.MonitoringService.Helpers
{
    /// <summary>
    /// This will take care of the tests of the AlarmPlugins
    /// </summary>
    public class TestAlarmPluginHelper : Log4NetLogger
    {
        readonly string _currentUser;
        readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestAlarmPluginHelper"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public TestAlarmPluginHelper(ref IServiceSettings settings, string currentUser) : base(ref settings, "TestAlarmPluginHelper")
        {
            _currentUser = currentUser;
            // The cast throws InvalidCastException when the settings object is not an
            // ExtendedServiceSettings, so construction fails before any test can run.
            _settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// Tests the specified alarm plugin.
        /// </summary>
        /// <param name="alarmIn">The alarm.</param>
        /// <param name="status">The status.</param>
        /// <returns>Alarm Distribution.</returns>
        /// <exception cref="System.Exception">Alarm Plugin not loaded</exception>
        public AlarmDistribution TestAlarmPlugin(Alarm alarmIn, MonitorStatusCode status)
        {
            LogDebug("Entered TestAlarmPlugin");
            // A null or empty plugin list ends the test with an exception before any database
            // manager is created.
            if (_settings.AlarmPlugins == null || _settings.AlarmPlugins.Count == 0)
            {
                LogError("No Alarm Plugins are loaded, can not execute Alarm Plugin test!");
                throw new Exception("No Alarm Plugins are loaded, can not execute the Alarm Plugin test!");
            }

            var alarmManager = new AlarmManager(_settings.ConnectionString, _currentUser);
            var sysParamManager = new SystemParameterManager(_settings.ConnectionString, _currentUser);

            // The plugin is matched by comparing its AlarmPluginId with the caller's AlarmId; if
            // no plugin matches, the check below throws.
            var alarm_plugin = _settings.AlarmPlugins.Where(ap =>
                ap.AlarmPluginId == alarmIn.AlarmId.Value).FirstOrDefault();

            if (alarm_plugin == null)
            {
                LogError($"The specified AlarmId '{alarmIn.AlarmId.Value}' did not match with any of the existing Alarm Plugins");
                throw new Exception($"The provided AlarmId '{alarmIn.AlarmId.Value}' did not match with any of the existing Alarm Plugins");
            }

            // The stored alarm is loaded by the matched plugin id, which equals the caller's
            // AlarmId, so its name, description, stylesheet and settings come from the database
            // rather than from the caller's object.
            var alarm = alarmManager.GetById(alarm_plugin.AlarmPluginId);

            LogInformation($"Alarm Plugin test AlarmId={alarm.AlarmId.Value}, Name={alarm.Name}, Description={alarm.Description}.");


            AlarmObject alarmObj;

            var customer = sysParamManager.GetByKey(SystemParameterKeys.CustomerName);
            var environment = sysParamManager.GetByKey(SystemParameterKeys.EnvironmentName);
            var version = sysParamManager.GetByKey(SystemParameterKeys.Version);

            LogInformation($"Plugin test CustomerName={customer}, EnvironmentName={environment}, Version={version}" );


            // Error, SourceError, Unavailable and Warning each get their own builder; any other
            // status falls through to GetOkAlarm.
            if (status == MonitorStatusCode.Error)
            {
                alarmObj =
                    AlarmObjectHelper.GetErrorAlarm(environment.Value, customer.Value, version.Value, _settings);
            }
            else if (status == MonitorStatusCode.SourceError)
            {
                alarmObj =
                    AlarmObjectHelper.GetSourceErrorAlarm(environment.Value, customer.Value, version.Value, _settings);
            }
            else if (status == MonitorStatusCode.Unavailable)
            {
                alarmObj = AlarmObjectHelper.GetUnavailableAlarm(environment.Value, customer.Value, version.Value, _settings);
            }
            else if (status == MonitorStatusCode.Warning)
            {
                alarmObj = AlarmObjectHelper.GetWarningAlarm(environment.Value, customer.Value, version.Value, _settings);
            }
            else
            {
                alarmObj = AlarmObjectHelper.GetOkAlarm(environment.Value, customer.Value, version.Value, _settings);
            }

            LogDebug("Plugin test An alarm object has been initialized.");

            // The trial flag is fixed at false, so the test alarm reports a non-trial product.
            var bIsTrial = false;

            var ps = new ProductStatus() { IsTrial = bIsTrial };
            alarmObj.ProductStatus = ps;

            AlarmDistribution result;

            if (alarm_plugin != null)
            {
                // Because && binds tighter than ||, this reads as two separate cases. If the
                // caller omits a stylesheet that the stored alarm has, or omits settings that the
                // stored alarm has, the stored alarm is used unchanged. For example, a null
                // incoming stylesheet with a stored one takes this branch, and any settings the
                // caller supplied are ignored.
                if ((alarmIn.Stylesheet == null && alarm.Stylesheet != null) || alarmIn.Settings == null && alarm.Settings != null)
                {
                    result = DistributeAlarmHelper.TestAlarm(alarm_plugin, alarm, alarmObj, DistributeAlarmHelper.CreateLightStylesheet(alarm.Stylesheet));
                }
                else
                {
                    // Otherwise the caller's choices replace the stored values: a supplied
                    // stylesheet is reloaded from the database by its id, and a null one clears
                    // it.
                    if (alarmIn.Stylesheet != null)
                    {
                        var alarmStylesheetManager = new StylesheetManager(_settings.ConnectionString, _currentUser);
                        alarm.Stylesheet = alarmStylesheetManager.GetById(alarmIn.Stylesheet.StylesheetId.Value);
                    }
                    else
                    {
                        alarm.Stylesheet = null;
                    }
                    // Supplied settings are copied onto the stored alarm as they are; null clears
                    // them.
                    if (alarmIn.Settings != null)
                    {
                        alarm.Settings = alarmIn.Settings;
                    }
                    else
                    {
                        alarm.Settings = null;
                    }
                    // CreateLightStylesheet receives alarm.Stylesheet, which may be null if the
                    // caller cleared it above.
                    result = DistributeAlarmHelper.TestAlarm(alarm_plugin, alarm, alarmObj, DistributeAlarmHelper.CreateLightStylesheet(alarm.Stylesheet));
                }
                
            }
            else
            {
                result = new AlarmDistribution()
                {
                    Exception = new Exception("Could not find the alarm plugin")
                };
            }

            return result;
        }
    }
}
