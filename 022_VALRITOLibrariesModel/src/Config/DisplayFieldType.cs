namespace VALRITO.Libraries.Model.Config
{
    public enum DisplayFieldType
    {
        /// <summary>
        /// Numbers match FilterType for shared kinds, e.g. SearchField = 3.
        /// </summary>
        EventDetail = 1,
        Repository = 2,
        SearchField = 3,
        EventComment = 4,
        ResourceDetail = 10,
        ResourceDynamicValue = 11,

        /// <summary>
        /// Other names the data layer uses for event details and event comments.
        /// </summary>
        Event = EventDetail,
        Comment = EventComment,
        EventComments = EventComment
    }
}
