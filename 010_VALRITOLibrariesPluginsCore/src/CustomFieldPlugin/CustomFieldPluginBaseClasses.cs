/*
 * Abstract bases that custom-field plug-ins derive from. CustomFieldPluginBase holds metadata,
 * settings and DefaultCustomValues. Each subclass adds one ExtractCustomValues overload for its
 * source: an event message, a monitor view or a repository item. CustomFieldPluginFull implements
 * all three. Every overload receives a CustomValue, the source and the settings string, and
 * returns a list of CustomValue.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin
{
    /// <summary>
    /// Base classes of the custom-field plug-ins. A plug-in's direct base type says where its
    /// values are extracted: log view (events), monitor view, repository item, or all three (Full).
    /// CustomFieldTypeId holds the database id.
    /// </summary>
    public abstract class CustomFieldPluginBase : ICustomFieldPluginBase
    {
        /// <summary>
        /// Settable, unlike the abstract members, so the host can assign the stored id.
        /// </summary>
        public int CustomFieldTypeId { get; set; }
        public abstract Guid PluginGUID { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string WebSite { get; }
        public abstract string Settings { get; }
        public abstract string SettingsSchema { get; }
        public abstract string Version { get; }
        public abstract string UpdateSettings(string settings);
        /// <summary>
        /// Builds the starting values from a settings string, with no source object needed.
        /// </summary>
        public abstract List<CustomValue> DefaultCustomValues(string settings);
    }

    public abstract class CustomFieldPluginLogView : CustomFieldPluginBase, ICustomFieldPluginLogView
    {
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage eventMessage, string settings);
    }

    public abstract class CustomFieldPluginMonitorView : CustomFieldPluginBase, ICustomFieldPluginMonitorView
    {
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView monitorView, string settings);
    }

    public abstract class CustomFieldPluginRepository : CustomFieldPluginBase, ICustomFieldPluginRepository
    {
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
    }

    /// <summary>
    /// Declares all three overloads; the C# compiler picks one by the static type of the second
    /// argument.
    /// </summary>
    public abstract class CustomFieldPluginFull : CustomFieldPluginBase, ICustomFieldPluginLogView, ICustomFieldPluginMonitorView, ICustomFieldPluginRepository
    {
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage eventMessage, string settings);
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView monitorView, string settings);
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
    }
}
