/*
 * Numbers configuration item kinds from 1 to 60, with 0 for unknown, and marks many of them with
 * ImplementsIsDeleted. Attributes belong to each member name, not to its value, so reflection
 * finds them only on the name it looks up. The aliases Unkown, Source and
 * SourceConfigurationBackup share values with other members and carry their own attribute sets.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Types
{
    public enum ConfigItemTypes
    {
        /// <summary>
        /// Unkown and Unknown are both 0; Obsolete warns only where the name Unkown is used, and
        /// Enum.ToString on 0 may return either name.
        /// </summary>
        [Obsolete]
        Unkown = 0,
        Unknown = 0,
        [ImplementsIsDeleted]
        ActiveDirectoryGroup = 1,
        [ImplementsIsDeleted]
        Alarm = 2,
        [ImplementsIsDeleted]
        Application = 3,
        [ImplementsIsDeleted]
        Article = 4,
        [ImplementsIsDeleted]
        ArticleTag = 5,
        [ImplementsIsDeleted]
        Category = 6,
        [ImplementsIsDeleted]
        Contract = 7,
        [ImplementsIsDeleted]
        CustomField = 8,
        [ImplementsIsDeleted]
        CustomFieldType = 9,
        [ImplementsIsDeleted]
        CustomMetaData = 10,
        [ImplementsIsDeleted]
        CustomValue = 11,
        [ImplementsIsDeleted]
        DisplayFieldConfiguration = 12,
        [ImplementsIsDeleted]
        DisplayField = 13,
        [ImplementsIsDeleted]
        EndPoint = 14,
        /// <summary>
        /// EndPointType is among the kinds without ImplementsIsDeleted. Others include LogDatabase,
        /// RepositoryParameter, SearchFieldDataType, SystemParameter and everything from 46 to 50.
        /// </summary>
        EndPointType = 15,
        [ImplementsIsDeleted]
        EventDetail = 16,
        [ImplementsIsDeleted]
        EventComment = 17,
        [ImplementsIsDeleted]
        ExternalInstance = 18,
        [ImplementsIsDeleted]
        Integration = 19,
        [ImplementsIsDeleted]
        LogAgent = 20,
        LogDatabase = 21,
        [ImplementsIsDeleted]
        LogStatusCode = 22,
        [ImplementsIsDeleted]
        LogView = 23,
        [ImplementsIsDeleted]
        MessageType = 24,
        [ImplementsIsDeleted]
        MonitorView = 25,
        [ImplementsIsDeleted]
        Port = 26,
        RepositoryParameter = 27,
        [ImplementsIsDeleted]
        Resource = 28,
        [ImplementsIsDeleted]
        Role = 29,
        SearchFieldDataType = 30,
        [ImplementsIsDeleted]
        SearchFieldExpressionType = 31,
        [ImplementsIsDeleted]
        SearchFieldLink = 32,
        [ImplementsIsDeleted]
        SearchField = 33,
        [ImplementsIsDeleted]
        Service = 34,
        MonitorAgentConfigurationBackup = 35,
        [ImplementsIsDeleted]
        MonitorAgent = 36,
        /// <summary>
        /// The name the query builder and the monitoring service use for monitor agents and their
        /// configuration backups.
        /// </summary>
        [ImplementsIsDeleted]
        Source = MonitorAgent,
        /// <summary>
        /// Equals 35, the same value as MonitorAgentConfigurationBackup, and like it carries no
        /// ImplementsIsDeleted, while Source repeats the attribute of MonitorAgent.
        /// </summary>
        SourceConfigurationBackup = MonitorAgentConfigurationBackup,
        [ImplementsIsDeleted]
        Stylesheet = 37,
        SystemParameter = 38,
        [ImplementsIsDeleted]
        System = 39,
        [ImplementsIsDeleted]
        TimeIntervalConfiguration = 40,
        [ImplementsIsDeleted]
        TimeInterval = 41,
        [ImplementsIsDeleted]
        User = 42,
        [ImplementsIsDeleted]
        ResourceDetail = 43,
        [ImplementsIsDeleted]
        ResourceDynamicValue = 44,
        [ImplementsIsDeleted]
        MessageEncoding = 45,
        Metric = 46,
        MathematicalOperator = 47,
        LogicalOperator = 48,
        LogPoint = 49,
        Permission = 50,
        [ImplementsIsDeleted]
        AutoHealing = 51,
        TransportContract = 52,
        [ImplementsIsDeleted]
        IntegrationLandscape = 53,
        Filter = 54,
        FilterGroup = 55,
        UserNotification = 56,
        [ImplementsIsDeleted]
        BPM = 57,
        [ImplementsIsDeleted]
        Domain = 58,
        /// <summary>
        /// These mirror VirtualView and VirtualViewFromRuleView in PermissionObjectTypes, but the
        /// numbers differ (220 and 230 there), so a cast between the two enums does not map one to
        /// the other.
        /// </summary>
        VirtualView = 59,
        VirtualViewFromRuleView = 60,
    }
}
