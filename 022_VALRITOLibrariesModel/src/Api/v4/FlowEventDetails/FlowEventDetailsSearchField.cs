/*
 * Describes one search field of an event: identity, display texts, links, state flags, data type
 * and its values.
 */
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchField
    {
        public int SearchFieldId { get; set; }

        public string Name { get; set; }

        public string ArtifactRenaming { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public List<FlowEventDetailsSearchFieldLink> SearchFieldLinks { get; set; }

        /// <summary>
        /// A flags enum, so states combine, e.g. Warning | Processed gives 10.
        /// </summary>
        public FlowEventDetailsSearchFieldState SearchFieldState { get; set; }

        /// <summary>
        /// One of the known data types, such as Text or GUID.
        /// </summary>
        public KnownSearchFieldDataTypes KnownSearchFieldDataType { get; set; }

        public int TotalNumberOfSearchFieldValues { get; set; }

        public List<FlowEventDetailsSearchFieldValue> SearchFieldValues { get; set; }
    }
}
