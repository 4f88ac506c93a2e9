/*
 * Abstract bases that alarm plug-ins derive from. AlarmPluginBase holds the metadata, settings and
 * stylesheet members shared by every kind. The four subclasses differ on two axes: whether
 * ExecuteAlarm returns an AlarmDistribution, and whether a specific-options string is passed along
 * with the settings. Each kind has a matching ExecuteTestAlarm with the same signature. A plug-in
 * derives from exactly one of the four subclasses and implements the matching interface.
 */
using System;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// Base classes of the alarm plug-ins, one per plug-in kind. The Monitoring Service tells the
    /// kinds apart by a plug-in's direct base type and keeps the database id in AlarmPluginId.
    /// </summary>
    public abstract class AlarmPluginBase : Core.AlarmPlugin.AlarmBaseClass, IAlarmPluginBase
    {
        /// <summary>
        /// Settable, unlike the abstract members, so the host can assign the stored id after
        /// loading the plug-in.
        /// </summary>
        public int AlarmPluginId { get; set; }
        public abstract Guid PluginGUID { get; }
        public abstract string Version { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Settings { get; }
        public abstract string SettingsSchema { get; }
        public abstract bool UsingStylesheet { get; }
        public abstract LightStylesheet Stylesheet { get; }
        /// <summary>
        /// Takes a settings string and returns a string; the conversion rules are left to each
        /// plug-in.
        /// </summary>
        public abstract string UpdateSettings(string settings);
    }

    /// <summary>
    /// Kind that runs an alarm with settings only and returns nothing.
    /// </summary>
    public abstract class AlarmPlugin : AlarmPluginBase, IAlarmPlugin
    {
        public abstract void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);
        public abstract void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);
    }

    /// <summary>
    /// Same inputs as AlarmPlugin, but ExecuteAlarm returns an AlarmDistribution describing what
    /// was sent.
    /// </summary>
    public abstract class AlarmPluginDistribution : AlarmPluginBase, IAlarmPluginDistribution
    {
        public abstract AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);
        public abstract AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);
    }

    /// <summary>
    /// Adds a second, plug-in-specific options string with its own schema and update method; it is
    /// passed to ExecuteAlarm after settings.
    /// </summary>
    public abstract class AlarmPluginSpecificOptions : AlarmPluginBase, IAlarmPluginSpecificOptions
    {
        public abstract bool UsingSpecificOptions { get; }
        public abstract string SpecificOptions { get; }
        public abstract string SpecificOptionsSchema { get; }
        public abstract string UpdateSpecificOptions(string specificOptions);
        public abstract void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions);
        public abstract void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions);
    }

    /// <summary>
    /// Combines specific options with a returned AlarmDistribution.
    /// </summary>
    public abstract class AlarmPluginSpecificOptionsDistribution : AlarmPluginBase, IAlarmPluginSpecificOptionsDistribution
    {
        public abstract bool UsingSpecificOptions { get; }
        public abstract string SpecificOptions { get; }
        public abstract string SpecificOptionsSchema { get; }
        public abstract string UpdateSpecificOptions(string specificOptions);
        public abstract AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions);
        public abstract AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions);
    }
}
