using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.ControlDynamicValues
{
    public class ControlDynamicValueApplication : Application
    {

        public ControlDynamicValueApplication()
        {
        }

        /// <summary>
        /// Copy constructor used to wrap an Application. The Articles list and MonitorAgent are
        /// shared by reference. Timestamp is not copied, and Action and Resources stay null.
        /// </summary>
        public ControlDynamicValueApplication(Application application)
        {
            ApplicationId = application.ApplicationId;
            Name = application.Name;
            ArtifactRenaming = application.ArtifactRenaming;
            Description = application.Description;
            WebSite = application.WebSite;
            IsDeleted = application.IsDeleted;
            CreatedBy = application.CreatedBy;
            Created = application.Created;
            ChangedBy = application.ChangedBy;
            Changed = application.Changed;
            Articles = application.Articles;
            MonitorAgent = application.MonitorAgent;
        }

        /// <summary>
        /// The action string that will store the action that will performed execution
        /// </summary>
        /// <value>
        /// The application's action string.
        /// </value>
        public string Action { get; set; }

        /// <summary>
        /// List of resources that will performed the actions
        /// </summary>
        public List<Resource> Resources { get; set; }
    }
}
