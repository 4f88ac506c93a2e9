/*
 * Holds the names under which system parameters are stored, as string fields that callers pass to
 * lookups such as SystemParameterManager.GetByKey. It also holds a small class for the items of
 * the ProtectedContextValues parameter. Each field's value is the same text as its name, so a key
 * in the stored data can be traced straight back to its field.
 */
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The fields are static readonly rather than const, so other assemblies read the value at run
    /// time instead of copying it when they compile, but the fields cannot be used as case labels
    /// or attribute arguments. Changing a value changes both the row GetByKey requests and the
    /// cache key it builds from that text.
    /// </summary>
    public static class SystemParameterKeys
    {
        /// <summary>
        /// Keep each value equal to the stored parameter key. A value with no matching row makes
        /// the lookup find nothing rather than fail here.
        /// </summary>
        public static readonly string AdminRoleName = "AdminRoleName";
        public static readonly string AlarmPluginsFolder = "AlarmPluginsFolder";
        public static readonly string AllowDeleteOfEvents = "AllowDeleteOfEvents";
        public static readonly string AllowExport = "AllowExport";
        public static readonly string AllowRepair = "AllowRepair";
        public static readonly string AllowRepositoryAutomapping = "AllowRepositoryAutomapping";
        public static readonly string AllowResubmit = "AllowResubmit";
        public static readonly string AvailabilityGroupBackupPath = "AvailabilityGroupBackupPath";
        public static readonly string CleanUpTimerInterval = "CleanUpTimerInterval";
        public static readonly string ContextPropertiesFilters = "ContextPropertiesFilters";
        public static readonly string CustomerName = "CustomerName";
        public static readonly string DatabaseMaintenance = "DatabaseMaintenance";
        public static readonly string DaysToKeepLogAudits = "DaysToKeepLogAudits";
        public static readonly string DaysToKeepMessageContextDefault = "DaysToKeepMessageContextDefault";
        public static readonly string DaysToKeepMessageDataDefault = "DaysToKeepMessageDataDefault";
        public static readonly string DaysToKeepMessageEventsDefault = "DaysToKeepMessageEventsDefault";
        public static readonly string DaysToKeepMonitorEvents = "DaysToKeepMonitorEvents";
        public static readonly string DaysToSplitDatabaseOn = "DaysToSplitDatabaseOn";
        public static readonly string DefaultRolesInViews = "DefaultRolesInViews";
        public static readonly string DeleteOldEventsAndDataTimerInterval = "DeleteOldEventsAndDataTimerInterval";
        public static readonly string EDIMessageTypeParseString = "EDIMessageTypeParseString";
        public static readonly string EnvironmentColor = "EnvironmentColor";
        public static readonly string EnvironmentName = "EnvironmentName";
        public static readonly string HideSearchFieldValuesInLogViews = "HideSearchFieldValuesInLogViews";
        public static readonly string ImLogAccessRoles = "ImLogAccessRoles";
        public static readonly string ImLogLocations = "ImLogLocations";
        public static readonly string ImLogServiceUsers = "ImLogServiceUsers";
        public static readonly string LogDatabaseName = "LogDatabaseName";
        public static readonly string LogDatabaseRecovery = "LogDatabaseRecovery";
        public static readonly string MaintenanceMode = "MaintenanceMode";
        public static readonly string MaxNumberOfRowsReturnedInClientQuery = "MaxNumberOfRowsReturnedInClientQuery";
        public static readonly string MessageProcessingBatchSize = "MessageProcessingBatchSize";
        public static readonly string MessageProcessingMaxBodySize = "MessageProcessingMaxBodySize";
        public static readonly string MessageProcessingTimerInterval = "MessageProcessingTimerInterval";
        public static readonly string MissingEventsDays = "MissingEventsDays";
        public static readonly string ProductArtifactsPath = "ProductArtifactsPath";
        public static readonly string ProductKey = "ProductKey";
        public static readonly string ProtectedContextValues = "ProtectedContextValues";
        public static readonly string ResendWebhookSettings = "ResendWebhookSettings";
        public static readonly string ResubmitContextValuesForActiveMQ = "ResubmitContextValuesForActiveMQ";
        public static readonly string SearchFieldExpressionTypesPluginFolder = "SearchFieldExpressionTypesPluginFolder";
        public static readonly string SizeToSplitDatabaseOn = "SizeToSplitDatabaseOn";
        public static readonly string SqlPackageExecutable = "SqlPackageExecutable";
        public static readonly string SqlPackageParams = "SqlPackageParams";
        public static readonly string SqlServer = "SqlServer";
        public static readonly string StylesheetScriptsEnabled = "StylesheetScriptsEnabled";
        public static readonly string UseActiveDirectoryGroups = "UseActiveDirectoryGroups";
        public static readonly string UseContracts = "UseContracts";
        public static readonly string Version = "Version";
    }

    // Class representing an object in the "ProtectedContextValues" system parameter value
    public class SystemParameterProtectedContextValuesObject
    {
        /// <summary>
        /// Plain settable properties with no checks, so either can be null when the stored value
        /// leaves it out.
        /// </summary>
        public String Key { get; set; }
        public String DisplayValue { get; set; }
    }
}
