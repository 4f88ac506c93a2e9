using System;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A value of a search field, extracted from a logged event.
    /// </summary>
    [Serializable]
    public class SearchFieldValue
    {
        public Guid SearchFieldValueId { get; set; }
        public int SearchFieldId { get; set; }

        /// <summary>
        /// Name of the search field.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
