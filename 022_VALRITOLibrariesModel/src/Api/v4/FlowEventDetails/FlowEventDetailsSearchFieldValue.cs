/*
 * One value of a search field; only Value reaches Newtonsoft JSON, both ids are ignored.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchFieldValue
    {
        [JsonIgnore]
        public Guid SearchFieldValueId { get; set; }

        [JsonIgnore]
        public int SearchFieldId { get; set; }

        public string Value { get; set; }
    }
}
