/*
 * Holds a master Enabled switch and a list of regular-expression filters, each with a description
 * and its own flag; the list starts empty, not null.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    public class ContextPropertiesFilters
    {
        public bool Enabled { get; set; }
        public List<ContextPropertiesFilter> Filters { get; set; } = new List<ContextPropertiesFilter>();
    }
    
    public class ContextPropertiesFilter
    {
        public string RegExFilter { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
    }
}
