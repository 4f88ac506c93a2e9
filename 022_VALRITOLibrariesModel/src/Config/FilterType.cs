namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Do not make changes, without changing javascript file Controllers/AjaxController :: filter()
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Values deliberately skip 2 and line up with DisplayFieldType numbering.
        /// </summary>
        EventDetail = 1,
        SearchField = 3,
        EventComment = 4,
        ResourceDetail = 10,

        /// <summary>
        /// The basic event fields, i.e. the event details.
        /// </summary>
        Basic = EventDetail,
    }
}
