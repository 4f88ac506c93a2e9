using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    [Serializable]
    public abstract class MonitorItem : ConfigDeletedItem, IMonitorItem
    {

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        [StringLength(256)]
        public virtual string Name { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the web site.
        /// </summary>
        /// <value>
        /// The web site.
        /// </value>
        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }

        /// <summary>
        /// The item artifact renaming
        /// </summary>
        [Display(Name = "Artifact Renaming")]
        [StringLength(255)]
        public string ArtifactRenaming { get; set; }

        /// <summary>
        /// Matches the exact runtime type, not inheritance. A subclass that is not listed here
        /// throws, even though its base type is listed.
        /// </summary>
        public override int? GetItemId()
        {
            Type type = this.GetType();

            // The casts work because each listed subtype derives from the type it is cast to, for
            // example ControlDynamicValueResource from Resource.
            if (type == typeof(Resource) || // Resource
                type == typeof(ResourceExcluded) || // Resource excluded (skipping objects)
                type == typeof(VALRITO.Libraries.Model.Api.v4.LiveMonitor.LiveResource) || // Live resource (of type CheckUncheck)
                type == typeof(ControlDynamicValues.ControlDynamicValueResource)) // Resource (Control Dynamic Values element)
                return ((Resource)this).ResourceId;

            if (type == typeof(Category) || // Category
                type == typeof(ControlDynamicValues.ControlDynamicValueCategory)) // Category (Control Dynamic Values element)
                return ((Category)this).CategoryId;

            if (type == typeof(Application) || // Application
                type == typeof(ControlDynamicValues.ControlDynamicValueApplication)) // Application
                return ((Application)this).ApplicationId;

            if (type == typeof(MonitorAgent)) // Jobs Manager, Active monitorings
                return ((MonitorAgent)this).MonitorAgentId;
            // Reached for any MonitorItem type that none of the checks above matched.
            throw new NotImplementedException($"Could not find any implementation for monitor type ({GetType()})!! In public abstract class VALRITO.Libraries.Model.Config.Interfaces.MonitorItem");
        }
    }
}
