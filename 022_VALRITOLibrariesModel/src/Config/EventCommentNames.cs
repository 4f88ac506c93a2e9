/*
 * Event comment field names as compile-time constants; each text matches its identifier exactly.
 */
namespace VALRITO.Libraries.Model.Config
{
    public static class EventCommentNames
    {
        public const string CreatedBy = "CreatedBy";
        public const string Created = "Created";
        public const string Text = "Text";
        public const string TextLatest = "TextLatest";
    }
}
