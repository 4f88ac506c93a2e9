/*
 * Runs a test send through one loaded alarm plugin. It picks the plugin whose id matches the
 * incoming AlarmId and loads that alarm's stored configuration. It then builds a sample alarm
 * object for the requested status from the customer, environment and version system parameters.
 * Finally it passes everything to DistributeAlarmHelper.TestAlarm and returns the resulting
 * AlarmDistribution. Every manager it creates shares the connection string and user given to the
 * constructor, and a missing plugin causes an exception instead of a result.
 */
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Loggers;
using Gallerel.Service.MonitoringService.Models;
using System;
using System.Linq;

namespace Gallerel.Service.MonitoringService.Helpers
{
    public class TestAlarmPluginHelper : Log4NetLogger
    {
        private readonly string _currentUser;
        private readonly ExtendedServiceSettings _settings;

        public TestAlarmPluginHelper(ref IServiceSettings settings, string currentUser) : base(ref settings, "TestAlarmPluginHelper")
        {
            _currentUser = currentUser;

            // The settings must be ExtendedServiceSettings, because the cast throws for any other
            // implementation; the plugin list and connection string come from it.
            _settings = (ExtendedServiceSettings)settings;
        }

        public AlarmDistribution TestAlarmPlugin(Alarm alarmIn, MonitorStatusCode status)
        {
            LogDebug("Entered TestAlarmPlugin");

            // A null and an empty plugin list are treated the same way: the error is logged and
            // the call fails.
            if (_settings.AlarmPlugins == null || _settings.AlarmPlugins.Count == 0)
            {
                LogError("No Alarm Plugins are loaded, can not execute Alarm Plugin test!");

                throw new Exception("No Alarm Plugins are loaded, can not execute the Alarm Plugin test!");
            }

            var alarmManager = new AlarmManager(_settings.ConnectionString, _currentUser);

            var systemManager = new SystemParameterManager(_settings.ConnectionString, _currentUser);

            // AlarmId must have a value, since reading Value on an empty nullable throws before
            // any lookup. The plugin is matched by its AlarmPluginId equal to that id.
            var alarmPluginToTest = _settings.AlarmPlugins.Where(ap => ap.AlarmPluginId == alarmIn.AlarmId.Value).FirstOrDefault();

            if (alarmPluginToTest == null)
            {
                LogError(string.Format("The specified AlarmId '{0}' does not match with any of the existing Alarm Plugins", alarmIn.AlarmId.Value));

                throw new Exception(string.Format("The provided AlarmId '{0}' does not match with any of the existing Alarm Plugins", alarmIn.AlarmId.Value));
            }

            // Get config...
            Alarm value = alarmManager.GetById(alarmPluginToTest.AlarmPluginId);

            LogInformation(string.Format("Alarm Plugin test AlarmId={0}, Name={1}, Description={2}.", value.AlarmId.Value, value.Name, value.Description));

            // Always use the real AlarmPlugin to get the configuration.
            AlarmObject alarm = null;

            // These three parameters are logged together and their Value is fed into whichever
            // alarm builder is chosen below.
            var customerName = systemManager.GetByKey(SystemParameterKeys.CustomerName);

            var environmentName = systemManager.GetByKey(SystemParameterKeys.EnvironmentName);

            var version = systemManager.GetByKey(SystemParameterKeys.Version);

            LogInformation(String.Format("Plugin test CustomerName={0}, EnvironmentName={1}, Version={2}", customerName, environmentName, version));

            // The status picks the sample alarm builder: ERROR, CONNECTION_ERROR, UNAVAILABLE and
            // WARNING each have their own builder, and any other status falls through to the OK
            // alarm.
            if (status == MonitorStatusCode.ERROR)
            {
                alarm = AlarmObjectHelper.GetErrorAlarm(environmentName.Value, customerName.Value, version.Value, _settings);
            }
            else if (status == MonitorStatusCode.CONNECTION_ERROR)
            {
                alarm = AlarmObjectHelper.GetSourceErrorAlarm(environmentName.Value, customerName.Value, version.Value, _settings);
            }
            else if (status == MonitorStatusCode.UNAVAILABLE)
            {
                alarm = AlarmObjectHelper.GetUnavailableAlarm(environmentName.Value, customerName.Value, version.Value, _settings);
            }
            else if (status == MonitorStatusCode.WARNING)
            {
                alarm = AlarmObjectHelper.GetWarningAlarm(environmentName.Value, customerName.Value, version.Value, _settings);
            }
            else
            {
                alarm = AlarmObjectHelper.GetOkAlarm(environmentName.Value, customerName.Value, version.Value, _settings);
            }

            LogDebug("Plugin test An alarm object has been initialized.");

            // Every test alarm is marked as non-trial, whatever the status.
            var productstatus = new ProductStatus()
            {
                IsTrial = false
            };

            alarm.ProductStatus = productstatus;

            AlarmDistribution result = null;

            if (alarmPluginToTest != null)
            {
                // Always use stylesheet and settings coming from in parameters.
                if ((alarmIn.Stylesheet == null && value.Stylesheet != null) || (alarmIn.Settings == null && value.Settings != null))
                {
                    // This branch runs when the caller sent no stylesheet while one is stored, or
                    // no settings while some are stored. In that case the stored stylesheet and
                    // settings are used unchanged, even if the caller supplied the other one.
                    result = DistributeAlarmHelper.TestAlarm(alarmPluginToTest, value, alarm, DistributeAlarmHelper.CreateLightStylesheet(value.Stylesheet));
                }
                else
                {
                    // Otherwise the caller's values replace the stored ones, and a null from the
                    // caller clears the stored value.
                    if (alarmIn.Stylesheet != null)
                    {
                        var stylesheetManager = new StylesheetManager(_settings.ConnectionString, _currentUser);

                        // Only the incoming stylesheet's id is used; the full stylesheet is
                        // reloaded from the database.
                        value.Stylesheet = stylesheetManager.GetById(alarmIn.Stylesheet.StylesheetId.Value);
                    }
                    else
                    {
                        value.Stylesheet = null;
                    }

                    if (alarmIn.Settings != null)
                    {
                        // Settings are taken from the caller as given, with no database lookup.
                        value.Settings = alarmIn.Settings;
                    }
                    else
                    {
                        value.Settings = null;
                    }

                    // Example: the caller sends a stylesheet with id 5 and no settings, and the
                    // stored alarm has no settings. The stylesheet with id 5 is loaded, settings
                    // stay null, and the test runs with them.
                    result = DistributeAlarmHelper.TestAlarm(alarmPluginToTest, value, alarm, DistributeAlarmHelper.CreateLightStylesheet(value.Stylesheet));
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
