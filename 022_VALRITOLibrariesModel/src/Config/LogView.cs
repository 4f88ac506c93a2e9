/*
 * Configures a log view on top of MessageView: which columns, filters and search options are
 * shown, how results are grouped, and which integrations, systems, services and other items it
 * covers. LogViewId is an alias of the inherited MessageViewId, so both names read and write one
 * value. MessageViewComparer at the end matches views by that id.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class LogView : MessageView
    {
        public LogView()
        {
            IsActive = true;
        }

        public int? LogViewId
        {
            get => MessageViewId;
            set => MessageViewId = value;
        }

        public bool ShowLogText { get; set; }
        public bool ShowSeqNo { get; set; }
        public bool SearchByProcessingStateAllowed { get; set; }
        public bool SearchByLogStatusAllowed { get; set; }
        public bool SearchByLocalInterchangeIdAllowed { get; set; }
        public List<DisplayField> AvailableDisplayFields { get; set; }
        public bool ShowIntegrations { get; set; }
        public bool ShowSystems { get; set; }
        public bool ShowServices { get; set; }
        public bool ShowContracts { get; set; }
        public bool ShowTransportContracts { get; set; }
        public bool ShowMessageTypes { get; set; }
        public bool ShowEndPoints { get; set; }
        public bool ShowLogAgents { get; set; }
        public bool ShowRestrictedSearchFields { get; set; }
        public bool ShowSearchFields { get; set; }
        public bool DisplaySearchFieldsCollapsed { get; set; }

        public bool AutoStartSearch { get; set; }

        public List<DisplayField> GroupByFields { get; set; }

        public bool LockGroupByFields { get; set; }

        public bool GroupByLazyLoading { get; set; }

        public bool GroupDisplayCollapsed { get; set; }

        public bool GroupDisplaySummary { get; set; }

        /// <summary>
        /// These are write-only shortcuts into GroupCountFilter. If GroupCountFilter is assigned
        /// afterwards, the new object replaces these values, so the order of assignment matters.
        /// These setters throw when GroupCountFilter is null.
        /// </summary>
        public int GroupCountFilterFrom
        {
            set => GroupCountFilter.From = value;
        }

        public int GroupCountFilterTo
        {
            set => GroupCountFilter.To = value;
        }

        public bool GroupHeaderLastEvent { get; set; }

        /// <summary>
        /// Defaults to true, while the other flags default to false.
        /// </summary>
        public bool GroupSortByDescending { get; set; } = true;

        /// <summary>
        /// Starts as a 0 to 0 range, so the two setters above work on a fresh view.
        /// </summary>
        public GroupCountFilter GroupCountFilter { get; set; } = new GroupCountFilter()
            {From = 0, To = 0};

        public List<MessageType> MessageTypes { get; set; }

        public List<EndPoint> EndPoints { get; set; }
        public List<Service> Services { get; set; }
        public List<System> Systems { get; set; }
        public List<LogAgent> LogAgents { get; set; }

        public TimeIntervalConfig TimeIntervalConfig { get; set; }

        public List<FilterGroup> Restrictions { get; set; }

        public List<FilterGroup> SearchFields { get; set; }
        public List<FilterGroup> PostGroupFilterGroups { get; set; }
        public List<DisplayField> AvailableSearchFields { get; set; }

        public List<ArtifactRenaming> ArtifactRenamings { get; set; }

        /// <summary>
        /// Excluded from JSON. It is true only when the id is 0, and false when the id is null.
        /// </summary>
        [JsonIgnore]
        public bool IsSystemProperty => MessageViewId == 0;

        public override int? GetItemId()
        {
            return LogViewId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogView;
        }
    }


    /// <summary>
    /// Compares LogView instances by MessageViewId after a reference check. GetHashCode expects a
    /// non-null view and gives 0 for a null id.
    /// </summary>
    public class MessageViewComparer : IEqualityComparer<LogView>
    {
        public bool Equals(LogView x, LogView y)
        {
            if (ReferenceEquals(x, y)) return true;

            return x != null && y != null && (x.MessageViewId == y.MessageViewId);
        }

        public int GetHashCode(LogView obj)
        {
            return obj.MessageViewId.GetHashCode();
        }
    }
}
