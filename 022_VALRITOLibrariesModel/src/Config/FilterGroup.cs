/*
 * Describes one node of a nested filter tree. A group holds its own Filters and child
 * FilterGroups, which are combined through LogicalOperatorId, ordered by DisplayOrder and marked
 * by IsPostGroup and RestrictionType. To the base class it reports FilterGroupId as its item id
 * and FilterGroup as its config item type.
 */
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// The key name given here is the FilterGroupId property.
    /// </summary>
    [DataServiceKey("FilterGroupId")]
    public class FilterGroup : ConfigCreatedChangedItem
    {
        public int? FilterGroupId { get; set; }
        public int LogicalOperatorId { get; set; }

        /// <summary>
        /// Newtonsoft JSON skips this property when writing and when reading, and
        /// ParentFilterGroupId below is treated the same way.
        /// </summary>
        [JsonIgnore]
        public int MessageViewId { get; set; }
        public bool IsPostGroup { get; set; }

        [JsonIgnore]
        public int? ParentFilterGroupId { get; set; }

        public int DisplayOrder { get; set; }
        public RestrictionType RestrictionType { get; set; }
        public List<Filter> Filters { get; set; }
        public List<FilterGroup> FilterGroups { get; set; }

        public override int? GetItemId()
        {
            return FilterGroupId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.FilterGroup;
        }
    }
}
