/*
 * Pairs a list of SearchResult items with a separate 64-bit TotalNumberOfTrackedEvents count.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    public class SearchResults
    {
        public List<SearchResult> SearchResult { get; set; }
        public Int64 TotalNumberOfTrackedEvents { get; set; }
    }
}
