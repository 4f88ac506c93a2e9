/*
 * A user's comment on an event, identified by CommentId and tied to the event by EventId.
 */
using System;
using VALRITO.Libraries.Model.Log.Interfaces;
using VALRITO.Libraries.Model.Log.Types;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A user's comment on a logged event.
    /// </summary>
    [Serializable]
    public class Comment : LogCreatedItem
    {
        public Guid CommentId { get; set; }
        public Guid EventId { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Returns CommentId, which is never null here because the Guid is non-nullable.
        /// </summary>
        public override Guid? GetItemId()
        {
            return CommentId;
        }

        public override LogItemTypes GetLogItemType()
        {
            return LogItemTypes.Comment;
        }
    }
}
