/*
 * A search field link; Newtonsoft skips SearchFieldId both ways in JSON, and the link id is
 * nullable.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchFieldLink
    {
        public int? SearchFieldLinkId { get; set; }

        [JsonIgnore]
        public int SearchFieldId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }
    }
}
