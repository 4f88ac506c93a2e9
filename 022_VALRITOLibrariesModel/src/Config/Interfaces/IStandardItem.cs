/*
 * Adds name, description and website to an active, deletable, audited base.
 */
namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IStandardItem : IConfigActiveDeletedItem
    {
        string Name { get; set; }
        string Description { get; set; }
        string WebSite { get; set; }
    }
}
