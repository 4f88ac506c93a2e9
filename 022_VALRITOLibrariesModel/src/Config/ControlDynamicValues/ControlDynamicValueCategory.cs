using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.ControlDynamicValues
{
    public class ControlDynamicValueCategory : Category
    {
        public ControlDynamicValueCategory()
        {
        }

        /// <summary>
        /// Copy constructor used to wrap a Category. The Articles list and MonitorAgent are shared
        /// by reference. Timestamp is not copied, and Action and Resources stay null.
        /// </summary>
        public ControlDynamicValueCategory(Category category)
        {
            CategoryId = category.CategoryId;
            Name = category.Name;
            ArtifactRenaming = category.ArtifactRenaming;
            Description = category.Description;
            WebSite = category.WebSite;
            IsDeleted = category.IsDeleted;
            CreatedBy = category.CreatedBy;
            Created = category.Created;
            ChangedBy = category.ChangedBy;
            Changed = category.Changed;
            Articles = category.Articles;
            MonitorAgent = category.MonitorAgent;
        }

        /// <summary>
        /// The action string that will store the action that will performed execution
        /// </summary>
        /// <value>
        /// The category's action string.
        /// </value>
        public string Action { get; set; }

        /// <summary>
        /// List of resources that will performed the actions
        /// </summary>
        public List<Resource> Resources { get; set; }
    }
}
