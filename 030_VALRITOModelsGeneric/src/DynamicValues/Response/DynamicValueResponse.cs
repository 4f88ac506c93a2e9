/*
 * Response model listing resources by id with a value, description and web site. Resources has no
 * initializer, so it stays null until set or deserialized.
 */
using System.Collections.Generic;

namespace VALRITO.Models.Generic.DynamicValues.Response
{
    public class DynamicValueResponse
    {
        public List<ResourceResponse> Resources { get; set; }
    }

    public class ResourceResponse
    {
        public int ResourceId { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }
    }
}//END namespace VALRITO.Models.Generic.DynamicValues.Response
