/*
 * Query for one search field's values of an event in a log database, paged by item count and page,
 * plus filter.
 */
using System;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchFieldValueQueryParameters
    {
        public Guid EventId { get; set; }
        public int SearchFieldId { get; set; }
        public LogDatabase LogDatabase { get; set; }
        public int NumberOfItems { get; set; }
        public int Page { get; set; }
        public string Filter { get; set; }
    }
}
