/*
 * Filter is a created-and-changed config item keyed by a nullable FilterId. It refers to its
 * target through optional search field, event detail, event comment or resource detail ids. It
 * stores its operators as integer ids, along with display order, value and placeholder text.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using Newtonsoft.Json;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a filter
    /// </summary>
    [DataServiceKey("FilterId")]
    public class Filter : ConfigCreatedChangedItem
    {
        public int? FilterId { get; set; }

        public int? SearchFieldId { get; set; }
        public int? EventDetailId { get; set; }
        public int? EventCommentId { get; set; }
        public int? ResourceDetailId { get; set; }

        public FilterType FilterType { get; set; }

        public int LogicalOperatorId { get; set; }
        public int MathematicalOperatorId { get; set; }
        public int PostGroupOperatorId { get; set; }

        /// <summary>
        /// Json.NET leaves this out when serializing and ignores it when reading.
        /// </summary>
        [JsonIgnore]
        public int FilterGroupId { get; set; }
        public int DisplayOrder { get; set; }
        public string Value { get; set; }
        public string Placeholder { get; set; }

        public override int? GetItemId()
        {
            return FilterId;
        }

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.Filter;
        }

    }

}
