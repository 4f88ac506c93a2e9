/*
 * Name, description and website on audit fields alone, with no deleted flag.
 */
namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IStandardNoneIsDeletedItem : IConfigCreatedChangedItem
    {
        string Name { get; set; }
        string Description { get; set; }
        string WebSite { get; set; }
    }
}
