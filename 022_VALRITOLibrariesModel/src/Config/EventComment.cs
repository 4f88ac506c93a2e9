using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Event Comment
    /// </summary>
    [Serializable]
    [DataServiceKey("EventCommentId")]
    public class EventComment : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Constructors
        /// </summary>
        public EventComment()
        {
        }

        /// <summary>
        /// Gets or sets the EventCommentId
        /// </summary>
        public int EventCommentId { get; set; }

        /// <summary>
        /// Gets or sets the name of the EventComment field.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the EventComment field
        /// </summary>
        [Required]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the EventComment description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the SearchFieldDataType
        /// </summary>
        public SearchFieldDataType SearchFieldDataType { get; set; }

        /// <summary>
        /// Gets or sets the valid Mathematical Operators for the EventComment
        /// </summary>
        public List<MathematicalOperator> MathematicalOperators { get; set; }

        /// <summary>
        /// Gets the KnownSearchFieldDataType for the field
        /// </summary>
        /// <returns></returns>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // Maps known comment field names to their data type. The match is case-sensitive, and
            // unknown names fall back to Text.
            switch (this.Name)
            {
                case "CreatedBy":
                case "Text":
                case "TextLatest":
                    return KnownSearchFieldDataTypes.Text;

                case "Created":
                    return KnownSearchFieldDataTypes.DateTimeWithOffset;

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
            return EventCommentId;
        }

        /// <summary>
        /// Gets the type of Config item this entity item represents
        /// </summary>
        /// <returns>ConfigItemTypes</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.EventComment;
        }
    }

}
