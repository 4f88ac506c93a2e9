namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// Interface for the repository item
    /// </summary>
    public interface IRepositoryItem
    {
        /// <summary>
        /// All members are settable, so the host can fill the item before handing it to the plugin.
        /// </summary>
        string Name { get; set; }
        string WebSite { get; set; }
        string ArtifactRenaming { get; set; }
        string Description { get; set; }
    }
}
