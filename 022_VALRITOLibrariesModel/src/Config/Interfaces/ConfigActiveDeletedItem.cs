using System.ComponentModel;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// DefaultValue(true) does not initialise IsActive. A new instance starts false until it is set
    /// or a serializer applies the default.
    /// </summary>
    public abstract class ConfigActiveDeletedItem : ConfigDeletedItem, IConfigActiveDeletedItem
    {
        /// <summary>
        /// Determines whether this instance is active.
        /// </summary>
        [DefaultValue(true)]
        public bool IsActive { get; set; }
    }
}
