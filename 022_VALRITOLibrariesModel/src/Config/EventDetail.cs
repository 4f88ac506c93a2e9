using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Event Detail
    /// </summary>
    [Serializable]
    [DataServiceKey("EventDetailId")]
    public class EventDetail : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Gets or sets the EventDetailId
        /// </summary>
        public int EventDetailId { get; set; }

        /// <summary>
        /// Gets or sets the name of the Event Detail field.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the Event Detail field
        /// </summary>
        [Required]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the Event Detail description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the SearchFieldDataType
        /// </summary>
        public SearchFieldDataType SearchFieldDataType { get; set; }

        /// <summary>
        /// Gets or sets the valid Mathematical Operators for the Event Detail
        /// </summary>
        public List<MathematicalOperator> MathematicalOperators { get; set; }

        /// <summary>
        /// Gets the KnownSearchFieldDataType for the field
        /// </summary>
        /// <returns></returns>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // Maps known event detail field names to their search data type. The match is
            // case-sensitive, so a misspelled name silently falls back to Text.
            switch (this.Name)
            {
                case "SequenceNo": 
                case "EventNumber":
                case "LogStatusId":
                case "ServiceInstanceSequenceNo":
                    return KnownSearchFieldDataTypes.LongInteger;

                case "AgentSourceId":
                case "ReceiptStatusId":
                case "ProcessingState":
                case "ProcessingTime":
                case "EndPointDirection":
                case "Size":
                    return KnownSearchFieldDataTypes.Integer;

                case "ProcessName":
                case "EndPointURI":
                case "MessageTypeName":
                case "ProcessingUser":
                case "LogText":
                case "ProcessingMachineName":
                case "ProcessingModuleName":
                case "ProcessingModuleType":
                case "ApplicationInterchangeId":
                case "EndPointName":
                case "OriginalMessageTypeName":
                    return KnownSearchFieldDataTypes.Text;

                case "MessageGuid":
                case "ServiceInstanceActivityId":
                case "EventId":
                case "LocalInterchangeId":
                    return KnownSearchFieldDataTypes.GUID;

                case "LogDateTime":
                    return KnownSearchFieldDataTypes.DateTimeWithOffset;

                // Event direction is stored as flags, so it needs bitwise matching rather than
                // equality.
                case "EventDirection":
                    return KnownSearchFieldDataTypes.BitwiseInteger;

                default:
                    return KnownSearchFieldDataTypes.Text;
            }
        }

        /// <summary>
        /// Gets the ItemId value of the RepositoryItemBase
        /// </summary>
        /// <returns>An integer value containing the item id</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override int? GetItemId()
        {
            return EventDetailId;
        }

        /// <summary>
        /// Gets the type of Config item this entity item represents
        /// </summary>
        /// <returns>ConfigItemTypes</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.EventDetail;
        }
    }

}
