/*
 * Describes which events a subscription receives. It holds the listed event types, subject prefix
 * and suffix matches, a case-sensitivity setting and any advanced filters.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class Filter
    {
        [JsonProperty(PropertyName = "includedEventTypes")]
        public List<string> IncludedEventTypes { get; set; }

        [JsonProperty(PropertyName = "isSubjectCaseSensitive")]
        public string IsSubjectCaseSensitive { get; set; }

        [JsonProperty(PropertyName = "subjectBeginsWith")]
        public string SubjectBeginsWith { get; set; }

        [JsonProperty(PropertyName = "subjectEndsWith")]
        public string SubjectEndsWith { get; set; }

        /// <summary>
        /// Each entry carries its own key, operator and values. The list stays null when the JSON
        /// omits the advancedFilters key.
        /// </summary>
        [JsonProperty(PropertyName = "advancedFilters")]
        public List<AdvancedFilter> AdvancedFilters { get; set; }
    }
}
