/*
 * Monitored config item: deletable and audited, with name, description, website and
 * ArtifactRenaming.
 */
namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IMonitorItem : IConfigDeletedItem
    {
        string Name { get; set; }
        string Description { get; set; }
        string WebSite { get; set; }
        string ArtifactRenaming { get; set; }
    }
}
