/*
 * A plain serializable category record keyed by LogAgentCategoryId for data services. It has no
 * base class and no item id or type methods, and its CreatedBy and ChangedBy fields are ints.
 */
using System;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("LogAgentCategoryId")]
    public class LogAgentCategory
    {
        public int LogAgentCategoryId { get; set; }
        public int LogAgentId { get; set; }
        public int LogAgentCategoryValueId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public int CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public int ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
