/*
 * Wraps a Resource in a subclass that adds an Action string, copying each listed property from the
 * source into the new object. MonitorItem.GetItemId recognises this exact type and returns its
 * ResourceId.
 */
namespace VALRITO.Libraries.Model.Config.ControlDynamicValues
{
    public class ControlDynamicValueResource : Resource
    {
        /// <summary>
        /// Leaves every property at its default, with Action null.
        /// </summary>
        public ControlDynamicValueResource()
        {
        }

        /// <summary>
        /// Copies each property listed below one by one; a null resource throws on the first read.
        /// Any property added to Resource later must be added here too, or the copy will lack it.
        /// </summary>
        public ControlDynamicValueResource(Resource resource)
        {
            ResourceId = resource.ResourceId;
            Name = resource.Name;
            ArtifactRenaming = resource.ArtifactRenaming;
            Description = resource.Description;
            ErrorCode = resource.ErrorCode;
            StatusCode = resource.StatusCode;
            LogText = resource.LogText;
            WebSite = resource.WebSite;
            IsDeleted = resource.IsDeleted;
            ExpectedOkStatusCode = resource.ExpectedOkStatusCode;
            ExpectedWarningStatusCode = resource.ExpectedWarningStatusCode;
            ExpectedErrorStatusCode = resource.ExpectedErrorStatusCode;
            ExpectedUnavailableStatusCode = resource.ExpectedUnavailableStatusCode;
            CreatedBy = resource.CreatedBy;
            Created = resource.Created;
            ChangedBy = resource.ChangedBy;
            Changed = resource.Changed;
            AutoHealings = resource.AutoHealings;
            ArticleCount = resource.ArticleCount;
            Articles = resource.Articles;
            MonitorAgent = resource.MonitorAgent;
            Category = resource.Category;
            Application = resource.Application;
        }

        /// <summary>
        /// The action string that will store the action that will performed execution
        /// </summary>
        /// <value>
        /// The resource's action string.
        /// </value>
        public string Action { get; set; }
    }
}
