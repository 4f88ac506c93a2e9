/*
 * Adds an IsDeleted flag on top of created and changed fields.
 */
namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IConfigDeletedItem : IConfigCreatedChangedItem
    {
        bool IsDeleted { get; set; }
    }
}
